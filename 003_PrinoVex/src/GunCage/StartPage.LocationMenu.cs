/*
 * Handles a click on a training menu item for the start page. It saves the page view model's
 * visibility flags, and if the weapon handout is not completed it writes them back and stops.
 * Otherwise it clears the view model and either toggles the accordion, shows the controls for the
 * chosen section, or pushes a separate page onto the navigation stack. Sections that fail the menu
 * location check send the user to member login instead. Pushed pages get handlers for their Next
 * or OnClose events so the start page can react when they finish.
 */
using Microsoft.Extensions.Logging;
using PrinoVex.SYTAREX;
using PrinoVex.Models;
using PrinoVex.GunCage.Models;

namespace PrinoVex.GunCage;

public partial class StartPage
{
    #region Private functions
    /// <summary>
    /// Shows the part of the page that belongs to the clicked menu item.
    /// </summary>
    /// <param name="menuItem">The clicked menu item.</param>
    private async Task Location_OnMenuItemClicked(EnumTrainingMenuItems menuItem)
    {
        // Snapshot of the current visibility flags, taken before anything changes so that it can
        // be written back if the click is refused.
        var bControlsVisible = new GunCageControlsVisibleModel(_PageViewModel);

        if (!await IsWeaponHandoutCompleted())
        {
            // Writes the saved flags back onto the view model, so the visible controls stay as
            // they were before the click.
            bControlsVisible.CopyTo(_PageViewModel);
            return;
        }
        // Reached only after the handout check passes; the visibility flags each case sets below
        // are applied after this clear.
        await _PageViewModel.Clear(false);

        switch (menuItem)
        {
            // The accordion case only toggles and returns, so ActiveMenuItem keeps its previous
            // value.
            case EnumTrainingMenuItems.accordion:
                ToggleAccordion();
                return;
            case EnumTrainingMenuItems.handout_weapon:
                // The accordion is closed before the location check, so it is also closed when the
                // check fails and login is shown.
                if (_PageViewModel.AccordionIsVisible)
                    ToggleAccordion();

                if (!IsValideMenuLocation(EnumTrainingMenuItems.handout_weapon))
                {
                    MenuCtrl.MemberLogin();
                    return;
                }
                // The receipt, member overview and handout controls are shown together for this
                // section.
                _PageViewModel.SalesReceiptCtrlIsVisible = true;
                _PageViewModel.MemberOverviewCtrlIsVisible = true;
                _PageViewModel.WeaponsHandoutCtrlIsVisible = true;
                WeaponsHandoutCtrl.FocusBarcode(250);
                _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.handout_weapon;
                break;
            case EnumTrainingMenuItems.handout_targets:
                if (_PageViewModel.AccordionIsVisible)
                    ToggleAccordion();

                if (!IsValideMenuLocation(EnumTrainingMenuItems.handout_targets))
                {
                    MenuCtrl.MemberLogin();
                    if (_PageViewModel.AccordionIsVisible)
                        ToggleAccordion();
                    return;
                }
                break;
            case EnumTrainingMenuItems.submit:
                // Unlike the other sections, the accordion is closed only after the location
                // check, in both the failing and the passing path.
                if (!IsValideMenuLocation(EnumTrainingMenuItems.submit))
                {
                    MenuCtrl.MemberLogin();
                    if (_PageViewModel.AccordionIsVisible)
                        ToggleAccordion();
                    return;
                }
                _PageViewModel.MemberOverviewCtrlIsVisible = true;
                _PageViewModel.CheckoutCtrlIsVisible = true;
                _PageViewModel.QuickLinkCheckoutCtrlIsVisible = false;
                _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.submit;

                // When the accordion is open, toggling it closes it; the flags set above stay in
                // place either way.
                if (_PageViewModel.AccordionIsVisible)
                {
                    ToggleAccordion();
                    return;
                }
                break;
            case EnumTrainingMenuItems.handin_weapon:
                if (_PageViewModel.AccordionIsVisible)
                    ToggleAccordion();

                if (!IsValideMenuLocation(EnumTrainingMenuItems.handin_weapon))
                {
                    MenuCtrl.MemberLogin();
                    return;
                }
                // The barcode field is focused before the hand-in control is made visible.
                WeaponHandInCtrl.FocusBarcode();
                _PageViewModel.MemberOverviewCtrlIsVisible = true;
                _PageViewModel.WeaponHandInCtrlIsVisible = true;
                _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.submit;
                break;
            case EnumTrainingMenuItems.sales_overview:
                await Navigation.PushAsync(new SalesOverviewPage());
                break;
            case EnumTrainingMenuItems.cash_management:
                // Kept in a local so its Next event can be subscribed after the push.
                var bCashManagementPage = new CashManagementPage();
                await Navigation.PushAsync(bCashManagementPage);
                bCashManagementPage.Next += LocationCashManagementPage_OnNext;
                _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.cash_management;
                break;
            case EnumTrainingMenuItems.ammo_management:
                var bAmmunitionStockManagementPage = new AmmunitionStockManagementPage();
                await Navigation.PushAsync(bAmmunitionStockManagementPage);
                bAmmunitionStockManagementPage.Next += AmmunitionStockManagementPage_OnNext;
                _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.ammo_management;
                break;
            case EnumTrainingMenuItems.sytarex_scores:
                // When AbortAction returns true the score page is not opened and the member is
                // asked to log in.
                if (await AbortAction())
                {
                    // Same fallback as a failed location check: show member login and close the
                    // accordion if it is open.
                    MenuCtrl.MemberLogin();
                    if (_PageViewModel.AccordionIsVisible)
                        ToggleAccordion();
                    return;
                }
                var bSytarexScoresPage = new SytarexScoresPage();
                // OnClose is subscribed before the page is pushed, so the handler is attached
                // before the page is shown.
                bSytarexScoresPage.OnClose += SytarexScoresPage_OnClose;
                await Navigation.PushAsync(bSytarexScoresPage);
                _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.sytarex_scores;
                break;
            default:
                // The level check skips building the log entry when Information logging is
                // disabled.
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Menu item {MenuItem} is not handled.", menuItem);
                break;
        }
    }
    #endregion
}
