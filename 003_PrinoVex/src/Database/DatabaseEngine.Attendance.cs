using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.Interface;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Linq;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task SaveAttendanceAsync(Attendance attendance)
        {
            await _database.InsertOrReplaceAsync(attendance);
            if (attendance == null || attendance.RowGuid == Guid.Empty)
                return;

            var result = await _database.Table<Attendance>()
                               .Where(i => i.RowGuid == attendance.RowGuid)
                               .ToListAsync();

            // No stored row carries this RowGuid, so no listener is informed.
            if (result.Count == 0)
                return;

            if (result.Count > 1)
            {
                // With several rows for one RowGuid, every copy gets the visit fields of the saved
                // attendance, so duplicates agree instead of being removed.
                foreach (var doubleAtt in result)
                {
                    // Only rows that differ in one of these six fields are written back.
                    if (doubleAtt.EntryDate != attendance.EntryDate ||
                        doubleAtt.ExitDate != attendance.ExitDate ||
                        doubleAtt.IsDeleted != attendance.IsDeleted ||
                        doubleAtt.StatusTypeRowGuid != attendance.StatusTypeRowGuid ||
                        doubleAtt.MemberRowGuid != attendance.MemberRowGuid ||
                        doubleAtt.Discipline != attendance.Discipline)
                    {
                        doubleAtt.EntryDate = attendance.EntryDate;
                        doubleAtt.ExitDate = attendance.ExitDate;
                        doubleAtt.IsDeleted = attendance.IsDeleted;
                        doubleAtt.StatusTypeRowGuid = attendance.StatusTypeRowGuid;
                        doubleAtt.MemberRowGuid = attendance.MemberRowGuid;
                        doubleAtt.Discipline = attendance.Discipline;
                        await _database.UpdateAsync(doubleAtt);
                    }
                }

                var argsOrg = new AttendanceChangedEventArgs { Attendance = attendance };
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation($"{attendance}: {attendance.RowGuid}", argsOrg);
                // This branch tells Member listeners and subscribers once, but never informs the
                // message queue.
                knockKnocks(KnockSwitches.Member, null);
                OnAttendanceChanged?.Invoke(this, argsOrg);
                return;
            }

            foreach (var att in result)
            {
                // Any row whose Id differs from the saved attendance is deleted and reported as
                // its own change.
                if (att.Id != attendance.Id)
                {
                    await _database.DeleteAsync(att);
                    var args = new AttendanceChangedEventArgs { Attendance = att };
                    if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation($"{att}: {att.RowGuid}", args);
                    knockKnocks(KnockSwitches.Member, null);

                    OnAttendanceChanged?.Invoke(this, args);
                }
                else
                {
                    // Only the row matching the saved Id is sent to the message queue.
                    App.Engine.MessageQueue.AttendanceDataUpdated(attendance);
                    knockKnocks(KnockSwitches.Attendance, null);
                }
            }
        }
    }
}
