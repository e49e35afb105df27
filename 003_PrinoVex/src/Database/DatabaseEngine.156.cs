/*
 * Saves an attendance record and, after the save, broadcasts the change to the message queue and
 * to AttendanceChanged subscribers. Records arriving from NetMQ are skipped when the database copy
 * is newer. Records with a clock-out status go to ClockOut. Otherwise deleted records are updated,
 * records with Id 0 are inserted and the rest are updated. UnlockDb runs on every exit.
 */
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    #region Attendance Async Methods

    public async Task<Attendance?> SaveAttendance(Attendance attendance, bool FromNetMQ = false)
    {
        _Log.LogInformation("{json}", JsonConvert.SerializeObject(attendance));

        try
        {
            var newerRecord = await App.Engine.IsNewerRecord(attendance);
            // The newer-record check stops only NetMQ input, and the incoming record is returned
            // unsaved.
            if (FromNetMQ && newerRecord.DbIsNewer)
            {
                return attendance;
            }

            var clockOutGuid = AttendanceStatusType.ABSCndClockOut.RowGuid;
            var statusType = await _database.Table<AttendanceStatusType>()
                .Where(s => s.RowGuid == attendance.RowGuid).FirstOrDefaultAsync();
            if (clockOutGuid == statusType?.RowGuid)
            {
                _ = await ClockOut(attendance);
                return attendance;
            }

            if (attendance.IsDeleted)
            {
                _ = await WakeUpTimer(attendance.EmployeeId);
                attendance.IsDeleted = true;
                _ = await _database.UpdateAsync(attendance);
                App.Engine.MessageQueue.AttendanceDataUpdated(attendance);
            }
            else if (attendance.Id == 0)
            {
                // Replaces Discipline with the matching EducationCode code; if none matches,
                // FirstOrDefault leaves the default value.
                attendance.Discipline = await _database.Table<EducationCode>().
                    Where(c => c.Code == attendance.Discipline).Select(c => c.Code).FirstOrDefaultAsync();
                var row = await _database.InsertAsync(attendance);
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation($"{row} row Inserted.");
                MessageQueue.AttendanceDataUpdated(attendance);
            }
            else
            {
                _ = await WakeUpTimer(attendance.EmployeeId);
                var row = await _database.UpdateAsync(attendance);
                // Logs only when exactly one row was updated.
                if (row == 1 && _Log.IsEnabled(LogLevel.Information))
                {
                    var log = "Attendance update ";
                    if (FromNetMQ)
                        log += "from MQ";
                    else
                        log += "from Esp - send";
                    _Log.LogInformation($"{log}");
                }
                MessageQueue.AttendanceDataUpdated(attendance);
            }

            AttendanceChanged?.Invoke(this, new AttendanceChangedEventArgs { Attendance = attendance });
            return attendance;
        }
        catch (Exception ex)
        {
            LogException(ex);
            // The exception is logged, then rethrown to the caller with its stack intact.
            throw;
        }
        finally
        {
            // Runs after the early returns and after rethrown exceptions too.
            UnlockDb("SaveAttendance");
        }
    }

    #endregion
}
