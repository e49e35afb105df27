/*
 * Looks up Target rows in the SQLite table by row GUID or by name, returning a fresh default
 * Target or 0 instead of null when nothing matches.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using SQLite;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Deleted rows can match here, unlike in the name lookup.
    /// </summary>
    public async Task<Target> GetTargetById(Guid rowGuid)
    {
        var row = (await _database.Table<Target>()
            .Where(j => j.RowGuid == rowGuid).ToListAsync())
            .FirstOrDefault();

        if (row == null)
            return new();
        return row;
    }

    public async Task<Target> GetTargetByName(string targetName)
    {
        // Soft-deleted rows are skipped, and the first of all loaded matches is returned.
        var row = (await _database.Table<Target>()
            .Where(i => i.TargetName == targetName && !i.IsDeleted).ToListAsync())
            .FirstOrDefault();

        if (row == null)
            return new();
        return row;
    }

    public async Task<int> GetTargetId(Guid rowGuid)
    {
        try
        {
            var row = (await _database.Table<Target>()
                    .Where(i => i.RowGuid == rowGuid).ToListAsync())
                .FirstOrDefault();
            if (row == null)
                return 0;
            return row.ID;
        }
        catch (Exception ex)
        {
            // A query exception is logged and yields 0, the same result as a missing row.
            _Log.LogError(ex, "");
            return 0;
        }
    }
}
