/*
 * Runs the canteen kiosk screen, a page that routes numpad keys, WinUI keyboard keys and QR scans
 * into the footer menu's member-ID, PIN, next and cancel buttons. It also switches between the
 * canteen sub-controls by menu item. The constructor wires the view model, layout, keyboard
 * mapping and the time service. It then queues the creation of the footer and header on the main
 * thread. When the page loads, the view model is cleared and the member held in MemberID is logged
 * in, or the user is asked for an ID. MoveToMenuPosition activates the chosen control and, for
 * some menu items, starts a timer that resets the page back to member login.
 */
using Microsoft.Maui.ApplicationModel;
using PrinoVex.Canteen.Controls;
using PrinoVex.Canteen.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Dispatching;
using PrinoVex.Interfaces;
using PrinoVex.Services;
using Syncfusion.Maui.Inputs;
using System.Timers;
using NewRelic.MAUI.Plugin;
using CommunityToolkit.Mvvm.Input;

namespace PrinoVex.Canteen;

/// <summary>
/// The full interface of the Canteen ( Kantine )
/// </summary>
public partial class CanteenPage : ContentPage, IContentPageBusyIndicator, IDisposable
{
    /// <summary>
    /// Built from LayoutRoot in the constructor; its column definitions are copied onto LayoutRoot.
    /// </summary>
    public StackLayoutManager? _pageLayoutManager { get; set; }
    private PageViewModel _PageViewModel;
    /// <summary>
    /// Read on Loaded. Zero means no member was given, so the user is prompted to enter an ID
    /// instead.
    /// </summary>
    private int _memberID = 0;

    /// <summary>
    /// Construction of the page
    /// </summary>
    public CanteenPage(PageViewModel vm)
    {
        InitializeComponent();

        BindingContext = _PageViewModel = vm;
        SetupQrCodeService();

        _pageLayoutManager = new(LayoutRoot);
        LayoutRoot.ColumnDefinitions = _pageLayoutManager.ColumnDefinitionCollection;

        // Physical keys are mapped only on WinUI. Digits pass through unchanged, Backspace becomes
        // "delete" and Enter becomes "confirm", matching the numpad commands handled in
        // DoKeyPress.
        if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            LayoutRoot.KeyboardMapping = new()
            {
                new KeyMapping("1", KeyboardKeys.One, () => { DoKeyPress("1"); }),
                new KeyMapping("2", KeyboardKeys.Two, () => { DoKeyPress("2"); }),
                new KeyMapping("3", KeyboardKeys.Three, () => { DoKeyPress("3"); }),
                new KeyMapping("4", KeyboardKeys.Four, () => { DoKeyPress("4"); }),
                new KeyMapping("5", KeyboardKeys.Five, () => { DoKeyPress("5"); }),
                new KeyMapping("6", KeyboardKeys.Six, () => { DoKeyPress("6"); }),
                new KeyMapping("7", KeyboardKeys.Seven, () => { DoKeyPress("7"); }),
                new KeyMapping("8", KeyboardKeys.Eight, () => { DoKeyPress("8"); }),
                new KeyMapping("9", KeyboardKeys.Nine, () => { DoKeyPress("9"); }),
                new KeyMapping("0", KeyboardKeys.Zero, () => { DoKeyPress("0"); }),
                new KeyMapping("backspace", KeyboardKeys.Backspace, () => { DoKeyPress("delete"); }),
                new KeyMapping("enter", KeyboardKeys.Enter, () => { DoKeyPress("confirm"); }),
            };
        }

        _PageViewModel.TickingDateTimeService.RegisterPage(this);
        InitializeControls();

        Loaded += CanteenPage_Loaded;

        // FooterMenuModel is only assigned when this queued work runs, so any code that reaches
        // through FooterMenuModel depends on it having run first. Only the footer view is added to
        // PageContent; the header is kept as a model.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            var footermenu = new FooterMenu()
                .SetVisible(false);

            var header = new HeaderControl()
                .SetUsageControl(_PageViewModel.CurrentUserControl)
                .SetVisible(true);

            _PageViewModel.FooterMenuModel = footermenu.GetModel() as FooterMenu.PageModel;
            _PageViewModel.HeaderControlModel = header.GetModel();

            this.PageContent.Children.Add((VisualElement)_PageViewModel.FooterMenuModel.ChildView);
        });
    }

    public int MemberID { get => _memberID; set => _memberID = value; }

    private void CanteenPage_Loaded(object? sender, EventArgs e)
    {
        _PageViewModel.Clear();
        _PageViewModel.RegisterMemberCtrlIsVisible = true;
        _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.member_login;

        // Uses the MemberID property, which callers can set before the page loads.
        LoginMember(MemberID);
    }

    /// <summary>
    /// Logs the given member in, or asks for a member ID when none is given
    /// </summary>
    public async void LoginMember(int MemberID)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // With a known ID, the member-ID button is pressed and awaited to completion before
            // the PIN button receives a fixed value. Without an ID, the numpad prompt is set and
            // the Next button is pressed.
            if (MemberID != 0)
            {
                await _PageViewModel.FooterMenuModel.Button_MemberID.WaitForCompletionAsync(
                () => {
                    return _PageViewModel.FooterMenuModel.Button_MemberID.ButtonPressed(MemberID);
                });

                await _PageViewModel.FooterMenuModel.Button_PIN.WaitForCompletionAsync(
                () => {
                    return _PageViewModel.FooterMenuModel.Button_PIN.ButtonPressed("7777");
                });
            }
            else
            {
                _PageViewModel.NumpadHeaderMessage = Texts.LocalizedResource.GetString("Page.Canteen.message.login.enter_memberid");
                await _PageViewModel.FooterMenuModel.Button_Next.ButtonPressed();
            }
        });
    }

    public async Task MoveToMenuPosition(EnumCanteenMenuItems menuItem)
    {
        var _menuItem = menuItem;

        switch (_menuItem)
        {
            case EnumCanteenMenuItems.member_overview:
            {
                await MemberOverviewCtrl.Activate();
                break;
            }
            case EnumCanteenMenuItems.canteen_sales:
            {
                CanteenSalesCtrl.Activate();
                break;
            }
            case EnumCanteenMenuItems.register_member:
            {
                await RegisterMemberCtrl.Activate();
                break;
            }
            case EnumCanteenMenuItems.member_login:
            {
                LoginMemberCtrl.Activate();
                break;
            }
            case EnumCanteenMenuItems._menu_:
            {
                CanteenMainMenuCtrl.Activate();
                break;
            }
            case EnumCanteenMenuItems.submit:
            {
                // Submit is not a control of its own. It records checkout as the current control
                // and recurses, and checkout matches no case here, so only the auto-cancel check
                // below runs for it.
                _PageViewModel.CurrentUserControl = EnumCanteenMenuItems.checkout;
                await MoveToMenuPosition(_PageViewModel.CurrentUserControl);
                break;
            }
            case EnumCanteenMenuItems.topup:
            {
                TopUpBalanceCtrl.Activate();
                break;
            }
            default:
                break;
        }

        // The test reads ActiveMenuItem, not the menuItem argument. Auto-cancel therefore applies
        // only when the active item is outside login, sales, overview, main menu and top-up, such
        // as submit or register_member.
        if (_PageViewModel.AutoCancelMemberIsEnabled == true &&
            _PageViewModel.ActiveMenuItem != EnumCanteenMenuItems.member_login && 
            _PageViewModel.ActiveMenuItem != EnumCanteenMenuItems.canteen_sales &&
            _PageViewModel.ActiveMenuItem != EnumCanteenMenuItems.member_overview &&
            _PageViewModel.ActiveMenuItem != EnumCanteenMenuItems._menu_ &&
            _PageViewModel.ActiveMenuItem != EnumCanteenMenuItems.topup)
        {
            // The wait is 8 seconds, or 8 + 50 = 58 seconds when MemberData.Lid_nr is non-zero.
            // After the wait the page falls back to member login, whatever the user did in the
            // meantime.
            await Task.Delay(
                TimeSpan.FromSeconds(
                    8.0 + (_PageViewModel.MemberData.Lid_nr != 0 ? 50.0 : 0.0)
                )
            );
            _PageViewModel.Clear();
            _PageViewModel.RegisterMemberCtrlIsVisible = true;
            _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.member_login;
            // Queued on the main thread so that the login control is activated on the UI thread.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await MoveToMenuPosition(_PageViewModel.ActiveMenuItem);
            });
        }
    }

    public async Task MoveToHideMenuPosition(EnumCanteenMenuItems menuItem)
    {
        // The hide happens only after MoveToMenuPosition returns, which can include the
        // auto-cancel delay of up to 58 seconds.
        await MoveToMenuPosition(menuItem);
        _PageViewModel.RegisterMemberCtrlIsVisible = false;
    }

    /// <summary>
    /// Clears all controls and returns to the member login
    /// </summary>
    public async Task ResetPage()
    {
        // Every sub-control is cleared before the view model, so the login screen starts with no
        // state left over from the previous member.
        RegisterMemberCtrl.ClearForUse();
        CanteenSalesCtrl.Clear();
        CheckoutCtrl.Clear();
        await MemberOverviewCtrl.Clear();
        await StatusMessageCtrl.Clear();
        await TopUpBalanceCtrl.Clear();

        _PageViewModel.Clear();
        await MoveToMenuPosition(EnumCanteenMenuItems.member_login);

        MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.NumpadHeaderMessage = Texts.LocalizedResource.GetString("Page.Canteen.message.login.enter_memberid");
        });
        // Sets the view model's IsVisible back to true after the reset.
        InitializeControls();
    }

    /// <summary>
    /// Moves on to the checkout of the current order
    /// </summary>
    private async void SubmitOrder()
    {
        // Marks submit as active, so MoveToMenuPosition turns it into checkout and the auto-cancel
        // check applies.
        _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.submit;
        await MoveToMenuPosition(_PageViewModel.ActiveMenuItem);
    }

    /// <summary>
    /// Hides the status message and returns to the active menu item
    /// </summary>
    private async void CloseStatusMessage()
    {
        _PageViewModel.GridStatusMessageIsVisible = false;
        await MoveToMenuPosition(_PageViewModel.ActiveMenuItem);
    }

    private void ScanService_QrCodeScanned(object? sender, (string stringValue, NumericDataScannerService.ScanType type) e)
    {
        // Other scan types are ignored. A QR scan is treated like typing the member ID and then
        // entering the fixed PIN, both on the main thread.
        if (e.type == NumericDataScannerService.ScanType.QRCode)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await this._PageViewModel.FooterMenuModel.Button_MemberID.ButtonPressed(e.stringValue);
                await this._PageViewModel.FooterMenuModel.Button_PIN.ButtonPressed("7777");
            });
        }
    }

    /// <summary>
    /// Initialization of the controls 
    /// </summary>
    public void InitializeControls()
    {
        _PageViewModel.IsVisible = true;
    }

    /// <summary>
    /// Method to process key presses of the numpad 
    /// </summary>
    /// <param name="key">The pressed characters of the numpad</param>
    public void DoKeyPress(string key)
    {
        // Commands are matched case-insensitively. Because digits have no case, the original key
        // is still used when it is appended.
        var controlcommand = key.ToLower();
        switch (controlcommand)
        {
            case "confirm":
            {
                // The button task is discarded, so key handling does not wait for navigation and
                // any exception it raises is not observed here.
                _ = _PageViewModel.FooterMenuModel.Button_Next.ButtonPressed();
                break;
            }
            case "cancel":
            {
                _ = _PageViewModel.FooterMenuModel.Button_Cancel.ButtonPressed();
                break;
            }
            case "delete":
            {
                _PageViewModel.NumpadInput_Pop();
                break;
            }
        }

        // Any key made only of digits, for example "7", is appended to the numpad input. An empty
        // string also passes this test, since All returns true on an empty sequence.
        if (controlcommand.All(char.IsDigit))
        {
            _PageViewModel.NumpadInput_Add(key);
        }
    }

    // Implemented to retrieve button action when pressed
    public void ButtonPressed(object sender, TappedEventArgs e)
    {
        // Only taps from a Button with a parameter are handled. The cast requires that parameter
        // to be a string, such as a digit, "confirm", "cancel" or "delete".
        if (sender is Button && e.Parameter != null)
        {
            DoKeyPress((string)e.Parameter);
        }
    }
}
