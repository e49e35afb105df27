/*
 * Inserts a sales-history record while holding the engine's database lock, stamping the change
 * time first. The lock is released before the message queue is told about a successful insert. If
 * the insert does not report one row, the record is logged and returned anyway. If an exception is
 * thrown, the lock is released if still held, the error is logged and a new empty record is
 * returned.
 */
namespace PrinoVex.Database
{
    using PrinoVex.Database.Models;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Threading.Tasks;

    public partial class DatabaseEngine
    {
        private async Task<SalesDataHistory> InsertSalesDataHistory(SalesDataHistory salesDataHistory)
        {
            await LockDb(nameof(InsertSalesDataHistory));
            // Tracks whether the lock is still held, so the catch block releases it only if the
            // normal path has not already done so.
            bool locked = true;
            try
            {
                salesDataHistory.LastChangeDate = DateTime.Now;
                int result = await _database.InsertAsync(salesDataHistory);
                UnlockDb(nameof(InsertSalesDataHistory));
                locked = false;

                if (1 == result)
                {
                    _Log.LogInformation("Distribute Sales Data History to clients - As a Payment Processor.");
                    App.Engine.MessageQueue.SalesDataHistoryUpdated(salesDataHistory);
                    return salesDataHistory;
                }

                _Log.LogInformation("Unable to InsertSalesDataHistory to the database.");
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("{json}", JsonConvert.SerializeObject(salesDataHistory));
                }
                return salesDataHistory;
            }
            catch (Exception ex)
            {
                if (locked)
                {
                    UnlockDb(nameof(InsertSalesDataHistory));
                }
                _Log.LogError(ex, "");
                return new();
            }
        }
    }
}
