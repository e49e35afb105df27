/*
 * Inserts a sales history row under the database lock after stamping its change time. When exactly
 * one row is added it returns the same object, notifying the message queue only if this engine is
 * the payment processor; otherwise it returns null.
 */
using PrinoVex.Classes;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using static PrinoVex.Database.Models.SalesDataHistory;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task<SalesDataHistory> InsertSalesDataHistory(SalesDataHistory salesDataHistory)
    {
        await LockDb(nameof(InsertSalesDataHistory));
        salesDataHistory.LastChangeDate = DateTime.Now;
        int result;
        try
        {
            result = await _database.InsertAsync(salesDataHistory);
        }
        finally
        {
            UnlockDb(nameof(InsertSalesDataHistory));
        }
        // InsertAsync reports how many rows were added, so any count but 1 counts as failure.
        if (1 == result)
        {
            if (App.Engine.IsPaymentProcessor)
                App.Engine.MessageQueue.SalesDataHistoryUpdated(salesDataHistory);

            return salesDataHistory;
        }
        return null;
    }
}
