/*
 * Reads SalesData rows through the SQLite connection in _database: rows for one day, one row by
 * GUID, all rows for a member, and the newest change timestamp. Each query catches any exception,
 * logs it through _Log, and returns an empty list, a new SalesData or DateTime.MinValue instead of
 * throwing, so callers cannot tell a failure from an empty result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<List<SalesData>> GetSalesDataByDateAsync(DateTime date, bool filterSystemSales)
        {
            // The window includes both ends, so a row stamped exactly at nextDay also matches the
            // following day's query; if date carries a time of day, the window is the 24 hours
            // from that time.
            DateTime nextDay = date.AddDays(1);
            
            try
            {
                var sales = await _database.Table<SalesData>().Where(i => i.LastChangeDate >= date && i.LastChangeDate <= nextDay && !i.IsDeleted).ToListAsync();

                if (filterSystemSales == true)
                {
                    // This repeats the same window with a member match on _SystemRowGuid, and the
                    // rows it returns are then removed from sales.
                    var systemSales = await _database.Table<SalesData>()
                        .Where(i => i.LastChangeDate >= date && i.LastChangeDate <= nextDay && !i.IsDeleted && i.MemberRowGuid == _SystemRowGuid)
                        .ToListAsync();

                    foreach (var systemSale in systemSales)
                        sales.Remove(systemSale);
                }

                // Rows are selected by LastChangeDate but ordered in memory by CreatedDate.
                return sales.OrderBy(i => i.CreatedDate).ToList();
            }
            catch (Exception e)
            {
                _Log.LogError(e, "");
                return new List<SalesData>();
            }
        }

        public async Task<SalesData> GetSalesDataByGuidAsync(Guid rowGuid)
        {
            try
            {
                var result = await _database.Table<SalesData>()
                    .Where(i => i.RowGuid == rowGuid)
                    .ToListAsync();

                if (result.Count > 1 && _Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("Duplicate GUID's detected in GetSalesDataByGuid database.");
                    
                // When nothing matches, a blank SalesData is returned instead of null.
                return result.FirstOrDefault() ?? new SalesData();
            }
            catch (Exception e)
            {
                _Log.LogError(e, "");
                return new SalesData();
            }
        }

        public async Task<List<SalesData>> GetSalesDataByMemberGuidAsync(Guid memberRowGuid)
        {
            try
            {
                // Unlike the date query, this one has no IsDeleted filter, so rows marked deleted
                // are included.
                return await _database.Table<SalesData>()
                    .Where(i => i.MemberRowGuid == memberRowGuid)
                    .OrderBy(i => i.CreatedDate)
                    .ToListAsync() ?? new List<SalesData>();
            }
            catch (Exception e)
            {
                _Log.LogError(e, "");
                return new List<SalesData>();
            }
        }

        public async Task<DateTime> GetLastSyncDateAsync()
        {
            try
            {
                // Table and column names come from nameof, so they follow the model's names. The
                // value is read as text and parsed by Convert.ToDateTime, which uses the current
                // culture.
                var saleLine = await _database.ExecuteScalarAsync<string>($@"select {nameof(SalesData.LastChangeDate)} from {nameof(SalesData)} Order By {nameof(SalesData.LastChangeDate)} desc limit 1");

                if (string.IsNullOrEmpty(saleLine) == false)
                    return Convert.ToDateTime(saleLine);

                // An empty table yields DateTime.MinValue, which is the same result as a failed
                // query.
                return DateTime.MinValue;
            }
            catch (Exception e)
            {
                _Log.LogError(e, "");
                return DateTime.MinValue;
            }
        }
    }
}
