/*
 * Closes open attendance records: rows sharing the given record's RowGuid and holding the
 * constAangemeld status get the current time as ExitDate and are saved.
 */
using System.Linq.Expressions;
using PrinoVex.Database.Models;
using SQLite;
using AttendanceStatusType = PrinoVex.Database.Models.AttendanceStatusType;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<Attendance?> CloseOpenAttendance(Attendance attendance)
        {
            List<Attendance> attendances = await _database.Table<Attendance>().Where(j => j.RowGuid == attendance.RowGuid).ToListAsync();

            // The status is looked up once, before the loop, and each record is compared against
            // its RowGuid.
            var status = (await GetAttendanceStatusTypeByName(constAangemeld)).RowGuid;
            bool notClosed = true;

            foreach (var statusAttendance in attendances)
            {
                if (statusAttendance.StatusTypeRowGuid == status)
                {
                    statusAttendance.ExitDate = DateTime.Now;
                    await SaveAttendance(statusAttendance, false);
                    if (statusAttendance.RowGuid == attendance.RowGuid)
                    {
                        notClosed = false;
                    }
                }
            }

            // If nothing was closed, the caller gets a new Attendance. Otherwise it gets back its
            // own argument, not the saved row.
            if (notClosed) return new Attendance();

            return attendance;
        }
    }
}
