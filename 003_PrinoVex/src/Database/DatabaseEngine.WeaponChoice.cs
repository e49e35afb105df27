/*
 * Reads weapon rows from the SQLite table that are not deleted, not checked out and not under
 * maintenance, narrowed by caliber type, weapon type and availability. The nullable overload skips
 * any filter left null and sorts by Id. The other overload always applies all three filters. Both
 * log any exception and return an empty list instead of throwing.
 */
using SQLite;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
		public async Task<List<Weapons>> GetWeaponsByFilters(Guid? caliberTypeRowGuid, Guid? weaponTypeRowGuid, bool? available)
        {
            try
            {
                var query = _database.Table<Weapons>()
                    .Where(i => !i.IsDeleted && !i.IsCheckedOut && !i.MaintenanceEnabled);
                if (caliberTypeRowGuid.HasValue)
                {
                    var caliber = caliberTypeRowGuid.Value;
                    query = query.Where(i => i.CaliberTypesRowGuid == caliber);
                }
                if (weaponTypeRowGuid.HasValue)
                {
                    var weaponType = weaponTypeRowGuid.Value;
                    query = query.Where(i => i.WeaponTypesRowGuid == weaponType);
                }
                if (available.HasValue)
                {
                    var isAvailable = available.Value;
                    query = query.Where(i => i.Available == isAvailable);
                }

                var weapons = await query.ToListAsync();
                // Sorting runs in memory after the query; for example, Ids 7, 2, 5 come back as 2,
                // 5, 7.
                return weapons.OrderBy(i => i.Id).ToList();
            }
            catch (Exception ex)
            {
                // Callers cannot tell a failed query from one that matched nothing.
                _Log.LogError(ex, "");
                return new List<Weapons>();
            }
        }

        /// <summary>
        /// This overload applies no ordering, so rows come back in whatever order the database
        /// returns.
        /// </summary>
        public async Task<List<Weapons>> GetWeaponsByFilters(Guid caliberTypeRowGuid, Guid weaponTypeRowGuid, bool available)
        {
            try
            {
                var query = _database.Table<Weapons>()
                    .Where(i => i.CaliberTypesRowGuid == caliberTypeRowGuid
                        && i.WeaponTypesRowGuid == weaponTypeRowGuid
                        && i.Available == available
                        && !i.MaintenanceEnabled
                        && !i.IsDeleted
                        && !i.IsCheckedOut);

                return await query.ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<Weapons>();
            }
        }
    }
}
