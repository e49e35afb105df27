/*
 * Part of DatabaseEngine that saves weapon types and weapons handout history rows to the SQLite
 * database. Each write first asks IsNewerRecord whether the incoming record may replace the stored
 * one. The actual write runs between LockDb and UnlockDb with a matching name, with the unlock in
 * a finally block. Exceptions are logged and returned as null or a failed status rather than
 * thrown.
 */
using PrinoVex.Database.Models;
using FluentFTP.Helpers;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Threading.Tasks;
using System;
using System.Security.AccessControl;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace PrinoVex.Database
{
	public partial class DatabaseEngine : IDisposable
	{
        /// <summary>
        /// Weapon types are only ever updated, never inserted here. The passed object is returned
        /// whenever IsNewerRecord reports last_updateprop, even if no row changed; any other status
        /// returns null.
        /// </summary>
        public async Task<WeaponTypes?> SaveWeaponType(WeaponTypes weaponTypes, bool FromNetMQ)
        {
            try
            {
                var newerrecord = await IsNewerRecord(weaponTypes, FromNetMQ);
                if (newerrecord.Status == IsNewerRecordResponse.eIsNewerRecordStatus.last_updateprop)
                {
                    await LockDb("SaveWeaponType");
                    int result;
                    try { result = await _database.UpdateAsync(weaponTypes); }
                    finally { UnlockDb("SaveWeaponType"); }
                    // UpdateAsync returns the affected row count, so the queue is notified only
                    // when exactly one row changed.
                    if (result == 1)
                        App.Engine.MessageQueue.WeaponTypesUpdated(weaponTypes);
                    return weaponTypes;
                }

                return null;

            }
            catch (Exception ex)
            {
                // Failures in IsNewerRecord, the lock or the update all end here.
                _Log.LogError(ex, "");
				return null;
            }
            
        }

        /// <summary>
        /// An ID of 0 means insert and any other ID means update. The result carries inserted,
        /// updated or failed.
        /// </summary>
        public async Task<SaveWeaponHandoutHistoryResponse> SaveWeaponsHandoutHistory(WeaponsHandoutHistory weaponsHandoutHistory, bool FromNetMQ)
        {
            try
            {
                if (weaponsHandoutHistory.ID != 0)
                {
                    // Local edits are stamped before the newer check so that it compares the new
                    // time. Records from NetMQ keep the timestamp they arrived with.
                    if (!FromNetMQ)
                        weaponsHandoutHistory.LastChangeDate = DateTime.Now;

                    var newerrecord = await IsNewerRecord(weaponsHandoutHistory, FromNetMQ);
                    if (newerrecord.Status == IsNewerRecordResponse.eIsNewerRecordStatus.last_updateprop)
                    {
                        if (FromNetMQ)
                            await RewriteUniqueKey(weaponsHandoutHistory);

                        await LockDb("WeaponsHandoutHistory");
                        int result;
                        try { result = await _database.UpdateAsync(weaponsHandoutHistory); }
                        finally { UnlockDb("WeaponsHandoutHistory"); }
                        if (result == 1)
                            return new SaveWeaponHandoutHistoryResponse() { WeaponHandout = weaponsHandoutHistory, Status = SaveWeaponHandoutHistoryResponse.eSaveStatus.updated };

                        _Log.LogInformation("Unable to weaponsHandoutHistory to the database.");
                    }
                    else
                    {
                        _Log.LogInformation("SaveWeaponsHandoutHistory(). Received a weapons handout history with a DB ID whereas expected 0!");
                    }
                }
                else
                {
                    // Only local inserts get a fresh RowGuid; records from NetMQ keep the one they
                    // arrived with.
                    if (!FromNetMQ)
                        weaponsHandoutHistory.RowGuid = Guid.NewGuid();

                    await LockDb("WeaponsHandoutHistory");
                    int result;
                    try { result = await _database.InsertAsync(weaponsHandoutHistory); }
                    finally { UnlockDb("WeaponsHandoutHistory"); }
                    if (result == 1)
                        return new SaveWeaponHandoutHistoryResponse() { WeaponHandout = weaponsHandoutHistory, Status = SaveWeaponHandoutHistoryResponse.eSaveStatus.inserted };

                    _Log.LogInformation("Unable to weaponsHandoutHistory to the database.");
                }

                // Reached when the newer check rejects the record or the write changes a row count
                // other than one.
                return new SaveWeaponHandoutHistoryResponse() { WeaponHandout = weaponsHandoutHistory, Status = SaveWeaponHandoutHistoryResponse.eSaveStatus.failed };
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // On an exception the response holds a new empty record, not the caller's object.
                return new SaveWeaponHandoutHistoryResponse() { WeaponHandout = new WeaponsHandoutHistory(), Status = SaveWeaponHandoutHistoryResponse.eSaveStatus.failed };
            }
        }

    }

}
