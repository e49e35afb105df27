/*
 * Runs the checkout's cash and iDEAL payment buttons and resets the checkout. The cash handler
 * hides its buttons, shows a busy indicator around FinishPayment, then restores them. The iDEAL
 * handler requests a payment link for the basket total, shows it on the gun cage display and
 * subscribes to status updates. Otherwise it shows an alert and clears the selection. Reset
 * replaces the shared iDEAL instance and alert cancellation source.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Enumerations;
using PrinoVex.Communication.Models;
using PrinoVex.ControlsMobile;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.DocumentCreators.CashPayment;
using PrinoVex.DocumentCreators.CreditCardPayment;
using PrinoVex.Models;
using PrinoVex.PaymentProcessor;
using PrinoVex.PaymentProcessor.Models;
using PrinoVex.Send;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;
using SalesData = PrinoVex.Database.Models.SalesData;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
    async void CashPayment_Clicked(object sender, EventArgs e)
    {
        SetSelectedPaymentButtons(true, EnumPaymentType.credit);

        //Diable buttons & show busy indicator
        var buttonCashVisibilitySaved = ButtonCashPaymentIsVisible;
        BusyIndicatorRunning = true;
        ButtonPaymentProcessed.IsEnabled = false;
        ButtonCashPaymentIsVisible = false;
        BusyIndicatorTitle = $"Bezig met afrekenen...";

        //Do it
        try
        {
            await FinishPayment(false, false);
        }
        catch (Exception ex)
        {
            // Catching here lets the restore steps below run even when FinishPayment throws.
            App.ShowExceptionMessage(ex);
        }

        //Restore buttons
        BusyIndicatorTitle = "Betaling verwerkt.";
        // Restores the saved value instead of forcing true, so a cash button hidden before the
        // click stays hidden.
        ButtonCashPaymentIsVisible = buttonCashVisibilitySaved;
        ButtonPaymentProcessed.IsEnabled = true;
        BusyIndicatorRunning = false;
    }

    async void IDealPayment_Clicked(object sender, EventArgs e)
    {
        try
        {
            SetSelectedPaymentButtons(true, EnumPaymentType.ideal);

            _mollieIDeal = new MollieIDeal();

            // The description carries the current day as dd-MM-yyyy, for example "BRIVEVIO -
            // 05-03-2024".
            var response = await _mollieIDeal.CreateIDealLink(Convert.ToDecimal(GunCageShoppingBasket.TotalPrice), $"BRIVEVIO - {DateTime.Now.ToString("dd-MM-yyyy")}", "https://shootingclub.example/");
            if (response.iDealLinkValid == true)
            {
                Mollie_iDealBarcode = response.iDealLink;
                App.Engine.MessageQueue.GunCageDisplayMolliePayment(new MolliePaymentUpdate() { Mollie_iDealBarcode = Mollie_iDealBarcode, TotalPrice = GunCageShoppingBasket.TotalPrice });

                // The status handler is attached only after a valid link was displayed.
                _mollieIDeal.OnPaymentStatus += OnPaymentStatus;
            }
            else
            {
                // Waits until the alert is closed before clearing the selection.
                await AlertMessageCtrl.WaitForResponse("Geen verbinding...", Colors.Red, default, true);

                // When the dialog is closed we set the selected payment buttons to off
                SetSelectedPaymentButtons(false, EnumPaymentType.not_set);
            }
        }
        catch (Exception ex)
        {
            App.ShowExceptionMessage(ex);
            ButtonPaymentProcessed.IsEnabled = true;
            BusyIndicatorRunning = false;
        }
    }

    public async Task Reset()
    {
        ReceiptItemList.Clear();
        PaymentStatusCtrl.Clear();

        // The null check covers the case where no instance exists yet.
        _mollieIDeal?.Dispose();
        _mollieIDeal = new MollieIDeal();

        // A cancelled token source cannot be reused, so it is cancelled to end any pending alert
        // wait and then replaced.
        _AlertMessageCTS.Cancel();
        _AlertMessageCTS = new CancellationTokenSource();

        Mollie_iDealBarcode = "no_data";
    }
}
