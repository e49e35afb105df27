/*
 * Saves a weapon category to SQLite under the database lock, inserting or updating by ID. Records
 * arriving over the network are saved only when IsNewerRecord judges them newer, and each one-row
 * save is announced on the message queue.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task<WeaponCategory> SaveWeaponCategory(WeaponCategory weaponCategory, bool FromNetMQ)
    {
        // Local edits get the current time, while network copies keep their incoming date.
        if (!FromNetMQ) { weaponCategory.LastChangeDate = DateTime.Now; }
        var IsNewerRecordResult = await IsNewerRecord(weaponCategory, FromNetMQ);
        if (!FromNetMQ || IsNewerRecordResult.IsNewerRecord)
        {
            _Log.LogInformation("{json}", JsonConvert.SerializeObject(weaponCategory));
            // The UnlockDb in finally releases this lock even if the insert or update throws.
            await LockDb("SaveWeaponCategory");
            int Result = 0;
            try
            {

            if (weaponCategory.ID != 0 && FromNetMQ)
            {
                _Log.LogInformation("SaveWeaponCategory(). Received a weapon with a DB ID whereas expected 0!");
            }

            // An ID of 0 marks a record not yet stored.
            if(weaponCategory.ID == 0)
            {
                Result = await _database.InsertAsync(weaponCategory);
            }
            else
            {
                Result = await _database.UpdateAsync(weaponCategory);
            }
            }
            finally
            {
                UnlockDb("SaveWeaponCategory");
            }

            // Listeners are notified only when exactly one row was written, but the object is
            // returned either way.
            if (1 == Result)
            {
                if (_Log.IsEnabled(LogLevel.Information) && FromNetMQ) { _Log.LogInformation("network request to update weaponCategory"); } else { _Log.LogInformation("database update weaponCategory"); }
                // Trigger an update action
                App.Engine.MessageQueue.WeaponCategoryUpdated(weaponCategory);
            }
        }
        else
        {
            // A rejected network record yields a default WeaponCategory rather than null.
            return new WeaponCategory();
        }
        return weaponCategory;
    }
    }
