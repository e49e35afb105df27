using PrinoVex.Models;

namespace PrinoVex.Database.Models;

public partial class SalesData
{
    /// <summary>The day's cash skim booking (DatabaseEngine.GetCashSkimmed), as the gun cage report reads who took the cash.</summary>
    public static Task<SalesData> Get(DatabaseEngine database, DateTime date) => database.GetCashSkimmed(date);

    /// <summary>One basket line as the sale the canteen and gun cage baskets book for it.</summary>
    internal static SalesData FromReceiptItem(ReceiptItem item, EnumPaymentType paymentType, Guid memberRowGuid, string transactionId) => new()
    {
        RowGuid = Guid.NewGuid(),
        LineItemName = item.LineItemName,
        Quantity = (int)item.Quantity,
        PricePerItem = item.PricePerItem,
        TotalPrice = item.TotalPrice,
        PaymentType = paymentType,
        ItemType = item.ItemType,
        MemberRowGuid = memberRowGuid,
        LoggedOnUserRowGuid = item.LoggedOnUserRowGuid,
        MetaData = item.MetaData,
        TransactionId = transactionId,
        LastChangeDate = DateTime.Now
    };
}
