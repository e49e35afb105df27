/*
 * Looks up Weapons rows through the shared _database connection by member GUID, by club number or
 * by row GUID. The two list lookups catch any exception, log it and return an empty list, while
 * the row-GUID lookup lets exceptions propagate. Duplicate matches are only logged, never
 * rejected.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Collections.Concurrent;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<List<Weapons>> GetWeaponByMemberGuid(Guid memberRowGuid)
        {
            try
            {
                return await _database.Table<Weapons>().Where(x => x.MemberRowGuid == memberRowGuid).ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // An empty list here looks the same to callers as a query with no matches.
                return new List<Weapons>();
            }
        }

        public async Task<List<Weapons>> GetWeaponByNumber(int number)
        {
            try
            {
                List<Weapons> items = await _database.Table<Weapons>().Where(x => x.WeaponClubNumber == number).ToListAsync();
                // More than one match is logged, but every match is still returned.
                if (items.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation($"Duplicate weaponnumbers detected in Weapons database.");

                return items;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<Weapons>();
            }
        }

        public async Task<Weapons> GetBaseWeapons(Guid rowGuid)
        {
            List<Weapons> weapons = await _database.Table<Weapons>().Where(i => i.RowGuid == rowGuid).ToListAsync();
            if (weapons.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"Duplicate GUID's detected in Weapons database.");

            // With no match, a new default Weapons is returned, so callers never receive null.
            return weapons.FirstOrDefault() ?? new Weapons();
        }
    }
}
