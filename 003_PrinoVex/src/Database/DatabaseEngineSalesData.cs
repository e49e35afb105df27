/*
 * Stores and reads sales records, targets and timed events through the shared async database
 * connection. SaveSalesData looks the record up with IsNewerRecordDb and reuses the stored local
 * ID when it exists. Otherwise it takes the named lock, checks again and inserts, then passes the
 * record to RewriteUniqueKey. Writes hold LockDb/UnlockDb by name, while reads query the tables
 * directly.
 */
using System.Linq;
using System.Linq.Expressions;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    /** For NetMQ Client Execution */
    public async Task<SalesData> SaveSalesData(SalesData salesData, bool FromNetMQ)
    {
        _Log.LogInformation("SaveSalesData");

        // When the record already exists, the incoming object takes the stored local ID and
        // nothing is inserted.
        if (await IsNewerRecordDb(salesData) is { RecordExists: true } recordResponsePass1)
        {
            _Log.LogInformation("SaveSalesData() = Record exists! {recordResponsePass1}!", recordResponsePass1);
            salesData.ID = recordResponsePass1.LocalID;
        }
        else
        {
            // A record not yet in the database is treated as new, so any ID it carries is cleared
            // to 0.
            if (salesData.ID != 0)
            {
                _Log.LogInformation("SaveSalesData(). Received a sales data with a DB ID whereas expected 0!");
                salesData.ID = 0;
            }

            if (FromNetMQ)
            {
                // With FromNetMQ set, an unknown record comes back with ID 0, uninserted and
                // without RewriteUniqueKey.
                return salesData;
            }

            await LockDb("SaveSalesData");

            /* We must double check this recordguid agains the db. Maybe since we asked the validation a new record was inserted. */
            if (await IsNewerRecordDb(salesData) is { RecordExists: true } recordResponsePass2)
            {
                _Log.LogInformation("SaveSalesData() = Record exists!");
                salesData.ID = recordResponsePass2.LocalID;
            }
            else
            {
                // Each insert gets a fresh RowGuid.
                salesData.RowGuid = Guid.NewGuid();
                // The day totals select sales by this date.
                salesData.LastChangeDate = DateTime.Now;

                await _database.InsertAsync(salesData);
            }

            UnlockDb("SaveSalesData");
        }

        // Runs both for records found in the database and for records just inserted.
        await RewriteUniqueKey(salesData);

        return salesData;
    }

    public async Task<List<SalesData>> GetSales()
    {
        return await _database.Table<SalesData>().ToListAsync();
    }

    public async Task<double> GetTotalCardSales(EnumPaymentType type, DateTime date)
    {
        var data = await GetSalesData(date, true);
        // Keeps only sales of the given payment type and sums their Amount, so a day with no
        // matching sales gives 0.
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
            // A failed query is logged and yields an empty list rather than throwing.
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
        // Yields null when no row has this event ID.
        return await _database!.Table<TimedEvents>().Where(i => i.EventID == eventID).FirstOrDefaultAsync();
    }

    public  async Task<TimedEvents> SaveTimedEvent(TimedEvents timedEvent)
    {
        await LockDb("SaveTimedEvent");

        try
        {
            // ID 0 marks an event not yet stored, so it is inserted; any other ID updates the
            // existing row.
            if (timedEvent.ID == 0)
            {
                await _database.InsertAsync(timedEvent);
            }
            else
            {
                await _database.UpdateAsync(timedEvent);
            }

            UnlockDb("SaveTimedEvent");
            return timedEvent;
        }
        catch (Exception ex)
        {
            if (_Log.IsEnabled(LogLevel.Error)) _Log.LogError(ex, "");
            return timedEvent;
        }
    }
}
