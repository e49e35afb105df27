/*
 * A MAUI checkout view that pays a canteen basket through sponsored, iDEAL or cash buttons and
 * then notifies subscribers of the xhq delegate. The sponsored button records its choice and
 * raises xhq at once. The iDEAL button sends a request carrying priceToPay through
 * App.Engine.MessageQueue, and its outcome comes back later through
 * Mollie_PaymentIDeal_ResultReceivedWinRT, which runs FinishPayment on success. The cash button
 * queues a success status, awaits FinishPayment and then raises xhq.
 */
using PrinoVex.PaymentProcessor;
using Plugin.Maui.Biometric;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using PrinoVex.Canteen.Models;
using System.Collections.ObjectModel;
using PrinoVex.Models;
using Microsoft.Maui.Controls.Xaml;

namespace PrinoVex.Canteen.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CheckoutControl : ContentView
{
    #region Events
    /// <summary>
    /// Adding or removing handlers here changes the xhq field, which the click handlers invoke
    /// directly, so both reach the same subscriber list.
    /// </summary>
    private event FinishedHandler Finished
    {
        add { xhq += value; }
        remove { xhq -= value; }
    }
    public delegate void FinishedHandler(Object sender, EventArgs? e);
    #endregion

    #region Bindng Properties
    /// <summary>
    /// Wraps BusyIndicatorRunningProperty so that bindings see the value, unlike the field-backed
    /// properties below.
    /// </summary>
    public bool BusyIndicatorRunning
    {
        get { return (bool)GetValue(BusyIndicatorRunningProperty); }
        set { SetValue(BusyIndicatorRunningProperty, value); }
    }
    #endregion

    #region View Properties
    private ObservableCollection<ReceiptItem> receiptItemList;
    public ObservableCollection<ReceiptItem> ReceiptItemList
    {
        get => receiptItemList;
        set
        {
            receiptItemList = value;
        }
    }

    private CanteenShoppingBasketModel canteenShoppingBasket;
    public CanteenShoppingBasketModel CanteenShoppingBasket
    {
        get => canteenShoppingBasket;
        set
        {
            canteenShoppingBasket = value;
        }
    }

    private bool buttonPaymentProcessedIsVisible = true;
    public bool ButtonPaymentProcessedIsVisible
    {
        get => buttonPaymentProcessedIsVisible;
        set
        {
            buttonPaymentProcessedIsVisible = value;
        }
    }
    private bool buttonPaymentIDealIsVisible;

    public bool ButtonPaymentIDealIsVisible
    {
        get { return buttonPaymentIDealIsVisible; }
        set
        {
            buttonPaymentIDealIsVisible = value;
        }
    }

    private bool buttonCashPaymentIsVisible;

    public bool ButtonCashPaymentIsVisible
    {
        get { return buttonCashPaymentIsVisible; }
        set
        {
            buttonCashPaymentIsVisible = value;
        }
    }

    private bool buttonPaymentManagementIsVisible;

    public bool ButtonPaymentManagementIsVisible
    {
        get { return buttonPaymentManagementIsVisible; }
        set
        {
            buttonPaymentManagementIsVisible = value;
        }
    }


    private string mollie_iDealBarcode = string.Empty;
    public string Mollie_iDealBarcode
    {
        get => mollie_iDealBarcode;
        set { mollie_iDealBarcode = value; }
    }

    /// <summary>
    /// The amount sent with the iDEAL request; it stays 0 until assigned.
    /// </summary>
    private double priceToPay = default;
    public double PriceToPay
    {
        get => priceToPay;
        set
        {
            priceToPay = value;

        }
    }
    private string busyIndicatorTitle = string.Empty;

    public string BusyIndicatorTitle
    {
        get { return busyIndicatorTitle; }
        set { busyIndicatorTitle = value; }
    }

    private bool isBackgroundProcessing;

    public bool IsBackgroundProcessing
    {
        get { return isBackgroundProcessing; }
        set
        {
            isBackgroundProcessing = value;
        }
    }

    #endregion
    private void ButtonPaymentProcessed_Clicked(System.Object sender, System.EventArgs e)
    {
        // Records the sponsored choice but does not call FinishPayment, unlike the iDEAL and cash
        // paths.
        this.SetSelectedPaymentButtons(true, EnumPaymentType.brivevio_sponsored);

        // xhq is null when nobody has subscribed.
        if (xhq is not null)
        {
            xhq(this, null);
        }
    }


    private async void ButtonPaymentIdeal_Clicked(System.Object sender, System.EventArgs e)
    {
        // The flag is set on the main thread before the request goes out.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            this.IsBackgroundProcessing = true;
        });
        // No result is returned here; it arrives later in Mollie_PaymentIDeal_ResultReceivedWinRT.
        await App.Engine.MessageQueue.SendMollieIDealRequestMessage(priceToPay);
    }

    public async void Mollie_PaymentIDeal_ResultReceivedWinRT(object sender, MollieIDealEventArgs? e)
    {
        // When called from another thread, the method re-posts itself with the same arguments and
        // returns, so the rest of the body runs only on the main thread.
        if (!MainThread.IsMainThread)
        {
            MainThread.BeginInvokeOnMainThread(() => this.Mollie_PaymentIDeal_ResultReceivedWinRT(sender, e));
            return;
        }
        //Mollie Result is Recieved.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // CheckStates is posted rather than called, so it runs after this handler yields at
            // its first await.
            this.CheckStates();
        });

        // While the control is hidden, a received result changes nothing here.
        if (this.IsVisible)
        {
            try
            {
                // For an unfinished payment, the status text is shown and the selection is reset
                // to not_set, so another button can be chosen.
                if (!e.PaymentCompleted)
                {
                    string paymentStatus = e.PaymentStatus.ToString();
                    await this.PaymentStatusCtrl.WaitForResponse(paymentStatus, Colors.Green);
                    this.SetSelectedPaymentButtons(false, EnumPaymentType.not_set);
                }
                else
                {
                    //Payment is completed. Finish payment at backend
                    await this.AlertMessageCtrl.WaitForResponse("Betaling is gelukt.", Colors.Green, this._AlertMessageCTS.Token, true);
                    // Runs only after the success alert has been awaited.
                    await this.FinishPayment(isButtonPaymentSponsored: false, isButtonPaymentIDeal: true, isButtonPaymentCash: false);
                }
            }
            catch (Exception)
            {
                // Any exception in either branch, including one from FinishPayment, leads to this
                // failure alert and a reset selection.
                await this.AlertMessageCtrl.WaitForResponse("Betaling is niet gelukt. \r\n \r\n Probeer opnieuw...", Colors.Red, this._AlertMessageCTS.Token, true);
                this.SetSelectedPaymentButtons(false, EnumPaymentType.not_set);
            }
        }
    }
    private async void CheckButtonCash_Clicked(object sender, EventArgs e)
    {
        this.IsBackgroundProcessing = true;
        // The status is queued before FinishPayment runs.
        this.PaymentStatusCtrl.QueueResponse(PrinoVex.Localization.Resources.PaymentSuccessful, Colors.Green);
        await FinishPayment(isButtonPaymentSponsored: false, isButtonPaymentIDeal: false, isButtonPaymentCash: true);
        // Raised only after FinishPayment completes, passing the button as sender, whereas the
        // sponsored path passes this control.
        this.xhq?.Invoke(sender, null);

    }
}
