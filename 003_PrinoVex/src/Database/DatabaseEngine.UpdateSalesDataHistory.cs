/*
 * Stores an incoming sales history record only when no copy exists or it is newer than the stored
 * one; a payment-processor node then updates the member's wallet. Returns the record on success,
 * null when skipped or not inserted, and an empty record when an exception occurs.
 */
using PrinoVex.Database.Models;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Security.Policy;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<SalesDataHistory?> UpdateSalesDataHistory(SalesDataHistory salesDataHistory, bool fromNetMQ)
        {
            try
            {
                _Log.LogInformation("{json}", JsonConvert.SerializeObject(salesDataHistory));

                var response = await IsNewerRecord(salesDataHistory, true);

                // A record that already exists and is not newer skips straight to the null return.
                if (!response.RecordExists || response.IsNewerRecord)
                {
                    if (!response.RecordExists)
                    {
                        _Log.LogInformation("Received new Sales historory record using MQ: {json}", JsonConvert.SerializeObject(salesDataHistory));
                    }

                    var result = await _database!.InsertAsync(salesDataHistory);
                    UnlockDb("UpdateSalesDataHistory");

                    // Payment processors return the record after the wallet update, whatever the
                    // insert count was.
                    if (App.Engine.IsPaymentProcessor)
                    {
                        await UpdateWallet(salesDataHistory.MemberRowGuid, fromNetMQ);
                        return salesDataHistory;
                    }

                    // Any insert count other than 1 counts as failure here.
                    if (1 == result)
                    {
                        return salesDataHistory;
                    }

                    _Log.LogInformation("Unable to UpdateSalesDataHistory to the database.");
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // An empty record, not null, marks an exception, so callers can tell it apart from
                // a skipped record.
                return new SalesDataHistory();
            }

            return null;
        }
    }
}
