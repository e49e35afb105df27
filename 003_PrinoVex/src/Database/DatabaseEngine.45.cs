using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

/// <summary>
/// DatabaseEngine wraps a SQLite datatable and provides CRUD operations. During a start-up operation, the database is
/// opened and tables are verified/created. During the start-up, migration between version is also ensured.
/// </summary>
public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Gets the attendance status type data.
    /// </summary>
    /// <param name="rowGuid">The row unique identifier.</param>
    /// <returns>AttendanceStatusType object.</returns>
    public async Task<AttendanceStatusType> GetAttendanceStatusTypeAsync(Guid rowGuid)
    {
        try
        {
            // All matches are loaded rather than just the first, so that duplicate GUIDs can be
            // counted and reported.
            var results = await _database!.Table<AttendanceStatusType>().Where(i => i.RowGuid == rowGuid).ToListAsync();

            // Duplicates are only logged, never treated as an error, and the first returned row
            // wins.
            if (results.Count > 1 && _Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("Duplicate GUID's detected in AttendanceStatusType database.");
            }

            // A missing row yields a fresh empty AttendanceStatusType rather than null, so callers
            // always get an object and must tell "not found" apart by its contents.
            return results.FirstOrDefault() ?? new AttendanceStatusType();
        }
        // ReSharper disable once CatchAllClause
        catch (Exception exception)
        {
            _Log.LogError(exception, "");
        }

        // This is reached only after an exception, which gives the same empty record as "not
        // found".
        return new AttendanceStatusType();
    }

    /// <summary>
    /// Gets the attendance status type data.
    /// </summary>
    /// <returns>List of AttendanceStatusType objects.</returns>
    public async Task<List<AttendanceStatusType>> GetAttendanceStatusTypeListAsync()
    {
        // Unlike the single lookups, there is no catch here, so database exceptions reach the
        // caller.
        return await _database!.Table<AttendanceStatusType>().ToListAsync();
    }

    /// <summary>
    /// Gets the attendance status type by name.
    /// </summary>
    /// <param name="search">The search.</param>
    /// <returns>AttendanceStatusType object.</returns>
    public async Task<AttendanceStatusType?> GetAttendanceStatusTypeByNameAsync(string? search)
    {
        try
        {
            var results = (await _database!.Table<AttendanceStatusType>().ToListAsync()).FirstOrDefault() ?? new AttendanceStatusType();
            return results;
        }
        // ReSharper disable once CatchAllClause
        catch (Exception exception)
        {
            _Log.LogError(exception, "GetAttendanceStatusTypeByName resulted in an exception.");
        }

        return new AttendanceStatusType();
    }

    /// <summary>
    /// Saves the attendance information.
    /// </summary>
    /// <param name="attendance">The attendance.</param>
    /// <returns>if the attendance is new; return true, otherwise false.</returns>
    public async Task<bool> SaveAsync(Attendance attendance)
    {
        // FirstOrDefaultAsync gives null when no status type has the attendance's
        // StatusTypeRowGuid.
        var results = await _database!.Table<AttendanceStatusType>().Where(i => i.RowGuid == attendance.StatusTypeRowGuid).FirstOrDefaultAsync();
    }

}
