/*
 * Maps public properties onto the visibility and text of named XAML elements, resets checkout
 * state, and runs the cash payment flow. The cash handler marks cash as selected and disables the
 * payment buttons through SetSelectedPaymentButtons, shows the busy indicator, awaits
 * FinishPayment, then reports the outcome and restores the buttons it changed. ClearCheckout
 * disposes or cancels the iDeal object and alert token source before putting fresh instances in
 * their place.
 */
using System.Diagnostics;
using PrinoVex.Models;
using PrinoVex.PaymentProcessor;

namespace PrinoVex.Canteen.Controls;

/// <summary>
/// This control shows the checkout information for a transaction.
/// </summary>
public partial class CheckoutControl : ContentView
{

    /// <summary>
    /// Get the shopping basket of the current transaction.
    /// </summary>
    public CanteenShoppingBasket CanteenShoppingBasket { get; private set; }

    /// <summary>
    /// Registered with a null default and OneWay mode; the CanteenShoppingBasket auto-property
    /// above neither reads nor writes it.
    /// </summary>
    public static readonly BindableProperty CanteenShoppingBasketProperty =
        BindableProperty.Create(nameof(CanteenShoppingBasketProperty), typeof(CanteenShoppingBasket),
            typeof(CheckoutControl),
            null, BindingMode.OneWay);


    /// <summary>
    /// Get the Mollie iDeal barcode.
    /// </summary>
    public string Mollie_iDealBarcode { get; set; } = "no_data";


    /// <summary>
    /// Pass-through with no backing field: the value is whatever ButtonPaymentProcessed currently
    /// shows.
    /// </summary>
    public bool ButtonPaymentProcessedIsVisible
    {
        get => ButtonPaymentProcessed.IsVisible;
        set => ButtonPaymentProcessed.IsVisible = value;
    }

    /// <summary>
    /// Despite the name, this reads and writes the AlarmMessage label text.
    /// </summary>
    public string BusyIndicatorTitle
    {
        get => AlarmMessage.Text;
        set => AlarmMessage.Text = value;
    }

    /// <summary>
    /// "Running" here means only that the BusyIndicator element is visible.
    /// </summary>
    public bool BusyIndicatorRunning
    {
        get => BusyIndicator.IsVisible;
        set => BusyIndicator.IsVisible = value;
    }

    public bool ButtonCashPaymentIsVisible
    {
        get => ButtonPaymentCash.IsVisible;
        protected set => ButtonPaymentCash.IsVisible = value;
    }

    /// <summary>
    /// Set or Get the hidden features for payment management. 
    /// </summary>
    public bool ButtonPaymentManagementIsVisible
    {
        get => ButtonPaymentManagement.IsVisible;
        protected set => ButtonPaymentManagement.IsVisible = value;
    }

    /// <summary>
    /// The basket is cleared in place rather than replaced, and the barcode returns to the same
    /// "no_data" value it starts with.
    /// </summary>
    private async void ClearCheckout()
    {
        ReceiptItemList.Clear();
        PaymentStatusCtrl.Clear();
        _mollieIDeal.Dispose();
        _mollieIDeal = new MollieIDeal();
        // Cancelling first stops anything observing the old token; the new source keeps later
        // alerts from starting already cancelled.
        _AlertMessageCTS.Cancel();
        _AlertMessageCTS = new CancellationTokenSource();
        CanteenShoppingBasket.Clear();
        Mollie_iDealBarcode = "no_data";
        PaymentStatusCtrl.IsVisible = false;
    }

    private async void ButtonPaymentCash_Clicked(object sender, EventArgs e)
    {
        SetSelectedPaymentButtons(true, EnumPaymentType.cash);
        // Saved so the processed button's visibility can be put back exactly as it was once
        // payment finishes.
        bool paymentProcessedWasVisible = ButtonPaymentProcessedIsVisible;
        BusyIndicatorRunning = true;
        ButtonPaymentProcessedIsVisible = false;
        ButtonPaymentCash.IsEnabled = false;
        BusyIndicatorTitle = "Bezig met afrekenen...";
        bool processed = await FinishPayment(isManagement: false, IsCashPayment: true, IsIDeal: false);
        BusyIndicatorTitle = processed ? "Betaling verwerkt." : "Betaling niet verwerkt !";
        // Only the cash button is re-enabled here; the other three stay disabled until
        // SetSelectedPaymentButtons is called with paymentProcessing false.
        ButtonPaymentCash.IsEnabled = true;
        ButtonPaymentProcessedIsVisible = paymentProcessedWasVisible;
        BusyIndicatorRunning = false;
    }

    /// <summary>
    /// Every branch calls PaintButtonsBlack, so all four buttons get IsEnabled = !paymentProcessing
    /// whatever the type; the type only picks which one turns green. For example, (true, cash)
    /// leaves all four disabled with cash green.
    /// </summary>
    public void SetSelectedPaymentButtons(bool paymentProcessing, PrinoVex.Models.EnumPaymentType paymentType)
    {
        // Despite the name, this changes only IsEnabled, not colour.
        void PaintButtonsBlack()
        {
            this.ButtonPaymentIDeal.IsEnabled = !paymentProcessing;
            this.ButtonPaymentCash.IsEnabled = !paymentProcessing;
            this.ButtonPaymentProcessed.IsEnabled = !paymentProcessing;
            this.ButtonPaymentManagement.IsEnabled = !paymentProcessing;
        }

        void PaintButtonsDefaultColor()
        {
            // Falls back to yellow when there is no current Application or the "Primary" entry is
            // not a Color.
            this.ButtonPaymentIDeal.BackgroundColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Yellow;
            this.ButtonPaymentCash.BackgroundColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Yellow;
            this.ButtonPaymentProcessed.BackgroundColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Yellow;
            this.ButtonPaymentManagement.BackgroundColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Yellow;
        }

        PaintButtonsDefaultColor();
        switch (paymentType)
        {
            case EnumPaymentType.ideal:
                this.ButtonPaymentIDeal.BackgroundColor = Colors.Green;
                PaintButtonsBlack();
                break;
            case EnumPaymentType.cash:
                this.ButtonPaymentCash.BackgroundColor = Colors.Green;
                PaintButtonsBlack();
                break;
            case EnumPaymentType.processed_outside:
                this.ButtonPaymentProcessed.BackgroundColor = Colors.Green;
                PaintButtonsBlack();
                break;
            case EnumPaymentType.management:
                this.ButtonPaymentManagement.BackgroundColor = Colors.Green;
                PaintButtonsBlack();
                break;
            // An unrecognised payment type triggers a debugger break and still applies the enabled
            // state, with no button turned green.
            default:
                Debugger.Break();
                PaintButtonsBlack();
                break;
        }
    }
}
