/*
 * Reads canteen items and canteen managers from the SQLite connection and builds per-day sales
 * totals from GetSalesData. The two report methods filter that day's sales rows by payment type
 * and add up their Price values.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;

using Microsoft.Extensions.Logging;

using SQLite;


using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<List<CanteenItems>> GetCanteenItems()
        {
            List<CanteenItems> items = new();
            // A failed read is logged and turned into an empty list, so callers get no exception.
            try
            {
                items = await _database.Table<CanteenItems>().ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                items = new();
            }
            return items;
        }
        public async Task<List<ShooterDataModel>> GetCanteenMember()
        {
            // Rows flagged IsDeleted are left out. There is no try/catch here, so database errors
            // reach the caller.
            return await _database.Table<ShooterDataModel>().Where(i => i.CanteenManager && !i.IsDeleted).ToListAsync();
        }

        public async Task<double> GetReportIdealBetalingen(EnumPaymentType type, DateTime date)
        {
            // Passes true to GetSalesData, while the cash report uses its default. Matching prices
            // of 2.50 and 1.00 sum to 3.50, and no match gives 0.
            var result = await GetSalesData(date, true);
            return result.Where(i => i.PaymentType == type).ToList().Sum(s => s.Price);
        }
        public async Task<double> GetReportCashSales(EnumPaymentType type, DateTime date)
        {
            var result = await GetSalesData(date);
            return result.Where(i => i.PaymentType == type).Sum(i => i.Price);
        }
    }
}
