/*
 * Records a finished checkout from ReceiptItemList in two passes. The first pass updates per-item
 * state: canteen items go through UpdateCanteenStockAmount with a stock history entry, and
 * monetary items mark their matching Target as paid. The second pass writes one SalesData row per
 * receipt item, adds it to _SaleItemsList and saves it. All stock and target updates are awaited
 * before any sales row is written.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.ListView;
using PrinoVex.Database.Models;
using Microsoft.Maui.Graphics;
using Microsoft.Extensions.Logging;
using PrinoVex.Models;
using Syncfusion.Maui.Popup;
using PrinoVex.Canteen.Models;
using PrinoVex.Send;

namespace PrinoVex.Canteen.Controls
{
    public partial class CheckoutControl : ContentView
    {
        private async Task ProcessSalesDataAsync(bool isManagement)
        {
            foreach (ReceiptItem ReceiptItem in ReceiptItemList)
            {
                if (ReceiptItem.ItemType == ReceiptItem.eItemType.CanteenItem)
                {
                    _Log.LogInformation("Processing sales data for stock keeping systems.");
                    // The returned item's StockAmount becomes the BAL value in the history text
                    // below.
                    CanteenItems target = await App.Engine.Database.UpdateCanteenStockAmount(ReceiptItem.MetaData, ReceiptItem.Quantity);
                    // For 2 items totalling 5 with a balance of 18, this gives "CheckoutControl;
                    // QTY:2; TOT:5; BAL:18".
                    await App.Engine.Database.AddStockHistory(new CanteenItemHistory() { CanteenItemRowGuid = ReceiptItem.MetaData, MemberHistoryOid = 0, ActionType = CanteenItemHistory.eActionType.end_sale, TransactionInformation = $"CheckoutControl; QTY:{ReceiptItem.Quantity}; TOT:{ReceiptItem.TotalPrice}; BAL:{target.StockAmount}" });
                }
                else if (ReceiptItem.ItemType == ReceiptItem.eItemType.Ammunition)
                {
                    Ammunition? target = await App.Engine.Database.GetAmmunition(ReceiptItem.MetaData, false);
                }
                else if (ReceiptItem.ItemType == ReceiptItem.eItemType.Monetary)
                {
                    Target? target = await App.Engine.Database.GetTarget(ReceiptItem.TransactionId);
                    // If no Target matches the TransactionId, the item is skipped here but still
                    // gets a sales row in the second pass.
                    if (target != null)
                    {
                        var lt = target;
                        lt.IsActive = true;
                        lt.IsPaid = true;
                        // Any other payment type leaves PayedWith and PayedBy unchanged, but the
                        // target is still marked active and paid and then saved.
                        if (ReceiptItem.PaymentType == EnumPaymentType.account)
                        {
                            lt.PayedWith = "Automatic";
                            lt.PayedBy = target.FullName;
                        }
                        else if (ReceiptItem.PaymentType == EnumPaymentType.cash)
                        {
                            lt.PayedWith = "Manual";
                            lt.PayedBy = "Reception";
                        }
                        else if (ReceiptItem.PaymentType == EnumPaymentType.ideal)
                        {
                            lt.PayedWith = "iDeal";
                            lt.PayedBy = target.FullName;
                        }
                        await App.Engine.Database.UpdateTargetDate(lt);
                    }
                }
            }
            foreach (ReceiptItem ReceiptItem in ReceiptItemList)
            {
                // PaymentType and TransactionId come from the control's fields, so every row
                // shares them, while the other values come from each item.
                SalesData data = new SalesData()
                {
                    MemberRowGuid = ReceiptItem.MemberRowGuid,
                    LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                    LineItemName = ReceiptItem.LineItemName,
                    PricePerItem = ReceiptItem.PricePerItem,
                    Quantity = ReceiptItem.Quantity,
                    PaymentType = _PaymentType,
                    TotalPrice = isManagement ? 0 : ReceiptItem.TotalPrice,
                    MetaData = ReceiptItem.MetaData,
                    TransactionId = _TransactionID,
                    ItemType = ReceiptItem.ItemType
                };
                _SaleItemsList.Add(data);
                await App.Engine.Database.SaveSalesData(data, false);
            }
        }
    }
}
