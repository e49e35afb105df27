/*
 * Reads attendance rows through the shared _database connection: one method lists every row by
 * entry date, and the other looks up a member's record from a given date by checking the
 * attendance table, then the history table, then returning a blank record.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using FluentFTP;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using SQLite;
using System.Linq.Expressions;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Attendance

        public async Task<List<Models.Attendance>> GetAttendancesByEntryDate(Guid status)
        {
            List<Models.Attendance> attendances = null;

            try
            {
                attendances = await _database.Table<Models.Attendance>().OrderBy(i => i.EntryDate).ToListAsync();
            }
            catch (Exception ex)
            {
                // Errors are logged and the method returns null instead of throwing.
                _Log.LogError(ex, "");
            }

            return attendances;
        }

        public async Task<Models.Attendance> TryOpenExistingAsync(Guid memberRowGuid, DateTime date)
        {
            // Among the member's rows entered on or after date, the earliest ExitDate wins.
            Models.Attendance? attendance = await _database.Table<Models.Attendance>().Where(i=> i.MemberRowGuid== memberRowGuid && i.EntryDate>=date).OrderBy(i=>i.ExitDate).FirstOrDefaultAsync();

            if (attendance != null)
            {
                return attendance;
            }

            // Here the ordering is descending, so the latest ExitDate wins.
            Models.AttendanceHistory? attendanceHistory = await _database.Table<Models.AttendanceHistory>().Where(i => i.MemberRowGuid== memberRowGuid && i.EntryDate>=date).OrderByDescending(i=>i.ExitDate).FirstOrDefaultAsync();

            if (attendanceHistory != null)
            {
                return Models.Attendance.FromHistory(attendanceHistory);
            }

            // Callers get a non-null Attendance even when neither table matches.
            return new Models.Attendance();
        }
        #endregion
    }
}
