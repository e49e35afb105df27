/*
 * Builds a cash-register management page in code, with a member lookup, a member overview, a
 * status message, a cash panel and a sales overview in nested grids bound to a
 * CashManagementPageViewModel. Submitting a member ID loads that member, hides the lookup, shows
 * the overview and cash panels, then calls Load. Each sales change calls Load again. Closing
 * starts a session reset, pops the page and raises Next.
 */
using System.Diagnostics;
using System.Text.Json;
using CommunityToolkit.Maui.Converters;
using PrinoVex.Converters;
using PrinoVex.GunCage.Controls;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.TrainingRegister;
using PrinoVex.TrainingRegister.Controls;
using Plugin.Maui.Biometric;
using Syncfusion.Maui.Popup;
using Debug = System.Diagnostics.Debug;
using Launcher = Microsoft.Maui.ApplicationModel.Launcher;
using Path = System.IO.Path;

namespace PrinoVex.GunCage;

public partial class CashManagementPage : ContentPage
{
    private RegisterMemberControl RegisterMemberCtrl;
    private PrinoVex.Controls.MemberOverviewControl MemberOverviewCtrl;
    private StatusMessageControl StatusMessageCtrl;
    private CashManagementControl CashManagementCtrl;
    private Button ButtonClose;
    private Button ButtonReturn;

    public event NextHandler Next;

    private CashManagementPageViewModel _PageViewModel => (CashManagementPageViewModel)BindingContext;

    public CashManagementPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Several controls share one grid cell, and their visibility bindings decide which one shows.
    /// ButtonClose and ButtonReturn share row 1, column 0, and the inverted converter keeps exactly
    /// one of them visible.
    /// </summary>
    private void InitializeComponent()
    {
        var currencyConverter = new CurrencyToDouble();
        var invertedBoolConverter = new InvertedBoolConverter();

        var resources = new ResourceDictionary();
        resources.Add("currencyConverter", currencyConverter);
        resources.Add("InvertedBoolConverter", invertedBoolConverter);
        Resources = resources;

        Title = "Kassa management";
        NavigationPage.SetHasBackButton(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false, IsEnabled = false });
        BindingContext = new CashManagementPageViewModel();

        // Member registration and overview
        RegisterMemberCtrl = new RegisterMemberControl { VerticalOptions = LayoutOptions.Start };
        RegisterMemberCtrl.StyleId = "RegisterMemberCtrl";
        Grid.SetRow(RegisterMemberCtrl, 0);
        Grid.SetColumn(RegisterMemberCtrl, 0);
        RegisterMemberCtrl.OnMemberIdSubmitted += RegisterMemberCtrl_OnMemberIdSubmitted;
        RegisterMemberCtrl.SetValue(HandlerProperties.DisconnectPolicyProperty, HandlerDisconnectPolicy.Manual);
        RegisterMemberCtrl.SetValue(RegisterMemberControl.PrivilegedAccessRequiredProperty, true);
        RegisterMemberCtrl.SetValue(RegisterMemberControl.NumericControlIsVisibleProperty, true);
        RegisterMemberCtrl.SetBinding(IsVisibleProperty, new Binding("RegisterMemberCtrlIsVisible"));

        MemberOverviewCtrl = new PrinoVex.Controls.MemberOverviewControl();
        MemberOverviewCtrl.StyleId = "MemberOverviewCtrl";
        Grid.SetRow(MemberOverviewCtrl, 0);
        Grid.SetColumn(MemberOverviewCtrl, 0);
        MemberOverviewCtrl.SetBinding(IsVisibleProperty, new Binding("MemberOverviewCtrlIsVisible"));
        MemberOverviewCtrl.SetBinding(PrinoVex.Controls.MemberOverviewControl.MemberDataProperty, new Binding("MemberData"));
        MemberOverviewCtrl.SetValue(PrinoVex.Controls.MemberOverviewControl.BusyIndicatorIsBusyProperty, false);
        MemberOverviewCtrl.SetValue(PrinoVex.Controls.MemberOverviewControl.BusyIndicatorTitleProperty, "Loading...");

        // Status message
        StatusMessageCtrl = new StatusMessageControl();
        StatusMessageCtrl.StyleId = "StatusMessageCtrl";
        Grid.SetRow(StatusMessageCtrl, 0);
        Grid.SetColumn(StatusMessageCtrl, 0);
        StatusMessageCtrl.SetBinding(IsVisibleProperty, new Binding("GridStatusMessageIsVisible", BindingMode.TwoWay));
        StatusMessageCtrl.SetBinding(StatusMessageControl.StatusMessageProperty, new Binding("StatusMessage", BindingMode.TwoWay));
        StatusMessageCtrl.SetBinding(StatusMessageControl.StatusMessageColorProperty, new Binding("StatusMessageColor", BindingMode.TwoWay));

        // Cash management
        CashManagementCtrl = new CashManagementControl();
        CashManagementCtrl.StyleId = "CashManagementCtrl";
        Grid.SetRow(CashManagementCtrl, 0);
        Grid.SetColumn(CashManagementCtrl, 0);
        CashManagementCtrl.SetBinding(CashManagementControl.StartAmountPreviousReportProperty, new Binding("StartAmountPreviousReport"));
        CashManagementCtrl.SetBinding(CashManagementControl.CashCorrectionSOBProperty, new Binding("CashCorrectionSOB"));
        CashManagementCtrl.SetBinding(CashManagementControl.CashCorrectionEOBProperty, new Binding("CashCorrectionEOB"));
        CashManagementCtrl.SetBinding(IsVisibleProperty, new Binding("CashManagementIsVisible"));
        CashManagementCtrl.SetBinding(CashManagementControl.SalesTotalProperty, new Binding("SalesTotal"));
        CashManagementCtrl.SetBinding(CashManagementControl.IdealSalesTotalProperty, new Binding("IdealSalesTotal"));
        CashManagementCtrl.SetBinding(CashManagementControl.CreditSalesTotalProperty, new Binding("CreditSalesTotal"));
        CashManagementCtrl.SetBinding(CashManagementControl.StartAmountProperty, new Binding("StartAmount"));
        CashManagementCtrl.SetValue(HandlerProperties.DisconnectPolicyProperty, HandlerDisconnectPolicy.Manual);
        CashManagementCtrl.SetBinding(CashManagementControl.TotalCashInRegisterProperty, new Binding("TotalCashInRegister"));
        CashManagementCtrl.SalesChangedEvent += CashManagementControl_OnSalesChanged;
        CashManagementCtrl.SetBinding(CashManagementControl.MemberRowGuidProperty, new Binding("MemberRowGuid"));

        // Buttons
        ButtonClose = new Button { Text = "Afsluiten" };
        ButtonClose.StyleId = "ButtonClose";
        Grid.SetRow(ButtonClose, 1);
        Grid.SetColumn(ButtonClose, 0);
        ButtonClose.SetBinding(IsVisibleProperty, new Binding("CashManagementIsVisible"));
        ButtonClose.Clicked += ButtonClose_Clicked;

        ButtonReturn = new Button { Text = "Terug" };
        ButtonReturn.StyleId = "ButtonReturn";
        Grid.SetRow(ButtonReturn, 1);
        Grid.SetColumn(ButtonReturn, 0);
        ButtonReturn.SetBinding(IsVisibleProperty, new Binding("CashManagementIsVisible", converter: invertedBoolConverter));
        ButtonReturn.Clicked += ButtonReturn_Clicked;

        // Sales overview
        var salesOverview = new SalesOverviewCompactControl();
        Grid.SetRow(salesOverview, 0);
        Grid.SetColumn(salesOverview, 0);

        var salesOverviewGrid = new Grid
        {
            ColumnSpacing = 10,
            Padding = new Thickness(10),
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        Grid.SetRow(salesOverviewGrid, 0);
        Grid.SetColumn(salesOverviewGrid, 1);
        salesOverviewGrid.Children.Add(salesOverview);

        var salesTotalLabel = new Label
        {
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };
        Grid.SetRow(salesTotalLabel, 1);
        Grid.SetColumn(salesTotalLabel, 1);
        salesTotalLabel.SetBinding(Label.TextProperty, new Binding("SalesTotal", converter: currencyConverter));

        var cashGrid = new Grid
        {
            ColumnSpacing = 10,
            Padding = new Thickness(10),
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        Grid.SetRow(cashGrid, 1);
        Grid.SetColumn(cashGrid, 0);
        cashGrid.Children.Add(StatusMessageCtrl);
        cashGrid.Children.Add(CashManagementCtrl);
        cashGrid.Children.Add(ButtonClose);
        cashGrid.Children.Add(ButtonReturn);
        cashGrid.Children.Add(salesOverviewGrid);
        cashGrid.Children.Add(salesTotalLabel);

        var memberGrid = new Grid
        {
            ColumnSpacing = 10,
            Padding = new Thickness(10),
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        Grid.SetRow(memberGrid, 0);
        Grid.SetColumn(memberGrid, 0);
        memberGrid.Children.Add(RegisterMemberCtrl);
        memberGrid.Children.Add(MemberOverviewCtrl);
        memberGrid.Children.Add(cashGrid);

        var contentGrid = new Grid
        {
            ColumnSpacing = 10,
            Padding = new Thickness(10),
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        contentGrid.Children.Add(memberGrid);

        var scrollView = new ScrollView { Content = contentGrid };

        var rootGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        rootGrid.Children.Add(scrollView);

        Content = rootGrid;
    }

    private async void RegisterMemberCtrl_OnMemberIdSubmitted(int memberId)
    {
        if (BindingContext is CashManagementPageViewModel viewModel)
        {
            ShooterDataModel member = await App.Engine.Database.GetMemberDataByMemberID(memberId, true);
            viewModel.MemberData = await PrinoVex.Models.MemberData.Create(member);
            // This feeds the MemberRowGuidProperty binding on CashManagementCtrl before Load runs.
            viewModel.MemberRowGuid = member.RowGuid;
            viewModel.RegisterMemberCtrlIsVisible = false;
            viewModel.MemberOverviewCtrlIsVisible = true;
            viewModel.CashManagementIsVisible = true;
            await Load();
        }
    }

    private async void CashManagementControl_OnSalesChanged(CashManagementControl source, EventArgs args)
    {
        await Load();
    }

    private async void ButtonClose_Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is CashManagementPageViewModel viewModel)
        {
            _ = viewModel.ResetSessionAsync();  // intentionally ignore result
        }
 
        await Navigation.PopAsync();
        // Next is raised only after the pop completes, with null event args.
        Next?.Invoke(this, null);
    }
    private void ButtonReturn_Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is CashManagementPageViewModel viewModel)
        {
            viewModel.CashManagementIsVisible = false;
            viewModel.MemberOverviewCtrlIsVisible = true;
        }
    }
}
