/*
 * Two DatabaseEngine methods write sales records. InsertExtraDataAasSalesData adds up the
 * register's cash for a reporting date: a start amount, that date's cash-paid sales and a cash
 * correction. It saves the total as one cash sales row under the system row guid with a fixed
 * transaction id. QueueUserTransactions builds a receipt item that negates a member's wallet cash
 * value and saves it as sales data. It queues a history copy of each row and sends wallet history
 * for top-up items in one batch. Both stamp rows with App.Engine.LoggedOnUser, so a user must be
 * logged on first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Printers;
using PrinoVex.Send;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;

namespace PrinoVex.Database
{
    /// <summary>
    /// The database engine.
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Saves the cash in the register as a sales data record.
        /// </summary>
        /// <param name="reportingDate">The report date.</param>
        private async Task InsertExtraDataAasSalesData(DateTime reportingDate)
        {
            //
            // Get the initial amount of the current day
            //
            double startCashAmount = await GetSalesDataStartAmount(reportingDate);

            //
            // Get sales for the current day
            //
            List<SalesData> memberData = await GetSalesData(reportingDate.Date, true);
            // Only rows paid in cash count toward the register total; an empty list sums to 0.
            double dailyAmount = memberData.Where(md => md.PaymentType == EnumPaymentType.cash).Sum(md => md.TotalPrice);

            //
            // Get the cash correction of the current day
            //
            double cashCorrection = await App.Engine.Database.CashCorrectionEOD(reportingDate.Date);
            // For example, a start of 100, cash sales of 250 and a correction of -20 give 330.
            // That value is saved as both the total and the per-item price, with a quantity of 1.
            double cashAmount = startCashAmount + dailyAmount + cashCorrection;

            //
            // Kassa tellen
            // 
            await SaveSalesData(new SalesData()
            {
                MemberRowGuid = _SystemRowGuid,
                LineItemName = $"Start - contant in kas",
                TotalPrice = cashAmount,
                LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                PricePerItem = cashAmount,
                Quantity = 1,
                PaymentType = EnumPaymentType.cash,
                LastChangeDate = DateTime.Now,
                //--
                TransactionId = "999999999"
            }, false);
        }

        /// <summary>
        /// Always returns true; a failing awaited call surfaces as an exception instead.
        /// </summary>
        public async Task<bool> QueueUserTransactions(MemberData memberData)
        {
            //
            // Add cash to the wallet
            //
            ObservableCollection<ReceiptItem> receiptItems = new ObservableCollection<ReceiptItem>()
            {
                new ReceiptItem()
                {
                    // The price is the negated wallet cash value, so a wallet holding 25 yields a
                    // line of -25. MemberWallet must not be null.
                    LineItemName = $"Tegoed terug storen",
                    ItemType = ReceiptItem.eItemType.top_up_amount,
                    Quantity = 1,
                    PricePerItem = -memberData.MemberWallet.CashValue,
                    MemberRowGuid = memberData.RowGuid,
                    LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid
                },
            };

            // Every sales row written by this call gets this payment type.
            EnumPaymentType enumPaymentType = EnumPaymentType.ideal;
            List<WalletTransactionHistory> listWalletTransactionHistory = [];
            
            // One id is generated before the loop and shared by all sales and wallet rows of this
            // call, which links them.
            string transactionId = await GenerateTransactionID();
            foreach (ReceiptItem receiptItem in receiptItems)
            {
                // TotalPrice is copied from the receipt item rather than computed from price and
                // quantity here.
                SalesData salesDataItem = new SalesData()
                {
                    MemberRowGuid = memberData.RowGuid,
                    LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                    LineItemName = receiptItem.LineItemName,
                    PricePerItem = receiptItem.PricePerItem,
                    Quantity = receiptItem.Quantity,
                    TotalPrice = receiptItem.TotalPrice,
                    PaymentType = enumPaymentType,
                    TransactionId = transactionId
                };
                // The row is saved before its history copy is queued.
                await App.Engine.Database.SaveSalesData(salesDataItem, false);

                App.Engine.MessageQueue.PP_SaveSalesDataHistory(SalesDataHistory.Convert(salesDataItem));

                // Only top-up items go into the wallet history, which is sent as one list after
                // the loop. The single item built above always matches.
                if (receiptItem.ItemType == ReceiptItem.eItemType.top_up_amount)
                {
                    listWalletTransactionHistory.Add(new WalletTransactionHistory()
                    {
                        MemberRowGuid = memberData.RowGuid,
                        LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                        LineItemName = receiptItem.LineItemName,
                        PricePerItem = receiptItem.PricePerItem,
                        Quantity = receiptItem.Quantity,
                        TotalPrice = receiptItem.TotalPrice,
                        //--
                        TransactionId = transactionId
                    });
                }
            }

            //
            // Send to the server
            //
            App.Engine.MessageQueue.PP_SaveWalletTransactionHistory(listWalletTransactionHistory);

            return true;
        }
    }
}
