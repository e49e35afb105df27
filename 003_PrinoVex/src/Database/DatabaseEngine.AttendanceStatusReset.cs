/*
 * Rebuilds the AttendanceStatusType table and seeds it with three rows whose descriptions come
 * from constants, each with a new RowGuid and the current local time.
 */
using SQLite;
using PrinoVex.Database.Models;
namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task ResetAttendanceStatusTypes()
    {
        // Dropping before creating discards every existing row and rebuilds the table from the
        // current AttendanceStatusType definition.
        await _database.DropTableAsync<AttendanceStatusType>();
        await _database.CreateTableAsync<AttendanceStatusType>();

        // Each save is awaited before the next, so rows are stored in this order.
        await SaveAttendanceStatusType(new AttendanceStatusType
        {
            RowGuid = Guid.NewGuid(),
            LastChangeDate = DateTime.Now,
            Description = constNietAangemeld
        }, true);

        await SaveAttendanceStatusType(new AttendanceStatusType
        {
            RowGuid = Guid.NewGuid(),
            LastChangeDate = DateTime.Now,
            Description = constAangemeld
        }, true);

        await SaveAttendanceStatusType(new AttendanceStatusType
        {
            RowGuid = Guid.NewGuid(),
            LastChangeDate = DateTime.Now,
            Description = constAfgemeld
        }, true);
    }
}
