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
