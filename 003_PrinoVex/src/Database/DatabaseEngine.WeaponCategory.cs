/*
 * Saves weapon categories to the SQLite database and marks them deleted. A category with ID 0 is
 * inserted under the database lock and gets a RowGuid if it has none; a one-row insert notifies
 * the message queue. Any other category, or an insert that affects no row, goes to an update
 * instead. Deleting looks the category up by RowGuid, sets IsDeleted and saves it again.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task<WeaponCategory> SaveWeaponCategory(WeaponCategory weaponCategory, bool FromNetMQ = false)
    {
        if (weaponCategory.ID != 0)
        {
            // A category from NetMQ gets its ID reset to 0, so it is inserted as a new row instead
            // of updating the local row that has that ID.
            if (FromNetMQ)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("Saveweapon(). Received a weapon with a DB ID whereas expected 0!");
                }
                weaponCategory.ID = 0;
            }
        }

        if (weaponCategory.ID == 0)
        {
            await LockDb("SaveWeaponCategory");
            // A new category gets its RowGuid here, by which it is found, changed and deleted.
            if (weaponCategory.RowGuid == Guid.Empty) weaponCategory.RowGuid = Guid.NewGuid();
            int affected;
            try
            {
                affected = await _database.InsertAsync(weaponCategory);
            }
            finally
            {
                UnlockDb("SaveWeaponCategory");
            }
            // An insert counts as done only if exactly one row was affected; any other count falls
            // through to the update below.
            if (1 == affected)
            {
                App.Engine.MessageQueue.WeaponCategoryUpdated(weaponCategory);
                return weaponCategory;
            }

            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("Unable to SaveWeaponCategory to the database.");
            }
        }
        // Runs without LockDb, for a nonzero ID or after a failed insert.
        await _database.UpdateAsync(weaponCategory);

        return weaponCategory;
    }

    public async Task<bool> DeleteWeaponCategory(Guid rowGuid)
    {
        var category = await getWeaponCategory(rowGuid);

        // The lookup result is used without a null check, so a missing category is detected only
        // by its empty RowGuid.
        if (Guid.Empty == category.RowGuid)
            return false;

        category.IsDeleted = true;
        await SaveWeaponCategory(category, false);
        return true;
    }
}
