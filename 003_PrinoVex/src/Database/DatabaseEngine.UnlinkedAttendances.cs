using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    /// <summary>
    /// Main database engine for the BasisAdministratie application.
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        #region Attendance Methods
        /// <summary>
        /// Removes all attendances and attendance histories that are not linked to a member.
        /// </summary>
        public async Task RemoveUnlinkedAttendances()
        {
            // Unlinked rows are those whose MemberRowGuid equals Guid.Empty; a row pointing at a
            // member that no longer exists is not matched and stays.
            List<Attendance> attendances = await _database
                .Table<Attendance>()
                .Where(i => i.MemberRowGuid == Guid.Empty)
                .ToListAsync();

            // Each row is deleted in its own awaited call, so a failure partway leaves the earlier
            // deletes applied.
            foreach (Attendance attendance in attendances)
            {
                await _database.DeleteAsync(attendance);
            }

            // Histories are queried separately, so both tables are always checked.
            List<AttendanceHistory> attendanceHistories = await _database
                .Table<AttendanceHistory>()
                .Where(i => i.MemberRowGuid == Guid.Empty)
                .ToListAsync();

            foreach (AttendanceHistory attendanceHistory in attendanceHistories)
            {
                await _database.DeleteAsync(attendanceHistory);
            }
        }
        #endregion
    }
}
