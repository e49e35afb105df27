using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public delegate void WeaponsChanged(DatabaseEngine sender, Weapons weapon);

    public event WeaponsChanged? OnWeaponsChanged;
    /// <summary>
    /// Saves a weapon and returns the record with a status. Only a write affecting exactly one row
    /// broadcasts the change and raises OnWeaponsChanged.
    /// </summary>
    public async Task<SaveWeaponResponse> SaveWeapon(PrinoVex.Database.Models.Weapons weapon,
        bool FromNetMQ = false)
    {
        _Log.LogInformation("{json}", JsonConvert.SerializeObject(weapon));
        PrinoVex.Database.Models.SaveWeaponResponse response;
        // A weapon from the message queue always has its ID cleared, so it is inserted under a key
        // assigned by this database.
        if (weapon.ID != 0 & FromNetMQ)
        {
            //Incoming ID should be 0. Otherwise libSQLite will think we want to update a database record
            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("Saveweapon(). Received a weapon with a DB ID whereas expected 0!");
            }

            weapon.ID = 0;
        }

        // An ID of 0 makes InsertAsync add a row, and SQLite-net writes the generated key back
        // into weapon.ID.
        if (weapon.ID == 0)
        {
            // The lock covers only the database call. Notifications run after it is released.
            await LockDb("SaveWeapon");
            var affected = await _database.InsertAsync(weapon);
            UnlockDb("SaveWeapon");
            // Any count other than one gives an error status, with no broadcast and no event.
            if (1 == affected)
            {
                response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.new_registration };
                // The queue broadcast happens before local listeners are notified.
                App.Engine.MessageQueue.WeaponUpdated(weapon);
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot leave it null.
                WeaponsChanged? handler = OnWeaponsChanged;
                if (handler != null)
                {
                    handler(this, weapon);
                }
            }
            else
            {
                response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.error };
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("Unable to SaveWeapon to the database.");
                }
            }
        }
        else
        {
            // A local weapon that already has a key is not updated in place. It is inserted again
            // under a new key, and the row with the old key stays.
            if (!FromNetMQ)
            {
                //Make sure we have unique keys, when we're saving a weapon that was created on this system - Rewrite key when update
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("Saveweapon(). Reset the ID to 0 for WeaponID: {weapon}", weapon.ID);
                }

                weapon.ID = 0;

                await LockDb("SaveWeapon");
                var affected = await _database.InsertAsync(weapon);
                UnlockDb("SaveWeapon");
                if (1 == affected)
                {
                    response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.new_registration };
                    App.Engine.MessageQueue.WeaponUpdated(weapon);
                    WeaponsChanged? handler = OnWeaponsChanged;
                    if (handler != null)
                    {
                        handler(this, weapon);
                    }
                }
                else
                {
                    response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.error };
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("Unable to SaveWeapon to the database.");
                    }
                }
            }
            else
            {
                IsNewerRecordResponse isNewer;
                try
                {
                    isNewer = await IsNewerRecord(weapon);
                }
                catch (Exception e)
                {
                    throw;
                }

                // The key is rewritten unless the incoming record is newer than the stored one.
                if (isNewer.Compare != DatabaseEngine.eNewerRecordStates.IsNewer)
                {
                    await RewriteUniqueKey(weapon);
                }

                await LockDb("SaveWeapon");
                var affected = await _database.UpdateAsync(weapon);
                UnlockDb("SaveWeapon");
                if (1 == affected)
                {
                    App.Engine.MessageQueue.WeaponUpdated(weapon);
                    WeaponsChanged? handler = OnWeaponsChanged;
                    if (handler != null)
                    {
                        handler(this, weapon);
                    }
                    // Updates report "updated" rather than "new_registration".
                    response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.updated };
                }
                else
                {
                    response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.error };
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("Unable to SaveWeapon to the database.");
                    }
                }
            }
        }

        return response;

    }
}
