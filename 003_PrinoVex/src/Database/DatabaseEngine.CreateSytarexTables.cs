/*
 * Creates the three Sytarex tables during a database upgrade, or migrates existing ones to match
 * their model classes, and returns whether all three succeeded.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private async Task<bool> CreateSytarexTables()
    {
        StatusMessageChanged?.Invoke(this, "Upgrading database...");
        var statementCreateSytarexCards = await _database.CreateTableAsync<SytarexCards>();
        // Both Created and Migrated count as success, so rerunning the upgrade on a database that
        // already has the table still passes.
        var statusCreateSytarexCards = statementCreateSytarexCards is CreateTableResult.Created
            or CreateTableResult.Migrated;
        var statementCreateSytarexResults = await _database.CreateTableAsync<SytarexResults>();
        var statusCreateSytarexResults = statementCreateSytarexResults is CreateTableResult.Created
            or CreateTableResult.Migrated;
        var statementCreateSytarexTypes = await _database.CreateTableAsync<SytarexTypes>();
        var statusCreateSytarexTypes = statementCreateSytarexTypes is CreateTableResult.Created
            or CreateTableResult.Migrated;
        // All three creations run before this check, so one failure does not skip the rest.
        var success = statusCreateSytarexCards && statusCreateSytarexResults && statusCreateSytarexTypes;
        if (!success)
            _Log.LogError("Failed to create SytarexCards, SytarexResults, SytarexTypes  table during upgrade from 0.0.27");
        return success;
    }
}
