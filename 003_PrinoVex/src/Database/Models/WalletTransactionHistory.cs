/*
 * Stores one line of wallet activity, with item, quantity, unit price, total, transaction id,
 * member and logged-on user. FromSalesData builds such a line from a SalesData record.
 */
namespace PrinoVex.Database.Models;

/// <summary>
/// One wallet transaction line; key, RowGuid and sync flag come from the base model.
/// </summary>
public class WalletTransactionHistory : DatabaseModelBase
{
    public Guid MemberRowGuid { get; set; } = Guid.Empty;
    /// <summary>
    /// Defaults to UTC now, but FromSalesData replaces it with the sales record's own date, so on
    /// converted lines it is not the time of the copy.
    /// </summary>
    public DateTime LastChangeDate { get; set; } = DateTime.UtcNow;
    public bool IsDeleted { get; set; } = false;
    public string LineItemName { get; set; } = string.Empty;
    public double Quantity { get; set; } = 0;
    public double PricePerItem { get; set; } = 0;
    public string TransactionId { get; set; } = string.Empty;
    public Guid LoggedOnUserRowGuid { get; set; } = Guid.Empty;
    public string MetaData { get; set; } = string.Empty;
    /// <summary>
    /// Not computed from Quantity times PricePerItem; FromSalesData copies it as given.
    /// </summary>
    public double TotalPrice { get; set; } = 0;
    /// <summary>
    /// Each instance gets a new random guid here, and FromSalesData leaves that fresh value in
    /// place unless the caller assigns one.
    /// </summary>
    public Guid WalletRowGuid { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Copies ten fields one for one. WalletRowGuid and the base model's fields keep their
    /// defaults. A null salesData throws a NullReferenceException when the first field is read.
    /// </summary>
    public static WalletTransactionHistory FromSalesData(SalesData salesData)
    {
        return new WalletTransactionHistory
        {
            IsDeleted = salesData.IsDeleted,
            LastChangeDate = salesData.LastChangeDate,
            LineItemName = salesData.LineItemName,
            MemberRowGuid = salesData.MemberRowGuid,
            PricePerItem = salesData.PricePerItem,
            Quantity = salesData.Quantity,
            TotalPrice = salesData.TotalPrice,
            LoggedOnUserRowGuid = salesData.LoggedOnUserRowGuid,
            MetaData = salesData.MetaData,
            TransactionId = salesData.TransactionId
        };
    }
}
