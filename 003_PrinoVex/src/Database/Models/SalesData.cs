using PrinoVex.Models;

namespace PrinoVex.Database.Models;

/// <summary>
/// One sales line; quantity is unsigned, so it cannot go below zero.
/// </summary>
public class SalesData : BaseModelOld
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
}
