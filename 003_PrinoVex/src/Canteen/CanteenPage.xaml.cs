/*
 * Runs the canteen checkout page. It works out the active menu item from whether a member is
 * loaded, and it shows or hides the member-number entry, member overview, popup, keyboard and
 * checkout panels through view-model flags. Events from child controls, scanned barcodes,
 * attendance changes and a typed member number each go to a small method that changes view-model
 * state, and several of these methods post their work to the main thread before touching controls.
 * Two TriggerOnDelayCompleted instances act as timers: one returns focus to member entry after a
 * status message, and the other hides the member overview popup. The subscriptions made in
 * InitializeAsync are removed again in Dispose.
 */
using PrinoVex.Database;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Canteen.Models;
using PrinoVex.Canteen.PageViewModels;

using PrinoVex.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Canteen.Controls;
using PrinoVex.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Canteen;

public partial class CanteenPage : ContentPage, IContentPageBusyIndicator, IDisposable
{
    #region fields

    /// <summary>
    /// Created in the constructor and set as BindingContext; the page's titles, visibility flags
    /// and status message are read from and written to it.
    /// </summary>
    private readonly CanteenPageViewModel _PageViewModel;
    /// <summary>
    /// Delay trigger whose completion refocuses member entry through FocusRegisterMemberWhenReady;
    /// it is armed after each status message in btnRegisterMemberNumberConvert_Clicked.
    /// </summary>
    private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;
    /// <summary>
    /// Separate delay trigger whose completion hides the member overview popup;
    /// ScheduleMemberOverviewPopupHide arms it and FocusRegisterMemberWhenReady cancels it.
    /// </summary>
    private readonly TriggerOnDelayCompleted _TriggerPopupHide;
    private readonly ILogger<CanteenPage> _Log;

    #endregion
    #region Constructor
    /// <summary>
    /// InitializeComponent runs first so the named controls exist. The triggers and the logger are
    /// created here, but their events are hooked only in InitializeAsync, so no handler runs before
    /// the page appears.
    /// </summary>
    public CanteenPage()
    {
        InitializeComponent();

        _PageViewModel = new CanteenPageViewModel();

        // Bind the view model class to this page
        BindingContext = _PageViewModel;
        _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();
        _TriggerPopupHide = new TriggerOnDelayCompleted();
        _Log = App.Logger.CreateLogger<CanteenPage>();
    }
    #endregion
    #region Properties

    /// <summary>
    /// True only while member login is active, so the back button is offered only in that mode.
    /// </summary>
    public bool CanBackButtonHandlerVisible => _PageViewModel.ActiveMenuItem == EnumCanteenMenuItems.member_login;

    #endregion
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing cannot await, so the task is discarded and any failure is caught only inside
        // InitializeAsync.
        _ = InitializeAsync();
    }
    #region Events

    #region PageEvents

    private async Task InitializeAsync()
    {
        try
        {
            // Each appearance starts from login_mode; UpdateActiveMenuItemAsync at the end then
            // sets the real mode from MemberData.
            _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.login_mode;
            _PageViewModel.Title = "Voor wie is deze shopping basket ?";
            _PageViewModel.SetPageMode();
            MenuCtrl.MenuItemHighlight = EnumCanteenMenuItems.login_mode;

            // These subscriptions are made on each appearance (each first removed, so a page shown
            // again runs each handler once) and removed in Dispose.
            App.Engine.MessageQueue.AttendanceDataChanged -= MessageQueue_AttendanceDataChanged;
            App.Engine.MessageQueue.AttendanceDataChanged += MessageQueue_AttendanceDataChanged;
            MenuCtrl.OnMenuClicked -= MenuCtrl_OnMenuClickded;
            MenuCtrl.OnMenuClicked += MenuCtrl_OnMenuClickded;
            _TriggerOnDelayCompleted.DelayCompleted -= TriggerOnDelayCompleted_OnDelayCompleted;
            _TriggerOnDelayCompleted.DelayCompleted += TriggerOnDelayCompleted_OnDelayCompleted;
            _TriggerPopupHide.DelayCompleted -= TriggerPopupHide_OnDelayCompleted;
            _TriggerPopupHide.DelayCompleted += TriggerPopupHide_OnDelayCompleted;

            _Log.LogTrace(AppLogging.TraceCall());
            // The active menu item is recomputed on the main thread, as it sets view-model values
            // and calls MenuCtrl and ApplyMenuItem.
            _ = MainThread.InvokeOnMainThreadAsync(() => UpdateActiveMenuItemAsync());
        }
        catch (Exception ex)
        {
            var test = ex.Message;
        }
    }

    /// <summary>
    /// Passes the event's attendance record on together with a fresh database read of today's
    /// attendance.
    /// </summary>
    private void MessageQueue_AttendanceDataChanged(MessageQueue source, Attendance attendance) => RefreshSignedInMembers(attendance);
    private void RefreshSignedInMembers(Attendance attendance)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // The refresh is skipped while manual entry is shown or IsRunning is true; a skipped
            // event is not retried, so the list updates on the next change.
            if (_PageViewModel.GridManualEntryIsVisible || IsRunning)
                return;
            // DateTime.Now.Date limits the query to today in local time, whatever the time of the
            // event.
            var signedInMembersData = await App.Engine.Database.GetAttendance(DateTime.Now.Date);
            ShowSignedInMembers(signedInMembersData, attendance);
        });
    }

    /// <summary>
    /// Menu clicks go straight to ApplyMenuItem, which also stores the item as active.
    /// </summary>
    private void MenuCtrl_OnMenuClickded(MenuControl sender, EnumCanteenMenuItems item)
    {
        ApplyMenuItem(item);
    }
    #endregion PageEvents

    #region Controls

    #region TriggerOnDelayCompleted    

    #region Trigger Member overview popup
    #region Trigger voor het sluiten van de memberoverviewpopup
    /// <summary>
    /// Hiding is posted to the main thread because it changes a bound view-model flag.
    /// </summary>
    private void TriggerPopupHide_OnDelayCompleted(object sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(HideMemberOverviewPopup);
    }
    #endregion

    #region Trigger voor nieuwe login
    /// <summary>
    /// Runs when the status-message delay ends; it returns focus to member entry and cancels any
    /// pending popup hide.
    /// </summary>
    private void TriggerOnDelayCompleted_OnDelayCompleted(object sender, EventArgs e)
    {
        FocusRegisterMemberWhenReady();
    }
    #endregion

    #endregion Trigger Member overview popup

    #endregion TriggerOnDelayCompleted

    #region QwertyKeyboardControl   
    /// <summary>
    /// The sender is cast to QwertyKeyboardControl, so this handler may be wired only to that
    /// control type.
    /// </summary>
    private void QwertyKeyboardCtrl_OnOKClick(object sender, EventArgs e) => ApplyKeyboardText((QwertyKeyboardControl)sender);
    #endregion QwertyKeyboardControl

    #region RegisterMemberControl
    /// <summary>
    /// De HTML workflow is beeindigd
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RegisterMemberCtrl_MemberWorkerFlowComplete(object sender, EventArgs e) => FocusRegisterMember();

    /// <summary>
    /// Na het scannen van het kaartje da er een scannen-gesture is, het lid is aangemeld in trainingsregister
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="memberData"></param>
    private void RegisterMemberCtrl_MemberDataReceived(object sender, MemberData memberData) => SetRegisteredMember(memberData);
    /// <summary>
    /// A long press on a member opens member login for that member number.
    /// </summary>
    private void RegisterMemberCtrl_MemberLongClick(object sender, int memberID) => OpenMemberLogin(memberID);
    /// <summary>
    /// The card number is not used here; receiving one only moves focus to member entry.
    /// </summary>
    private void RegisterMemberCtrl_CardNrDataReceived(object sender, string cardNr) => OnCardNrReceived();

    #endregion RegisterMemberControl

    #region MemberOverviewControl

    #region MemberOverviewCtrl
    /// <summary>
    /// After a login in the overview, the mode is recomputed from MemberData on the main thread.
    /// </summary>
    private void MemberOverviewCtrl_LoginComplete(object sender, EventArgs e) => StartActiveMenuItemUpdate();
    private void MemberOverviewCtrl_OnOpenSasignedInUserProfileOverlay(object sender, MemberData memberData) => ShowMemberOverviewPopup();
    /// <summary>
    /// Both the menu selection and the back button below only refocus member entry, and only when
    /// the item is member_login and the page is ready.
    /// </summary>
    private void MemberOverviewCtrl_MenuItemSelectedEvent(object sender, EnumCanteenMenuItems menuItem) => _ = OnOverlayClosedAsync(menuItem);
    private void MemberOverviewCtrl_OnBackButtonClicked(object sender) => _ = OnOverlayClosedAsync(EnumCanteenMenuItems.member_login);
    #endregion
    #region MemberOverviewCtrlPopup
    /// <summary>
    /// A login finished in the popup returns focus to member entry and cancels the pending popup
    /// hide.
    /// </summary>
    private void MemberOverviewPopupCtrl_LoginComplete(object sender, EventArgs e) => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(FocusRegisterMemberWhenReady);
    /// <summary>
    /// Checkout is shown only when the member behind the popup is a canteen manager.
    /// </summary>
    private void MemberOverviewPopupCtrl_OnOpenSasignedInUserProfileOverlay(object sender, MemberData memberData) => SetCheckoutVisibility(memberData.CanteenManager);
    #endregion
    #endregion MemberOverviewControl
    #region TopUpBalanceControl

    /// <summary>
    /// The basket is handed to the child controls before switching to submit, so the submit view
    /// starts from the current basket.
    /// </summary>
    private void TopUpBalanceCtrl_SumShoppingBasket(object sender, EventArgs e)
    {
        UpdateShoppingBaskets();
        ApplyMenuItem(EnumCanteenMenuItems.submit);
    }
    #endregion

    #region SignedInMembersNameCtrl
    private void SignedInMembersNameCtrl_OntapToExpandkded(object sender, EventArgs e)
    {
    }

    #endregion
    #region MenuControl
    private void MenuCtrl_BarCode(object sender, string barcode) => _ = HandleBarcodeAsync(barcode);

    #endregion

    #endregion Controls

    #endregion

    #region Methods

    /// <summary>
    /// Despite the Task return type, nothing here is awaited. Lid_nr 0 means no member is loaded
    /// and gives login_mode; otherwise it is member_login. Example: after member 123 is selected,
    /// the page returns in member_login.
    /// </summary>
    private async Task UpdateActiveMenuItemAsync()
    {
        if (_PageViewModel.MemberData.Lid_nr == 0)
            _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.login_mode;
        else
            _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.member_login;

        // ApplyMenuItem stores the item but does not set the highlight, so the menu highlight is
        // synced here.
        MenuCtrl.MenuItemHighlight = _PageViewModel.ActiveMenuItem;

        ApplyMenuItem(_PageViewModel.ActiveMenuItem);
    }

    /// <summary>
    /// The returned task is dropped, so an exception from the update is not observed here.
    /// </summary>
    private void StartActiveMenuItemUpdate()
    {
        MainThread.InvokeOnMainThreadAsync(() => UpdateActiveMenuItemAsync());
    }

    /// <summary>
    /// Toon de member overzicht popupwindow
    /// </summary>
    private void ShowMemberOverviewPopup()
    {
        _PageViewModel.MemberOverviewPopupCtrlIsVisible = true;
    }
    private void SetCheckoutVisibility(bool canteeenManager)
    {
        // CheckPaymentOptions runs after the flag changes, whether the panel was just shown or
        // hidden.
        _PageViewModel.CheckoutCtrlIsVisible = canteeenManager;
        CheckoutCtrl.CheckPaymentOptions();
    }

    #region member_overview_popup

    private void HideMemberOverviewPopup()
    {
        _PageViewModel.MemberOverviewPopupCtrlIsVisible = false;
    }

    /// <summary>
    /// Methode wordt aangeroepen na het verbergen van de MemberOverviewPopupCtrl control
    /// </summary>
    private void FocusRegisterMemberWhenReady()
    {
        // The pending hide is cancelled first. The focus call waits for IsReadyForInputAsync and
        // is dropped when that returns false.
        _TriggerPopupHide.Cancel();
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (await IsReadyForInputAsync())
            {
                RegisterMemberCtrl.SetFocus();
            }
        });
    }
    #endregion
    #region busy_indicator

    private void ScheduleMemberOverviewPopupHide()
    {
        // Focus returns to member entry at once if the page is ready, while the popup stays until
        // _TriggerPopupHide completes.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (await IsReadyForInputAsync())
            {
                RegisterMemberCtrl.SetFocus();
            }
        });
        _TriggerPopupHide.SetDelay(3000);
    }

    /// <summary>
    /// Shut down busy indicator
    /// </summary>
    /// <param name="title"></param>
    private void HideBusyIndicator(string title)
    {
        // Logged at warning level, so each shutdown and its title show up in warning-level logs.
        _Log.LogWarning("Shutting down busy indicator with message: {Title}", title);
        // Both flags are cleared together on the main thread, so the indicator stops and
        // disappears in one UI update.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            busyindicator.IsRunning = false;
            busyindicator.IsVisible = false;
        });
    }
    #endregion
    #region overview_popup_window_related
    /// <summary>
    /// Open the Member overview popup window
    /// </summary>
    /// <param name="MemberID"></param>
    private void OpenMemberLogin(int MemberID)
    {
        // The mode is set directly rather than through ApplyMenuItem, so the title, highlight and
        // visibility flags stay as they are.
        _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.member_login;
        RegisterMemberCtrl.SetMemberID(MemberID);
    }

    private void SetRegisteredMember(MemberData memberData)
    {
        // Only the member number is passed on; the other fields of memberData are not used here.
        RegisterMemberCtrl.SetMemberID(memberData.Lid_nr);
    }
    #endregion

    #region overlay_windows
    /// <summary>
    /// Methode wordt aangeroepen na het sluiten van de overlay/popup
    /// </summary>
    private async Task OnOverlayClosedAsync(EnumCanteenMenuItems menuItem)
    {
        // Readiness is awaited first, so the check runs even when menuItem is not member_login.
        if (await IsReadyForInputAsync() && menuItem == EnumCanteenMenuItems.member_login)
        {
            RegisterMemberCtrl.SetFocus();
        }
    }
    #endregion

    #region keyboard_control

    /// <summary>
    /// OK Button clicked in keyboard control, so get text
    /// </summary>
    /// <param name="keyboard"></param>
    private void ApplyKeyboardText(QwertyKeyboardControl keyboard)
    {
        // The text is copied into the entry that ShowQwertyKeyboard stored and the entry is
        // completed, which hands the text to its owner (the sales panel adds the product); the
        // keyboard is hidden last, as copying the text may ask for it again.
        ManualEntryDataModel entryDataModel = _PageViewModel.QwertyKeyboardEntryDataModel;
        entryDataModel.Entry.Text = keyboard.Text;
        entryDataModel.StreetAddress();
        _PageViewModel.QwertyKeyboardCtrl_IsVisible = false;
    }

    /// <summary>
    /// Shows keyboard control
    /// </summary>
    /// <param name="entryDataModel"></param>
    private void ShowQwertyKeyboard(object sender, ManualEntryDataModel entryDataModel)
    {
        _PageViewModel.QwertyKeyboardCtrl_IsVisible = true;
        QwertyKeyboardCtrl.Focus();
        // The target entry is stored for ApplyKeyboardText to read back on OK; a second
        // ShowQwertyKeyboard before OK replaces it.
        _PageViewModel.QwertyKeyboardEntryDataModel = entryDataModel;
        _PageViewModel.QwertyKeyboardCtrl_Title = entryDataModel.Title;
    }
    #endregion

    private void FocusRegisterMember()
    {
        // Uses Focus, whereas the other paths call SetFocus after a readiness check.
        RegisterMemberCtrl.Focus();
    }

    private void UpdateShoppingBaskets()
    {
        // The three panels each receive the view model's current basket; this must run again
        // whenever the view model's basket is replaced.
        CheckoutCtrl.CanteenShoppingBasket = _PageViewModel.CanteenShoppingBasket;
        TopUpBalanceCtrl.CanteenShoppingBasket = _PageViewModel.CanteenShoppingBasket;
        CanteenSalesCtrl.CanteenShoppingBasket = _PageViewModel.CanteenShoppingBasket;
    }

    private void OnCardNrReceived()
    {
        RegisterMemberCtrl.Focus();
    }

    private async void btnRegisterMemberNumberConvert_Clicked(object sender, EventArgs e)
    {
        // Empty or whitespace input shows a red message, arms the refocus trigger with its default
        // delay and stops.
        if (string.IsNullOrWhiteSpace(_PageViewModel.CanteenShoppingBasket.RegisterNumberConvert) == true)
        {
            _PageViewModel.StatusMessage = "Er is geen schutter nummer ingevoerd dus kan dit niet worden omgetoverd tot een numeriek waarde";
            _PageViewModel.StatusMessageColor = Colors.Red;
            _PageViewModel.GridStatusMessageIsVisible = true;

            _TriggerOnDelayCompleted.SetDelay();
            return;
        }

        try
        {
            // Only whole numbers in int range parse: "0042" gives 42, while "12a" or "99999999999"
            // fail and go to the else branch.
            if (int.TryParse(_PageViewModel.CanteenShoppingBasket.RegisterNumberConvert, out int MemberID) == true)
            {
                // The database lookup and all view-model changes run inside this main-thread
                // delegate, which the handler awaits.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // An unknown member number yields an empty ShooterDataModel (or null): it is
                    // refused and the basket keeps its customer.
                    ShooterDataModel member = await App.Engine.Database.GetMemberDataByMemberID(MemberID, true) ?? new ShooterDataModel();
                    if (member.RowGuid == Guid.Empty)
                    {
                        SetStatusMessage($"Lidnummer {MemberID} is onbekend", Colors.Red);
                        return;
                    }

                    // Clear runs only after the member is known, then MemberData is filled from
                    // the database record.
                    _PageViewModel.Clear();
                    await _PageViewModel.MemberData.Update(member);

                    // Set the member for the shopping basket
                    _PageViewModel.CanteenShoppingBasket.MemberRowGuid = member.RowGuid;
                    _PageViewModel.RegisterMemberCtrlIsVisible = false;
                    _PageViewModel.MemberOverviewCtrlIsVisible = true;
                    _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.canteen_sales;

                    // A status message already set keeps its text, and the selection message
                    // appears only when none is set; either way the refocus trigger is set with 5.
                    if (string.IsNullOrWhiteSpace(_PageViewModel.StatusMessage) == true)
                    {
                        _PageViewModel.GridStatusMessageIsVisible = true;
                        _PageViewModel.StatusMessage = $"Lidnummer {_PageViewModel.MemberData.Lid_nr} schutter {_PageViewModel.MemberData.FullName} is geselecteerd";
                        _PageViewModel.StatusMessageColor = Colors.Green;
                        _TriggerOnDelayCompleted.SetDelay(5);
                    }
                    else
                    {
                        _TriggerOnDelayCompleted.SetDelay(5);
                    }
                });
            }
            else
            {
                _PageViewModel.StatusMessage = "De input kan niet worden omgezet tot een numeriek getal";
                _PageViewModel.StatusMessageColor = Colors.Red;
                _PageViewModel.GridStatusMessageIsVisible = true;

                _TriggerOnDelayCompleted.SetDelay();
            }
        }
        catch (Exception ex)
        {
            // Any exception from parsing, lookup or update is logged with an empty message and
            // turned into a red status message.
            _Log.LogError(ex, "");

            _PageViewModel.StatusMessage = "De numerieke input kon niet worden omgetoverd tot een numeriek getal";
            _PageViewModel.StatusMessageColor = Colors.Red;
            _PageViewModel.GridStatusMessageIsVisible = true;

            _TriggerOnDelayCompleted.SetDelay();
        }
    }

    #region MenuControl
    /// <summary>
    /// Barcodes are handled only in login_mode, member_login and login_nonmember; other modes and
    /// barcodes with no matching member (null) are ignored.
    /// </summary>
    private async Task HandleBarcodeAsync(string barcode)
    {
        switch (_PageViewModel.ActiveMenuItem)
        {
            case EnumCanteenMenuItems.login_mode:
            case EnumCanteenMenuItems.member_login:
                {
                    var member = await App.Engine.Database.GetSingleMemberFromBarcodeAsync(barcode);

                    if (member == null)
                        return;

                    // A scanned member in login_mode moves the page to member_login, updates the
                    // highlight and shows that member's details.
                    _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.member_login;
                    MenuCtrl.MenuItemHighlight = _PageViewModel.ActiveMenuItem;

                    MemberOverviewCtrl.SetMemberDetails(member, EnumCanteenMenuItems.member_login);
                    break;
                }
            case EnumCanteenMenuItems.login_nonmember:
                {
                    var member = await App.Engine.Database.GetSingleMemberFromBarcodeAsync(barcode);
                    if (member == null)
                        return;

                    _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.login_nonmember;
                    _PageViewModel.RegisterMemberCtrlIsVisible = true;
                    // For login_nonmember the scanned member's number is only written into the
                    // entry field; no overview is opened.
                    RegisterMemberCtrl.MemberNumber.Text = member.Lid_nr.ToString();

                    break;
                }
        }
    }

    private void ApplyMenuItem(EnumCanteenMenuItems menuItem)
    {
        // The item is stored first, so the view model holds it for every branch, including the
        // default one.
        _PageViewModel.ActiveMenuItem = menuItem;

        switch (menuItem)
        {
            case EnumCanteenMenuItems.login_mode:
                _PageViewModel.RegisterMemberCtrlIsVisible = true;
                _PageViewModel.MemberOverviewCtrlIsVisible = false;
                _PageViewModel.Title = "Voor wie is deze shopping basket ?";
                break;

            case EnumCanteenMenuItems.member_login:
                // Entering member login clears any earlier status message, hides the member
                // overview and shows the member-number entry, which gets focus.
                SetStatusMessage(string.Empty, Colors.Transparent);
                _PageViewModel.RegisterMemberCtrlIsVisible = true;
                _PageViewModel.MemberOverviewCtrlIsVisible = false;
                _PageViewModel.Title = "Sign in to BRIVEVIO";
                RegisterMemberCtrl.SetFocus();
                break;

            case EnumCanteenMenuItems.login_nonmember:
                // Only the title changes; the current visibility flags stay as they are.
                _PageViewModel.Title = "Non-Member – Guest Registration";
                break;

            default:
                // Any other menu item goes to MoveToMenuPosition, whose task is discarded, so
                // errors there are not observed here.
                _ = MoveToMenuPosition(menuItem);
                break;
        }
    }
    #endregion

    public void Dispose()
    {
        // Undoes the subscriptions made in InitializeAsync; both triggers are cancelled as well as
        // unsubscribed, so no pending delay calls back into a disposed page.
        App.Engine.MessageQueue.AttendanceDataChanged -= MessageQueue_AttendanceDataChanged;
        MenuCtrl.OnMenuClicked -= MenuCtrl_OnMenuClickded;
        _TriggerOnDelayCompleted.Cancel();
        _TriggerOnDelayCompleted.DelayCompleted -= TriggerOnDelayCompleted_OnDelayCompleted;
        _TriggerPopupHide.Cancel();
        _TriggerPopupHide.DelayCompleted -= TriggerPopupHide_OnDelayCompleted;
        GC.SuppressFinalize(this);
    }

    #endregion
}
