/*
 * Builds the activation screen in code: a background image and a scrolling form with license and
 * club name, two encryption passwords, first-install and standalone check boxes and an activate
 * button, all bound to view model properties. The constructor builds the layout first and then
 * sets the injected view model as binding context, so every binding resolves against it.
 * ActivationValid reads that same view model and reports the first missing value in an error
 * popup. Closing the popup resets the page title.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using PrinoVex.Controls;
using PrinoVex.Interfaces;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Newtonsoft.Json.Linq;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Popup;


namespace PrinoVex.Views;

/// <summary>
/// Represents the page used for application activation.
/// </summary>
public partial class ActivationPage : ContentPage
{
    private Image backgroundImage;
    private SfPopup popup;
    private AppActivationControl AppActivationControl;
    private PasswordControl DbPasswordCtrl;
    private PasswordControl CommsPasswordCtrl;
    private SfCheckBox CheckBoxFirstInstall;
    private PasswordControl SysAdminPasswordCtrl;
    private SfCheckBox CheckBoxReadOnly;
    private SfButton ActivationButton;
    /// <summary>
    /// Same instance as the binding context, so ActivationValid sees the values the controls wrote
    /// back through their bindings.
    /// </summary>
    private ActivationPageViewModel pageViewModel;
    private readonly SettingsService _settingsService;

    public ActivationPage(ActivationPageViewModel viewModel)
    {
        _settingsService = new SettingsService();

        InitializeComponent();

        // Replaces the placeholder context set in InitializeComponent; it must come after that
        // call or the bindings would stay on the placeholder.
        BindingContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        pageViewModel = viewModel;
    }

    /// <summary>
    /// Builds the layout of the page.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "BRIVEVIO Leden administratie activatie";
        Shell.SetBackgroundColor(this, Colors.DarkBlue);
        Shell.SetForegroundColor(this, Colors.Green);
        NavigationPage.SetHasBackButton(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior
        {
            IsVisible = false,
            IsEnabled = false
        });
        BindingContext = new ActivationPageViewModel();

        var rootGrid = new Grid();
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        backgroundImage = new Image
        {
            Aspect = Aspect.AspectFill,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetRow(backgroundImage, 0);
        Grid.SetColumn(backgroundImage, 0);
        backgroundImage.SetBinding(Image.SourceProperty, nameof(ActivationPageViewModel.BackgroundImage));
        rootGrid.Children.Add(backgroundImage);

        var scrollView = new ScrollView();
        Grid.SetRow(scrollView, 0);
        Grid.SetColumn(scrollView, 0);

        var contentGrid = new Grid
        {
            Padding = new Thickness(5),
            RowSpacing = 5,
            ColumnSpacing = 5,
            MaximumWidthRequest = 700
        };
        for (int row = 0; row < 8; row++)
        {
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        popup = new SfPopup
        {
            HeaderTitle = "Error",
            StaysOpen = true,
            ShowCloseButton = true
        };
        popup.Closed += Popup_Closed;
        contentGrid.Children.Add(popup);

        AppActivationControl = new AppActivationControl();
        Grid.SetRow(AppActivationControl, 0);
        Grid.SetColumn(AppActivationControl, 0);
        AppActivationControl.SetBinding(AppActivationControl.LicenseKeyProperty,
            new Binding(nameof(ActivationPageViewModel.LicenseKey), BindingMode.TwoWay));
        AppActivationControl.SetBinding(AppActivationControl.ClubNameProperty,
            new Binding(nameof(ActivationPageViewModel.ClubName), BindingMode.TwoWay));
        contentGrid.Children.Add(AppActivationControl);

        DbPasswordCtrl = new PasswordControl
        {
            Hint = "Voer het wachtwoord in voor de database.",
            Placeholder = "XXXXXXXXXXX"
        };
        Grid.SetRow(DbPasswordCtrl, 1);
        Grid.SetColumn(DbPasswordCtrl, 0);
        DbPasswordCtrl.SetBinding(PasswordControl.TextProperty,
            new Binding(nameof(ActivationPageViewModel.DatabaseEncryptionKey), BindingMode.TwoWay));
        contentGrid.Children.Add(DbPasswordCtrl);

        CommsPasswordCtrl = new PasswordControl
        {
            Hint = "Voer het wachtwoord in voor data in transit.",
            Placeholder = "XXXXXXXXXXX"
        };
        Grid.SetRow(CommsPasswordCtrl, 2);
        Grid.SetColumn(CommsPasswordCtrl, 0);
        CommsPasswordCtrl.SetBinding(PasswordControl.TextProperty,
            new Binding(nameof(ActivationPageViewModel.CommunicationEncryptionKey), BindingMode.TwoWay));
        contentGrid.Children.Add(CommsPasswordCtrl);

        CheckBoxFirstInstall = new SfCheckBox
        {
            TextColor = Colors.Wheat,
            TickColor = Colors.Wheat,
            CheckedColor = Colors.Wheat,
            UncheckedColor = Colors.Wheat,
            Text = "Nieuwe instalatie: "
        };
        Grid.SetRow(CheckBoxFirstInstall, 3);
        Grid.SetColumn(CheckBoxFirstInstall, 0);
        CheckBoxFirstInstall.SetBinding(SfCheckBox.IsCheckedProperty, nameof(ActivationPageViewModel.IsFirstInstall));
        contentGrid.Children.Add(CheckBoxFirstInstall);

        SysAdminPasswordCtrl = new PasswordControl
        {
            Hint = "Voer het wachtwoord in voor de systeem beheerder.",
            Placeholder = "XXXXXXXXXXX"
        };
        Grid.SetRow(SysAdminPasswordCtrl, 4);
        Grid.SetColumn(SysAdminPasswordCtrl, 0);
        SysAdminPasswordCtrl.SetBinding(PasswordControl.TextProperty,
            new Binding(nameof(ActivationPageViewModel.SysAdminPassword), BindingMode.TwoWay));
        SysAdminPasswordCtrl.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivationPageViewModel.IsFirstInstall));
        contentGrid.Children.Add(SysAdminPasswordCtrl);

        CheckBoxReadOnly = new SfCheckBox
        {
            TextColor = Colors.Wheat,
            TickColor = Colors.Wheat,
            CheckedColor = Colors.Wheat,
            UncheckedColor = Colors.Wheat,
            Text = "Standalone version: "
        };
        Grid.SetRow(CheckBoxReadOnly, 5);
        Grid.SetColumn(CheckBoxReadOnly, 0);
        CheckBoxReadOnly.SetBinding(SfCheckBox.IsCheckedProperty, nameof(ActivationPageViewModel.IsStandAlone));
        contentGrid.Children.Add(CheckBoxReadOnly);

        ActivationButton = new SfButton
        {
            Text = "Activeer applicatie",
            FontAttributes = FontAttributes.Bold,
            CornerRadius = new CornerRadius(10),
            WidthRequest = 150
        };
        Grid.SetRow(ActivationButton, 6);
        Grid.SetColumn(ActivationButton, 0);
        ActivationButton.Clicked += ActivateButton_Clicked;
        contentGrid.Children.Add(ActivationButton);

        scrollView.Content = contentGrid;
        rootGrid.Children.Add(scrollView);

        Content = rootGrid;
    }

    /// <summary>
    /// Everything an activation needs must be filled in; otherwise the error shows in the popup.
    /// A new install also needs the system administrator's password (at least 10 characters).
    /// </summary>
    private bool ActivationValid()
    {
        // Checks run in order and only the first failure is reported: with both license key and
        // club name empty, only the license message appears. On a first install a null password
        // counts as length 0, and a 9-character one fails.
        string error = string.IsNullOrWhiteSpace(pageViewModel.LicenseKey) ? "Vul de licentiesleutel in."
            : string.IsNullOrWhiteSpace(pageViewModel.ClubName) ? "Vul de naam van de vereniging in."
            : string.IsNullOrWhiteSpace(pageViewModel.DatabaseEncryptionKey) ? "Vul het wachtwoord voor de database in."
            : string.IsNullOrWhiteSpace(pageViewModel.CommunicationEncryptionKey) ? "Vul het wachtwoord voor data in transit in."
            : pageViewModel.IsFirstInstall && (pageViewModel.SysAdminPassword ?? string.Empty).Length < 10 ? "Het wachtwoord van de systeembeheerder heeft minstens 10 tekens."
            : null;
        if (error is null)
            return true;

        // The message is stored on the view model before the template is assigned and the popup
        // opened.
        pageViewModel.ErrorMessage = error;
        popup.ContentTemplate = CreateErrorMessageTemplate();
        popup.IsOpen = true;
        return false;
    }

    /// <summary>
    /// While the database is set up, its status messages show as the page's title.
    /// </summary>
    private void RegisterEventHandlers()
    {
        // The title change is queued on the UI thread, whatever thread raises the status event.
        App.Engine.OnDbStatusMessageChanged += (source, message) => MainThread.BeginInvokeOnMainThread(() => Title = message);
    }

    /// <summary>
    /// Handles the Popup.Closed event for the specified popup at the specified page.
    /// </summary>
    private void Popup_Closed(object sender, EventArgs e)
    {
        Title = "Uitrusting archief activatie";
    }
}
