using PrinoVex.Database.Models;
using PrinoVex.PaymentProcessor;

namespace PrinoVex.Models;

/// <summary>
/// Paying for the basket: iDEAL through Mollie, from the member's wallet, and booking the paid
/// lines as sales (with the ammunition taken from stock and a top-up added to the wallet).
/// </summary>
public partial class GunCageShoppingBasketModel
{
    public EnumPaymentType PaymentType { get; set; } = EnumPaymentType.not_set;

    /// <summary>
    /// The wallet of the member in the basket, read when the checkout opens.
    /// </summary>
    public Wallet WalletInfo { get; set; }

    /// <summary>
    /// The iDEAL payment started by CreatePaymentiDeaL; its status events tell the checkout when
    /// the payment is done.
    /// </summary>
    internal MollieIDeal MolliePayment { get; private set; } = new MollieIDeal();

    /// <summary>
    /// The weapon hand-out of this basket as a history record.
    /// </summary>
    public WeaponsHandoutHistory Convert() => new WeaponsHandoutHistory
    {
        RowGuid = Guid.NewGuid(),
        WeaponsRowGuid = WeaponRowGuid,
        MemberRowGuid = MemberRowGuid,
        HandoutLoggedOnUser = App.Engine.LoggedOnUser.RowGuid,
        HandoutDate = DateTime.Now
    };

    /// <summary>
    /// Starts an iDEAL payment of the basket total and returns the link for the QR code; empty
    /// when Mollie gave no link.
    /// </summary>
    public async Task<string> CreatePaymentiDeaL(string title)
    {
        MolliePayment.Dispose();
        MolliePayment = new MollieIDeal();
        var response = await MolliePayment.Create((decimal)TotalPrice, $"{title} - {DateTime.Now:dd-MM-yyyy}", string.Empty);
        return response.iDealLinkValid ? response.iDealLink : string.Empty;
    }

    /// <summary>
    /// Pays the basket from the member's wallet: refused when the balance is short, otherwise the
    /// wallet is debited and the lines are booked as paid on credit.
    /// </summary>
    public async Task<bool> CreatePaymentWallet(string title)
    {
        Wallet wallet = await App.Engine.Database.GetMemberWalletByGuidAsync(MemberRowGuid);
        if (wallet == null || wallet.RowGuid == Guid.Empty || wallet.Balance < TotalPrice)
            return false;

        PaymentType = EnumPaymentType.credit;
        await UpdateDatabaseAsync();
        return true;
    }

    /// <summary>
    /// Books every line as a sale with one transaction id. Ammunition leaves the stock; a
    /// top-up adds to the wallet, and a payment on credit takes the other lines from it. The
    /// handed-out score cards are then stored and their labels printed.
    /// </summary>
    public async Task UpdateDatabaseAsync()
    {
        string transactionId = Guid.NewGuid().ToString();
        double walletChange = 0.0;

        foreach (ReceiptItem item in ReceiptItems.ToList())
        {
            await App.Engine.Database.SaveSalesData(SalesData.FromReceiptItem(item, PaymentType, MemberRowGuid, transactionId), false);

            if (item.ItemType == ReceiptItem.eItemType.ammunition)
            {
                AmmunitionModel ammunition = await AmmunitionModel.Convert(await App.Engine.Database.GetAmmunitionByGuid(item.RowGuid));
                await ammunition.WriteStockMovement(false, (int)item.Quantity);
            }

            if (item.ItemType == ReceiptItem.eItemType.top_up_amount)
                walletChange += item.TotalPrice;
            else if (PaymentType == EnumPaymentType.credit)
                walletChange -= item.TotalPrice;
        }

        if (walletChange != 0.0)
        {
            Wallet wallet = await App.Engine.Database.GetMemberWalletByGuidAsync(MemberRowGuid);
            if (wallet.RowGuid == Guid.Empty)
            {
                wallet.RowGuid = Guid.NewGuid();
                wallet.MemberRowGuid = MemberRowGuid;
            }
            wallet.Balance += walletChange;
            await App.Engine.Database.SaveWallet(wallet, false);
        }

        await SaveAndPrintSytarexResults();
    }
}
