/*
 * Reads one day of sales rows from the SQLite table, totals them per payment type, and loads the
 * introducee register; GetSalesData supplies the rows that GetDailyTotalOld sums.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Counts today's non-system sales only, because it passes true; if no rows match, the sum
        /// is 0.
        /// </summary>
        public async Task<double> GetDailyTotalOld(EnumPaymentType type)
        {
            var data = await GetSalesData(DateTime.Now.Date, true);

            return data
                .Where(i => i.Type == type)
                .Sum(i => i.Amount);
        }

        public async Task<List<SalesData>> GetSalesData(DateTime date, bool filterSystemSales = false)
        {
            try
            {
                // The window runs from date to the same time on the next day, so a date carrying a
                // time of day shifts the window.
                var nextDay = date.AddDays(1);

                var result = await _database.Table<SalesData>()
                    .Where(i => i.LastChangeDate >= date && i.LastChangeDate <= nextDay && !i.IsDeleted && i.MemberRowGuid != _SystemRowGuid)
                    .ToListAsync();

                if (!filterSystemSales)
                {
                    // System-member rows come from a second query and are placed after the other
                    // rows.
                    foreach (var sale in await _database.Table<SalesData>()
                        .Where(i => i.LastChangeDate >= date && i.LastChangeDate <= nextDay && !i.IsDeleted && i.MemberRowGuid == _SystemRowGuid)
                        .ToListAsync())
                    {
                        result.Add(sale);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Failures are logged and give an empty list, so GetDailyTotalOld then reports 0.
                _Log.LogError(ex, "");
                return new List<SalesData>();
            }
        }
        
        /// <summary>
        /// List of registered introducees
        /// </summary>
        public async Task<List<IntroduceeRegister>> GetIntroduceeListAsync()
        {
            // A null result becomes an empty list.
            return await GetListAsync<IntroduceeRegister>() ?? new List<IntroduceeRegister>();
        }
    }
}
