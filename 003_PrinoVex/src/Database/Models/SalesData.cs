/*
 * Maps one sales line to a database row: item name and type, quantity, per-item and total price,
 * payment type, the member and logged-on user GUIDs, a transaction id, metadata and creation date.
 */
using PrinoVex.Models;

namespace PrinoVex.Database.Models;

/// <summary>
/// One sales line.
/// </summary>
public partial class SalesData : DatabaseModelBase
{
    private string _lineItemName;
    private double _firstAmount;
    private double _secondAmount;
    private uint _quantity;
    private EnumPaymentType _paymentType;
    private Guid _firstRowGuid;
    private Guid _secondRowGuid;
    private string _firstText;
    private string _secondText;
    private ReceiptItem.eItemType _itemType;

    public string LineItemName { get => _lineItemName; set => _lineItemName = value; }
    public int Quantity { get; set; }
    public double PricePerItem { get; set; }
    /// <summary>
    /// Stored as given and not computed here: 3 items at 2.5 each only show 7.5 if the caller sets
    /// it.
    /// </summary>
    public double TotalPrice { get; set; }
    public EnumPaymentType PaymentType { get => _paymentType; set => _paymentType = value; }
    public ReceiptItem.eItemType ItemType { get => _itemType; set => _itemType = value; }
    public Guid MemberRowGuid { get; set; }
    public Guid LoggedOnUserRowGuid { get; set; }
    public string MetaData { get; set; }
    public string TransactionId { get; set; }

    /// <summary>
    /// Payment type and total under the names the day totals read.
    /// </summary>
    [SQLite.Ignore]
    public EnumPaymentType Type => PaymentType;
    /// <summary>
    /// SQLite skips this property, so Amount always reflects TotalPrice.
    /// </summary>
    [SQLite.Ignore]
    public double Amount => TotalPrice;
    public DateTime CreatedDate { get; set; }
    public double Price { get; set; }
}
