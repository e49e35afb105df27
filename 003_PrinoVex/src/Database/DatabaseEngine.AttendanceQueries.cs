/*
 * Queries Attendance rows through the SQLite connection in _database and logs through _Log.
 * Lookups match member, entry date at or after a given moment, and status type. A miss yields an
 * empty Attendance, except in the latest-entry lookup.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;
public partial class DatabaseEngine : IDisposable
{
    public async Task<Attendance> GetAttendance(Guid memberRowGuid, DateTime date, Guid statusTypeRowGuid)
    {
        var attendances = await _database.Table<Attendance>()
            .Where(i => i.MemberRowGuid == memberRowGuid)
            .Where(j => j.EntryDate >= date)
            .Where(k => k.StatusTypeRowGuid == statusTypeRowGuid)
            .FirstOrDefaultAsync();

        // When nothing matches, the method logs and returns a blank Attendance, so callers never
        // receive null here.
        if (attendances == null) {
            _Log.LogError("Attendance is requested whereas there is no one with this memberRowGuid signed on.");

            return new Attendance();
        }

        return attendances;
    }
    
    public async Task<Attendance> GetAttendancesByMemberRowGuid(Guid memberRowGuid)
    {
        var attendances = await _database.Table<Attendance>()
            .Where(i => i.MemberRowGuid == memberRowGuid)
            .OrderByDescending(i => i.EntryDate)
            .ToListAsync();

        // Rows are sorted newest entry first, so this is the member's most recent attendance, or
        // null when none exist.
        return attendances.FirstOrDefault();
    }
    
    public async Task<int> GetCheckedInCount()
    {
        try {
            // new DateTime() equals DateTime.MinValue, so an ExitDate still at that value marks an
            // entry with no exit recorded.
            DateTime beginningOfTime = new DateTime();

            return await _database.Table<Attendance>()
                .Where(j => j.EntryDate >= DateTime.Now.Date)            
                .Where(i => i.ExitDate == beginningOfTime)
                .CountAsync();
        }
        catch (Exception ex) {
            _Log.LogError(ex, "");

            // -1 marks a failed query, distinct from a real count of zero.
            return -1;
        }
    }
    
    public async Task<Attendance> InsertOrUpdateAttendance(Guid memberRowGuid, DateTime date, Guid statusTypeRowGuid)
    {
        var attendance = await _database.Table<Attendance>()
            .Where(g => g.MemberRowGuid == memberRowGuid)
            .Where(g => g.EntryDate >= date)
            .Where(g => g.StatusTypeRowGuid == statusTypeRowGuid)
            .FirstOrDefaultAsync();

        // Same query as GetAttendance; a miss returns a fresh Attendance that is not saved.
        if (attendance == null) {
            _Log.LogInformation("No attendance found, responding with a new Attendance instance");

            attendance = new Attendance();
        }

        return attendance;
    }
}
