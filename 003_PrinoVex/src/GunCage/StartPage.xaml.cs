using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Extensions.Logging;
using PrinoVex.Interfaces;
using PrinoVex.SYTAREX;
using NewRelic.MAUI.Plugin;
using Entry = Microsoft.Maui.Controls.Entry;

namespace PrinoVex.GunCage;

public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
{
    private readonly ILogger<StartPage> _Log;
    private readonly StartPageViewModel _PageViewModel;
    private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;
    private readonly TriggerOnDelayCompleted _TriggerPopupHide;

    public StartPage()
    {
        InitializeComponent();

        // The hide callback can fire off the UI thread, so the visibility change is posted to the
        // main thread. The popup stays visible until the delay set in RefreshData runs out.
        _Log = App.Logger.CreateLogger<StartPage>();
        BindingContext = _PageViewModel = new StartPageViewModel();
        this._TriggerPopupHide = new TriggerOnDelayCompleted();
        this._TriggerPopupHide.DelayCompleted += TriggerPopupHide_OnDelayCompleted;
        _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();
        _TriggerOnDelayCompleted.DelayCompleted += TriggerOnDelayCompleted_OnDelayCompleted;
        App.Engine.MessageQueue.AttendanceDataChanged += new MessageQueue.AttendanceDataChangedHandler(MessageQueue_AttendanceDataChanged);
        MenuCtrl.OnMenuClickded += MenuCtrl_OnMenuClickded;
        MenuCtrl.OnStartBusyIndicator += MenuCtrl_OnStartBusyIndicator;
        MenuCtrl.OnStopBusyIndicator += MenuCtrl_OnStopBusyIndicator;
        CheckoutCtrl.GunCageShoppingBasket = _PageViewModel.GunCageShoppingBasket;
        SalesReceiptCtrl.RemoveItemCommand += (_, item) => _PageViewModel.GunCageShoppingBasket.DeleteReceiptItem((ReceiptItem)item);
        // A finished checkout starts again at the member login; a top-up goes on to the checkout.
        CheckoutCtrl.OnClosed += (_, _) => OnRestartRequested();
        TopUpBalanceCtrl.APrepareNextAccountRequested += (_, _) => MenuCtrl.Submit();
    }     

    public void StartBusyIndication()
    {
        this.ActivityIndicator.IsRunning = true;
    }

    public void StopBusyIndication()
    {
        this.ActivityIndicator.IsRunning = false;
    }

    /// <summary>
    /// Dispose detaches every handler this page registered and cancels both delay triggers, so the
    /// app-wide message queue and the menu control no longer hold a reference to the page or call
    /// into it after disposal.
    /// </summary>
    public void Dispose()
    {
        App.Engine.MessageQueue.AttendanceDataChanged -= new MessageQueue.AttendanceDataChangedHandler(MessageQueue_AttendanceDataChanged);
        MenuCtrl.OnMenuClickded -= new TrainingRegister.Controls.MenuControl.OnMenuClickedHandler(MenuCtrl_OnMenuClickded);
        MenuCtrl.OnStartBusyIndicator -= new TrainingRegister.Controls.MenuControl.OnStartBusyIndicatorHandler(MenuCtrl_OnStartBusyIndicator);
        MenuCtrl.OnStopBusyIndicator -= new TrainingRegister.Controls.MenuControl.OnStopBusyIndicatorHandler(MenuCtrl_OnStopBusyIndicator);
        // Cancel comes before unsubscribing so a pending delay cannot complete and fire its
        // handler while the page is being torn down.
        _TriggerOnDelayCompleted.Cancel();
        _TriggerOnDelayCompleted.DelayCompleted -= new TriggerOnDelayCompleted.DelayCompletedHandler(TriggerOnDelayCompleted_OnDelayCompleted);
        _TriggerPopupHide.Cancel();
        _TriggerPopupHide.DelayCompleted -= new TriggerOnDelayCompleted.DelayCompletedHandler(TriggerPopupHide_OnDelayCompleted);
        // Suppresses finalization because all cleanup is done here.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Toggels the isVisible property for the Acordion view/
    /// </summary>
    private void ToggleAccordion()
    {
        _PageViewModel.AccordionIsVisible = !_PageViewModel.AccordionIsVisible;
        // Each toggle returns focus to the scan entry so the next card scan lands in it without a
        // tap.
        AttendanceScanEntry.Focus();
    }

    #region Menu and page joins

    private void MenuCtrl_OnMenuClickded(object sender, EnumTrainingMenuItems menuItem) => OnMenuItemSelected(menuItem);

    private void MenuCtrl_OnStartBusyIndicator(object sender, string message) => SetBusy(message, true);

    private void MenuCtrl_OnStopBusyIndicator(object sender, string message) => SetBusy(message, false);

    void IContentPageBusyIndicator.ShutDownMessages(string title) => SetBusy(title, !string.IsNullOrEmpty(title));

    private void SetBusy(string title, bool isBusy)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.BusyIndicatorTitle = title;
            _PageViewModel.BusyIndicatorIsBusy = isBusy;
            if (isBusy) StartBusyIndication(); else StopBusyIndication();
        });
    }

    /// <summary>
    /// A live-sync attendance change (a member signed in or out elsewhere) refreshes the page.
    /// </summary>
    private void MessageQueue_AttendanceDataChanged(MessageQueue source, Attendance attendance)
        => MainThread.BeginInvokeOnMainThread(async () => await Update());

    /// <summary>
    /// The delayed move set by LoadShooterAsync: the page goes to the active menu item.
    /// </summary>
    private void TriggerOnDelayCompleted_OnDelayCompleted(TriggerOnDelayCompleted source, EventArgs args)
        => MainThread.BeginInvokeOnMainThread(async () => await MoveToMenuPosition(_PageViewModel.ActiveMenuItem));

    private void TriggerPopupHide_OnDelayCompleted(TriggerOnDelayCompleted source, EventArgs args)
        => MainThread.BeginInvokeOnMainThread(() => { this.PopupPanel.IsVisible = false; });

    /// <summary>
    /// Shows the panel of a menu item. The weapon hand-out, submit, hand-in, ammunition stock and
    /// SYTAREX items go through Location_OnMenuItemClicked, the others through OpenMenuItemAsync.
    /// </summary>
    private async Task MoveToMenuPosition(EnumTrainingMenuItems menuItem)
    {
        if (menuItem is EnumTrainingMenuItems.handout_weapon or EnumTrainingMenuItems.submit or EnumTrainingMenuItems.handin_weapon
            or EnumTrainingMenuItems.ammo_management or EnumTrainingMenuItems.sytarex_scores or EnumTrainingMenuItems.accordion)
            await Location_OnMenuItemClicked(menuItem);
        else
            await OpenMenuItemAsync(menuItem);
        // The quick link to the checkout stands beside the receipt, as the sales panels show it.
        _PageViewModel.QuickLinkCheckoutCtrlIsVisible = _PageViewModel.SalesReceiptCtrlIsVisible;

        // A panel that has just been shown loads what it lists.
        if (_PageViewModel.MunitionHandoutCtrlIsVisible) await MunitionHandoutCtrl.Load();
        if (_PageViewModel.TargetsHandoutCtrlIsVisible) await TargetsHandoutCtrl.Load();
        if (_PageViewModel.WeaponHandInCtrlIsVisible) WeaponHandInCtrl.ReloadData();
        if (_PageViewModel.CheckoutCtrlIsVisible) await CheckoutCtrl.ReloadData();
    }

    /// <summary>
    /// A hand-out, checkout or hand-in needs an identified member.
    /// </summary>
    private bool IsValideMenuLocation(EnumTrainingMenuItems menuItem)
        => _PageViewModel.GunCageShoppingBasket.MemberRowGuid != Guid.Empty;

    /// <summary>
    /// True when an unfinished weapon hand-out keeps the page where it is.
    /// </summary>
    private async Task<bool> AbortAction() => !await CanLeaveWeaponsHandoutAsync();

    private Task<bool> IsWeaponHandoutCompleted() => CanLeaveWeaponsHandoutAsync();

    private Task<bool> AskLeaveWeaponsHandoutAsync() => ConfirmWeaponNotIssued();

    private Task ShowWeaponsHandoutAsync()
    {
        _PageViewModel.MemberOverviewCtrlIsVisible = true;
        _PageViewModel.WeaponsHandoutCtrlIsVisible = true;
        _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.handout_weapon;
        return ShowWeaponIssueNotFinishedAlert();
    }

    private Task<bool> AskConfirmMemberAsync()
        => DisplayAlertAsync("Schutter", $"Verder gaan met {_PageViewModel.MemberData.FullName}?", "Ja", "Nee");

    private void StartMemberLogin() => RegisterMemberCtrl.SetFocus();

    /// <summary>
    /// The checkout takes the page's basket by property; the other controls bind to it.
    /// </summary>
    private void InitializeControls()
    {
        CheckoutCtrl.GunCageShoppingBasket = _PageViewModel.GunCageShoppingBasket;
        StartMemberLogin();
    }

    private void ResetView()
    {
        _PageViewModel.StatusMessage = string.Empty;
        _PageViewModel.GridStatusMessageIsVisible = false;
        this.PopupPanel.IsVisible = false;
    }

    private Task Restart(bool isAborted) => Clear(isAborted);

    private Task Update() => start();

    private Task ShowSytarexCards()
    {
        // The card control hands out (sale mode) the score cards of the basket's member, into the basket.
        SytarexCardCtrl.GunCageShoppingBasket = _PageViewModel.GunCageShoppingBasket;
        SytarexCardCtrl.SaleMode = true;
        SytarexCardCtrl.Show = true;
        SytarexCardCtrl.MemberDataRowGuid = _PageViewModel.GunCageShoppingBasket.MemberRowGuid;
        _PageViewModel.SytarexCardCtrlShow = true;
        return Task.CompletedTask;
    }

    private Task StartAmmunitionCheck() => Navigation.PushAsync(new StartOfDayAmmunitionPage());

    /// <summary>
    /// A member identified at the register control is loaded and signed in.
    /// </summary>
    private async void RegisterMemberCtrl_OnMemberIdSubmitted(int memberId)
        => await LoadShooterAsync(await App.Engine.Database.GetMemberDataByMemberID(memberId, true));

    // The pushed pages close themselves and then raise their event; the page starts again.
    private void StartOfDayPage_OnFinished(StartOfDayPage source, EventArgs args) => OnRestartRequested();
    private void SalesOverviewPage_OnNext(SalesOverviewPage source, EventArgs args) => OnRestartRequested();
    private void CashManagementPage_OnNext(CashManagementPage source, EventArgs args) => OnRestartRequested();
    private void LocationCashManagementPage_OnNext(CashManagementPage source, EventArgs args) => OnRestartRequested();
    private void AmmunitionStockManagementPage_OnNext(AmmunitionStockManagementPage source, EventArgs args) => OnRestartRequested();
    private void SytarexScoresPage_OnClose(SytarexScoresPage source, EventArgs args) => OnRestartRequested();

    #endregion
}
