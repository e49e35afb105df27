/*
 * Sales ledger row tagged with a SalesDataHistoryOperations value, holding member, wallet and
 * canteen item ids, quantity, tariff and prices, payment and item types, an invoice flag, user
 * Guids and a transaction id.
 */
using PrinoVex.Database.Models.Abstraction;
using PrinoVex.Models;
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(SalesDataHistory))]
public partial class SalesDataHistory : DatabaseModelBase, IMemberRelation, IWalletRelation
{
    public int MemberId { get; set; }
    public int WalletId { get; set; }
    public int CanteenItemId { get; set; }
    public SalesDataHistoryOperations Operation { get; set; }
    public DateTime SalesDate { get; set; }
    public int Quantity { get; set; }
    public double TariffAmount { get; set; }
    public bool InvoiceMade { get; set; }
    public string LineItemName { get => _lineItemName; set => _lineItemName = value; }
    public double PricePerItem { get; set; }
    /// <summary>
    /// Stored as its own column; nothing in this class derives it from Quantity and PricePerItem.
    /// </summary>
    public double TotalPrice { get; set; }
    public EnumPaymentType PaymentType { get => _paymentType; set => _paymentType = value; }
    public ReceiptItem.eItemType ItemType { get => _itemType; set => _itemType = value; }
    public Guid MemberRowGuid { get; set; }
    public Guid LoggedOnUserRowGuid { get; set; }
    public string MetaData { get; set; }
    public string TransactionId { get; set; }
}
