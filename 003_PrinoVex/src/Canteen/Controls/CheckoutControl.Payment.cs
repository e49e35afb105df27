using PrinoVex.Canteen.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PaymentProcessor;
using PrinoVex.PaymentProcessor.Models;
using PrinoVex.Send;

namespace PrinoVex.Canteen.Controls;

/// <summary>
/// The checkout's busy state and its reset before a payment method is taken, and what follows a
/// payment: the iDEAL payment through Mollie, the receipt and the member's confirmation mail.
/// </summary>
public partial class CheckoutControl
{
    public bool BusyIndicatorRunning
    {
        get => (bool)GetValue(BusyIndicatorRunningProperty);
        set => SetValue(BusyIndicatorRunningProperty, value);
    }

    /// <summary>
    /// Hides the status of an earlier payment and stops the busy indicator.
    /// </summary>
    private void ResetCheckoutControl()
    {
        BusyIndicatorRunning = false;
        PaymentStatusCtrl.IsVisible = false;
    }

    /// <summary>
    /// Starts the iDEAL payment of the basket's total: its link is shown as the payment status's
    /// QR code and paid runs on the main thread once the payer has paid. False when Mollie gave no
    /// link (offline).
    /// </summary>
    public async Task<bool> CreatePaymentIDeal(Action paid)
    {
        _mollieIDeal?.Dispose();
        _mollieIDeal = new MollieIDeal();
        _mollieIDeal.PaymentStatusChanged += (source, args) =>
        {
            if (args.PaymentCompleted)
                MainThread.BeginInvokeOnMainThread(paid);
        };
        MollieIDealResponse link = await _mollieIDeal.Create(Convert.ToDecimal(CanteenShoppingBasket.TotalPrice), $"Kantine - {DateTime.Now:dd-MM-yyyy}", string.Empty);
        if (!link.iDealLinkValid)
            return false;

        Mollie_iDealBarcode = link.iDealLink;
        PaymentStatusCtrl.IsVisible = true;
        CanteenShoppingBasket.StatusToPayment = StatusToPayments.STARTED;
        return true;
    }

    /// <summary>
    /// After the basket is booked: the receipt is printed and the member gets the payment
    /// confirmation by mail.
    /// </summary>
    public async Task PrintReceiptAndSendConfirmation(EnumPaymentType paymentType)
    {
        PrintHelper.PrintReceipt(ReceiptItemList, string.Empty);

        MailTemplates mailTemplates = new MailTemplates();
        await mailTemplates.SendPaymentConfirmationEMail(CanteenShoppingBasket.MemberRowGuid, ReceiptItemList, paymentType, CanteenShoppingBasket.TotalPrice);
    }
}
