/*
 * Records wallet transactions and checks attendance history. The insert logs the record as JSON,
 * then inserts it under the database lock with a fresh change time. The lock is released before
 * the payment-processor follow-up, so UpdateWallet and the queue notice run outside it.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Data;
using System.Linq.Expressions;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task<WalletTransactionHistory> InsertWalletTransactionHistory(WalletTransactionHistory walletTransactionHistory, bool fromNetMQ = false)
    {
        bool locked = false;
        try
        {
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("{json}", JsonConvert.SerializeObject(walletTransactionHistory));
            await LockDb(nameof(InsertWalletTransactionHistory));
            // Tells the catch block whether the lock is still held, so it is released only if the
            // failure came before the unlock.
            locked = true;
            walletTransactionHistory.LastChangeDate = DateTime.Now;
            var result = await _database.InsertAsync(walletTransactionHistory);
            UnlockDb(nameof(InsertWalletTransactionHistory));
            locked = false;
            if (1 == result)
            {
                if (App.Engine.IsPaymentProcessor)
                {
                    await UpdateWallet(walletTransactionHistory.MemberRowGuid, fromNetMQ);
                    App.Engine.MessageQueue.WalletTransactionHistoryUpdated([walletTransactionHistory]);
                }

                return walletTransactionHistory;
            }
        }
        catch (Exception ex)
        {
            if (locked)
                UnlockDb(nameof(InsertWalletTransactionHistory));
            if (_Log.IsEnabled(LogLevel.Error))
                _Log.LogError(ex, "");
            // Exceptions yield an empty object rather than null, which is kept for an insert that
            // added no row.
            return new WalletTransactionHistory();
        }
        if (_Log.IsEnabled(LogLevel.Information))
            _Log.LogInformation("Unable to InsertWalletTransactionHistory to the database.");
        return null;
    }

    public async Task<bool> HasAttendanceHistory(Attendance attendance)
    {
        Expression<Func<AttendanceHistory, bool>> expression = item => item.RowGuid == attendance.RowGuid;
        // All matching rows are loaded only to be counted.
        return (await _database.Table<AttendanceHistory>().Where(expression).ToListAsync()).Count > 0;
    }
}
