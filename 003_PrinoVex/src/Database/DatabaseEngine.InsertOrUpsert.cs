/*
 * Looks up stored records and aligns the ID of an in-memory model with them. The target lookup
 * queries by ID through the shared SQLite connection. Each overload for calibers, weapons, handout
 * history and ammunition categories finds a record by RowGuid and copies its ID onto the model, or
 * sets the ID to zero when nothing matches. These overloads only change the model and write
 * nothing to the database.
 */
using System.Diagnostics.CodeAnalysis;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    #region Target
    public async Task<Target> GetTargetByIdAsync([MaybeNull] Target? target)
    {
        // A null target, or one whose ID is 0, returns null without a query.
        if (target is null || target.ID == 0)
            return null;

        Target result = await _connection.Table<Target>().Where(x => x.ID == target.ID).FirstOrDefaultAsync();

        if (result is not null)
            target.ID = result.ID;

        return result;
    }
    #endregion
    #region Caliber
    public async Task InsertOrUpsertAsync(Caliber caliber)
    {
        var record = await GetCaliberByRowGuid(caliber.RowGuid);

        // A returned record with an empty RowGuid counts as no match, so the lookup must return an
        // object even when nothing is found.
        if (Guid.Empty == record.RowGuid)
        {
            caliber.ID = 0;
        }
        else
        {
            caliber.ID = record.ID;
        }
    }
    #endregion
    #region Weapons
    public async Task InsertOrUpsertAsync(Weapons weapon)
    {
        var record = await GetWeaponByGuid(weapon.RowGuid);

        if (Guid.Empty == record.RowGuid)
        {
            weapon.ID = 0;
        }
        else
        {
            weapon.ID = record.ID;
        }
    }
    #endregion
    #region WeaponsHandoutHistory
    public async Task InsertOrUpsertAsync(WeaponsHandoutHistory weaponHandoutHistory)
    {
        // An unknown handout entry ends with ID 0, while a known one takes the stored ID.
        var record = await GetWeaponsHandoutHistoryByGuid(weaponHandoutHistory.RowGuid);

        if (Guid.Empty == record.RowGuid)
        {
            weaponHandoutHistory.ID = 0;
        }
        else
        {
            weaponHandoutHistory.ID = record.ID;
        }
    }
    #endregion
    #region AmmunitionCategories
    public async Task InsertOrUpsertAsync(AmmunitionCategories ammunitionCategory)
    {
        var record = await GetAmmunitionCategoryByGuid(ammunitionCategory.RowGuid);

        if (Guid.Empty == record.RowGuid)
        {
            ammunitionCategory.ID = 0;
        }
        else
        {
            ammunitionCategory.ID = record.ID;
        }
    }
    #endregion
}
