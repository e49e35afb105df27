/*
 * Saves a user tag type record to the local SQLite database. It chooses update or insert from what
 * IsNewerRecord reports, and raises UserTagTypeChanged when the save came from NetMQ. A
 * SemaphoreSlim entry keyed "SaveUserTagTypes" is registered in _LockerDictionary under
 * _lockerDictionary, then LockDb and UnlockDb bracket the database work using that key. Local
 * saves stamp LastChangeDate and, for new rows, a fresh RowGuid, while NetMQ saves keep both
 * values as received. Failures return an empty UserTagTypes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Communication;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static SQLite.SQLite3;
// ReSharper disable ReplaceAsyncWithTaskDelay

// ReSharper disable LoopCanBeConvertedToQuery
namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Save user tag/card's to the local database and broadcast it to the other client-s.
        /// </summary>
        /// <param name="userTagType">The user card to be saved.</param>
        /// <param name="FromNetMQ">If message is coming from NetMQ it's <c>true</c> otherwise it's <c>false</c>.</param>
        public async Task<UserTagTypes> SaveUserTagTypes(UserTagTypes userTagType, bool FromNetMQ = false)
        {
            // The lock stops two callers from both finding the key missing and both adding it,
            // which Dictionary.Add would reject with an exception.
            lock (_lockerDictionary)
            {
                if (!_LockerDictionary.ContainsKey("SaveUserTagTypes"))
                {
                    SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
                    // The new semaphore starts with count 1 and is taken at once, so it is
                    // registered with a count of 0.
                    semaphoreSlim.Wait();
                    _LockerDictionary.Add("SaveUserTagTypes", semaphoreSlim);
                }
            }

            //We're logging a warning if our code -that's supposed to only let one thread through- goes wrong.
            if (_LockerDictionary["SaveUserTagTypes"].CurrentCount >= 1)
                _Log.LogError($"{_LockerDictionary["SaveUserTagTypes"].CurrentCount} ");

            await LockDb("SaveUserTagTypes");
            // Only local edits get a new timestamp; NetMQ records keep the LastChangeDate they
            // arrived with.
            if (!FromNetMQ)
                userTagType.LastChangeDate = DateTime.Now;

            IsNewerRecordResponse responseFromIsNewer = await IsNewerRecord(userTagType, FromNetMQ); ;
            // Local saves always go ahead; a NetMQ save goes ahead only when IsNewerRecord reports
            // it newer, otherwise the else branch logs it, unlocks and returns it unchanged.
            if (!FromNetMQ || responseFromIsNewer.IsNewerRecord)
            {
                if (responseFromIsNewer.RecordExists)
                {
                    try
                    {
                        int result;
                        try
                        {
                            result = await _database.UpdateAsync(userTagType);
                        }
                        finally
                        {
                            // The finally releases the database lock even if UpdateAsync throws,
                            // before the exception reaches the catch below.
                            UnlockDb("SaveUserTagTypes");
                        }
                        // A result of 1 means exactly one row was affected; only NetMQ-originated
                        // saves raise UserTagTypeChanged, passing the RowGuid as text.
                        if (1 == result)
                        {
                            if (FromNetMQ)
                                UserTagTypeChanged?.Invoke(this, userTagType.RowGuid.ToString());
                            return userTagType;
                        }
                    }
                    catch (Exception s)
                    {
                        _Log.LogError(s, "");
                        return new UserTagTypes();
                    }
                }
                else
                {
                    // New local rows get a fresh RowGuid; a NetMQ insert keeps the RowGuid it
                    // arrived with.
                    if (!FromNetMQ)
                        userTagType.RowGuid = Guid.NewGuid();
                    int result;
                    try
                    {
                        result = await _database.InsertAsync(userTagType);
                    }
                    finally
                    {
                        UnlockDb("SaveUserTagTypes");
                    }
                    if (1 == result)
                    {
                        if (FromNetMQ)
                            UserTagTypeChanged?.Invoke(this, userTagType.RowGuid.ToString());
                        return userTagType;
                    }

                    // Reached when InsertAsync affects a row count other than 1; the record is
                    // serialized to JSON only when Information logging is enabled.
                    _Log.LogInformation("Unable to SaveMember to the database.");
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("{json}", JsonConvert.SerializeObject(userTagType));
                }
            }
            else
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("{json}", JsonConvert.SerializeObject(userTagType));
                UnlockDb("SaveUserTagTypes");
                return userTagType;
            }
            // Reached when an update or insert affected a row count other than 1; the empty object
            // signals that nothing was saved.
            return new UserTagTypes();
        }
    }
}
