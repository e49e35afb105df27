/*
 * Saves a sales data history record: calls arriving over NetMQ update the stored record, while
 * local calls insert it, and a local call on an instance that is not the payment processor first
 * forwards the record to the message queue.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /** For NetMQ Client Execution */
        async Task<SalesDataHistory> SaveSalesDataHistory
            (SalesDataHistory salesDataHistory, bool fromNetMQ)
        {
            /* As Regular Client with Connected server, save to Server */
            if (!fromNetMQ && !App.Engine.IsPaymentProcessor)
            {
                // The forward does not return early, so this path still reaches the local insert
                // below.
                App.Engine.MessageQueue.SaveSalesDataHistory(salesDataHistory);
            }

            if (fromNetMQ)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Save Sales Data History - As a regular client.");
                // NetMQ records skip the forwarding branch above, so they are never sent back to
                // the queue.
                return (await UpdateSalesDataHistory(salesDataHistory, fromNetMQ));
            }

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("Save Sales Data History - As a Payment Processor.");
            // Reached by every local call, whether or not this instance is the payment processor.
            return await InsertSalesDataHistory(salesDataHistory);
        }
    }
}
