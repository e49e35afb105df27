using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /** For NetMQ Client Execution */
        public async Task<SalesData> SaveSalesData(SalesData salesData, bool FromNetMQ)
        {
            _Log.LogInformation("SaveSalesData");

            // A first check runs without the lock. If the record is already stored, its local ID
            // is reused and nothing is inserted.
            if (await IsNewerRecordDb(salesData) is { RecordExists: true } recordResponsePass1)
            {
                _Log.LogInformation("SaveSalesData() = Record exists! {recordResponsePass1}!", recordResponsePass1);
                salesData.ID = recordResponsePass1.LocalID;
            }
            else
            {
                if (salesData.ID != 0)
                {
                    _Log.LogInformation("SaveSalesData(). Received a sales data with a DB ID whereas expected 0!");
                    // The ID is reset so the insert never carries an ID the local database did not
                    // assign.
                    salesData.ID = 0;
                }

                // A new record that came over NetMQ is returned unsaved with ID 0, and its unique
                // key is not rewritten.
                if (FromNetMQ)
                {
                    return salesData;
                }

                // The second check and the insert run under the lock, so two concurrent callers
                // cannot both insert the same record.
                await LockDb("SaveSalesData");

                /* We must double check this recordguid agains the db. Maybe since we asked the validation a new record was inserted. */
                if (await IsNewerRecordDb(salesData) is { RecordExists: true } recordResponsePass2)
                {
                    _Log.LogInformation("SaveSalesData() = Record exists!");
                    salesData.ID = recordResponsePass2.LocalID;
                }
                else
                {
                    // Only a newly inserted row gets a fresh RowGuid.
                    salesData.RowGuid = Guid.NewGuid();

                    await _database.InsertAsync(salesData);
                }

                UnlockDb("SaveSalesData");
            }

            await RewriteUniqueKey(salesData);

            return salesData;
        }


        /** For NetMQ Client Execution */
        async Task<SalesDataHistory> SaveSalesDataHistory
            (SalesDataHistory salesDataHistory, bool fromNetMQ)
        {
            /* As Regular Client with Connected server, save to Server */
            if (!fromNetMQ && !App.Engine.IsPaymentProcessor)
            {
                // A regular client forwards the history to the server and still inserts it locally
                // below.
                App.Engine.MessageQueue.SaveSalesDataHistory(salesDataHistory);
            }

            if (fromNetMQ)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Save Sales Data History - As a regular client.");
                // Records received over NetMQ are updated, never inserted.
                return (await UpdateSalesDataHistory(salesDataHistory, fromNetMQ));
            }

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("Save Sales Data History - As a Payment Processor.");
            return await InsertSalesDataHistory(salesDataHistory);
        }
    }
}
