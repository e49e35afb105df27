/*
 * Builds a history row from a sales line by copying its values into a new SalesDataHistory, so the
 * two share the same RowGuid.
 */
using System.Runtime.CompilerServices;
using PrinoVex.Models;
using Newtonsoft.Json;

namespace PrinoVex.Database.Models;

public partial class SalesDataHistory
{
    private Guid _rowGuid;
    private DateTime _lastChangeDate;
    private bool _isDeleted;
    private string _lineItemName;
    private double _firstAmount;
    private double _secondAmount;
    private uint _quantity;
    private Guid _firstRowGuid;
    private Guid _secondRowGuid;
    private string _firstText;
    private string _secondText;
    private ReceiptItem.eItemType _itemType;
    private EnumPaymentType _paymentType;

    /// <summary>
    /// Copies the deleted flag, change date, item, price, payment, user and transaction values
    /// field by field; SalesData's CreatedDate and Price are not read.
    /// </summary>
    public static SalesDataHistory FromSalesData(SalesData salesData)
    {
        var history = new SalesDataHistory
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
            TransactionId = salesData.TransactionId,
            RowGuid = salesData.RowGuid,
            ItemType = salesData.ItemType,
            PaymentType = salesData.PaymentType
        };
        // The result is a new object, so changing it later leaves the source SalesData untouched;
        // strings are shared references.
        return history;
    }
}
