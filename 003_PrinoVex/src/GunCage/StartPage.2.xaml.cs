/*
 * Runs a start page that works as a one-screen menu host. Each time the page appears it sets its
 * titles and calls RefreshData. RefreshData hides every function control, then shows only the one
 * that matches the view model's ActiveMenuItem and asks that control to reload its data. The page
 * reads its state from a StartPageViewModel held in BindingContext and writes status text, colour
 * and flags back into it. After each refresh a popup-hide trigger is re-armed, and a separate
 * helper opens or closes the menu accordion.
 */
using Common.Logging;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.GunCage;

public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
{
    /// <summary>
    /// Shows one function panel for the current menu item. Hiding all panels first means that
    /// switching from, for example, MunitionHandOut to Checkout leaves no old panel visible. Each
    /// case then turns on only what it needs.
    /// </summary>
    private async Task RefreshData()
    {
        try
        {
            // All eleven controls are hidden before the switch, so a menu item with no case of its
            // own ends with none of them shown.
            this.WeaponsHandOutControl.IsVisible = false;
            this.WeaponsHandInControl.IsVisible = false;
            this.MunitionHandOutControl.IsVisible = false;
            this.TargetsHandOutControl.IsVisible= false;
            this.TopUpBalanceControl.IsVisible = false;
            this.SalesReceiptDatePicker.IsVisible = false;
            this.RedeemVoucherControl.IsVisible = false;
            this.CheckoutControl.IsVisible = false;
            this.ShoppingBasketPopup.IsVisible = false;
            this.MemberOverviewControl.IsVisible = false;
            this.RegisterMemberControl.IsVisible = false;

            // The cast gives null when BindingContext is not a StartPageViewModel. The exception
            // thrown on sc.ActiveMenuItem is caught below and only logged, and every panel stays
            // hidden.
            var sc = this.BindingContext as StartPageViewModel;
            switch (sc.ActiveMenuItem)
            {
                // Each hand-out, hand-in, top-up and redeem case shows the member registration
                // control beside its panel. It also clears the status line to empty white text so
                // a message from the previous screen does not stay.
                case EnumTrainingMenuItems.WeaponsHandOut:
                    this.RegisterMemberControl.IsVisible = true;
                    this.GridStatusMessage.IsVisible = true;
                    sc.StatusMessage = $"";
                    sc.StatusMessageColor = Colors.White;
                    this.WeaponsHandOutControl.IsVisible = true;
                    this.WeaponsHandOutControl.ReloadData();
                    break;

                case EnumTrainingMenuItems.WeaponHandIn:
                    this.RegisterMemberControl.IsVisible = true;
                    this.GridStatusMessage.IsVisible = true;
                    sc.StatusMessage = $"";
                    sc.StatusMessageColor = Colors.White;
                    this.WeaponsHandInControl.IsVisible = true;
                    this.WeaponsHandInControl.ReloadData();
                    break;

                case EnumTrainingMenuItems.MunitionHandOut:
                    this.RegisterMemberControl.IsVisible = true;
                    this.GridStatusMessage.IsVisible = true;
                    sc.StatusMessage = $"";
                    sc.StatusMessageColor = Colors.White;
                    this.MunitionHandOutControl.IsVisible = true;
                    this.MunitionHandOutControl.ReloadData();
                    break;

                case EnumTrainingMenuItems.TargetsHandOut:
                    this.RegisterMemberControl.IsVisible = true;
                    this.GridStatusMessage.IsVisible = true;
                    sc.StatusMessage = $"";
                    sc.StatusMessageColor = Colors.White;
                    this.TargetsHandOutControl.IsVisible = true;
                    this.TargetsHandOutControl.ReloadData();
                    break;

                case EnumTrainingMenuItems.TopUpBalance:
                    this.RegisterMemberControl.IsVisible = true;
                    this.GridStatusMessage.IsVisible = true;
                    sc.StatusMessage = $"";
                    sc.StatusMessageColor = Colors.White;
                    this.TopUpBalanceControl.IsVisible = true;
                    this.TopUpBalanceControl.ReloadData();
                    break;

                // Sales receipts use a date picker instead of the member controls. The status grid
                // is hidden and the picker's label is reset to its prompt text before reloading.
                case EnumTrainingMenuItems.SalesReceipt:
                    this.GridStatusMessage.IsVisible = false;
                    sc.SalesDateText = "Kies een bakbon...";
                    this.SalesReceiptDatePicker.IsVisible = true;
                    this.SalesReceiptDatePicker.ReloadData();
                    break;

                // Member overview and checkout leave GridStatusMessage and the status text as the
                // previous refresh set them.
                case EnumTrainingMenuItems.MemberOverview:
                    this.MemberOverviewControl.IsVisible = true;
                    this.MemberOverviewControl.ReloadData();
                    break;

                case EnumTrainingMenuItems.RedeemTrainingCredits:
                    this.RegisterMemberControl.IsVisible = true;
                    this.GridStatusMessage.IsVisible = true;
                    sc.StatusMessage = $"";
                    sc.StatusMessageColor = Colors.White;
                    this.RedeemVoucherControl.IsVisible = true;
                    this.RedeemVoucherControl.ReloadData();
                    break;

                case EnumTrainingMenuItems.Checkout:
                    this.CheckoutControl.IsVisible = true;
                    this.CheckoutControl.ReloadData();
                    break;

                // This item shows no page control and reloads nothing. It only raises a flag on
                // the view model.
                case EnumTrainingMenuItems.SytarexCard:
                    sc.SytarexCardCtrlShow = true;
                    break;
            }
        }
        catch (Exception ex)
        {
            // Errors are logged under this page's type and not rethrown, so OnAppearing carries on
            // normally.
            var logger = LogManager.GetLogger(this.GetType());
            logger.Error(ex);
        }

        // This sits outside the try, so the popup-hide trigger is re-armed with a 3000 delay even
        // when the refresh failed.
        this._TriggerPopupHide.SetDelay(3000);
    }   

    /// <summary>
    /// This is async void because it overrides a lifecycle method. The base call runs first, and
    /// both titles are set before RefreshData is awaited.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        this.Title = "[BRIVEVIO] BasisAdministratie";
        this.ContentPageTitleView.Title = "Schietbaan";

        await RefreshData();
    }

    /// <summary>
    /// Inverts IsExpanded, so the accordion alternates between collapsed and expanded on each call.
    /// </summary>
    private void ToggleAccordion()
    {
        this.MenuAccordion.IsExpanded = !this.MenuAccordion.IsExpanded;
    }
}
