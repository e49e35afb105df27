/*
 * Async reads over the SQLite tables for weapon types and handout history, sharing the class's
 * _database connection and _Log logger. The weapon type reads log any exception and return an
 * empty list or a blank WeaponTypes, so callers see no error.
 */
using System.Linq;
using PrinoVex.Database.Models;
using PrinoVex.Platforms.Windows.Printers;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<List<WeaponTypes>> SelectAllFromWeaponTypesAsync()
        {
            try
            {
                return await _database.Table<WeaponTypes>().ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
            }

            return new List<WeaponTypes>();
        }

        public async Task<WeaponTypes> SelectByRowGuidFromWeaponTypesAsync(Guid rowGuid)
        {
            try
            {
                List<WeaponTypes> result = await _database.Table<WeaponTypes>().Where(j => j.RowGuid == rowGuid).ToListAsync();
                // Duplicate RowGuid rows are only logged; the first row found is returned.
                if (result.Count > 1 && _Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("Duplicate GUID's detected in WeaponTypes database.");
                // No match yields a new WeaponTypes, never null.
                return result.FirstOrDefault() ?? new WeaponTypes();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
            }
            return new WeaponTypes();
        }

        public async Task<int> CountFromWeaponsHandoutHistoryByWeaponsRowGuidAsync(Guid weaponsRowGuid)
        {
            // Soft-deleted rows are excluded, and exceptions here reach the caller.
            return await _database.Table<WeaponsHandoutHistory>().Where(i => i.WeaponsRowGuid == weaponsRowGuid && !i.IsDeleted).CountAsync();
        }
    }
}
