/*
 * Saves a sales record by inserting it, falling back to an update if the insert throws, and raises
 * OnSalesDataChanged when exactly one row is written. Records flagged FromNetMQ have their ID
 * cleared and are first checked with IsNewerRecord. A failed lock or a failed update returns an
 * empty SalesData, while a write affecting other than one row returns the input with Scanned set
 * to 0.
 */
using System.Linq.Expressions;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<SalesData> SaveSalesData(SalesData salesData, bool FromNetMQ)
        {
            // The sender's ID is not kept, so unless IsNewerRecord assigns one, an incoming record
            // that is not newer returns below without being saved.
            if (salesData.ID != 0 && FromNetMQ)
            {
                _Log.LogInformation("SaveSalesData(). Reset the ID to 0 for SalesDataID: {sales_data}", salesData.ID);
                salesData.ID = 0;
            }

            // Check date first
            salesData.LastChangeDate = DateTime.Now;
            var result = await IsNewerRecord(salesData, FromNetMQ);
            // Scanned 0 marks the record as not applied; a record with a nonzero ID still goes on
            // to be written.
            if (FromNetMQ && result.IsNewerRecord == false)
            {
                salesData.Scanned = 0;
                if (salesData.ID == 0)
                {
                    _Log.LogInformation("Unable to UpdateSalesData more recent data exists.");
                    return salesData;
                }
            }

            // A lock failure yields a fresh SalesData rather than the input.
            if (LockDatabase("SaveSalesData") == false)
                return new SalesData();
            try
            {
                var result2 = await _database.InsertAsync(salesData);

                _Log.LogInformation($"Save IncomingData. RowsAffected: {result2}");
                UnlockDb("SaveSalesData");
                // Only exactly one affected row counts as success and notifies subscribers.
                if (1 == result2)
                {
                    if (OnSalesDataChanged != null)
                        OnSalesDataChanged.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    _Log.LogInformation("Unable to SaveTarget to the database.");
                    salesData.Scanned = 0;
                    return salesData;

                }
                return salesData;
            }
            catch
            {
                // Any exception from the insert leads to an update of the same record; the lock is
                // released first because the insert may have thrown before the unlock above.
                try
                {
                    UnlockDb("SaveSalesData");
                    var result2 = await _database.UpdateAsync(salesData);
                    _Log.LogInformation($"Save IncomingData. RowsAffected: {result2}");
                    UnlockDb("SaveSalesData");
                    if (result2 == 1)
                    {
                        if (OnSalesDataChanged != null)
                            OnSalesDataChanged.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        salesData.Scanned = 0;
                        return salesData;

                    }
                    return salesData;
                }
                catch (Exception ex)
                {
                    // A failed update is logged and an empty SalesData returned, as with a lock
                    // failure.
                    _Log.LogError(ex, "");
                    return new SalesData();
                }
            }

        }
    }
}
