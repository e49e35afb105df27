/*
 * Marshals a payment result onto the UI thread, broadcasts its payment type to messenger
 * recipients, then finishes the payment or shows a failure alert, and can release a semaphore
 * slot.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl : ContentView
{
    private readonly SemaphoreSlim _SempaphoreSlim_FinishPayment;

    private void ReleaseFinishPaymentLock() => _SempaphoreSlim_FinishPayment.Release();

    /// <summary>
    /// The kiosk message is sent before the branch, so recipients get it on failure too.
    /// </summary>
    private void HandlePaymentResult(Models.EnumPaymentType paymentType, bool paymentProcessing) => MainThread.BeginInvokeOnMainThread(() => { WeakReferenceMessenger.Default.Send(new Models.Messages.PerformPaymentOnKiosk { PaymentType = paymentType }); if (paymentProcessing) { DeactivateLabelControl(); FinishSuccessfulPayment(); } else { _ = Views.ShowAlert("Mislukt", string.Concat(PaymentMethodNameLocalized(paymentType)," payment failure")); } });
}
