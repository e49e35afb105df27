using PrinoVex.Database.Models;
using SQLite;
using Microsoft.Extensions.Logging;



#if ANDROID
using Android.OS;
using PowerManager = Android.OS.PowerManager;
#elif IOS
using BrivevioPowerManager;
using System.Security.Cryptography;
using Microsoft.Maui.Controls.PlatformConfiguration;
#endif

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {

        #region User Tags
        public async Task<UserTags?> SaveUserTags(UserTags userTag, bool FromNetMQ = false)
        {
            await LockDb();
            try
            {
                var response = await IsNewerRecord(userTag);

                if (response.IsNewerRecord || FromNetMQ
                    || !response.RecordExists
                    || userTag.Action == UserTags.actionADDED)
                {
                    int _x = 0;
                    if (!response.RecordExists || userTag.Action == UserTags.actionADDED)
                    {
                        if (!FromNetMQ)
                            userTag.RowGuid = Guid.NewGuid();
                        _x = await _database.InsertAsync(userTag);
                    }
                    else
                        _x = await _database.UpdateAsync(userTag);

                    if (1 == _x)
                    {
                        if (_Log.IsEnabled(LogLevel.Information))
                            _Log.LogInformation("{json}", Newtonsoft.Json.JsonConvert.SerializeObject(userTag));

                        if (!FromNetMQ)
                            App.Engine.MessageQueue.UserTagUpdated(userTag);

                        UserTagChangedHandler? h = UserTagChanged;
                        if (h != null)
                            h(this, userTag.RowGuid);
                    }
                    return userTag;
                }
            }
            catch (Exception ex)
            {
                if (_Log.IsEnabled(LogLevel.Error))
                    _Log.LogError(ex, "");
                return new UserTags();
            }
            finally
            {
                UnlockDb("SaveUserTags");
            }
            return null;
        }
        #endregion
        #region UserTagTypes

        public async Task<UserTagTypes?> SaveUserTagTypes(UserTagTypes userTagType, bool FromNetMQ = false)
        {
            await LockDb();
            try
            {
                int _x = 0;

                var response = await IsNewerRecord(userTagType);

                if (response.IsNewerRecord || FromNetMQ
                    || !response.RecordExists
                    || userTagType.Action == UserTags.actionADDED)
                {
                    if (!response.RecordExists || userTagType.Action == UserTags.actionADDED)
                        _x = await _database.InsertAsync(userTagType);
                    else
                        _x = await _database.UpdateAsync(userTagType);

                    if (1 == _x)
                    {
                        if (New == userTagType.Action)
                        {
#if IOS
                                var _result = await _database.ExecuteAsync("TRUNCATE TABLE `" + nameof(UserTagTypes) + "`;");
                                if (1 == _result)
                                {
                                    UnlockDb("SaveUserTagTypes");
                                    var _response = await SaveUserTagTypes(userTagType, true);
                                    await LockDb();
                                    _Log.LogInformation("SaveUserTagTypes from NetMQ " + Newtonsoft.Json.JsonConvert.SerializeObject(_response));
                                }
                                await UpdateTagTypes();
#else
                            await PullAllUserTags();
#endif
                        }
                        else if ("MOD" == userTagType.Action)
                        {
#if IOS
                                await UpdateTagTypes();
#else
                            await PullAllUserTags();
#endif
                        }
                        else
                        {
                            TagsChangedHandler? t = TagsChanged;
                            if (t != null && !FromNetMQ)
                                t(this, userTagType.RowGuid);

                            if (!FromNetMQ)
                                App.Engine.MessageQueue.UserTagTypeUpdated(userTagType);

                            _Log.LogInformation("TagsChangedHandler UpdateTagTypes");
                        }
                    }
                    return userTagType;
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return default;
            }
            finally
            {
                UnlockDb("SaveUserTagTypes");
            }

            return default;
        }
        #endregion
    }
}
