/*
 * Persists settings and targets through a shared SQLite connection guarded by LockDb/UnlockDb, and
 * raises a change event after each successful write. SaveSetting encrypts the value of a setting
 * that has no RowGuid yet. It then replaces the setting by deleting rows with the same Key and
 * inserting the new row. SaveTarget updates an existing row by its key and, on success, tells the
 * message queue. Failures return null for settings or an empty Target for targets.
 */
using System.Security.Cryptography;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SQLite;

#nullable disable
namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Event Handling

        /// <summary>
        /// Receives the setting as stored, so a newly saved setting arrives with its encrypted,
        /// JSON-serialized Value.
        /// </summary>
        public delegate void OnSettingsChangedHandler(object sender, Setting e);
        public event OnSettingsChangedHandler OnSettingsChanged;

        #endregion        

        #region Settings
        public async Task<Setting> SaveSetting(Setting source, bool FromNetMQ = false)
        {
            // Lets the catch block release the lock only when this method holds it.
            bool dbLocked = false;
           
            try
            {
                // An empty RowGuid marks a first save; only then is Value encrypted, so re-saving
                // a stored setting doesn't encrypt it again.
                if (source.RowGuid == Guid.Empty)
                {
                    source.RowGuid = Guid.NewGuid();
                    var payload = DbSecurity.Encrypt("<settings-encryption-key>", source.Value);

                    source.Value = JsonConvert.SerializeObject(payload);
                }
                
                source.LastChangeDate = DateTime.Now;

                // Delete and insert each take the lock separately, so it is released between them.
                await LockDb("SaveSetting");
                dbLocked = true;

                // Delete any Setting with the same Key as the replacee.
                var deleted = await _database.DeleteAllAsync<Setting>(s => s.Key == source.Key);

                _Log.LogInformation("Deleted settings records with key: {key} count: {count}", source.Key, deleted);

                UnlockDb("SaveSetting");
                dbLocked = false;

                await LockDb("SaveSetting");
                dbLocked = true;

                // Runs after same-Key rows were deleted, so this row replaces earlier ones for
                // that key.
                var ret = await _database.InsertAsync(source);

                UnlockDb("SaveSetting");
                dbLocked = false;

                // Only reached after both database steps succeed.
                OnSettingsChanged?.Invoke(this, source);

                return source;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                if (dbLocked)
                    UnlockDb("SaveSetting");
            }
            return null;
        }
        #endregion

        #region Target

        /// <summary>
        /// Listeners get EventArgs.Empty and learn only that some target changed.
        /// </summary>
        public delegate void TargetsChanged(object sender, EventArgs e);
        public event TargetsChanged OnTargetsChanged;

        public async Task<Target> SaveTarget(Target target, bool FromNetMQ = false)
        {
            bool dbLocked = false;
            try
            {
                // Targets from NetMQ go through IsNewerRecord and are returned unchanged without a
                // database write here.
                var response = await IsNewerRecord(target, FromNetMQ);
                if (FromNetMQ)
                {                    
                   return target;                   
                }
                if (_Log.IsEnabled(LogLevel.Information))
                   _Log.LogInformation("SaveTarget(). Reset the ID to 0 for TargetID: {target}", target.ID);



                // UpdateAsync is keyed on the target's ID; any count other than 1 yields an empty Target.
                await LockDb("SaveTarget");
                dbLocked = true;
                
                int ret = await _database.UpdateAsync(target);

                UnlockDb("SaveTarget");
                dbLocked = false;

                // One changed row means the target's row existed; zero, as for a row never
                // inserted, falls to the else branch.
                if (ret == 1)
                {
                    if (!FromNetMQ)
                        App.Engine.MessageQueue.TargetUpdated(target);

                    OnTargetsChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Unable to SaveTarget to the database.");
                    // Failure is signalled by an empty Target, not null.
                    target = new Target();
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                if (dbLocked)
                    UnlockDb("SaveTarget");
                // Exceptions also yield an empty Target after the lock is released.
                target = new Target();
            }
            return target;
        }
        

        #endregion
    }
}
