/*
 * Saves an AttendanceStatusType to the SQLite database while holding the engine's database lock,
 * inserting when ID is 0 and updating otherwise. Local changes get a new LastChangeDate and are
 * then passed to the message queue. Changes arriving with FromNetMQ set keep their date, have
 * their unique key rewritten, and are not sent back out.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database
{
    /// <summary>
    /// provides async methods and awaitable events.
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<AttendanceStatusType?> SaveUserRole(AttendanceStatusType attendanceStatusType, bool FromNetMQ = false)
        {
            // Tracks whether the lock is held, so the catch block releases it only when LockDb
            // succeeded and no normal path has already unlocked it.
            bool dbLocked = false;
            try
            {
                await LockDb(nameof(SaveUserRole));
                dbLocked = true;

                if (!FromNetMQ)
                    attendanceStatusType.LastChangeDate = DateTime.Now;

                IsNewerRecordResponse isNewerRecord = await IsNewerRecord(attendanceStatusType, FromNetMQ);

                // When RecordExists is false, nothing is written and the record is returned with
                // its ID reset to 0.
                if (isNewerRecord.RecordExists)
                {
                    int result;

                    if (FromNetMQ)
                        await RewriteUniqueKey(attendanceStatusType);

                    if (attendanceStatusType.ID == 0)
                    {
                        attendanceStatusType.RowGuid = Guid.NewGuid();

                        result = await _database.InsertAsync(attendanceStatusType);
                    }
                    else
                    {
                        result = await _database.UpdateAsync(attendanceStatusType);
                    }

                    // The lock is released before publishing, so the queue call runs outside it.
                    UnlockDb(nameof(SaveUserRole));
                    dbLocked = false;

                    // InsertAsync and UpdateAsync return the number of affected rows; any count
                    // other than 1 falls through to the empty record returned at the end.
                    if (result == 1)
                    {
                        if (!FromNetMQ)
                            App.Engine.MessageQueue.AttendanceStatusTypeUpdate(attendanceStatusType);

                        return attendanceStatusType;
                    }

                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Unable to SaveMember to the database.");

                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("{json}", JsonConvert.SerializeObject(attendanceStatusType));
                }
                else
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("SaveUserRole(). Reset the ID to 0 for UserRoleID: {attendance}", attendanceStatusType.ID);

                    attendanceStatusType.ID = 0;

                    UnlockDb(nameof(SaveUserRole));
                    dbLocked = false;

                    return attendanceStatusType;
                }

                return new AttendanceStatusType();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                if (dbLocked)
                    UnlockDb(nameof(SaveUserRole));
                // On failure the caller gets an empty AttendanceStatusType rather than null.
                return new AttendanceStatusType();
            }
        }
    }
}
