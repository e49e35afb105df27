/*
 * Saves a user settings record under the database lock, updating an existing row or inserting a
 * new one. Local saves get a fresh change date and, after an update, are announced on the message
 * queue; NetMQ saves are written only if newer.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<UserSettings> SaveUserSettings(UserSettings userSettings, bool FromNetMQ)
    {
        await LockDb("SaveUserSettingss");
        // Tells the catch block whether the lock is still held, so it is released exactly once.
        var dbLocked = true;

        if (!FromNetMQ)
            userSettings.LastChangeDate = DateTime.Now;

        try
        {
            var isNewer = await IsNewerRecord(userSettings, FromNetMQ);

            // Returns the input unchanged, so the caller cannot tell a skipped save from a stored
            // one.
            if (FromNetMQ && !isNewer.IsNewer)
            {
                _Log.LogInformation("Saving UserSettings disabled since update come from NetMQ.");
                UnlockDb("SaveUserSettingss");
                return userSettings;
            }

            if (userSettings.RowGuid != Guid.Empty && isNewer.RecordExists)
            {
                int recordsUpdated = await _database.UpdateAsync(userSettings);
                UnlockDb("SaveUserSettingss");
                dbLocked = false;

                if (recordsUpdated == 1)
                {
                    // Only local changes are announced, so an update received from NetMQ is not
                    // sent back out.
                    if (!FromNetMQ)
                        App.Engine.MessageQueue.UserSettingsUpdated(userSettings);
                    return userSettings;
                }
            }
            else
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Inserting new SYTAREX card: {json}", JsonConvert.SerializeObject(userSettings));

                int recordsAdded = await _database.InsertAsync(userSettings);
                UnlockDb("SaveUserSettingss");
                dbLocked = false;

                if (recordsAdded == 1)
                    return userSettings;
            }

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("{json}", JsonConvert.SerializeObject(userSettings));
        }
        catch (Exception e)
        {
            if (dbLocked)
                UnlockDb("SaveUserSettingss");
            if (_Log.IsEnabled(LogLevel.Error))
                _Log.LogError(e, e.Message);
        }

        // An empty object signals that the write failed or threw.
        return new UserSettings();
    }
}
