/*
 * Code-behind for a canteen menu bar. Most buttons only raise OnMenuClicked with an
 * EnumCanteenMenuItems value and leave the action to the subscriber, while the end-of-day and
 * print-reports buttons drive navigation themselves. Printing runs as a chain of pushed pages: a
 * cash-count page, then a checklist page, then a PDF viewer whose print notification sets
 * EOD_ReportPrinted. Setting MenuItemHighlight recolours the buttons through a static
 * property-changed callback, so at most one button stands out.
 */
using PrinoVex.Canteen.Models;
using PrinoVex.GunCage;
using PrinoVex.Helpers;
using PrinoVex.Send;
using PrinoVex.Views;

namespace PrinoVex.Canteen.Controls;

public partial class MenuControl
{
	#region Properties
	/// <summary>
	/// Passes the raising control along with the chosen item, so one handler can serve several menu
	/// instances.
	/// </summary>
	public delegate void OnMenuClickedHandler(MenuControl source, EnumCanteenMenuItems menuItem);
	public event OnMenuClickedHandler? OnMenuClicked;
	/// <summary>
	/// Every property below defaults to two-way binding, so values the control writes itself, such
	/// as EOD_ReportPrinted, flow back to the bound source.
	/// </summary>
	public static readonly BindableProperty CanteenManagerProperty = BindableProperty.Create(nameof(CanteenManager), typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);
	public static readonly BindableProperty ButtonTopUpBalanceIsVisibleProperty = BindableProperty.Create(nameof(ButtonTopUpBalanceIsVisible), typeof(bool), typeof(MenuControl), true, BindingMode.TwoWay);
	public static readonly BindableProperty MembersRegisteredProperty = BindableProperty.Create(nameof(MembersRegistered), typeof(string), typeof(MenuControl), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);
	public static readonly BindableProperty FullMenuProperty = BindableProperty.Create(nameof(FullMenu), typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);
	public static readonly BindableProperty EOD_ReportPrintedProperty = BindableProperty.Create(nameof(EOD_ReportPrinted), typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);
	/// <summary>
	/// The callback runs whenever the value changes. not_set matches no switch case, so assigning
	/// it leaves every button in the default colour.
	/// </summary>
	public static readonly BindableProperty MenuItemHighlightProperty = BindableProperty.Create(nameof(MenuItemHighlight), typeof(EnumCanteenMenuItems), typeof(MenuControl), EnumCanteenMenuItems.not_set, BindingMode.TwoWay, propertyChanged: MenuItemHighlightPropertyChanged);
	#endregion

	#region Constructor
	public MenuControl()
	{
		InitializeComponent();
	}
	#endregion

	#region Events
	private void ButtonMemberLogin_Clicked(object sender, EventArgs e)
    {
		// Each click handler returns silently when nothing has subscribed. Otherwise it raises the
		// event with its own enum value.
		if (OnMenuClicked == null) return;
		OnMenuClicked.Invoke(this, EnumCanteenMenuItems.member_login);
	}

	private void ButtonCanteenSales_Clicked(object sender, EventArgs e)
    {
		if (OnMenuClicked == null) return;
		OnMenuClicked.Invoke(this, EnumCanteenMenuItems.canteen_sales); 
	}

	private void ButtonTopUpBalance_Clicked(object sender, EventArgs e)
    {
		if (OnMenuClicked == null) return;
		OnMenuClicked.Invoke(this, EnumCanteenMenuItems.top_up_balance);
	}

	private void ButtonSubmit_Clicked(object sender, EventArgs e)
	{
		if (OnMenuClicked == null) return;
		OnMenuClicked.Invoke(this, EnumCanteenMenuItems.submit);
	}

	private void ButtonSalesOverview_Clicked(object sender, EventArgs e)
    {
		if (OnMenuClicked == null) return;
		OnMenuClicked.Invoke(this, EnumCanteenMenuItems.sales_overview);
	}

	private void ButtonCashManagement_Clicked(object sender, EventArgs e)
    {
		if (OnMenuClicked == null) return;
		OnMenuClicked.Invoke(this, EnumCanteenMenuItems.cash_management);
	}

    private void ButtonInventoryManagement_Clicked(object sender, EventArgs e)
    {
		if (OnMenuClicked == null) return;
		OnMenuClicked.Invoke(this, EnumCanteenMenuItems.inventory_management);
	}

	private async void ButtonEndOfDay_Clicked(object sender, EventArgs e)
	{
		// The pop is scheduled through MainThread and not awaited here, so EndOfDay starts without
		// waiting for the navigation to finish.
		MainThread.BeginInvokeOnMainThread(async () =>
		{
			await Navigation.PopAsync();
		});

		// Runs end of day for the current moment, with both flags false.
		await App.Engine!.EndOfDay(DateTime.Now, false, false);
	}

	private async void ButtonPrintReports_Clicked(object sender, EventArgs e)
	{
		// The cash-management page is opened in EOD mode with a label string for this module.
		var page = new StartOfDayPage(PrinoVex.Enums.GlobalDefaults.eChashManagementTypes.EOD, "Kantine");

		// Register the event handler
		page.Finished += async (_, _) =>
		{
			// An invalid cash count stops the chain here. No alert mail is sent and no checklist
			// page is pushed.
			if (!page.CashManagementIsValid)
			{
				await App.Page!.DisplayAlertAsync("Fout", "De rapportage is niet correct ingevuld.", "OK");
				return;
			}

			DateTime date = DateTime.Now;
			// date.Date drops the time part, so the sales total covers the whole current day.
			await SendCanteenCashAlerts(date.Date);

			await PrintPortraitReports();
		};

		await Navigation.PushAsync(page);
	}

    /// <summary>
    /// Only pushes the checklist page. Report generation continues in CheckListsPage_OnNext when
    /// that page raises OnNext.
    /// </summary>
    private async Task PrintPortraitReports()
    {
		var page = new CheckListsPage();
		page.OnNext += CheckListsPage_OnNext;
		await Navigation.PushAsync(page);
	}

	private async void CheckListsPage_OnNext(object sender, List<bool> checks)
	{
		// The checks list from the checklist page is passed on unchanged to build the report.
		var result = await App.Engine!.GenerateCanteenChecklistReportAsync(DateTime.Now, checks);

		var page = new EoDViewerPage("Klik hier >> Dag afsluiten\r\n(Controleer eerst of de rapporten zijn geprint)", "Einde dag PDF rapporten");
		// The viewer loads whatever path the report generation returned in FileFolderPath.
		page.LoadDocument(result.FileFolderPath);
		// This subscription is the only link from the printing step back to EOD_ReportPrinted.
		page.OnDocumentPrinted += Page_OnDocumentPrinted;
		await Navigation.PushAsync(page);
	}

	private void ButtonLogout_Clicked(object sender, EventArgs e)
    {
		if (OnMenuClicked == null) return;
		// Logout raises member_login, the same value as ButtonMemberLogin, so subscribers handle
		// both clicks alike.
		OnMenuClicked.Invoke(this, EnumCanteenMenuItems.member_login);
	}
	#endregion

	#region Methods
	/// <summary>
	/// Highlights the restart (member login) button.
	/// </summary>
	public void MemberLogin() => MenuItemHighlight = EnumCanteenMenuItems.member_login;

	private static async Task SendCanteenCashAlerts(DateTime date)
	{
		double totalSales = await FinanceHelper.GetTotalSalesCanteen(date);

		// The comparison is strict. For example, a total of exactly 300 sends no mail, while
		// 300.50 does.
		if (totalSales > 300)
		{
			await MailTemplates.SendCashAlertEmail("kantine", totalSales, date);
		}
	}

	static void MenuItemHighlightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var parent = (bindable as MenuControl);
		// parent is null when the callback is raised for an object that is not a MenuControl.
		if (parent == null) return;

		EnumCanteenMenuItems ecmi = (EnumCanteenMenuItems)newValue;

		// All nine buttons are reset first, so the previously highlighted one loses its colour
		// before the new one is set.
		parent!.ButtonMemberLogin.SetDefaultButtonColor();
		parent!.ButtonCanteenSales.SetDefaultButtonColor();
		parent!.ButtonTopUpBalance.SetDefaultButtonColor();
		parent!.ButtonSubmit.SetDefaultButtonColor();
		parent!.ButtonPrintReports.SetDefaultButtonColor();
		parent!.ButtonSalesOverview.SetDefaultButtonColor();
		parent!.ButtonCashManagement.SetDefaultButtonColor();
		parent!.ButtonLogout.SetDefaultButtonColor();
		parent!.ButtonInventoryManagement.SetDefaultButtonColor();

		switch (ecmi)
        {
			case EnumCanteenMenuItems.member_login:
				parent!.ButtonMemberLogin.SetHighlightButtonColor();
				break;
			case EnumCanteenMenuItems.canteen_sales:
				parent!.ButtonCanteenSales.SetHighlightButtonColor();
				break;
			case EnumCanteenMenuItems.top_up_balance:
				parent!.ButtonTopUpBalance.SetHighlightButtonColor();
				break;
			case EnumCanteenMenuItems.submit:
				parent!.ButtonSubmit.SetHighlightButtonColor();
				break;
			case EnumCanteenMenuItems.print_reports:
                parent!.ButtonPrintReports.SetHighlightButtonColor(); 
				break;
			case EnumCanteenMenuItems.sales_overview: 
				parent!.ButtonSalesOverview.SetHighlightButtonColor(); 
				break;
			case EnumCanteenMenuItems.cash_management: 
				parent!.ButtonCashManagement.SetHighlightButtonColor(); 
				break;
			// close_module highlights the logout button. print_reports highlights
			// ButtonPrintReports, which has no matching click value in this code.
			case EnumCanteenMenuItems.close_module: 
				parent!.ButtonLogout.SetHighlightButtonColor(); 
				break;
			case EnumCanteenMenuItems.inventory_management: 
				parent!.ButtonInventoryManagement.SetHighlightButtonColor(); 
				break;
		}
    }

	void Page_OnDocumentPrinted(object sender, bool result)
	{
		// The bool argument is not consulted. Any printed notification marks the end-of-day report
		// as printed.
		EOD_ReportPrinted = true;
	}
	#endregion

	#region Bindable Properties
	public bool CanteenManager
	{
		get => (bool)GetValue(CanteenManagerProperty);
		set => SetValue(CanteenManagerProperty, value);
	}

	public bool ButtonTopUpBalanceIsVisible
	{
		get => (bool)GetValue(ButtonTopUpBalanceIsVisibleProperty);
		set => SetValue(ButtonTopUpBalanceIsVisibleProperty, value);
	}

	public string? MembersRegistered
    {
		get => (string?)GetValue(MembersRegisteredProperty);
		set => SetValue(MembersRegisteredProperty, value);
	}

	public bool FullMenu
	{
        get => (bool)GetValue(FullMenuProperty);
        set => SetValue(FullMenuProperty, value);
	}

	/// <summary>
	/// This is the only bindable property that the code here writes itself. The viewer page sets it
	/// once a document is printed.
	/// </summary>
	public bool EOD_ReportPrinted
    {
        get => (bool)GetValue(EOD_ReportPrintedProperty);
        set => SetValue(EOD_ReportPrintedProperty, value);
	}

    public EnumCanteenMenuItems MenuItemHighlight
    {
        get => (EnumCanteenMenuItems)GetValue(MenuItemHighlightProperty);
        set => SetValue(MenuItemHighlightProperty, value);
    }
    #endregion
}
