/*
 * Switches the canteen page between its work areas when a menu item is chosen. MoveToMenuPosition
 * first hides the panels, then shows the ones the chosen item needs, records that item as the view
 * model's active menu item and focuses or activates the control in front. Items guarded by
 * IsValideMenuLocation return early when the check fails, leaving those panels hidden. Some items
 * push a separate page on the navigation stack instead, and unhandled items are only logged.
 */
using PrinoVex.Canteen.Models;
using PrinoVex.Interfaces;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Canteen;

public partial class CanteenPage : ContentPage, IContentPageBusyIndicator, IDisposable
{
    private async Task MoveToMenuPosition(EnumCanteenMenuItems menuItem)
    {
        // Each call starts from this hidden state, so only the panels set true below end up
        // visible; the login panel is the one area not reset here.
        this._PageViewModel.RegisterMemberCtrlIsVisible = false;
        this._PageViewModel.MemberOverviewCtrlIsVisible = false;
        this.CheckOutCtrlIsVisible(false);
        this._PageViewModel.TopUpBalanceCtrlIsVisible = false;
        this._PageViewModel.CanteenSalesCtrlIsVisible = false;
        this._PageViewModel.GridManualEntryIsVisible = false;
        this._PageViewModel.CIMCtrlIsVisible = false;

        switch (menuItem)
        {
            case EnumCanteenMenuItems.member_login:
                // Because the login panel is not hidden above, choosing login while it already
                // shows leaves it and the menu untouched.
                if (this._PageViewModel.LoginCtrlIsVisible == true)
                {
                    //Do nothing
                }
                else
                {
                    this._PageViewModel.LoginCtrlIsVisible = true;
                    this._PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.member_login;
                    // The menu call runs on the main thread and the method then awaits two 40 ms
                    // delays, so the caller resumes about 80 ms later.
                    await MainThread.InvokeOnMainThreadAsync
                    (
                        async () =>
                        {
                            this.MenuCtrl.MemberLogin();
                            await Task.Delay(40).ConfigureAwait(true);
                            await Task.Delay(40).ConfigureAwait(true);
                        }
                    );
                }
                break;

            case EnumCanteenMenuItems.register_new_member:
                // Repeats the resets from the top and additionally hides the login panel, which no
                // other item hides.
                this._PageViewModel.LoginCtrlIsVisible = false;
                this._PageViewModel.MemberOverviewCtrlIsVisible = false;
                this.CheckOutCtrlIsVisible(false);
                this._PageViewModel.TopUpBalanceCtrlIsVisible = false;
                this._PageViewModel.CanteenSalesCtrlIsVisible = false;
                this._PageViewModel.CIMCtrlIsVisible = false;
                this._PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.register_new_member;

                this._PageViewModel.RegisterMemberCtrlIsVisible = true;
                await MainThread.InvokeOnMainThreadAsync
                (
                    async () =>
                    {
                        this.RegisterMemberCtrl.SetFocus();
                        await Task.Delay(40).ConfigureAwait(true);
                    }
                );
                break;

            case EnumCanteenMenuItems.top_up_balance:
                this._PageViewModel.CIMCtrlIsVisible = false;
                // On a failed check the method returns before ActiveMenuItem is updated, so the
                // previously recorded item remains while the panels stay hidden.
                if (this.IsValideMenuLocation(menuItem) == false) { return; }
                this._PageViewModel.MemberOverviewCtrlIsVisible = true;
                this._PageViewModel.TopUpBalanceCtrlIsVisible = true;
                this._PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.top_up_balance;
                this.TopUpBalanceCtrl.Focus();
                break;

            case EnumCanteenMenuItems.canteen_sales:
                if (this.IsValideMenuLocation(menuItem) == false) { return; }
                this._PageViewModel.MemberOverviewCtrlIsVisible = true;
                this._PageViewModel.CanteenSalesCtrlIsVisible = true;
                this._PageViewModel.GridManualEntryIsVisible = true;
                this.CanteenSalesCtrl.Activate();
                this._PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.canteen_sales;
                break;

            case EnumCanteenMenuItems.inventory_management:
                if (IsValideMenuLocation(EnumCanteenMenuItems.inventory_management) == false) { return; }
                this._PageViewModel.MemberOverviewCtrlIsVisible = true;
                this._PageViewModel.CIMCtrlIsVisible = true;
                this._PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.inventory_management;
                break;

            // The member page is pushed without changing ActiveMenuItem or the menu control.
            case EnumCanteenMenuItems.member_details:
                await this.Navigation.PushAsync(new Views.MemberPage());
                break;

            case EnumCanteenMenuItems.sales_overview:
                await this.Navigation.PushAsync(new SalesOverviewPage());
                // PushAsync completes once the page is shown, so the reset to member login happens
                // right after opening the page, not when it is closed.
                this._PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.member_login;
                this.MenuCtrl.MemberLogin();
                break;

            case EnumCanteenMenuItems.cash_management:
                await this.Navigation.PushAsync(new CashManagementPage());
                this._PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.member_login;
                this.MenuCtrl.MemberLogin();
                break;

            case EnumCanteenMenuItems.administrator_functions:
                if (this.IsValideMenuLocation(menuItem) == false) { return; }
                // Needs at least one of the two roles; a member with neither flag set gets no
                // settings page.
                if (this._PageViewModel.MemberData.SystemAdministrator == false &&
                    this._PageViewModel.MemberData.CanteenManager == false) { return; }
                await this.Navigation.PushAsync(new Settings.SettingsPage());
                break;

            case EnumCanteenMenuItems.present_members:
                // Only records the active item; no panel is made visible for this choice.
                if (this.IsValideMenuLocation(menuItem) == false) { return; }
                else
                {
                    this._PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.present_members;
                }
                break;

            case EnumCanteenMenuItems.submit:
                if (IsValideMenuLocation(EnumCanteenMenuItems.submit) == false) { return; }
                // Payment options are checked before the checkout control is made visible.
                this.CheckoutCtrl.CheckPaymentOptions();
                this._PageViewModel.MemberOverviewCtrlIsVisible = true;
                this.CheckOutCtrlIsVisible(true);
                this._PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.submit;
                break;

            default:
                // The level check skips the log call entirely when Information logging is
                // disabled.
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("Menu item not implemented: {menu_item}", menuItem);
                }
                break;
        }
    }
}
