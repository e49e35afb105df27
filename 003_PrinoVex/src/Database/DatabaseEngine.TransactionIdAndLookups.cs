/*
 * Serves lookups and transaction IDs over the engine's SQLite connection: a non-deleted canteen
 * item found by barcode goes to a callback, inserting a timestamped row under the engine lock
 * yields a new ID, and the attendance and sales-history reads return empty lists when the query
 * throws.
 */
using SQLite;
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task GetCanteenItem(string barcode, Func<CanteenItems, System.Threading.Tasks.Task> handler)
    {
        // When no item matches, this gives null, and the handler still receives it.
        var currentEntity = await _database.Table<CanteenItems>().Where(i => i.Barcode == barcode && !i.IsDeleted).FirstOrDefaultAsync();
        await handler(currentEntity);
    }
    public async Task<string> GetTransactionID()
    {
        var data = new TransactionIdData()
        {
            LastChangeDate = System.DateTime.Now
        };

        await LockDb("GetTransactionID");
        try
        {
            await _database.InsertAsync(data);
        }
        finally
        {
            // Released in finally so that a failed insert does not leave the lock held.
            UnlockDb("GetTransactionID");
        }

        int id = data.ID; //set when inserting
        return id.ToString();
    }
    public async Task<List<Attendance>> GetAttendance(DateTime date)
    {
        try
        {
            // The comparison is inclusive, so entries stamped exactly at date are returned.
            return await _database.Table<Attendance>().Where(j => j.EntryDate >= date).ToListAsync();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return new List<Attendance>();
        }
    }
    public async Task<List<SalesDataHistory>> GetSalesDataHistory()
    {
        try
        {
            return await _database.Table<SalesDataHistory>().ToListAsync();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return new List<SalesDataHistory>();
        }
    }
}
