/*
 * Saves a weapon type under a database lock and returns the saved object, or a fresh empty
 * WeaponTypes when the save is refused or fails. Records arriving over NetMQ are checked against
 * the stored copy through IsNewerRecord: new ones are rejected if a match already exists, and
 * existing ones are rejected unless the incoming copy is newer. Local saves skip those checks and
 * pick insert or update by RowGuid.
 */
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<WeaponTypes> SaveWeaponType(WeaponTypes weaponTypes, bool FromNetMQ = false)
    {

        // Paired with UnlockDb in the finally block, so every return and every exception releases
        // the lock.
        await LockDb("SaveWeaponType");
        try
        {
            
            if (weaponTypes.ID == 0)
            {
                // A new record that already exists is refused with an empty result instead of
                // being inserted twice.
                var CheckExisting = await IsNewerRecord(weaponTypes, FromNetMQ);
                if (CheckExisting.RecordExists)
                {
                    _Log.LogError("SaveWeaponType(). Weapon {weaponTypes} already exists", weaponTypes.Name );
                    
                    return new WeaponTypes();
                }
                else
                {
                    if (FromNetMQ)
                    {
                        _Log.LogInformation("SaveWeaponType(). Reset the ID to 0 for WeaponTypeID: {weapon_types}", weaponTypes.ID );
                        weaponTypes.ID = 0;
                    }
                }
            } else if (weaponTypes.ID != 0 & FromNetMQ)
            {
                // An incoming change to an existing row is applied only when IsNewerRecord reports
                // it as newer than the stored row.
                var CheckExisting = await IsNewerRecord(weaponTypes, FromNetMQ);
                // The stamp is set before the comparison message is built, so message2 reports the
                // current local time, and that time is also what gets stored.
                weaponTypes.LastChangeDate = DateTime.Now;
                if (!CheckExisting.IsNewer)
                {
                    var message1 = CompareDateTime(CheckExisting.ExistingRecord.LastChangeDate, CheckExisting.ExistingRecord.CreatedDate);
                    var message2 = CompareDateTime(weaponTypes.LastChangeDate, weaponTypes.CreatedDate);
                    _Log.LogError("********SaveWeaponType(). Database has newer record; {message1}; {message2}.", message1, message2);
                    return new WeaponTypes();
                }
            }

            if (FromNetMQ)
            {
                // Network saves choose insert or update by ID, not by RowGuid, so the sender's
                // RowGuid is kept.
                if (weaponTypes.ID == 0)
                {
                    var result3 = await _database.InsertAsync(weaponTypes);
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        var json3 = JsonConvert.SerializeObject(weaponTypes);
                        _Log.LogInformation("{json}", json3);
                    }

                    return weaponTypes;
                }

                await RewriteUniqueKey(weaponTypes);
                var result4 = await _database.UpdateAsync(weaponTypes);
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    var json4 = JsonConvert.SerializeObject(weaponTypes);
                    _Log.LogInformation("{json}", json4);
                }

                return weaponTypes;
            }
            
            // An empty RowGuid marks a row never saved locally, even one with a nonzero ID. Such a
            // row gets a new Guid and is inserted.
            if (weaponTypes.RowGuid == Guid.Empty)
            {
                weaponTypes.RowGuid = Guid.NewGuid();

               var result2 =  await _database.InsertAsync(weaponTypes);
               if (_Log.IsEnabled(LogLevel.Information))
               {
                   var json1 = JsonConvert.SerializeObject(weaponTypes);
                
                   _Log.LogInformation("{json}", json1);
               }
                
               return weaponTypes;
            }

            var result =  await _database.UpdateAsync(weaponTypes);
            if (_Log.IsEnabled(LogLevel.Information))
            {
                var json2 = JsonConvert.SerializeObject(weaponTypes);
                _Log.LogInformation("{json}", json2);
            }
            
            return weaponTypes;
        }
        catch (Exception ex)
        {
            // Errors are swallowed after logging, so callers see the same empty result as for a
            // refused save.
            if (_Log.IsEnabled(LogLevel.Error))
                _Log.LogError(ex, "");
            
            return new WeaponTypes();
        }
        finally
        {
            UnlockDb("SaveWeaponType");
        }
    }
}
