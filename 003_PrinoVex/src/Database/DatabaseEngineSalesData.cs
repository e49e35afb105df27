using System.Linq;
using System.Linq.Expressions;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task<List<SalesData>> GetSales()
    {
        // Loads every sale row with no filter, so the result grows with the whole table.
        var sales = await _database.Table<SalesData>().ToListAsync();
        return sales;
    }

    public async Task<double> GetTotalCardSales(EnumPaymentType type, DateTime date)
    {
        // The second argument to GetSalesData is passed as true; its effect is defined elsewhere,
        // so the total covers only what that call returns for the date.
        var data = await GetSalesData(date, true);
        // An empty match sums to zero, so a day with no sales of this type returns 0.
        return data.Where(w => w.Type == type).ToList().Sum(s => s.Amount);
    }

    public async Task<List<Target>> GetTargetsAsync()
    {
        try
        {
            return await _database!.Table<Target>().Where(i => !i.IsDeleted).ToListAsync();
        }
        catch (Exception exception)
        {
            _Log.LogError(exception, "");
            // A query failure returns an empty list, so callers cannot tell an error from having
            // no targets.
            return [];
        }
    }

    public async Task<List<Target>> GetAllTargetsAsync()
    {
        try
        {
            return await _database!.Table<Target>().ToListAsync();
        }
        catch (Exception exception)
        {
            _Log.LogError(exception, "");
            return [];
        }
    }

    public async Task<TimedEvents?> GetTimedEvent(VolatileDataModel.eTimedEvents eventID)
    {
        // Returns null when no record has this event kind, and the first row if several do.
        return await _database!.Table<TimedEvents>().Where(i => i.EventID == eventID).FirstOrDefaultAsync();
    }
}
