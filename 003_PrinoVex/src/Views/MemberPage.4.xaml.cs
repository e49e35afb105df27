/*
 * Builds the member page and binds its controls to a MemberPageViewModel that receives the page
 * itself. The constructor sets the view model as the binding context and then loads the XAML. It
 * then attaches the same two handlers to the picture popup and the radar popup. A code-built
 * detail view stacks entries, check boxes, an editor, a numeric entry, a popup and a content view.
 * Each control is bound by path to fields under MemberData or to view-model properties for popup
 * size and password-prompt position. Two static helpers create the repeated two-way Entry and
 * CheckBox controls.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;
using Syncfusion.Pdf;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace PrinoVex.Views;

#region MemberPage
public partial class MemberPage : ContentPage
{
    #region Constructor
    public MemberPage()
    {
        // Menu onzichtbaar maken (omdat er niet gebruik van wordt gemaakt op dit scherm)
        Shell.SetNavBarIsVisible(this, true);
        Shell.SetTabBarIsVisible(this, false);

        // The binding context is assigned before InitializeComponent, so bindings declared in XAML
        // find the view model as soon as the controls are created.
        BindingContext = new MemberPageViewModel(this);

        InitializeComponent();

        // Both popups share BasePopup_NavigatedTo and BasePopup_Closed, so those handlers run for
        // either popup.
        ShowMemberPicturePopupCtrl.NavigatedTo += BasePopup_NavigatedTo;
        ShowMemberPicturePopupCtrl.Closed += BasePopup_Closed;

        ShowRadarPopupCtrl.NavigatedTo += BasePopup_NavigatedTo;
        ShowRadarPopupCtrl.Closed += BasePopup_Closed;
    }
    #endregion

    #region Member details layout
    /// <summary>
    /// The relative binding paths in this view resolve against the binding context the view
    /// inherits from its parent. Placed on this page, that context is the view model, so
    /// "MemberData.X" reads property X of its MemberData.
    /// </summary>
    private View CreateMemberDetailsView()
    {
        var layout = new VerticalStackLayout();

        // Contact- en verlofgegevens
        layout.Children.Add(CreateBoundEntry("MemberData.R_Mobiel"));
        layout.Children.Add(CreateBoundEntry("MemberData.Verlof_NR"));
        layout.Children.Add(CreateBoundEntry("MemberData.Gem_v_Afgifte"));
        layout.Children.Add(CreateBoundEntry("MemberData.Functie_BRIVEVIO"));

        // Wedstrijden en voorkeuren
        layout.Children.Add(CreateBoundCheckBox("MemberData.Deelnemers_SYTAREX_Wedstrijd"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.Geen_E_mail"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.CardAuthorization"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.Registered_For_SYTAREX"));

        var registeredForSytarexLabel = new Label();
        registeredForSytarexLabel.SetBinding(Label.TextProperty, new Binding(nameof(MemberPageViewModel.LabelRegisteredForSYTAREX), BindingMode.TwoWay));
        layout.Children.Add(registeredForSytarexLabel);

        layout.Children.Add(CreateBoundCheckBox("MemberData.InternetPrivacy"));

        var remarkEditor = new Editor();
        remarkEditor.SetBinding(Editor.TextProperty, new Binding("MemberData.Opmerking", BindingMode.TwoWay));
        layout.Children.Add(remarkEditor);

        // Saldo
        var cashValueEntry = new SfNumericEntry();
        // The path walks from MemberData through MemberWallet, and edits in the numeric entry are
        // written back to CashValue.
        cashValueEntry.SetBinding(SfNumericEntry.ValueProperty, new Binding("MemberData.MemberWallet.CashValue", BindingMode.TwoWay));
        layout.Children.Add(cashValueEntry);

        // Functies binnen de vereniging
        layout.Children.Add(CreateBoundCheckBox("MemberData.Chairman"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.Secretary"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.Treasurer"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.WeaponsManager"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.CanteenManager"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.SystemAdministrator"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.AmmunitionManager"));
        layout.Children.Add(CreateBoundCheckBox("MemberData.IsGuestMatchShooter"));

        var memberIdLabel = new Label();
        // No mode is given, so the label uses the default one-way binding and shows the ID without
        // writing it back.
        memberIdLabel.SetBinding(Label.TextProperty, new Binding("MemberData.ID"));
        layout.Children.Add(memberIdLabel);

        // Popup afmetingen
        var memberPopup = new SfPopup();
        // The popup's requested width and height come from the view model's PopupWidth and
        // PopupHeight.
        memberPopup.SetBinding(VisualElement.WidthRequestProperty, new Binding(nameof(MemberPageViewModel.PopupWidth), BindingMode.TwoWay));
        memberPopup.SetBinding(VisualElement.HeightRequestProperty, new Binding(nameof(MemberPageViewModel.PopupHeight), BindingMode.TwoWay));
        layout.Children.Add(memberPopup);

        // Positie van de wachtwoordvraag
        var askForPasswordView = new ContentView();
        // The translation offsets shift the password view after layout, so they move it on screen
        // without changing the space its siblings get.
        askForPasswordView.SetBinding(VisualElement.TranslationXProperty, new Binding(nameof(MemberPageViewModel.AskForPasswordCtrl_TranslationX), BindingMode.TwoWay));
        askForPasswordView.SetBinding(VisualElement.TranslationYProperty, new Binding(nameof(MemberPageViewModel.AskForPasswordCtrl_TranslationY), BindingMode.TwoWay));
        layout.Children.Add(askForPasswordView);

        return layout;
    }

    /// <summary>
    /// Returns an Entry whose text is two-way bound to the given path, so typing updates the source
    /// property.
    /// </summary>
    private static Entry CreateBoundEntry(string path)
    {
        var entry = new Entry();
        entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay));
        return entry;
    }

    /// <summary>
    /// Returns a CheckBox whose checked state is two-way bound to the given path, so toggling it
    /// sets the source flag.
    /// </summary>
    private static CheckBox CreateBoundCheckBox(string path)
    {
        var checkBox = new CheckBox();
        checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(path, BindingMode.TwoWay));
        return checkBox;
    }
    #endregion
}
#endregion
