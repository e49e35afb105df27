/*
 * Attendance queries for the shared SQLite async connection: resolving an attendance's member,
 * reading all history rows, and deleting history rows that share an attendance's Id. The history
 * methods log and swallow failures.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{

    public partial class DatabaseEngine : IDisposable
    {
        public async Task<MemberData> GetMemberDataFromAttendance(PrinoVex.Database.Models.Attendance attendance)
        {
            // Exceptions from the GUID lookup or the conversion are not caught here and reach the
            // caller.
            return await MemberData.Convert(await GetMemberDataByMemberGuid(attendance.MemberRowGuid));
        }

        public async Task<List<PrinoVex.Database.Models.AttendanceHistory>> GetAttendanceHistory()
        {
            try
            {
                return await _database.Table<PrinoVex.Database.Models.AttendanceHistory>().ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // An empty list means either no history or a failed query.
                return new List<PrinoVex.Database.Models.AttendanceHistory>();
            }
        }

        public async Task MigrateAttendanceData(PrinoVex.Database.Models.Attendance attendance)
        {
            try
            {
                // History rows whose Id equals attendance.Id are loaded and then deleted one at a
                // time.
                foreach (var item2 in await _database.Table<PrinoVex.Database.Models.AttendanceHistory>().Where(m => m.Id == attendance.Id).ToListAsync())
                {
                    await _database.DeleteAsync(item2);
                }
            }
            catch (Exception ex)
            {
                // No transaction wraps the loop, so a failure keeps deletions already made.
                _Log.LogError(ex, "");
            }
        }
    }
}
