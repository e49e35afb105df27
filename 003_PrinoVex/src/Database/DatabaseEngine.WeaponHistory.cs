/*
 * Reads weapon handout history rows from the SQLite connection in _database, using three lookups
 * that all filter on RowGuid. Each one catches any exception, logs it through _Log and returns an
 * empty list or a new WeaponsHandoutHistory, so callers never see null or a thrown error.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<List<WeaponsHandoutHistory>> GetAllHistoryForWeapon(Guid weaponRowGuid)
        {
            try
            {
                // Take(100) limits the result to 100 rows, and since no ordering is given, which
                // rows are returned is not fixed.
                return await _database.Table<WeaponsHandoutHistory>().Where(i => i.RowGuid == weaponRowGuid ).Take(100).ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<WeaponsHandoutHistory>();
            }
        }

        public async Task<WeaponsHandoutHistory> GetLastHistoryForWeapon(Guid rowGuid)
        {          
            try
            {
                DateTime beginningOfTime = new DateTime(2025, 10, 01);
                // HandinDate must equal this exact value, midnight included, for a row to match.
                var result = await _database.Table<WeaponsHandoutHistory>().Where(i => i.RowGuid == rowGuid && i.HandinDate == beginningOfTime).ToListAsync();

                // Of several matches the first one is used, and with none a blank object is
                // returned.
                return result.FirstOrDefault()  ?? new WeaponsHandoutHistory();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new WeaponsHandoutHistory();
            }
        }

        public async Task<WeaponsHandoutHistory> GetHistoryByRowGuid(Guid rowGuid)
        {
            try
            {
                var result = await _database.Table<WeaponsHandoutHistory>().Where(j => j.RowGuid == rowGuid).ToListAsync();

                // A repeated GUID is only logged, and the first row is still returned.
                if (result.Count > 1)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Duplicate GUID's detected in WeaponsHandoutHistory database.");
                }

                return result.FirstOrDefault() ?? new WeaponsHandoutHistory();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new WeaponsHandoutHistory();
            }
        }
    }
}
