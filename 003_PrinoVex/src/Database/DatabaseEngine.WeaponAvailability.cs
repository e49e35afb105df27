/*
 * Reads weapon counts, weapon lists and handout history through the shared _database connection.
 * Every query catches its own exceptions, logs them via _Log and returns a fallback value instead
 * of throwing.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
namespace PrinoVex.Database;
public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// The count runs in SQLite and includes only weapons whose Available flag equals the argument
    /// and that are not deleted, in maintenance or checked out.
    /// </summary>
    public async Task<int> CountAvailableWeaponsAsync(bool available = true)
    {
        try
        {
            return await _database.Table<Weapons>()
            .Where(x =>
                x.Available == available
                && !x.IsDeleted
                && !x.MaintenanceEnabled
                &&!x.IsCheckedOut
            ).CountAsync();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            // -1 lets callers tell a failed query apart from a real count of zero.
            return -1;
        }
    }

    public async Task<List<Weapons>> GetOrderedWeaponsByOrderID(bool isCheckedOut, bool isMaintenanceEnabled)
    {
        try
        {
            // The filtering happens in SQL, while sorting by WapenID happens in memory after
            // loading.
            var filter = await _database.Table<Weapons>()
                .Where(i =>
                 !i.IsDeleted
                 && i.IsCheckedOut == isCheckedOut && i.MaintenanceEnabled == isMaintenanceEnabled
                ).ToListAsync();

            filter.Count(P => !P.IsDeleted);
            return filter.OrderBy(O => O.WapenID).ToList();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            // An empty list on failure looks the same as having no matching weapons.
            return new List<Weapons>();
        }
    }

    public async Task<WeaponsHandoutHistory> GetWeaponHandoutHistoryByRowGuid(Guid rowGuid)
    {
        try
        {
            // Yields the first row whose RowGuid matches, or null when there is none.
            return (await _database.Table<WeaponsHandoutHistory>().
                Where(g => g.RowGuid == rowGuid).ToListAsync()
                ).Where(l => l.RowGuid == rowGuid)
                .FirstOrDefault();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            // The null! suppresses the nullable warning, so callers get null on failure just as
            // they do when no row matches.
            return null!;
        }

    }
}
