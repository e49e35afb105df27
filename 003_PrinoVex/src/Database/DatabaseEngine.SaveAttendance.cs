/*
 * Saves one attendance record by discarding, updating or inserting it. A record that
 * IsAttendanceInHistory matches is given the status found by constAfgemeld and passed to
 * DeleteAttendance instead of being saved; one that IsNewerRecord reports as existing is updated
 * between LockDb and UnlockDb; any other record is inserted. Exceptions are logged and turned into
 * a new, default Attendance, the same value returned after a discard or a failed update.
 */
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<Attendance> SaveAttendance(Attendance attendance, bool FromNetMQ = false)
        {
            try
            {
                if (await IsAttendanceInHistory(attendance))
                {
                    // The status is set first so DeleteAttendance receives the record already
                    // carrying it.
                    attendance.StatusTypeRowGuid = (await App.Engine.Database.GetAttendanceStatusTypeByName(constAfgemeld)).RowGuid;
                    await DeleteAttendance(attendance, false);
                    return new Attendance();
                }

                IsNewerRecordResponse newerRecord = await IsNewerRecord(attendance);
                if (newerRecord.RecordExists)
                {
                    await LockDb("SaveAttendance");
                    int updated = await _database.UpdateAsync(attendance);
                    UnlockDb("SaveAttendance");
                    // Anything but exactly one changed row is treated as failure.
                    if (updated != 1)
                    {
                        return new Attendance();
                    }
                    // Updates are passed to the message queue but, unlike inserts, raise no
                    // OnAttendanceChanged event.
                    if (!FromNetMQ) App.Engine.MessageQueue.AttendanceDataUpdated(attendance);
                    return attendance;
                }

                // The incoming ID and RowGuid are replaced, so the insert always gets a fresh
                // RowGuid.
                attendance.ID = 0;
                attendance.RowGuid = Guid.NewGuid();
                await _database.InsertAsync(attendance);
                // Saves that arrive with FromNetMQ set raise no change event and are not sent on,
                // so listeners and the other stations are not told about them again.
                if (!FromNetMQ)
                {
                    OnAttendanceChanged?.Invoke(this, new AttendanceChangedEventArgs { Attendance = attendance });
                    App.Engine.MessageQueue.AttendanceDataUpdated(attendance);
                }
                return attendance;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new Attendance();
            }
        }
    }
}
