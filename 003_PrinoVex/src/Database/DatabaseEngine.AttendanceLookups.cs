/*
 * Reads attendance rows and attendance history from the SQLite connection in _database, filtering
 * by member, row or status-type guid. The object and list lookups return a new empty instance
 * rather than null, and two of them log and swallow exceptions.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<Attendance> GetAttendanceMemberId(Guid memberRowGuid)
    {
        var list = await _database.Table<Attendance>().Where(p => p.MemberRowGuid == memberRowGuid).ToListAsync();

        // Duplicates are only logged, not rejected; the first row in query order is still
        // returned.
        if (list.Count > 1 && _Log.IsEnabled(LogLevel.Information))
        {
            _Log.LogInformation("More then 1 attendance is recorded in the attendance database. This should not happen.");
        }
        return (list.FirstOrDefault() ?? new Attendance());
    }

    public async Task<AttendanceHistory>
        GetLastAttendance(Guid rowGuid)
    {
        try
        {
            // No ordering is applied, so this is the first matching row as read; no match yields
            // an empty AttendanceHistory.
            return (await _database.Table<AttendanceHistory>().Where(p => p.RowGuid == rowGuid).ToListAsync()).FirstOrDefault() ?? new AttendanceHistory();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            return new AttendanceHistory();
        }
    }





    /// <summary>
    /// dateTime.Date truncates to midnight, so passing 14:30 counts every entry from 00:00 that day
    /// onward, including any dated later.
    /// </summary>
    public async Task<int> AttendanceSameDayEntryCount(Guid memberRowGuid, DateTime dateTime)
        => await _database.Table<AttendanceHistory>().Where(i => i.MemberRowGuid == memberRowGuid && i.EntryDate >= dateTime.Date).CountAsync();

    public async Task<List<Attendance>> GetAttendanceListForStatusType(Guid statusTypeRowGuid)
    {

        List<Attendance> list;

        try
        {
                list = await _database.Table<Attendance>().Where(j => j.StatusTypeRowGuid == statusTypeRowGuid).ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // Returning an empty list on failure lets callers iterate without a null check.
                list = new List<Attendance>();
            }

            return list;
    }


}
