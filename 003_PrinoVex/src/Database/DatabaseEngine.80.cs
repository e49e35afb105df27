using SQLite;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging.Abstractions;
using PrinoVex.Database.Models;

namespace  PrinoVex.Database;

/// <summary>
/// Represents the central database engine responsible for managing SQLite database initialization, table creation, user authentication, role resolution, and user settings.
/// </summary>
public partial class DatabaseEngine : IDisposable
{
    private readonly ILogger<DatabaseEngine> _Log = Log;

    #region private بِسْمِ اللهِ الرَّحْمٰنِ الرَّحِيْمِ variables

    private SQLiteAsyncConnection _database;

    public async Task<List<UserRoles>> GetAllUserRolesAsync()
    {
        List<UserRoles> DBresult = [];
        try
        {
            // Any failure, including the connection not yet being opened, is logged and leaves the
            // empty list, so callers cannot tell an error from no roles.
            DBresult = await _database.Table<UserRoles>().ToListAsync();
        }
        catch(Exception Ex)
        {
            _Log.LogError(Ex, "");
        }
        return DBresult;
    }

    /// <summary>
    /// Asynchronously retrieves the user settings with the given Guid. If Guid usersettings doesn't exist a new UserSettings is returned.
    /// </summary>
    internal async Task<UserSettings> GetUserSettingsByGuidAsync(Guid userSettingRowGuid)
    {
        try
        {
            // Deleted rows are filtered out, so a soft-deleted row with a matching RowGuid is
            // treated like a missing one and yields a fresh default object.
            List<UserSettings> userSettings = await _database.Table<UserSettings>().Where(i => i.RowGuid == userSettingRowGuid && !i.IsDeleted).ToListAsync();
            // If more than one live row shares the Guid, only the first returned is used.
            return (userSettings.FirstOrDefault() ?? new UserSettings());
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            // Callers get a default object on failure, never null.
            return new UserSettings();
        }
    }
    #endregion
}
