/*
 * Drives the checkout screen's payment choices: cash payment, creating an iDEAL payment link, and
 * reacting to later iDEAL status updates. A click on the iDEAL button stores a checkout link in
 * Mollie_iDealBarcode and sends it to the display queue, and later status events are handled by
 * OnMolliePaymentUpdate. Both payment paths end in FinishPayment. SetSelectedPaymentButtons is the
 * shared helper that records the payment type and recolours and enables the three payment buttons.
 */
using Camera.MAUI;
using PrinoVex.Communication.Models;
using PrinoVex.Events;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

using Syncfusion.Maui.Inputs;

using PrinoVex.Gui;
using PrinoVex.PaymentProcessor;
using PrinoVex.PaymentProcessor.Models;
using PrinoVex.Models;
using System.Diagnostics;
using Microsoft.Maui.Controls.Shapes;

using Color = Microsoft.Maui.Graphics.Color;
using AppTheme = Microsoft.Maui.ApplicationModel.AppTheme;

namespace PrinoVex.GunCage.Controls
{
    public partial class CheckoutControl : ContentView
    {
        private async void OnMolliePaymentUpdate(object? sender, MollieIDealEventArgs e)
        {
            // Termination is checked before the status switch, so a terminated update never
            // reaches any status case.
            if (e.Terminated)
            {
                // ResetGui is queued on the main thread and not awaited, so the display update and
                // alert below can run before it.
                MainThread.BeginInvokeOnMainThread(ResetGui);

                App.Engine.MessageQueue.GunCageDisplayMolliePayment(new MolliePaymentUpdate()
                {
                    Mollie_iDealBarcode = string.Empty,
                    Terminated = true,
                    TotalPrice = GunCageShoppingBasket.TotalPrice,
                    Color = Colors.Red
                });

                // The failure alert is shown only while the control is visible; it closes itself
                // and can be cancelled through _AlertMessageCTS.
                if (IsVisible)
                    await AlertMessageCtrl.WaitForResponse("Betaling is niet gelukt. \r\n \r\n Probeer opnieuw...", Colors.Red, _AlertMessageCTS.Token, autoClose: true);

                // Clears the selection: all buttons return to the primary colour and are enabled,
                // because paymentProcessing defaults to false.
                SetSelectedPaymentButtons(false, EnumPaymentType.not_set);
                return;
            }

            switch (e.Status)
            {
                case EnumPaymentStatus.Paid:
                    App.Engine.MessageQueue.GunCageDisplayMolliePayment(new MolliePaymentUpdate()
                    {
                        Mollie_iDealBarcode = string.Empty,
                        PaymentCompleted = true,
                        TotalPrice = GunCageShoppingBasket.TotalPrice,
                    });

                    // FinishPayment runs only after this confirmation alert returns.
                    await AlertMessageCtrl.WaitForResponse("Betaling is gelukt.", Colors.Green, _AlertMessageCTS.Token, autoClose: true);

                    await FinishPayment(false, true);
                    break;

                case EnumPaymentStatus.Failed:
                case EnumPaymentStatus.Canceled:
                case EnumPaymentStatus.Expired:
                    {
                        EnumPaymentStatus paymentStatus = e.Status;
                        // The enum name becomes the shown text, so Expired is shown as "Expired".
                        string status = paymentStatus.ToString();

                        // Unlike the terminated and paid updates, this one keeps the current link
                        // in Mollie_iDealBarcode so it stays on the display.
                        App.Engine.MessageQueue.GunCageDisplayMolliePayment(new MolliePaymentUpdate()
                        {
                            Mollie_iDealBarcode = Mollie_iDealBarcode,
                            Status = e.Status,
                            Color = Colors.Green,
                            TotalPrice = GunCageShoppingBasket.TotalPrice
                        });

                        await PaymentStatusCtrl.WaitForResponse(status, Colors.Green);

                        break;
                    }
            }
        }

        /// <summary>
        /// An invalid link response changes nothing, and no message is shown.
        /// </summary>
        private async void ButtonPaymentIDeal_Clicked(object? sender, EventArgs e)
        {
            // Clears the button highlight before the request, so no button shows as selected while
            // the link is being created.
            SetSelectedPaymentButtons(false, EnumPaymentType.not_set);

            // The total is converted to decimal for the request, and the description joins a fixed
            // prefix with today's date in day-month-year form.
            MollieIDealResponse response = await _mollieIDeal.CreateIDealLink(Convert.ToDecimal(GunCageShoppingBasket.TotalPrice), "BRIVEVIO - " + DateTime.Now.ToString("dd-MM-yyyy"), "https://shootingclub.example/");

            if (response.iDealLinkValid)
            {
                // The checkout link is built from the id that the response returns.
                Mollie_iDealBarcode = $"https://my.ideal.nl/ideal/checkout?id={response.iDealId}";
                App.Engine.MessageQueue.GunCageDisplayMolliePayment(new MolliePaymentUpdate() { Mollie_iDealBarcode = Mollie_iDealBarcode, TotalPrice = GunCageShoppingBasket.TotalPrice });
            }
        }

        private async void ButtonPaymentCash_Clicked(object sender, EventArgs e)
        {
            SetSelectedPaymentButtons(useCash: true, paymentType: EnumPaymentType.cash);

            // Saves the processed button's visibility so it can be restored after FinishPayment,
            // since it is hidden while the payment runs.
            bool paymentProcessing = ButtonPaymentProcessedIsVisible;

            BusyIndicatorRunning = true;
            ButtonPaymentProcessedIsVisible = false;
            // The cash button stays disabled during the await, so a second tap cannot start
            // FinishPayment again while the first call is running.
            ButtonPaymentCash.IsEnabled = false;
            BusyIndicatorTitle = "Bezig met afrekenen...";
            
            await FinishPayment(true);

            BusyIndicatorTitle = "Betaling verwerkt.";

            ButtonPaymentCash.IsEnabled = true;
            ButtonPaymentProcessedIsVisible = paymentProcessing;

            BusyIndicatorRunning = false;
        }

        /// <summary>
        /// The field this.paymentType is set synchronously, while all button colours and enabled
        /// states change later on the main thread.
        /// </summary>
        private void SetSelectedPaymentButtons(bool useCash = false, EnumPaymentType paymentType = EnumPaymentType.ideal, bool paymentProcessing = false)
        {
            this.paymentType = paymentType;

            // Need to see what kind of paymentbuttons should be changed 
            if (useCash)
                ButtonPaymentCashIsVisible = true;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Yellow is used when there is no current application or the "Primary" resource is
                // not a Color.
                ButtonPaymentIDeal.BackgroundColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Yellow;
                ButtonPaymentCash.BackgroundColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Yellow;
                ButtonPaymentProcessed.BackgroundColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Yellow;

                switch (paymentType)
                {
                    case EnumPaymentType.ideal:
                        ButtonPaymentIDeal.BackgroundColor = Colors.Green;
                        break;

                    case EnumPaymentType.cash:
                        ButtonPaymentCash.BackgroundColor = Colors.Green;
                        break;

                    case EnumPaymentType.paymentprocessed:
                        ButtonPaymentProcessed.BackgroundColor = Colors.Green;
                        break;

                    case EnumPaymentType.not_set:
                        break;

                    // An unlisted payment type breaks into an attached debugger and leaves all
                    // three buttons in the primary colour.
                    default:
                        Debugger.Break();
                        break;
                }

                // All three buttons share one enabled state, so a payment in progress locks every
                // choice.
                ButtonPaymentIDeal.IsEnabled = !paymentProcessing;
                ButtonPaymentCash.IsEnabled = !paymentProcessing;
                ButtonPaymentProcessed.IsEnabled = !paymentProcessing;
            });
        }
    }
}
