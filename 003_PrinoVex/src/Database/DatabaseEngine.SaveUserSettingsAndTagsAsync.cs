/*
 * Saves user settings and user tags under the database lock, and skips NetMQ-sourced records that
 * IsNewerRecord does not flag as newer. Each method locks, checks, writes and unlocks before it
 * logs or notifies, so notifications run outside the lock.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Task Saves

        public async Task<UserSettings> SaveUserSettingsAsync(UserSettings userSettings, bool FromNetMQ = false)
        {
            // Records whether this call still holds the lock, so the catch block releases it only
            // when it is held.
            bool locked = false;
            try
            {
                await LockDb("SaveUserSettingss");
                locked = true;

                IsNewerRecordResponse isNewer = await IsNewerRecord(userSettings, FromNetMQ);

                if (FromNetMQ && !isNewer.IsNewerRecord)
                {
                    UnlockDb("SaveUserSettingss");
                    return userSettings;
                }

                // Any affected-row count other than 1 counts as a failed save below.
                int result = await _database.UpdateAsync(userSettings);
                locked = false;
                UnlockDb("SaveUserSettingss");

                if (result != 1)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Unable to save UserSettingss to the database.");
                    return userSettings;
                }

                // Settings that came from NetMQ are not sent back to the queue.
                if (!FromNetMQ)
                    App.Engine.MessageQueue.UserSettingsUpdated(userSettings);

                return userSettings;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                if (locked)
                    UnlockDb("SaveUserSettingss");
                // On any exception the caller gets a new default UserSettings, not the object it
                // passed in.
                return new UserSettings();
            }
        }

        public async Task<UserTags> SaveUserTagsAsync(UserTags userTag, bool FromNetMQ = false)
        {
            await LockDb("SaveUserTags");

            int result;
            try
            {
                if (!FromNetMQ)
                    userTag.LastChangeDate = DateTime.Now;

                IsNewerRecordResponse isNewer = await IsNewerRecord(userTag, FromNetMQ);

                if (FromNetMQ && !isNewer.IsNewerRecord)
                {
                    return userTag;
                }

                // A set flag means update after RewriteUniqueKey; otherwise the tag is inserted.
                if (isNewer.IsNewerRecord)
                {
                    await RewriteUniqueKey(userTag);
                    result = await _database.UpdateAsync(userTag);
                }
                else
                {
                    result = await _database.InsertAsync(userTag);
                }
            }
            finally
            {
                // Releases the lock on every path after LockDb, including the early NetMQ return.
                UnlockDb("SaveUserTags");
            }

            if (result != 1)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Unable to SaveMember to the database.");
                return userTag;
            }

            // Unlike settings, tag saves are broadcast and raise UserTagChanged even when they
            // came from NetMQ.
            App.Engine.MessageQueue.UserTagUpdated(userTag);
            UserTagChanged?.Invoke(this, userTag.RowGuid);

            return userTag;
        }

        #endregion
    }
}
