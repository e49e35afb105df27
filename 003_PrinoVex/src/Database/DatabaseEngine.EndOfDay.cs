using PrinoVex.Database.Models;

namespace PrinoVex.Database;

/// <summary>
/// The end of the day's data (Engine.EndOfDayActions); moved from DatabaseEngine.222.cs.
/// </summary>
public partial class DatabaseEngine
{
    public async Task<bool> ClearAttendance()
    {
        await _database.DeleteAllAsync<AttendanceHistory>();
        // Always reports true; a failed delete throws instead.
        await _database.DeleteAllAsync<Attendance>();

        return true;
    }
}
