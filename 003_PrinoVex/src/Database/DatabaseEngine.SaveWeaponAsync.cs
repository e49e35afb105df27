/*
 * Saves one weapon to the SQLite store and reports whether it was inserted, updated, left
 * unchanged or failed. Local saves are stamped with the current time, while records from the
 * message queue are first checked against the stored copy through IsNewerRecord. Every return path
 * calls UnlockDb. Each successful write is passed on through the message queue and raised as
 * OnWeaponsChanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<SaveWeaponResponse> SaveWeaponAsync(Weapons weapon, bool FromNetMQ = false)
        {
            _Log.LogInformation("Saving weapon ID {WeaponID} for member {MemberID}", weapon.ID, weapon.MemberRowGuid);

            // Local changes are always saved; changes received from the message queue
            // only when they are newer than the stored record
            if (!FromNetMQ) weapon.LastChangeDate = DateTime.Now;
            var newerRecord = await IsNewerRecord(weapon, FromNetMQ);
            // For example, a queued record where IsNewerRecord is false and RecordExists is true
            // returns no_changes; the same record with RecordExists false falls through to the
            // insert below.
            bool olderRemoteRecord = FromNetMQ && !newerRecord.IsNewerRecord;
            if (olderRemoteRecord && newerRecord.RecordExists)
            {
                _Log.LogInformation("Weapon {WeaponID} not changed", weapon.ID);
                UnlockDb("SaveWeapon");
                return new SaveWeaponResponse { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.no_changes };
            }

            // Check if this is a new registration (ID = 0) or a record that is not stored yet
            if (weapon.ID == 0 || olderRemoteRecord)
            {
                // create new weapon in the database
                if (!FromNetMQ) weapon.RowGuid = Guid.NewGuid();
                try
                {
                    // Queued records keep the RowGuid they arrived with, so only local new weapons
                    // get a fresh one before this insert.
                    var inserted = await _database.InsertAsync(weapon);
                    UnlockDb("SaveWeapon");
                    // Any affected-row count other than 1 is reported as failed, and the caller
                    // gets back the weapon it passed in.
                    if (inserted != 1)
                    {
                        return new SaveWeaponResponse { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.failed };
                    }
                    _Log.LogDebug("Weapon inserted with ID {WeaponID}", weapon.ID);
                    // Inserts are published to the message queue even when they came from it, and
                    // this happens before OnWeaponsChanged listeners run.
                    App.Engine.MessageQueue.WeaponUpdated(weapon);
                    // Trigger WeaponsChanged event to refresh ShootingWeapons collection
                    if (OnWeaponsChanged != null)
                    {
                        OnWeaponsChanged(this, weapon);
                    }
                    return new SaveWeaponResponse { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.new_registration };
                }
                catch (Exception ex)
                {
                    _Log.LogError(ex, "");
                    UnlockDb("SaveWeapon");
                    // On an exception the caller gets an empty Weapons object instead of the
                    // input.
                    return new SaveWeaponResponse { Weapon = new Weapons(), Status = SaveWeaponResponse.eSaveStatus.failed };
                }
            }

            try
            {
                // Reached for local saves or newer queued records with a nonzero ID; the update
                // matches the stored row by primary key.
                var updated = await _database.UpdateAsync(weapon);
                UnlockDb("SaveWeapon");
                // As with the insert, a row count other than 1 means nothing matched, so the save
                // reports failed.
                if (updated != 1)
                {
                    return new SaveWeaponResponse { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.failed };
                }
                _Log.LogDebug("Weapon updated with ID {WeaponID}", weapon.ID);
                
                App.Engine.MessageQueue.WeaponUpdated(weapon);
                
                // Trigger WeaponsChanged event to refresh ShootingWeapons collection
                if (OnWeaponsChanged != null)
                {
                    OnWeaponsChanged(this, weapon);
                }
                
                return new SaveWeaponResponse { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.updated };
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                UnlockDb("SaveWeapon");
                return new SaveWeaponResponse { Weapon = new Weapons(), Status = SaveWeaponResponse.eSaveStatus.failed };
            }
        }
    }
}
