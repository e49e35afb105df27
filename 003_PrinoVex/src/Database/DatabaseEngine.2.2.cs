/*
 * Manages member attendance rows: marking them late, closing open sign-ons, logging today's
 * signed-off rows to New Relic, and querying history. A status change looks up a status type by
 * name (constLaat, constAfgemeld, constAangemeld) and writes that type's RowGuid to
 * StatusTypeRowGuid. Every write goes through the private SaveAttendance, which stamps EditDate
 * and updates the row, inserting only when no row was updated. The history reads are raw SQL that
 * join each attendance to its remark and status type names. The other reads filter through
 * Table<Attendance>.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task MarkAttendanceAsLateAsync(Attendance attendance)
    {
        var lateStatusType = await GetAttendanceStatusTypeByName(constLaat);

        attendance.StatusTypeRowGuid = lateStatusType.RowGuid;
        // ExitDate is set to the current moment, so marking an attendance late also closes it.
        attendance.ExitDate = DateTime.Now;
            
        await SaveAttendance(attendance);
    }

    public async Task AutoSignOffAttendanceAsync()
    {
        var attendanceStatusType = await GetAttendanceStatusTypeByName(constAfgemeld);

        // Today's window runs from midnight up to, but not including, the next midnight, so
        // entries from any earlier day are not reported.
        var today = DateTime.Now.Date;
        var tomorrow = today.AddDays(1);

        var list = await _database.Table<Attendance>()
            .Where(a => a.EntryDate >= today && a.EntryDate < tomorrow &&
                   a.StatusTypeRowGuid.Equals(attendanceStatusType.RowGuid))
            .ToListAsync();

        // Each matching row is only reported: an Info log keyed by its RowGuid, plus a custom
        // OnlineAttendanceLog event. Nothing is changed or saved.
        foreach (var item in list)
        {
            SendToNewRelic("AttendanceId", item.RowGuid.ToString(), "Info");
            SendCustomEventToNewRelic("OnlineAttendanceLog", new Dictionary<string, object>
            {
                    {"AttendanceId", item.RowGuid },
                    {"RemarkType", item.RemarkRowGuid.ToString() },
                    {"Remark", item.Remark },
                    {"StatusType", attendanceStatusType.Name },
                    {"StatusTypeRowGuid", attendanceStatusType.RowGuid },
                    {"Location", item.Location },
                    {"LocationRowGuid", item.LocationRowGuid },
                    {"EntryDate", item.EntryDate },
                    {"EntryDateTickCount", item.EntryDate.Ticks },
                    {"ExitDate", item.ExitDate },
                    {"ExitDateTickCount", item.ExitDate.Ticks },
                    {"OtherLocationAddress", item.OtherLocationAddress },
                    {"OtherLocationAddressNumber", item.OtherLocationAddressNumber },
                    {"OtherLocationAddressPostalCode", item.OtherLocationAddressPostalCode },
                    {"OtherLocationAddressCity", item.OtherLocationAddressCity },
                    {"OtherLocationAddressCountry", item.OtherLocationAddressCountry },
                    {"NotifyDriveVehicleContact", item.NotifyDriveVehicleContact.ToString() },
                    {"NotifyDriveVehicleContactRowGuid", item.NotifyDriveVehicleContactRowGuid },
                    {"EditDate", item.EditDate },
                    {"EditDateTickCount", item.EditDate?.Ticks }
            });
        }
    } 

    public async Task AutoSignOnAttendanceAsync()
    {
        var attendanceStatusType = await GetAttendanceStatusTypeByName(constAangemeld);

        // Runs the same logging pass over today's signed-off rows.
        await AutoSignOffAttendanceAsync();
    }

    public async Task<List<AttendanceHistory>> GetAttendanceHistoryAsync(DateTime startDate, DateTime endDate, Guid memberRowGuid)
    {
        // Both date bounds are exclusive, and the inner joins drop any attendance whose remark or
        // status type row is missing. Results come newest entry first.
        return await _database.QueryAsync<AttendanceHistory>($@"
            SELECT  ah.RowGuid, 
                    ah.StatusTypeRowGuid, 
                    ast.Name AS StatusType, 
                    ah.RemarkRowGuid, 
                    ar.Name AS Remark,
                    ah.EntryDate, 
                    ah.ExitDate
            FROM Attendance ah 
                INNER JOIN AttendanceRemark ar ON ah.RemarkRowGuid=ar.RowGuid
                INNER JOIN AttendanceStatusType ast ON ah.StatusTypeRowGuid=ast.RowGuid
            WHERE ah.MemberRowGuid=? AND
                 EntryDate > ? AND EntryDate < ?
            ORDER BY EntryDate DESC", [memberRowGuid, startDate, endDate]);
    }

    public async Task<List<AttendanceHistory>> GetMonthAttendanceHistoryAsync(DateTime startDate, DateTime endDate)
    {
        // Unlike the per-member query, BETWEEN includes both bounds. The left joins keep members
        // with no category or compound year, and rows sort by category and then by year sort
        // order.
        return await _database.QueryAsync<AttendanceHistory>($@"
            SELECT  m.RowGuid,
                    ah.RowGuid AS AttendanceHistoryRowGuid,
                    m.FirstName, 
                    m.Prefix, 
                    m.Lastname,
                    a.Name AS Category,
                    mcy.Name AS MemberCompoundYear,
                    ah.StatusTypeRowGuid, 
                    ast.Name AS StatusType, 
                    ah.RemarkRowGuid, 
                    ar.Name AS Remark,
                    ah.EntryDate, 
                    ah.ExitDate
            FROM Attendance ah 
                INNER JOIN AttendanceRemark ar ON ah.RemarkRowGuid=ar.RowGuid
                INNER JOIN AttendanceStatusType ast ON ah.StatusTypeRowGuid=ast.RowGuid
                INNER JOIN Member m ON ah.MemberRowGuid=m.RowGuid
                LEFT OUTER JOIN Category a ON m.CategoryRowGuid=a.RowGuid
                LEFT OUTER JOIN MemberCompoundYear mcy ON m.MemberCompoundYearRowGuid=mcy.RowGuid
            WHERE EntryDate BETWEEN ? AND ?
            ORDER BY a.SortOrder, mcy.SortOrder", [startDate, endDate]);
    }

    public async Task<List<Attendance>> GetAttendanceByMemberAsync(Guid memberRowGuid)
    {
        var attendanceStatusType = await GetAttendanceStatusTypeByName(constAfgemeld);

        // Returns every signed-off row for the member across all dates, or an empty list if there
        // are none.
        return await _database.Table<Attendance>()
            .Where(a => a.MemberRowGuid.Equals(memberRowGuid) &&
                        a.StatusTypeRowGuid.Equals(attendanceStatusType.RowGuid))
            .ToListAsync();
    }

    public async Task<Attendance> GetAttendanceByMemberAsync(Guid memberRowGuid, DateTime eventDate)
    {
        var attendanceStatusType = await GetAttendanceStatusTypeByName(constAfgemeld);

        // EntryDate must equal eventDate exactly. Returns null when no row matches, or the first
        // row when several do.
        return (await _database.QueryAsync<Attendance>(@"
            SELECT * FROM Attendance a 
            WHERE a.MemberRowGuid=? AND
                  a.StatusTypeRowGuid=? AND 
                  a.EntryDate=?", [
                memberRowGuid,
                    attendanceStatusType.RowGuid,
                    eventDate])).FirstOrDefault();
    }

    public async Task<Attendance> GetAttendanceAsync(Attendance attendance)
    {
        // first try earlier registered attendance  
        var signedOnStatusType = await GetAttendanceStatusTypeByName(constAangemeld);
        var statusTypeRowGuid = signedOnStatusType.RowGuid;

        // Collects every still signed-on row for the member, not only the one passed in.
        var list = await _database.Table<Attendance>()
            .Where(a => a.MemberRowGuid == attendance.MemberRowGuid &&
                   a.StatusTypeRowGuid == statusTypeRowGuid)
            .ToListAsync();

        // Looked up once and applied to every open row in the loop.
        var attendanceStatusType = await GetAttendanceStatusTypeByName(constAfgemeld);

        foreach (var item in list)
        {
            item.StatusTypeRowGuid = attendanceStatusType.RowGuid;

            // Exit is one hour after entry, capped at now. Entry 09:00 with now 09:30 gives 09:30;
            // with now 12:00 it gives 10:00.
            var exitDate = item.EntryDate + TimeSpan.FromHours(1);

            if (exitDate > DateTime.Now)
            {
                exitDate = DateTime.Now;
            }

            item.ExitDate = exitDate;

            await SaveAttendance(item, false);

            // If the passed attendance was among the open rows, the closed copy is returned;
            // otherwise the argument comes back unchanged.
            if (item.RowGuid == attendance.RowGuid)
            {
                attendance = item;
            }
        }

        return attendance;
    }

    public async Task<Attendance> SaveAttendanceAsync(Attendance attendance)
    {
        // Public entry point that delegates to SaveAttendance with uploadImmediately set to false.
        return await SaveAttendance(attendance, false);
    }

    private async Task<Attendance> SaveAttendance(Attendance attendance, bool uploadImmediately = true)
    {
        attendance.EditDate = DateTime.Now;

        // UpdateAsync reports the number of rows changed. Zero means no row with this key exists
        // yet, so the attendance is inserted instead.
        if (await _database.UpdateAsync(attendance) == 0)
        {
            await _database.InsertAsync(attendance);
        }

        return attendance;
    }
}
