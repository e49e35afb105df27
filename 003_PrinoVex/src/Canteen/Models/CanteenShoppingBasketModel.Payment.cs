using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.Canteen.Models;

/// <summary>
/// Where the basket's payment stands; the checkout shows its buttons and status from it.
/// </summary>
public enum StatusToPayments
{
    NOT_STARTED,
    STARTED,
    FINISHED
}

/// <summary>
/// The payment state of the basket: the chosen method (cash, iDEAL or management) and its progress.
/// </summary>
public partial class CanteenShoppingBasketModel
{
    [ObservableProperty]
    private StatusToPayments _statusToPayment = StatusToPayments.NOT_STARTED;

    [ObservableProperty]
    private bool _isCashPayment;

    [ObservableProperty]
    private bool _isIDeal;

    [ObservableProperty]
    private bool _isCommercial;
}
