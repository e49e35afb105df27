using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;
public partial class DatabaseEngine : IDisposable
{
    public async Task<List<Attendance>> GetAttendanceHistoryForTheDay(DateTime date)
    {
        // Loads the whole Attendance table into memory and filters afterwards, so cost grows with
        // the table size. The date test is inclusive and has no upper bound, so records after the
        // given day are returned too.
        var results = await _database.Table<Attendance>().ToListAsync();
        results = results.Where(i => i.EntryDate >= date).ToList();
        return results;
    }
    public async Task<List<AttendanceHistory>> GetHistoryForTheDay(DateTime date)
    {
        var results = await _database.Table<AttendanceHistory>().ToListAsync();
        results = results.Where(j => j.EntryDate >= date).ToList();
        return results;
    }
    public async Task<List<Attendance>> GetAttendance()
    {
        var results = await _database.Table<Attendance>().ToListAsync();
        return results;
    }

    public async Task<List<AttendanceHistory>> GetAttendanceHistory()
    {
        var results = await _database.Table<AttendanceHistory>().ToListAsync();
        return results;
    }

    public async Task<List<Guid>> GetShooters()
    {
        // Only RowGuid is selected, so the other ShooterDataModel fields stay at their defaults
        // and just the identifiers are used.
        var results = await _database.QueryAsync<ShooterDataModel>("SELECT RowGuid FROM ShooterDataModel");
        return results.Select(s => s.RowGuid).ToList();
    }
}
