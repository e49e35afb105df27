using SQLite;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Weapon category
        /// <summary>
        /// Save the weapon category.
        /// Which means update if it is already present,
        /// or insert if it does not exist.
        /// </summary>
        /// <returns>The saved weapon category, or an empty one when nothing was saved.</returns>
        public async Task<WeaponCategory> SaveWeaponCategory(WeaponCategory weaponCategory, bool FromNetMQ = false)
        {
            // Every return in the try block unlocks the database before returning.
            await LockDb("SaveWeaponCategory");
            try
            {
                // The incoming ID is never used as the local key; it is always reset to 0 before
                // the existence and newer-record check.
                if (0 != weaponCategory.ID)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("SaveWeaponCategory(). Reset the ID to 0 for WeaponID: {weapon_category}", weaponCategory.ID);
                    }
                    weaponCategory.ID = 0;
                }

                // Check whether the new record is newer than the one on the server.
                IsNewerRecordResponse result = await IsNewerRecord(weaponCategory, FromNetMQ);

                // Only a record that does not exist yet is inserted; that branch returns here, so
                // the update path below runs only for existing records.
                if (!result.RecordExists)
                {
                    // RowGuid is a "computed column in SQLite" and must return a GUID.
                    weaponCategory.RowGuid = Guid.NewGuid();
                    // InsertAsync returns the number of rows added, so 1 means the category was
                    // stored.
                    int insertResult = await _database.InsertAsync(weaponCategory);
                    UnlockDb("SaveWeaponCategory"); if (1 == insertResult) return weaponCategory; else return new WeaponCategory();
                }

                // An existing record that is not newer is left untouched, and the caller gets a
                // freshly constructed category instead of its input.
                if (!result.IsNewerRecord) { UnlockDb("SaveWeaponCategory"); return new WeaponCategory(); }

                // The key is rewritten before the update, so the update is applied to the row
                // identified by the rewritten key.
                await RewriteUniqueKey(weaponCategory);

                // UpdateAsync returns the number of rows changed; anything other than exactly 1 is
                // treated as a failed save.
                int sqliteResult = await _database.UpdateAsync(weaponCategory);
                UnlockDb("SaveWeaponCategory"); if (1 == sqliteResult) return weaponCategory; else return new WeaponCategory();
            }
            catch (Exception Ex)
            {
                if (_Log.IsEnabled(LogLevel.Error))
                {
                    _Log.LogError(Ex, "");
                }
                // Callers detect a failed save by receiving a freshly constructed category instead
                // of their input.
                WeaponCategory emptyWeaponCategory = new();
                UnlockDb("SaveWeaponCategory");
                return emptyWeaponCategory;
            }
        }
        #endregion

        #region Weapon type
        /// <summary>
        /// Save the weapon type.
        /// Which means update if it is already present,
        /// or insert if it does not exist.
        /// </summary>
        /// <returns>The saved weapon type, or an empty one when nothing was saved.</returns>
        public async Task<WeaponTypes> SaveWeaponType(WeaponTypes weaponTypes, bool FromNetMQ = false)
        {
            await LockDb("SaveWeaponType");
            try
            {
                // Check whether the new record is newer than the one on the server.
                if (0 != weaponTypes.ID)
                {
                    _Log.LogInformation("SaveWeaponType(). Received a weapon type with a DB ID whereas expected 0!");
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("SaveWeaponType(): weight {weight}, weight {weight}", weaponTypes.weight, weaponTypes.weight);
                    }
                    weaponTypes.ID = 0;
                }

                IsNewerRecordResponse result = await IsNewerRecord(weaponTypes, FromNetMQ);
                if (!result.RecordExists)
                {
                    int insertResult = await _database.InsertAsync(weaponTypes);
                    UnlockDb("SaveWeaponCategory"); if (1 == insertResult) return weaponTypes; else return new WeaponTypes();
                }

                // An older or equal incoming version is ignored and an empty weapon type is
                // returned.
                if (!result.IsNewerRecord) { UnlockDb("SaveWeaponCategory"); return new WeaponTypes(); }

                await RewriteUniqueKey(weaponTypes);

                int sqliteResult = await _database.UpdateAsync(weaponTypes);
                UnlockDb("SaveWeaponCategory"); if (1 == sqliteResult) return weaponTypes; else return new WeaponTypes();
            }
            catch (Exception Ex)
            {
                _Log.LogInformation("Unable to SaveMember to the database.");
                _Log.LogError(Ex, "");
                WeaponTypes emptyWeaponType = new();
                // The lock is released here too, so an exception does not leave the database
                // locked.
                UnlockDb("SaveWeaponCategory");  return emptyWeaponType;
            }
        }
        #endregion
    }
}
