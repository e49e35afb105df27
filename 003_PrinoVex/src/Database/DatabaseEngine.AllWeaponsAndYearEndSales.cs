/*
 * Reads weapons and sales history through the shared `_database` SQLite connection and logs
 * failures with `_Log`. Each method catches any exception and returns an empty list instead, so
 * callers never see the error. Weapons can optionally be limited to rows not flagged deleted. Both
 * sales queries skip rows whose MemberRowGuid is the all-f GUID.
 */
using SQLite;
using PrinoVex.Database.Models;
using PrinoVex.PdfReports.Models;
using Microsoft.Extensions.Logging;


namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {

        public async Task<List<Weapons>> GetAllWeaponsAsync(bool filterDeleted = false)
        {
            try
            {
                // With filterDeleted true, sqlite-net turns the IsDeleted test into a SQL WHERE
                // clause instead of filtering in memory.
                if (filterDeleted)
                {
                    return await _database.Table<Weapons>()
                                          .Where(i => !i.IsDeleted)
                                          .ToListAsync();
                }
                else
                {
                    return await _database.Table<Weapons>().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // An empty list here looks the same as a table with no rows.
                return new List<Weapons>();
            }
        }

        public async Task<List<YE_TotalSales>> Get_YE_TotalSalesSUMAsync() 
        {
            try
            {
                // SUM with no matching rows still yields one row with null sums, so a successful
                // call returns exactly one item.
                return await _database.QueryAsync<YE_TotalSales>(
                    @"SELECT SUM( Quantity ) as Quantity, SUM( TotalPrice ) as TotalPrice FROM SalesDataHistory where MemberRowGuid != 'ffffffff-ffff-ffff-ffff-ffffffffffff'" );
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<YE_TotalSales>();
            }
        }

        public async Task<List<YE_TotalSalesDetails>> Get_YE_TotalSalesDetailsAsync()
        {
            try
            {
                // There is no ORDER BY, so rows arrive in whatever order SQLite returns them.
                return await _database.QueryAsync<YE_TotalSalesDetails>(
                    @"SELECT LastChangeDate, LineItemName, PricePerItem, Quantity, TotalPrice FROM SalesDataHistory where MemberRowGuid != 'ffffffff-ffff-ffff-ffff-ffffffffffff'" );
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<YE_TotalSalesDetails>();
            }
        }

    }
}
