/*
 * Handles the taps on the canteen checkout panel: leaving checkout, refunding through the PIN
 * control, creating an iDEAL link, booking a management or restaurant-staff charge, and confirming
 * a received payment. Several handlers look up the member through the first receipt item's
 * MemberRowGuid and load that member from the database. SetSelectedPaymentButtons is the shared
 * switch that decides which payment buttons show as selected. ButtonPaymentProcessed_Clicked picks
 * its path from state set by other handlers: the Clicked flag of ButtonPaymentManagement and
 * whether ButtonCreateStandingOrder is still enabled. Completed payments end with a forced order
 * check, and the restaurant path also clears the basket and resets the product pages.
 */
using System;
using System.Linq;
using Microsoft.Maui.Graphics;
using Plugin.Maui.Audio;
using Syncfusion.Maui.PdfViewer;
using Camera.MAUI;
using PrinoVex.Controls;
using PrinoVex.ControlsMobile;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PaymentProcessor;
using PrinoVex.PaymentProcessor.Models;
using static System.Net.WebRequestMethods;


namespace PrinoVex.Canteen.Controls
{
    public partial class CheckoutControl : ContentView
    {
        /// <summary>
        /// Stops the automatic payment sequence before hiding the checkout page, so the sequence
        /// does not keep running once checkout is closed.
        /// </summary>
        private async void ButtonExitCheckout_Clicked(object sender, TappedEventArgs e)
        {
            autoPaySequence.Stop();

            CanteenMainPageVisible.Instance.ShowCheckoutPage(false, null);
        }

        private void ButtonRefund_OnClicked(object sender, EventArgs e)
        {
            // Shows the busy indicator and stops auto pay before the refund starts, so the
            // sequence cannot start a payment while the refund runs.
            BusyIndicatorTitle = "Referbetaling verwerken...";
            BusyIndicatorRunning = true;

            autoPaySequence.Stop();

            // The refund flag and the payment key of the current capture must be set through
            // Prepare before Make runs the PIN transaction.
            RefundPinPaymentControl.Refund = true;
            RefundPinPaymentControl.Prepare(CanteenDataCapture.PaymentKey);

            RefundPinPaymentControl.Make();
        }

        #region Payment Buttons

        private async void ButtonPaymentCreateIDeal_Clicked(object sender, TappedEventArgs e)
        {
            // Marks iDEAL as the selected payment type before the link request, so the buttons
            // already show the choice while the request is in progress.
            SetSelectedPaymentButtons(true, EnumPaymentType.ideal);

            // An empty receipt list falls back to a new ReceiptItem, so the member lookup then
            // runs with that item's default MemberRowGuid.
            ReceiptItem? current = ReceiptItemList.FirstOrDefault() ?? new ReceiptItem();
            ShooterDataModel? selectedMemberData = await App.Engine.Database.GetMemberDataByMemberGuid(current.MemberRowGuid);

            MemberData member = await MemberData.Convert(selectedMemberData);

            // The basket total becomes the link amount, and the member's Lid_nr goes into the
            // payment description.
            MollieIDealResponse link = await _mollieIDeal.CreateIDealLink(Convert.ToDecimal(CanteenShoppingBasket.TotalPrice),
                string.Concat("Betaling van: ", member.Lid_nr.ToString(), " - Kantine"), "https://club.example/");

            // The property pattern matches only a non-null response whose iDealLinkValid is true.
            // A null response goes to the else branch.
            if (link is { iDealLinkValid: true })
            {
                Mollie_iDealBarcode = link.iDealLink;
                
                PaymentStatusCtrl.ReceiptItemList = ReceiptItemList;

                // Once the link is shown, status updates from the provider arrive in
                // MollieIDeal_OnPaymentStatus, which can use the receipt items handed to
                // PaymentStatusCtrl above.
                _mollieIDeal.OnPaymentStatus += MollieIDeal_OnPaymentStatus;
            }
            else
            {
                // There is no internet connection.
                await AlertMessageCtrl.WaitForResponse("Geen verbinding...", Colors.Red, CancellationToken.None, true);

                // Clears the selection so that no payment button stays marked after the link
                // request fails.
                SetSelectedPaymentButtons(false, EnumPaymentType.not_set);
            }
        }

        /// <summary>
        /// Mails the link as an HTML anchor to the email of the member held in App.Engine, over
        /// SMTP on port 465 with SSLAuto. A null link returns before anything is built. Exceptions
        /// from building or sending are caught here and do not reach the caller.
        /// </summary>
        private void SendMail(string? iDealLink)
        {
            if (iDealLink == null) 
                return;

            try
            {
                ShooterDataModel selectedMemberData = App.Engine.GetSelectedMemberDetails();

                var email = new EASendMail.SmtpMail("TryIt")
                {
                    From = email_data.FROM,
                    To = selectedMemberData.Email,
                    Subject = $"Betaling bedrag van: {App.CanteenInstellingen.currency_symbol}{CanteenShoppingBasket.TotalPrice}",
                    HtmlBody = $"<a href=\"{iDealLink}\" target=\"_blank\">Maak betaling</a><br>"
                };

                EASendMail.SmtpServer smtpServer = new EASendMail.SmtpServer(email_data.GMAIL_SERVER, 465)
                {
                    User = email_data.GMAIL_USER_NAME,
                    Password = email_data.GMAIL_PASSWORD,
                    ConnectType = EASendMail.SmtpConnectType.ConnectSSLAuto
                };

                EASendMail.SmtpClient smtp = new EASendMail.SmtpClient();
                smtp.SendMail(smtpServer, email);
            }
            catch (Exception e)
            {
            }
        }

        private async void ButtonPaymentManagement_Clicked(object sender, TappedEventArgs e)
        {
            // Locks data capture, shows the payment control and hides the standing-order options
            // before management is marked as selected.
            await CanteenDataCapture.EnableDisable(false);
            
            PaymentControlVisible(true);
            StandingOrderEnableDisable(false);

            SetSelectedPaymentButtons(true, EnumPaymentType.management);

            // With no basket model the handler stops after these UI changes, and the member is not
            // looked up.
            if (CanteenShoppingBasketModel == null)
                return;

            ReceiptItem current = ReceiptItemList.FirstOrDefault() ?? new ReceiptItem();
            ShooterDataModel selectedMemberData =
                await App.Engine.Database.GetMemberDataByMemberGuid(current.MemberRowGuid);

            // Stores the member as the engine's selected member, which GetSelectedMemberDetails
            // returns later in ButtonCreateStandingOrder_Clicked and SendMail.
            App.Engine.SetSelectedMemberDetails(selectedMemberData);

            ButtonPaymentManagement.IsEnabled = false;
            ButtonPaymentProcessed.IsEnabled = false;
        }

        private async void ButtonPaymentProcessed_Clicked(object sender, TappedEventArgs e)
        {
            // Silences re100 audio and stops auto pay first. With an empty receipt list the
            // handler returns before the busy indicator is shown.
            re100.StopAudio();
            autoPaySequence.Stop();
            
            try
            {
                if (ReceiptItemList.Count == 0)
                    return;
                
                BusyIndicatorTitle = "Betaling wordt verwerkt...";
                BusyIndicatorRunning = true;

                decimal totalPrice = Convert.ToDecimal(CanteenShoppingBasket.TotalPrice);

                if (ButtonPaymentManagement.Clicked)
                {
                    // Financieel maps to management_financial and any other choice maps to
                    // management_service. A null selection throws in the cast and ends in the
                    // catch block's alert.
                    EnumPaymentType enumPaymentType = (EnumPaymentManagement)PickerPaymentManagement.SelectedItem ==
                                                      EnumPaymentManagement.Financieel
                        ? EnumPaymentType.management_financial
                        : EnumPaymentType.management_service;

                    // Management bookings use a newly generated payment key, not the capture's
                    // key, and their result decides IsPaymentManagementAllowed.
                    IsPaymentManagementAllowed = await ProcessPayment(totalPrice, enumPaymentType, enumPaymentType,
                        PaymentKeyGenerator.GeneratePaymentKey());

                    return;
                }

                // The standing-order branch is chosen once ButtonCreateStandingOrder has been
                // disabled. ButtonCreateStandingOrder_Clicked disables it.
                if (!ButtonCreateStandingOrder.IsEnabled)
                    await MakeStandingOrder();
                else
                {
                    // A normal payment uses the capture's PaymentKey. On success, an iDEAL
                    // selection also marks the iDEAL order as checked, and then the receipt
                    // prints.
                    bool paid = await ProcessPayment(totalPrice, EnumPaymentType.received, EnumPaymentType.received,
                        CanteenDataCapture.PaymentKey);

                    if (paid)
                    {
                        if (ButtonPaymentIdeal.IsSelected)
                            await App.Engine.SetIDealPaymentOrderChecked(CanteenDataCapture.PaymentKey);

                        await PrintReceipt();
                    }

                    // The order check runs whether or not the payment succeeded. A false result
                    // exits before the buttons below are reset.
                    bool result = await ForceCheckForOrders();

                    if (result == false)
                        return;
                }

                ButtonExitCheckout.IsEnabled = true;

                ButtonPaymentManagement.IsEnabled = false;
                ButtonPaymentProcessed.IsEnabled = false;

                BusyIndicatorTitle = "Betaling verwerkt.";
                // After a processed payment, ButtonPaymentManagement comes back only when the last
                // management booking allowed it.
                ButtonPaymentManagement.IsEnabled = IsPaymentManagementAllowed;
                ButtonPaymentProcessed.IsEnabled = true;
                BusyIndicatorRunning = false;
            }
            catch (Exception exception)
            {
                // Logs the error and hides the busy indicator before the alert, so the alert is
                // not covered by the busy overlay.
                exception.TrackError();

                BusyIndicatorRunning = false;

                await AlertMessageCtrl.WaitForResponse("Betaling niet verwerkt !", Colors.Red);
            }
        }

        private async void ButtonPaymentMinus_Clicked(object sender, TappedEventArgs e)
        {
            

        }

        private async void ButtonCreateStandingOrder_Clicked(object sender, TappedEventArgs e)
        {
            // Disabling ButtonCreateStandingOrder is what later sends
            // ButtonPaymentProcessed_Clicked to MakeStandingOrder. The standing-order radio
            // buttons follow the member's collective-member flag, and both PIN displays are
            // disabled.
            PaymentControlVisible(true);

            if (CanteenShoppingBasketModel == null)
                return;

            ShooterDataModel selectedMemberData = App.Engine.GetSelectedMemberDetails();
            bool isCollectiveMember = selectedMemberData.Is_collectief_lid;
            EnableDisableStandingOrderRadioButton(isCollectiveMember);

            ButtonCreateStandingOrder.IsEnabled = false;

            StandingOrderEnableDisable(true);
            CanteenDataCapture.EnableDisable(false);

            weergavePIN1.IsEnabled = false;
            weergavePIN2.IsEnabled = false;

            PaymentControlVisible(false);
        }

        #endregion Payment Buttons

        //
        // PIN
        //

        private async void ButtonSamePin_OnClicked(object sender, EventArgs e)
        {


        }

        private async void ButtonDifferentPin_OnClicked(object sender, EventArgs e)
        {


        }

        //
        // RADIO BUTTONS
        //

        private async void RadioButtonAutomatischeIncasso_OnClicked(object sender, EventArgs e)
        {


        }

        //
        // STANDING ORDER 
        //

        private void RadioButtonStandingOrderWeekly_OnClicked(object sender, EventArgs e)
        {


        }

        private void RadioButtonStandingOrderMonthly_OnClicked(object sender, EventArgs e)
        {


        }

        private void RadioButtonStandingOrderQuarterly_OnClicked(object sender, EventArgs e)
        {


        }

        private void RadioButtonStandingOrderAnnual_OnClicked(object sender, EventArgs e)
        {


        }

        public async Task SetSelectedPaymentButtons(bool isEnabled, EnumPaymentType enumPaymentType)
        {
            // ButtonPaymentMinus is always passed without a state argument. The management button
            // covers all three management types, and ButtonCreateStandingOrder is always shown.
            // For example, (true, received) marks only ButtonPaymentProcessed among the typed
            // buttons, while (false, anything) unmarks them all.
            ShowPaymentButton(ButtonPaymentMinus);

            ShowPaymentButton(ButtonPaymentIdeal, isEnabled && enumPaymentType == EnumPaymentType.ideal);
            
            ShowPaymentButton(ButtonPaymentManagement, isEnabled && (enumPaymentType == EnumPaymentType.management ||  enumPaymentType == EnumPaymentType.management_financial || enumPaymentType == EnumPaymentType.management_service));

            ShowPaymentButton(ButtonPaymentProcessed, isEnabled && enumPaymentType == EnumPaymentType.received);
            
            ShowPaymentButton(btnBRIVEVIORestaurantGebruik, isEnabled && enumPaymentType == EnumPaymentType.restaurant_staff);
            
            ShowPaymentButton(ButtonCreateStandingOrder, true);

        }
        
        private async void ButtonPaymentBRIVEVIORestaurant(object? sender, TappedEventArgs e)
        {
            // Clears the selection, then charges the basket total as
            // management_financial_restaurant to the first receipt item's member, using a newly
            // generated key.
            await SetSelectedPaymentButtons(false, EnumPaymentType.not_set);
            
            ReceiptItem receigtItem = ReceiptItemList.FirstOrDefault() ?? new ReceiptItem();
            
            PaymentKeyGenerator paymentKey = new PaymentKeyGenerator();
            decimal totalPrice = Convert.ToDecimal(CanteenShoppingBasket.TotalPrice);

            ShooterDataModel? shooterDataModel = await App.Engine.Database.GetMemberDataByMemberGuid(receigtItem.MemberRowGuid);
            MemberData memberData = await MemberData.Convert(shooterDataModel);

            bool result = await MemberPaymentHandling.ProcessPayment(totalPrice, EnumPaymentType.management_financial_restaurant, memberData, paymentKey.GeneratePaymentKey());

            // A failed booking is logged and reported, and the basket is kept.
            if (!result)
            {
                App.WriteLineDebug($"Error!", true);
                await AlertMessageCtrl.WaitForResponse("Betaling niet verwerkt !", Colors.Red);
                // Restores the restaurant-staff selection so the same booking can be tried again
                // with the basket unchanged.
                await SetSelectedPaymentButtons(true, EnumPaymentType.restaurant_staff);
                return;
            }

            // After a successful booking, the product pages are hidden while the basket is cleared
            // and the menu selections are reset, and are shown again afterwards.
            await CanteenDataCapture.EnableDisable(false);
            
            await ForceCheckForOrders();
            
            CanteenProductPagesVisible.Instance.ShowCanteenProductPages(false);
            
            await Clear();
            
            CanteenProductsPages.ResetIsSelectedPerMenuItem();
            CanteenProductPagesVisible.Instance.ShowCanteenProductPages(true);
        }

        public async Task LaunchMediaSelectTemporary()
        {
            // Asks whether the PIN payment succeeded. Yes selects received, which leaves
            // ButtonPaymentProcessed enabled for confirmation. No clears all selections.
            bool answer = await AlertMessageCtrl.WaitForResponse("Vraag", $"Pinbetaling succesvol ?", Colors.Red, CancellationToken.None, true);
            if (answer == true)
            {
                await SetSelectedPaymentButtons(true, EnumPaymentType.received);

                ButtonPaymentProcessed.IsEnabled = false;
                ButtonPaymentProcessed.IsEnabled = true;
            }
            else
            {
                await SetSelectedPaymentButtons(false, EnumPaymentType.not_set);
            }
        }

        /// <summary>
        /// A tap on re100 runs the same PIN-success prompt.
        /// </summary>
        private async void re100_TappedEvent(object sender, TappedEventArgs e)
        {
            await LaunchMediaSelectTemporary();
        }
    }
}
