/*
 * Reads the starting cash entry, stored as a SalesData row under the system member GUID and
 * matched by a fixed line item name.
 */
using NewRelic.Api.Agent;
using SQLite;
using System.Linq.Expressions;
using System;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;


public partial class DatabaseEngine : IDisposable
{

    public async Task<double> TotalSalesAmountOfToday_VP()
    {
        // Loads every row and filters in memory, then sums all matches, so rows of 50 and 20 give
        // 70.
        return (await _database!.Table<SalesData>().ToListAsync()).Where(i => i.MemberRowGuid == _SystemRowGuid && i.LineItemName == "Start - contant in kas").ToList().Sum(i => i.TotalPrice);
    }

    public async Task<double> GetStartingCashAmount()
    {
        try
        {
            var list = await _database!.Table<SalesData>().Where(i => i.MemberRowGuid == _SystemRowGuid && i.LineItemName == "Start - contant in kas").ToListAsync();
            return (list.FirstOrDefault() ?? new SalesData()).TotalPrice;
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, @"");
        }

        return 0;
    }

}
