/*
 * Finishes a checkout by applying each receipt item to the database according to its item type,
 * then resetting the basket. Top-up items credit an account directly. Every other item is matched
 * to its sales record and may link a transaction, adjust canteen stock or set an entry code.
 * Unless the payment is cash, iDeal or management, a negative wallet entry is built for each item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.Models;
using Microsoft.Maui.Graphics.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl : ContentView, INotifyPropertyChanged
{

    #region Receiptitems

    /// <summary>
    /// The three flags select the payment source, and setting any one of them skips the wallet
    /// entries.
    /// </summary>
    public async Task CompleteReceiptItems(bool isManagement = false, bool IsCashPayment = false, bool IsIDeal = false)
    {
        List<SalesData> salesDataList = [];
        List<WalletTransactionHistory> walletHistory = [];
        string PaymentReferenceId = null;

        // Nothing is processed when the lock attempt reports false.
        if (!LockPaymentProcessing())
            return;

        foreach (ReceiptItem r in ReceiptItemList)
        {
            if (r.ItemType == ReceiptItem.eItemType.top_up_amount)
            {
                // The method string prefers cash, then iDeal, and falls back to moneybird; a "$"
                // unit maps to USD and any other unit to EUR.
                await App.Engine.Database.TopUpAccount(r.SurName, r.Quantity, IsCashPayment == true ? "cash" : IsIDeal == true ? "ideal" : "moneybird",
                    "Account opwaardering", r.Uuid, r.Unit == "$" ? "USD" : "EUR");
            }
            else
            {
                SalesData salesData = await App.Engine.Database.GetSalesDataByGuid(r.RowGuid);

                switch (r.ItemType)
                {
                    case ReceiptItem.eItemType.weapon:
                        if (r.MetaData?.LinkedObjectId != null)
                            await App.Engine.Database.LinkSalesDataToTransaction(salesData.RowId, (int)r.MetaData.LinkedObjectId!);

                        // The ammunition lookup uses the same RowGuid as the sales record, and a
                        // match sets the deposit state to 1.
                        Ammunition? ammo = await App.Engine.Database.GetAmmunitionByGuid(r.RowGuid);

                        if (ammo != null)
                            salesData.DepositState = 1;
                        break;
                    case ReceiptItem.eItemType.canteen_product:
                        await App.Engine.Database.UpdateCanteenStockAmount(r.MetaData, r.Quantity);
                        break;
                    case ReceiptItem.eItemType.course:
                        break;
                    case ReceiptItem.eItemType.entry_fee:
                        Target? target;

                        if (r.MetaData?.LinkedObjectId != null)
                        {
                            target = await App.Engine.Database.GetTarget(isContainerTarget: false, (int)r.MetaData.LinkedObjectId);

                            if (target != null)
                            {
                                target.EntryCode = r.Uuid;

                                // Uses banker's rounding to two decimals, so 2.345 becomes 2.34
                                // and 2.355 becomes 2.36.
                                salesData.Beneficiat += decimal.Round((decimal)target.EntryFee, 2, MidpointRounding.ToEven);
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Several receipt items can share one sales record, and checking RowId keeps a
                // single entry for each.
                if (!salesDataList.Any(s => s.RowId == salesData.RowId))
                    salesDataList.Add(salesData);

                if (!(IsCashPayment || IsIDeal || isManagement))
                {
                    // Both payment flags are false in this branch, so the transaction id is always
                    // "moneybird"; the amount is the negated sales price.
                    WalletTransactionHistory w = new()
                    {
                        Username = salesData.Username,
                        Amount = -salesData.Price,
                        MoneyBirdTransactionId = IsCashPayment == true ? "cash" : IsIDeal == true ? "ideal" : "moneybird",
                        TransactionDateUtc = DateTime.UtcNow,
                        CurrencyCode = r.Unit == "$" ? "USD" : "EUR",
                        Description = $"wallet transaction {r.Name} - {salesData.RowId}",
                    };

                    walletHistory.Add(w);
                }
            }
        }

        // Cleared only after every item has been applied, just before the basket is emptied and
        // Finished is raised.
        ReceiptItemList = null;

        CanteenShoppingBasket.Clear();

        Finished?.Invoke(this, new EventArgs());
    }
    #endregion
}
