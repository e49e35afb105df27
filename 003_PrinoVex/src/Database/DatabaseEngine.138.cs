/*
 * Reads all BrivevioLog rows, swaps the stored SalesDataHistory rows for a new list, and rebuilds
 * a connection by dropping DatabaseVersion, calling BuildDatabase and then recording the version.
 */
using System.Text.Json;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<List<BrivevioLog>> GetLastBrivevioLogs()
    {
        // Returns every row, unfiltered and unlimited.
        return await _database.Table<BrivevioLog>().ToListAsync();
    }

    public async Task AddSalesDataHistoryBulk(List<SalesDataHistory> salesDataHistoryList)
    {
        // Payment processors skip this, leaving existing rows unchanged.
        if (App.Engine.IsPaymentProcessor) return;

        // Clearing first leaves only the supplied list stored.
        await this._database.DeleteAllAsync<SalesDataHistory>();

        // True runs all inserts in one transaction.
        await _database.InsertAllAsync(salesDataHistoryList, true);
    }

    public async Task<bool> RebuildDatabase(SQLiteAsyncConnection dbToRebuild)
    {
        await dbToRebuild.DropTableAsync<DatabaseVersion>();

        var result = await BuildDatabase(dbToRebuild, CreateTableResult.Created);

        // Runs after BuildDatabase; BuildDatabase's result is returned.
        await SetCurrentVersion(dbToRebuild);
        return result;
    }
}
