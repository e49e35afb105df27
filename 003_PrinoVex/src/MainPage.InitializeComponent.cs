/*
 * Builds the recovery page in code, binding visibility and values to a MainPageViewModel and
 * routing button and selection events to handlers.
 */
using System.Net.NetworkInformation;
using PrinoVex.Communication;
using PrinoVex.Controls;
using PrinoVex.ControlsMobile;
using PrinoVex.CustomControls;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Inputs;
using PrinoVex.ViewModels;

namespace PrinoVex;

public partial class MainPage : BrivevioContentPage
{
    private Image backgroundImage;
    private PinCodeEntryControl PinCodeEntryControl;
    private Button ButtonPreviousVersion;
    private SfComboBox ComboBoxPreviousVersions;
    private Button ButtonRollback;
    private Button ButtonBackupDatabase;
    private Button ButtonRestoreDatabase;
    private Button ButtonLogin;
    private Button ButtonBack;

    /// <summary>
    /// Children added to the same gridMain cell are drawn in the order they are added, so the
    /// background image sits beneath the PIN control and the button panel.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Recovery pagina...";

        BindingContext = new MainPageViewModel();

        Grid gridMain = new()
        {
            RowSpacing = 5,
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Star },
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
            },
        };

        Image imageBackgroundImage = new()
        {
            StyleId = "backgroundImage",
            Aspect = Aspect.AspectFill,
            HorizontalOptions = LayoutOptions.Start,
        };
        imageBackgroundImage.SetBinding(Image.SourceProperty, "BackgroundImage");
        gridMain.Add(imageBackgroundImage, 0, 0);
        backgroundImage = imageBackgroundImage;

        PinCodeEntryControl pinCodeEntryControl = new()
        {
            StyleId = "PinCodeEntryControl",
            VerticalOptions = LayoutOptions.Center,
            Padding = 5,
        };
        HandlerProperties.SetDisconnectPolicy(pinCodeEntryControl, HandlerDisconnectPolicy.Manual);
        pinCodeEntryControl.SetBinding(VisualElement.IsVisibleProperty, "PinCodeEntryControlVisible");
        pinCodeEntryControl.SetBinding(PinCodeEntryControl.PinCodeProperty, "PinCode");
        gridMain.Add(pinCodeEntryControl, 0, 0);
        PinCodeEntryControl = pinCodeEntryControl;

        Grid grid = new()
        {
            ColumnSpacing = 5,
            RowSpacing = 5,
            Margin = new Thickness(10),
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
            },
        };

        Border border = new()
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            BackgroundColor = new Color(0.0f, 0.003921569f, 0.0980392247f),
        };
        border.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleBackupRestore");

        Grid gridBorder = new()
        {
            ColumnSpacing = 1,
            RowSpacing = 3,
            HorizontalOptions = LayoutOptions.End,
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto }
            },
        };

        border.Content = gridBorder;
        grid.Add(border, 0, 0);

        Button buttonPreviousVersion = new()
        {
            StyleId = "ButtonPreviousVersion",
            Text = "Herstel een vorige versie",
        };
        SemanticProperties.SetHint(buttonPreviousVersion, "Zet een vorige versie terug van de database.");
        buttonPreviousVersion.Clicked += ButtonPreviousVersion_Clicked;
        gridBorder.Add(buttonPreviousVersion, 0, 0);
        ButtonPreviousVersion = buttonPreviousVersion;

        SfTextInputLayout sfTextInputLayout = new()
        {
            Hint = "Selecteer een vorige versie",
        };
        sfTextInputLayout.SetBinding(VisualElement.IsVisibleProperty, "PreviousVersionRestore");
        SfComboBox comboBoxPreviousVersions = new()
        {
            StyleId = "ComboBoxPreviousVersions",
            WidthRequest = DeviceInfo.Idiom == DeviceIdiom.Phone ? 150 : 300,
            DisplayMemberPath = "Name",
            TextMemberPath = "Name",
        };
        comboBoxPreviousVersions.SetBinding(VisualElement.IsVisibleProperty, "PreviousVersionRestore");
        comboBoxPreviousVersions.SetBinding(SfComboBox.ItemsSourceProperty, "PreviousVersions");
        comboBoxPreviousVersions.SetBinding(SfComboBox.SelectedIndexProperty, "PreviousVersionsSelectedIndex");
        comboBoxPreviousVersions.SetBinding(SfComboBox.TextProperty, "PreviousVersionName");
        comboBoxPreviousVersions.SelectionChanged += ComboBoxPreviousVersions_SelectionChanged;
        ComboBoxPreviousVersions = comboBoxPreviousVersions;

        sfTextInputLayout.Content = comboBoxPreviousVersions;
        gridBorder.Add(sfTextInputLayout, 0, 1);

        Button buttonRollback = new()
        {
            StyleId = "ButtonRollback",
            Text = "Toepassen vorige versie",
        };
        buttonRollback.SetBinding(VisualElement.IsVisibleProperty, "PreviousVersionRestore");
        SemanticProperties.SetHint(buttonRollback, "Zet een vorige versie terug van de database.");
        buttonRollback.Clicked += ButtonRollback_Clicked;
        gridBorder.Add(buttonRollback, 0, 2);
        ButtonRollback = buttonRollback;

        Button buttonBackupDatabase = new()
        {
            StyleId = "ButtonBackupDatabase",
            Text = "Backup database",
        };
        buttonBackupDatabase.SetBinding(VisualElement.IsVisibleProperty, "BackupVisible");
        SemanticProperties.SetHint(buttonBackupDatabase, "Maakt een backup van de database en zet deze gereed voor vezenden in de e-mial.");
        buttonBackupDatabase.Clicked += ButtonBackupDatabase_Clicked;
        gridBorder.Add(buttonBackupDatabase, 0, 3);
        ButtonBackupDatabase = buttonBackupDatabase;

        Button buttonRestoreDatabase = new()
        {
            StyleId = "ButtonRestoreDatabase",
            Text = "Restore database",
        };
        buttonRestoreDatabase.SetBinding(VisualElement.IsVisibleProperty, "BackupVisible");
        SemanticProperties.SetHint(buttonRestoreDatabase, "Zet de backup terug en overschrijft de huidige backup.");
        buttonRestoreDatabase.Clicked += ButtonRestoreDatabase_Clicked;
        gridBorder.Add(buttonRestoreDatabase, 0, 4);
        ButtonRestoreDatabase = buttonRestoreDatabase;

        /// End filled grid border.

        Button buttonLogin = new()
        {
            StyleId = "ButtonLogin",
            Text = "Face ID",
            VerticalOptions = LayoutOptions.End,
        };
        buttonLogin.Clicked += ButtonLogin_Clicked;
        buttonLogin.SetBinding(VisualElement.IsVisibleProperty, "PinCodeEntryControlVisible");
        grid.Add(buttonLogin, 0, 5);
        ButtonLogin = buttonLogin;

        Button buttonBack = new()
        {
            StyleId = "ButtonBack",
            Text = "Naar ledenoverzicht",
            VerticalOptions = LayoutOptions.End,
        };
        buttonBack.Clicked += ButtonBack_Clicked;
        buttonBack.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleMemberPage");
        grid.Add(buttonBack, 0, 5);
        ButtonBack = buttonBack;

        gridMain.Add(grid);
        Content = gridMain;
    }
}
