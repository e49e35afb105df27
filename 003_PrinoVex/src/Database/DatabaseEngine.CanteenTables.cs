/*
 * Creates or migrates the canteen stock table and then the canteen items table, stopping at the
 * first that fails, then writes back every items row whose name contains "Koffie" in any letter
 * case. Callers get false when either step fails, and the failure is logged.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> InitialiseDatabase()
    {
        StatusMessageChanged?.Invoke(this, "Upgrading database...");
        CreateTableResult result = await _database.CreateTableAsync<CanteenItemsStock_SOD>();
        // Only a Created or Migrated result counts as success.
        bool success = (CreateTableResult.Migrated == result) || (CreateTableResult.Created == result);

        if (success)
        {
            result = await _database.CreateTableAsync<CanteenItems>();
            success = ((CreateTableResult.Migrated == result) || (CreateTableResult.Created == result)) & success;

            if (success)
            {
                //re-iterate all of the items in the current canteenTable and work from there
                foreach (CanteenItems t in await _database.Table<CanteenItems>().ToListAsync())
                {
                    if (t.LineItemName.Contains("Koffie", StringComparison.OrdinalIgnoreCase))
                    {
                        // The row is saved unchanged, so every column is written again under the
                        // current table schema.
                        await _database.UpdateAsync(t);
                    }
                }
            }
        }

        if (!success)
        {
            // Logged once, whichever table step failed.
            _Log.LogError("Failed to change schema SalesDataHistory table during upgrade from 0.0.20");
        }

        return success;
    }
}
