/*
 * Reads sales rows through the shared async SQLite connection _database: a sum of pretax values
 * for the system member's fixed line item, every row of one member, and one history row by GUID.
 * The two lookups log exceptions through _Log and return empty results instead of throwing.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Not wrapped in try/catch, so query errors reach the caller; with no matching rows the
        /// sum stays 0, and two rows of 50 and 25 give 75.
        /// </summary>
        public async Task<double> GetContantSum()
        {
            double contantSum = 0;
            List<SalesData> watchList = await _database.Table<SalesData>()
                .Where(i => i.MemberRowGuid == _SystemRowGuid
                && i.LineItemName == "Start - contant in kas").ToListAsync();
            foreach (SalesData watchItem in watchList)
            {
                contantSum += watchItem.ValuePretax;
            }
            return contantSum;
        }
        public async Task<List<SalesData>> GetWatchListAsync(Guid memberRowGuid)
        {
            try
            {
                return await _database.Table<SalesData>()
                    .Where(i => i.MemberRowGuid == memberRowGuid).ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<SalesData>();
            }
        }
        public async Task<SalesDataHistory> GetSalesDataHistoryByGuid(Guid rowGuid)
        {
            try
            {
                List<SalesDataHistory> watchItems = await _database.Table<SalesDataHistory>()
                    .Where(i => i.RowGuid == rowGuid).ToListAsync();
                // Duplicates are only logged; the first row from the query is used.
                if (watchItems.Count > 1)
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Duplicate GUID's detected in GetSalesDataHistoryByGuid database.");
                // Yields a default SalesDataHistory rather than null, so callers see the same
                // object for "missing" and "failed".
                return watchItems.FirstOrDefault() ?? new SalesDataHistory();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new SalesDataHistory();
            }
        }
    }
}
