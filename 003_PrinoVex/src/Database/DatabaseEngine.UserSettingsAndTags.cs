/*
 * Reads one user-settings row and one tag-type or tag row by key from the shared SQLite
 * connection, returning a fresh default object instead of null when nothing matches or, for the
 * tag lookups, when the query throws.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Runtime.InteropServices;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Soft-deleted rows are excluded, so a settings row with IsDeleted set behaves as missing and
    /// yields default settings.
    /// </summary>
    public async Task<UserSettings> GetUserSettingsAsync(int lid_NR)
    {
        UserSettings? user_Settings =
        (
            await _database
                .Table<UserSettings>()
                .Where(i => i.Lid_NR == lid_NR && !i.IsDeleted)
                .ToListAsync()
        ).FirstOrDefault();

        return user_Settings ?? new UserSettings();
    }

    /// <summary>
    /// Although declared nullable, every path returns an object.
    /// </summary>
    public async Task<UserTagTypes?> GetUserTagTypeAsync(Guid rowGuid)
    {
        try
        {
            var user_TagTypes =
            (
                await _database
                    .Table<UserTagTypes>()
                    .Where(j => j.RowGuid == rowGuid)
                    .ToListAsync()
            );

            // Duplicates are only logged; the first row of the unordered result list is still
            // returned.
            if (user_TagTypes.Count > 1)
                if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("Duplicate GUID's detected in UserTagTypes database.");

            return user_TagTypes.FirstOrDefault() ?? new UserTagTypes();
        }
        catch (Exception e)
        {
            // The exception is logged and swallowed, so callers get the same default object as for
            // a missing row.
            _Log.LogError(e, "");
            return new UserTagTypes();
        }
    }

    public async Task<UserTags> GetUserTagAsync(Guid rowGuid)
    {
        try
        {
            var user_Tags =
            (
                await _database
                    .Table<UserTags>()
                    .Where(j => j.RowGuid == rowGuid)
                    .ToListAsync()
            );

            // Same duplicate handling as for tag types: logged, then the first row wins.
            if (user_Tags.Count > 1)
                if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("Duplicate GUID's detected in UserTags database.");

            return user_Tags.FirstOrDefault() ?? new UserTags();
        }
        catch (Exception e)
        {
            _Log.LogError(e, "");
            return new UserTags();
        }
    }
}
