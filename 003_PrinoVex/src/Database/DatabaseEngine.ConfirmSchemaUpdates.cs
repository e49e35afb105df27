/*
 * Runs one-time schema upgrades on the SQLite connection, using the CreateTableAsync result for
 * the results table as a probe for whether an upgrade is due. If it reports Created or Migrated,
 * the method raises a status message, then creates or migrates the shooter table, clears its
 * SYTAREX registration flag on every row, and creates or migrates the types and results tables.
 * Each step logs its own failure, and the combined outcome is returned.
 */
#pragma warning disable CS8629  // LOGCODE warning is okay
#pragma warning disable CS8981


using PrinoVex.Database.Models;

using Microsoft.Extensions.Logging;

using SQLite;


namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<bool> ConfirmSchemaUpdatesAsync()
        {
            bool success = false;

            // get schema creation result from SQLite
            // (relevant if recreating an empty database from a .sql scrip)
            CreateTableResult result = await _database.CreateTableAsync<SytarexResults>();

            // Only a Created or Migrated result starts the upgrade; any other result skips every
            // step and returns false.
            if (result == CreateTableResult.Created || result == CreateTableResult.Migrated)
            {
                // Copying the event to a local first means a handler removed after the null check
                // is still not invoked through a null reference.
                StatusMessageChangedHandler? pub = StatusMessageChanged;
                pub?.Invoke(this, "Upgrading database...");

                // basic schema upgrades
                result = await _database.CreateTableAsync<ShooterDataModel>();
                success = result == CreateTableResult.Created || result == CreateTableResult.Migrated;
                if (success)
                {
                    // .. reset the SYTAREX registration of existing entries
                    var raw = await _database.Table<ShooterDataModel>().ToListAsync();
                    // Each row is written back separately, so the reset costs one update per row;
                    // an empty table does nothing.
                    foreach (var current in raw)
                    {
                        current.Registered_For_SYTAREX = false;
                        await _database.UpdateAsync(current);
                    }
                }
                else
                {
                    _Log.LogError("Failed to create ShooterDataModel table during upgrade from 0.0.23");
                }

                // SYTAREX_Types migrations
                result = await _database.CreateTableAsync<SytarexTypes>();
                // With &=, the flag stays false once an earlier step has failed, so one failure
                // makes the whole result false.
                success &= result == CreateTableResult.Created || result == CreateTableResult.Migrated;
                if (success)
                {
                    // ok
                }
                else
                {
                    _Log.LogError("Failed to change schema SYTAREX_Types table during upgrade from 0.0.23");
                }

                // SYTAREX_Register migrations
                result = await _database.CreateTableAsync<SytarexResults>();
                success &= result == CreateTableResult.Created || result == CreateTableResult.Migrated;
                if (success)
                {
                    // ok
                }
                else
                {
                    _Log.LogError("Failed to change schema SYTAREX_Register table during upgrade from 0.0.23");
                }
            }
            // False means either that no upgrade was started or that at least one step failed.
            return success; // reason for failure logged at source
        }
    }
}
