using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using PrinoVex.Database.Models;
using PrinoVex.Models;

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
    /// <summary>
    /// The member number typed or handed on for the customer, before it is looked up.
    /// </summary>
    public string RegisterNumberConvert { get; set; }

    /// <summary>
    /// Books every line as a sale with one transaction id, as the gun cage's basket does: a
    /// product leaves the stock, a top-up adds to the wallet, and a payment on account (credit)
    /// takes the other lines from it. A wallet short of those lines refuses the payment and
    /// nothing is booked.
    /// </summary>
    public async Task<bool> UpdateDatabaseAsync(EnumPaymentType paymentType)
    {
        List<ReceiptItem> lines = ReceiptItems.ToList();
        double walletChange = lines.Sum(i => i.ItemType == ReceiptItem.eItemType.top_up_amount ? i.TotalPrice
                                           : paymentType == EnumPaymentType.credit ? -i.TotalPrice : 0.0);
        Wallet wallet = await App.Engine.Database.GetMemberWalletByGuidAsync(MemberRowGuid);
        if (paymentType == EnumPaymentType.credit && wallet.Balance + walletChange < 0)
            return false;

        string transactionId = Guid.NewGuid().ToString();
        foreach (ReceiptItem item in lines)
        {
            await App.Engine.Database.SaveSalesData(SalesData.FromReceiptItem(item, paymentType, MemberRowGuid, transactionId), false);

            if (item.ItemType == ReceiptItem.eItemType.canteen_sales && !string.IsNullOrEmpty(item.MetaData))
            {
                CanteenItems product = await App.Engine.Database.GetCanteenItemByGuid(JsonConvert.DeserializeObject<CanteenMetaData>(item.MetaData).ItemGuid);
                // A product without stock (0) is not counted; the stock does not go below zero.
                if (product != null && product.Amount > 0)
                {
                    product.Amount -= Math.Min(product.Amount, item.Quantity);
                    await App.Engine.Database.SaveCanteenItem(product, false);
                }
            }
        }

        if (walletChange != 0.0)
        {
            if (wallet.RowGuid == Guid.Empty)
            {
                wallet.RowGuid = Guid.NewGuid();
                wallet.MemberRowGuid = MemberRowGuid;
            }
            wallet.Balance += walletChange;
            await App.Engine.Database.SaveWallet(wallet, false);
        }

        return true;
    }
}
