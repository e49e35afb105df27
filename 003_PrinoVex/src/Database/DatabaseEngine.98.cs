/*
 * Attendance lookups and the startup schema check for the SQLite store. CreateDatabase makes sure
 * the version table exists, then rebuilds when that table was just created, holds no rows, or its
 * last returned row counts as old. Otherwise it returns true and leaves the schema alone.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Printers;
using SQLite;
using System.Data;
using System.Linq.Expressions;
using System.Text.Json;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private async Task<bool> CheckIfUserClockedInToday(Guid MemberRowGuid, DateTime date)
    {
        var attendanceTypeClockedIn = await App.Engine.Database.GetAttendanceStatusTypeByName(constAangemeld);
        // Any clocked-in entry dated on or after date counts, so later days also match when date
        // is today's midnight.
        var clockedIn = await _database.Table<Models.Attendance>()
            .Where(i => i.MemberRowGuid == MemberRowGuid)
            .Where(j => j.EntryDate >= date)
            .Where(k => k.StatusTypeRowGuid == attendanceTypeClockedIn.RowGuid)
            .FirstOrDefaultAsync();
        return clockedIn != null;
    }

    private async Task<bool> CheckIfUserAlreadyClockedInToday(Attendance attendance)
    {
        // Any history row sharing the attendance's RowGuid counts as an earlier clock-in.
        var attendanceHistoryList = await _database.Table<AttendanceHistory>()
            .Where(i => i.RowGuid == attendance.RowGuid)
            .ToListAsync();
        return attendanceHistoryList.Count > 0;
    }

    private async Task<bool> CreateDatabase(SQLiteAsyncConnection db)
    {
        var result = await _database.CreateTableAsync<DatabaseVersion>();
        // After this rebuild, the version rows are still read and checked below.
        if (result == CreateTableResult.Created)
        {
            await RebuildDatabase(_database);
        }

        var databaseVersions = await _database.Table<DatabaseVersion>().ToListAsync();

        if (databaseVersions.Count == 0)
        {
            return await RebuildDatabase(_database);
        }

        // The last row returned is treated as the current schema version.
        var lastDatabaseVersion = databaseVersions[^1];

        if (IsOldDbVersion(lastDatabaseVersion) is not true) return true;

        return await RebuildDatabase(_database);
    }
}
