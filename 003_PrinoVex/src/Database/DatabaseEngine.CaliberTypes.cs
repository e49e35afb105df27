/*
 * Reads caliber rows not flagged deleted, all caliber-type rows, or one caliber type by row GUID
 * through the class's SQLite connection. Each method logs any exception and returns an empty list
 * or a new default object, never null.
 */
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    #region Caliber

    public partial class DatabaseEngine
    {
        public async Task<List<Models.Caliber>> GetCalibersAsync()
        {
            try
            {
                return await _database.Table<Models.Caliber>()
                    .Where(i => i.IsDeleted == false)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return [];
            }
        }
    }

    #endregion

    #region CaliberTypes

    public partial class DatabaseEngine
    {
        public async Task<List<Models.CaliberTypes>> GetCaliberTypesAsync()
        {
            try
            {
                // Unlike the caliber query, no IsDeleted filter applies here, so every row is
                // returned.
                return await _database.Table<Models.CaliberTypes>().ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return [];
            }
        }

        public async Task<Models.CaliberTypes> GetCaliberTypeAsync(Guid rowGuid)
        {
            try
            {
                var collectedData = await _database.Table<Models.CaliberTypes>()
                    .Where(j => j.RowGuid == rowGuid)
                    .ToListAsync();

                // Fetching a list rather than a single row lets duplicates be detected; with two
                // matches the message is logged and the first row is still returned.
                if (collectedData.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Duplicate GUID's detected in CaliberTypes database.");

                // With no match, a new default CaliberTypes comes back, so callers cannot test for
                // null to detect a missing row.
                return collectedData.FirstOrDefault() ?? new Models.CaliberTypes();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new Models.CaliberTypes();
            }
        }
    }

    #endregion
}
