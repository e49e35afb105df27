/*
 * Three async lookups on the SQLite connection in _database turn a weapon's row GUID or a
 * weapon-type enum into stored data; each logs any exception through _Log and returns a fallback
 * value instead of throwing.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq.Expressions;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<int> GetWeaponRowId(Guid rowGuid)
        {
            try
            {
                List<Weapons> w = await _database.Table<Weapons>().Where(i => i.RowGuid == rowGuid).ToListAsync();
                Trace.WriteLine($"Found {w.Count} records");
                // With no match, the ID of a newly constructed Weapons is returned; an exception
                // yields 0.
                return (w.FirstOrDefault() ?? new Weapons()).ID;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return 0;
            }
        }
        public async Task<int> GetTotalWeaponsHasBeenCleaned(Guid weaponsRowGuid)
        {
            try
            {
                // Counts this weapon's handout-history rows that are neither marked cleaned nor
                // deleted, with SQLite doing the counting.
                int s = await _database.Table<WeaponsHandoutHistory>().Where(i => i.WeaponsRowGuid == weaponsRowGuid && !i.IsCleaned && !i.IsDeleted).CountAsync();
                return s;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return 0;
            }
        }
        public async Task<WeaponTypes> GetWeaponsTypesByEnum(PrinoVex.Models.EnumWeaponTypes weaponType)
        {
            try
            {
                // The enum member's name must equal WeaponTypes.Name, so renaming a member stops
                // it matching its row.
                string search = weaponType.ToString();
                List<WeaponTypes> w = await _database.Table<WeaponTypes>().Where(i => i.Name == search).ToListAsync();
                Trace.WriteLine($"Found {w.Count} records");
                // Callers get an empty WeaponTypes both for no match and for a failed query.
                return w.FirstOrDefault() ?? new WeaponTypes();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new WeaponTypes();
            }
        }
    }
}
