/*
 * Initializes the database: a newly created version table means a fresh database, which is
 * rebuilt, and otherwise the stored version is read and upgraded when it is old.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task Initialize()
    {
        _logger.LogInformation("Database engine light is initializing...");

        var createResult = await _database.CreateTableAsync<DatabaseVersion>();
        // Created only when the table did not exist yet, so there is no stored version to read.
        if (createResult == CreateTableResult.Created)
        {
            await RebuildDatabase(_database);
            return;
        }

        DatabaseVersion lastVersion = await GetCurrentVersion();
        if (IsOldDbVersion(lastVersion))
            await UpgradeDatabase(lastVersion);
    }
}
