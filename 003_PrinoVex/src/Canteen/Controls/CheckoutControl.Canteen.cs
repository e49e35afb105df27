namespace PrinoVex.Canteen.Controls;

/// <summary>
/// The checkout's busy state and its reset before a payment method is taken.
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
}
