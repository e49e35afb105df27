/*
 * View model for the gun cage start page, whose observable properties drive which panels are
 * visible and hold the current member, a popup member with attendance, and the shopping basket.
 * ResetPage and Clear return the page to its starting panels, and Clear leaves the member and
 * basket untouched. Member changes are pushed to the second display through the engine's message
 * queue: the member's RowGuid when loaded, and Guid.Empty when cleared. ScheduleMemberDataDisplay
 * sends the same push after a delay, and UpdateMemberData or a later schedule call cancels that
 * pending push.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.GunCage.Controls;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Picker;

namespace PrinoVex.GunCage.PageViewModels;

internal partial class StartPageViewModel : ObservableObject
{
	[ObservableProperty]
	private string membersRegistered;
	[ObservableProperty]
	private string waeponsRegistered;
	[ObservableProperty]
	private string statusMessage;
	[ObservableProperty]
	private string totalMembersRegistered;
	[ObservableProperty]
	private EnumTrainingMenuItems activeMenuItem;
	[ObservableProperty]
	private int popupWidth;
	[ObservableProperty]
	private int popupHeight;
	[ObservableProperty]
	private MemberData popupMemberData;
	[ObservableProperty]
	private Attendance popupAttendanceData;
	[ObservableProperty]
	private MemberData memberData;
	[ObservableProperty]
	private bool registerMemberCtrlIsVisible;
	[ObservableProperty]
	private bool memberOverviewCtrlIsVisible;
	[ObservableProperty]
	private bool weaponsHandoutCtrlIsVisible;
	[ObservableProperty]
	private bool salesReceiptCtrlIsVisible;
	[ObservableProperty]
	private bool topUpBalanceCtrlIsVisible;
	[ObservableProperty]
	private bool sytarexCardCtrlShow;
	[ObservableProperty]
	private bool weaponHandInCtrlIsVisible;
	[ObservableProperty]
	private bool targetsHandoutCtrlIsVisible;
	[ObservableProperty]
	private bool checkoutCtrlIsVisible;
	[ObservableProperty]
	private bool memberOverviewPopupCtrlIsVisible;
	[ObservableProperty]
	private bool munitionHandoutCtrlIsVisible;
	[ObservableProperty]
	private Color statusMessageColor;
	[ObservableProperty]
	private bool busyIndicatorIsBusy;
	[ObservableProperty]
	private GunCageShoppingBasketModel gunCageShoppingBasket;
	[ObservableProperty]
	private bool gridStatusMessageIsVisible;
	[ObservableProperty]
	private bool accordionIsVisible;
	[ObservableProperty]
	private string salesDateText;
	[ObservableProperty]
	private bool quickLinkCheckoutCtrlIsVisible;
	[ObservableProperty]
	private string busyIndicatorTitle;

	/// <summary>
	/// Token source for the pending delayed display push. It is replaced on each schedule call and
	/// cancelled by UpdateMemberData.
	/// </summary>
	private CancellationTokenSource? _cts;

	/// <summary>
	/// Starts with empty member, popup and basket objects, so bindings see no nulls. Only the
	/// register panel starts visible, since the other flags default to false. The sales date uses
	/// day-month-year with dashes.
	/// </summary>
	public StartPageViewModel()
	{
		MemberData = new MemberData();
		PopupMemberData = new MemberData();
		PopupAttendanceData = new Attendance();
		GunCageShoppingBasket = new GunCageShoppingBasketModel();
		StatusMessageColor = Colors.White;
		RegisterMemberCtrlIsVisible = true;
		SalesDateText = DateTime.Now.ToString("dd-MM-yyyy");
	}

	/// <summary>
	/// Tells the second display that no member is loaded any more.
	/// </summary>
	private void SendClearMemberData() => App.Engine.MessageQueue.UpdateGunCageDisplayMemberData(Guid.Empty);

	/// <summary>
	/// Returns the page to member login. isAborted is passed on only to the basket clear.
	/// </summary>
	public async Task ResetPage(bool isAborted)
	{
		SytarexCardCtrlShow = false;
		ActiveMenuItem = EnumTrainingMenuItems.member_login;
		await PopupMemberData.Clear();
		PopupAttendanceData = new Attendance();
		// Also sends Guid.Empty to the second display through MemberDataClear.
		await MemberDataClear();
		RegisterMemberCtrlIsVisible = true;
		MemberOverviewCtrlIsVisible = false;
		TopUpBalanceCtrlIsVisible = false;
		await GunCageShoppingBasket.ClearShoppingBasket(isAborted);
		SalesReceiptCtrlIsVisible = false;
		SalesDateText = DateTime.Now.ToString("dd-MM-yyyy");
	}

	/// <summary>
	/// Hides every panel of the start page; the member and the basket stay.
	/// </summary>
	public Task Clear(bool isAborted)
	{
		RegisterMemberCtrlIsVisible = false;
		MemberOverviewCtrlIsVisible = false;
		WeaponsHandoutCtrlIsVisible = false;
		MunitionHandoutCtrlIsVisible = false;
		TargetsHandoutCtrlIsVisible = false;
		CheckoutCtrlIsVisible = false;
		WeaponHandInCtrlIsVisible = false;
		TopUpBalanceCtrlIsVisible = false;
		SalesReceiptCtrlIsVisible = false;
		QuickLinkCheckoutCtrlIsVisible = false;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Clears the local member first, then tells the display, so both end up empty.
	/// </summary>
	public async Task MemberDataClear()
	{
		await MemberData.Clear();
		SendClearMemberData();
	}

	public async Task UpdateMemberData(ShooterDataModel shooterDataModel)
	{
		// Cancels any delayed push before sending this one at once, so a scheduled push does not
		// follow it.
		_cts?.Cancel();
		await MemberData.Update(shooterDataModel);
		App.Engine.MessageQueue.UpdateGunCageDisplayMemberData(MemberData.RowGuid);
	}

	/// <summary>
	/// Sends the member's RowGuid after 5 seconds, and the 6-second timeout lets the delay finish
	/// first. If the token is cancelled earlier, the delay throws and that send is skipped.
	/// </summary>
	public void ScheduleMemberDataDisplay()
	{
		_cts?.Cancel();
		_cts = new CancellationTokenSource();
		_cts.CancelAfter(6000);
		Task.Run(async () =>
		{
			await Task.Delay(5000, _cts.Token);
			// RowGuid is read when the delay ends, so it reflects the member at that moment.
			App.Engine.MessageQueue.UpdateGunCageDisplayMemberData(MemberData.RowGuid);
		});
	}
}
