/*
 * Reads whole tables through the SQLite connection in _database: user settings, ammunition, and
 * sales data filtered by date. Each query catches any exception, logs it with an empty message and
 * returns a new empty list, so a failed query looks to callers like an empty table.
 */
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using SQLite;
using System.Linq.Expressions;
using System.Net.Mail;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<List<UserSettings>> GetAllUserSettingsAsync()
    {
        try
        {
            return await _database.Table<UserSettings>().ToListAsync();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return new List<UserSettings>();
        }
    }

    public async Task<List<SalesData>> GetAllSalesDataAsync(DateTime date)
    {
        try
        {
            // The comparison is strict, so a row whose LastChangeDate equals date is left out, and
            // rows flagged IsDeleted are skipped.
            return await _database.Table<SalesData>().Where(i => i.LastChangeDate < date && !i.IsDeleted).ToListAsync();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return new List<SalesData>();
        }
    }

    public async Task<List<Ammunition>> GetAllAmmunitionsAsync()
    {
        try
        {
            return await _database.Table<Ammunition>().ToListAsync();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return new List<Ammunition>();
        }
    }
}
