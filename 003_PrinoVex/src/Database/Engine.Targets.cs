/*
 * Looks up a Target by its row GUID, logging when more than one row shares it and falling back to
 * a new Target when none matches or the query throws.
 */
using NewRelic.Api.Agent;
using SQLite;
using System.Linq.Expressions;
using System;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

// ViewPage: Target database operations
public partial class DatabaseEngine
{
    [Trace]
    public async Task<Target> GetTargetByGuid(Guid rowGuid)
    {
        try
        {
            var list = await _database!.Table<Target>().Where(i => i.RowGuid == rowGuid).ToListAsync();
            if (list.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("Duplicate GUID's detected in Target database.");

            // With duplicates, the first row returned is used.
            return list.FirstOrDefault() ?? new Target();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, @"");
        }

        return new Target();
    }

    public async Task<Target> LoadTargetByGuid(Guid rowGuid)
    {
        // Gives the same result as GetTargetByGuid, including its fallback.
        return await GetTargetByGuid(rowGuid);
    }
}
