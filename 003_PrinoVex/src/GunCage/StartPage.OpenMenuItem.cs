/*
 * Turns a training menu selection on the start page into the matching view. It first checks
 * whether the action should be aborted. It then records the nine control visibility flags, hides
 * all of them, and either shows the controls for the chosen item or pushes a separate page onto
 * the navigation stack. Items that work on a member fall back to member login when the location
 * check fails. Exceptions are logged and not rethrown, so awaiting callers never see a fault from
 * this method.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using PrinoVex.GunCage.Models;
using PrinoVex.Interfaces;
using PrinoVex.Models;

namespace PrinoVex.GunCage;

public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator {

    private async Task OpenMenuItemAsync(EnumTrainingMenuItems menuItem) {
        try {
            // When AbortAction returns true, the method returns before any flag changes, so the
            // current view stays exactly as it was.
            if (await AbortAction()) {
                return;
            }

            var controlsVisible = new GunCageControlsVisibleModel() {
                RegisterMemberCtrlIsVisible = _PageViewModel.RegisterMemberCtrlIsVisible,
                MemberOverviewCtrlIsVisible = _PageViewModel.MemberOverviewCtrlIsVisible,
                WeaponsHandoutCtrlIsVisible = _PageViewModel.WeaponsHandoutCtrlIsVisible,
                MunitionHandoutCtrlIsVisible = _PageViewModel.MunitionHandoutCtrlIsVisible,
                TargetsHandoutCtrlIsVisible = _PageViewModel.TargetsHandoutCtrlIsVisible,
                CheckoutCtrlIsVisible = _PageViewModel.CheckoutCtrlIsVisible,
                WeaponHandInCtrlIsVisible = _PageViewModel.WeaponHandInCtrlIsVisible,
                TopUpBalanceCtrlIsVisible = _PageViewModel.TopUpBalanceCtrlIsVisible,
                SalesReceiptCtrlIsVisible = _PageViewModel.SalesReceiptCtrlIsVisible
            };

            // Clearing every flag first lets each case switch on only the controls it needs. A
            // case that shows none, such as default or a failed location check, leaves the control
            // area empty.
            _PageViewModel.RegisterMemberCtrlIsVisible = false;
            _PageViewModel.MemberOverviewCtrlIsVisible = false;
            _PageViewModel.WeaponsHandoutCtrlIsVisible = false;
            _PageViewModel.MunitionHandoutCtrlIsVisible = false;
            _PageViewModel.TargetsHandoutCtrlIsVisible = false;
            _PageViewModel.CheckoutCtrlIsVisible = false;
            _PageViewModel.WeaponHandInCtrlIsVisible = false;
            _PageViewModel.TopUpBalanceCtrlIsVisible = false;
            _PageViewModel.SalesReceiptCtrlIsVisible = false;

            switch (menuItem) {
                case EnumTrainingMenuItems.member_login:
                    // The accordion is collapsed only if it is open, because ToggleAccordion flips
                    // its state rather than closing it.
                    if (_PageViewModel.AccordionIsVisible) {
                        ToggleAccordion();
                    }
                    // The quick checkout is awaited before the register control becomes visible,
                    // so the login view appears only after the checkout call has finished.
                    await CheckoutCtrl.QuickCheckout();
                    _PageViewModel.RegisterMemberCtrlIsVisible = true;
                    _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.member_login;
                    // Hands StartMemberLogin to the main thread, where UI work has to run.
                    MainThread.BeginInvokeOnMainThread(StartMemberLogin);
                    break;

                case EnumTrainingMenuItems.sales_overview:
                    var salesOverviewPage = new SalesOverviewPage();
                    await Navigation.PushAsync(salesOverviewPage);
                    // Next is subscribed only after PushAsync has completed. ActiveMenuItem
                    // changes only once the page is on the stack, so a failed push leaves it
                    // unchanged.
                    salesOverviewPage.Next += SalesOverviewPage_OnNext;
                    _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.sales_overview;
                    break;

                case EnumTrainingMenuItems.cash_management:
                    var cashManagementPage = new CashManagementPage();
                    await Navigation.PushAsync(cashManagementPage);
                    cashManagementPage.Next += CashManagementPage_OnNext;
                    _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.cash_management;
                    break;

                case EnumTrainingMenuItems.ammo_management:
                    // This case neither subscribes to an event nor sets ActiveMenuItem, so the
                    // previous active item is kept while this page is shown.
                    var ammunitionStockManagementPage = new AmmunitionStockManagementPage();
                    await Navigation.PushAsync(ammunitionStockManagementPage);
                    break;

                case EnumTrainingMenuItems.handout_targets:
                    if (_PageViewModel.AccordionIsVisible) {
                        ToggleAccordion();
                    }

                    // Only when the location check passes are the receipt, member overview and
                    // targets controls shown. Otherwise all controls stay hidden and the member
                    // login is started.
                    if (IsValideMenuLocation(EnumTrainingMenuItems.handout_targets)) {
                        _PageViewModel.SalesReceiptCtrlIsVisible = true;
                        _PageViewModel.MemberOverviewCtrlIsVisible = true;
                        _PageViewModel.TargetsHandoutCtrlIsVisible = true;
                        _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.handout_targets;
                    } else {
                        MenuCtrl.MemberLogin();
                    }
                    break;

                case EnumTrainingMenuItems.handout_munition:
                    if (_PageViewModel.AccordionIsVisible) {
                        ToggleAccordion();
                    }

                    if (IsValideMenuLocation(EnumTrainingMenuItems.handout_munition)) {
                        _PageViewModel.SalesReceiptCtrlIsVisible = true;
                        _PageViewModel.MemberOverviewCtrlIsVisible = true;
                        _PageViewModel.MunitionHandoutCtrlIsVisible = true;
                        // The barcode field is focused right after the control is made visible, so
                        // scanning can begin at once.
                        MunitionHandoutCtrl.FocusBarcode(250);
                        _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.handout_munition;
                    } else {
                        MenuCtrl.MemberLogin();
                    }
                    break;

                case EnumTrainingMenuItems.top_up_balance:
                    if (_PageViewModel.AccordionIsVisible) {
                        ToggleAccordion();
                    }

                    if (IsValideMenuLocation(EnumTrainingMenuItems.top_up_balance)) {
                        _PageViewModel.SalesReceiptCtrlIsVisible = true;
                        _PageViewModel.MemberOverviewCtrlIsVisible = true;
                        _PageViewModel.TopUpBalanceCtrlIsVisible = true;
                        _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.top_up_balance;
                        // SetFocus comes after the visibility flag is set, so focus goes to a
                        // control that is already shown.
                        TopUpBalanceCtrl.SetFocus();
                    } else {
                        MenuCtrl.MemberLogin();
                    }
                    break;

                default:
                    // Unhandled menu items are only logged, and all controls stay hidden from the
                    // clearing step above.
                    _Log.LogInformation("Menu item not implemented: {menu_item}", menuItem);
                    break;
            }
        } catch (Exception ex) {
            // The exception is logged together with its message, and the menu action ends without
            // rethrowing.
            _Log.LogError(ex, "{Message}", ex.Message);
        }
    }
}
