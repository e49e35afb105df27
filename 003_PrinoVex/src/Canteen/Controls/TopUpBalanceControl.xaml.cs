/*
 * A view for entering a top-up amount: its checkout button adds that amount to the bound basket as
 * a deposit, then raises Next. Both properties bind two-way, so the amount and the basket are
 * shared with the parent page.
 */
using System.Threading.Tasks;
using PrinoVex.Canteen.Args;

namespace PrinoVex.Canteen.Controls;

public partial class TopUpBalanceControl : ContentView
{
    /// <summary>
    /// The default is null, so a basket must be bound before checkout, or the AddDeposit call
    /// throws.
    /// </summary>
    public static readonly BindableProperty CanteenShoppingBasketProperty = BindableProperty.Create(nameof(CanteenShoppingBasket), typeof(Models.CanteenShoppingBasketModel), typeof(TopUpBalanceControl), null, defaultBindingMode: BindingMode.TwoWay);
    public static readonly BindableProperty CashValueProperty = BindableProperty.Create(nameof(CashValue), typeof(double), typeof(TopUpBalanceControl), defaultValue: 0d, defaultBindingMode: BindingMode.TwoWay);
    public Models.CanteenShoppingBasketModel CanteenShoppingBasket
    {
        get { return (Models.CanteenShoppingBasketModel)GetValue(CanteenShoppingBasketProperty); }
        set
        {
            SetValue(CanteenShoppingBasketProperty, value);
        }
    }
    public double CashValue
    {
        get { return (double)GetValue(CashValueProperty); }
        set
        {
            SetValue(CashValueProperty, value);
        }
    }
    public delegate void NextHandler(TopUpBalanceControl source, EventArgs args);
    public event NextHandler Next;
    public TopUpBalanceControl()
	{
        InitializeComponent();
    }
    private async Task OnContinue()
    {
        CashValue = 0;
    }
    private void ButtonToCheckout_Clicked(object sender, EventArgs e)
    {
        // The deposit is added before Next fires, so handlers already see the updated basket.
        CanteenShoppingBasket.AddDeposit(CashValue);
        Next?.Invoke(this, new EventArgs());
    }
    /// <summary>
    /// Because this hides the base Focus with new, it runs only when called through this type.
    /// </summary>
    public new void Focus()
    {
        BrivevioEntryTopUpAmount.Focus();
    }
}
