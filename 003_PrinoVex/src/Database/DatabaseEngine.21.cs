/*
 * Part of the database engine that records a sale, compacts the database and renumbers shooter
 * rows, and clears attendance. A payment becomes one sales row per receipt item, all sharing one
 * new transaction number. Each row is saved as it is built, then a confirmation e-mail goes out
 * for the first row's member. Clearing attendance raises an event so listeners can refresh.
 */
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<bool> ProcessApplicationForPayExt(MemberData memberData, ObservableCollection<ReceiptItem> products, EnumPaymentType paymentType)
        {
            try
            {
                List<SalesData> salesData = [];

                bool isWalletCredit = false;

                string transactionId = string.Empty;

                List<WalletTransactionHistory> walletTransactions = [];

                // One number is drawn before the loop so every line item of this payment carries
                // the same transaction id.
                transactionId = await App.Engine.Database.NewUniqueTransactionNumber();

                foreach (var product in products)
                {
                    SalesData sales = new SalesData()
                    {
                        MemberRowGuid = product.MemberRowGuid,

                        LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,

                        LineItemName = product.LineItemName,

                        PricePerItem = product.PricePerItem,

                        Quantity = product.Quantity,

                        PaymentType = paymentType,

                        TotalPrice = product.TotalPrice,

                        MetaData = product.MetaData,

                        TransactionId = transactionId,

                        ItemType = product.ItemType
                    };

                    salesData.Add(sales);

                    await App.Engine.Database.SaveSalesData(sales, false);
                }

                // With an empty product list this is null, nothing is saved and no e-mail is sent.
                SalesData frstProduct = salesData.FirstOrDefault()!;
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Sending sales e-mail for a rebate of credit");

                var mail = new MailTemplates();
                if (frstProduct != null)
                {
                    // The member's current wallet cash value is passed into the e-mail.
                    await mail.SendPaymentConfirmationEMail(frstProduct.MemberRowGuid, products, paymentType, memberData.MemberWallet.CashValue);
                }

                isWalletCredit = true;

                // Both branches return true, so a failure reaches the caller only as the rethrown
                // exception.
                if (memberData.MemberWallet.CashValue == 0)
                {
                    return true;
                }

                return isWalletCredit;
            }
            catch(System.Exception ex)
            {
                App.Engine.CrashLog("Database / Process payment ", ex);

                // Rethrown after logging so the caller still sees the failure and any rows already
                // saved stay saved.
                throw;
            }
        }

        public async Task GetShootersAsync()
        {
            // VACUUM rebuilds the SQLite file and drops free pages before the shooters are read.
            await _database.ExecuteAsync("VACUUM");

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("Database compressed using VACUUM.");

            List<ShooterDataModel> shooters = await _database.Table<ShooterDataModel>().ToListAsync();

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("Fetched shooters from database");

            // Each shooter's ID is made equal to its 1-based position in the fetched list; e.g.
            // IDs 1, 2, 5 leave the first two alone and set the third to 3.
            int offset = 0;
            foreach (ShooterDataModel shooter in shooters)
            {
                if (shooter.ID == offset + 1)
                {
                    offset += 1;
                    continue; // Sorted list and the position matches the ID.
                }

                shooter.ID = offset + 1;
                await _database.UpdateAsync(shooter);
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Shooter sorted order and ID wrong. Fixed.");

                offset += 1;
            }
        }

        public event AttendanceChanged? OnAttendanceChanged;
        public async Task ClearAttendanceAsync(DateTime date)
        {
            // Every attendance row is deleted before listeners are told.
            await _database.DeleteAllAsync<Attendance>();

            OnAttendanceChanged?.Invoke(this, new AttendanceChangedEventArgs());
        }
    }
}
