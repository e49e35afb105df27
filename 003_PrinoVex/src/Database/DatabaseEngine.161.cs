/*
 * Saves an attendance status type, either from a local edit or from a record received over NetMQ,
 * by inserting or updating it while the database lock is held. Local saves stamp LastChangeDate,
 * get a fresh RowGuid on insert and are passed to the message queue. Received records are dropped
 * unless IsNewerRecord reports them newer, and are matched to local rows by RowGuid. Failures
 * return a new default instance.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;
public partial class DatabaseEngine : IDisposable
{
	public async Task<AttendanceStatusType> SaveAttendanceStatusType(AttendanceStatusType attendanceStatusType, bool FromNetMQ)
	{
		if (!FromNetMQ)
			attendanceStatusType.LastChangeDate = DateTime.Now;

		// The result only matters for received records; local saves go ahead whatever it reports.
		var newer = await IsNewerRecord(attendanceStatusType, FromNetMQ);
        if (FromNetMQ && !newer.IsNewerRecord)
            return attendanceStatusType;

		// The insert and update paths release this lock straight after their database call, and
		// the catch releases it on an exception.
		await LockDb("SaveAttendanceStatusType");

        try
        {
            if (attendanceStatusType.ID != 0 && FromNetMQ)
                _Log.LogInformation("SaveAttendanceStatusType(). Received a member with a DB ID whereas expected 0!");

            if (FromNetMQ)
            {
                _Log.LogInformation("SaveAttendanceStatusType(). Reset the ID to 0 for MemberID: {attendance_status}", attendanceStatusType.RowGuid);
                // A received record updates the local row with the same RowGuid, or is inserted as a
                // new local row; its RowGuid is kept as received.
                var rowGuid = attendanceStatusType.RowGuid;
                var existing = await _database.Table<AttendanceStatusType>().Where(x => x.RowGuid == rowGuid).FirstOrDefaultAsync();
                // With no matching row the ID becomes 0 and the record is inserted; a match with
                // ID 7 updates row 7 instead.
                attendanceStatusType.ID = existing?.ID ?? 0;
            }

		    if (0 == attendanceStatusType.ID)
            {
                if (!FromNetMQ)
                    attendanceStatusType.RowGuid = Guid.NewGuid();

                var res = await _database.InsertAsync(attendanceStatusType);
                UnlockDb("SaveAttendanceStatusType");
                // The call returns the number of rows affected, so 1 means the row was written.
                if (1 == res)
                {
                    // Only local changes reach the message queue, so received records are not sent
                    // back out.
                    if (!FromNetMQ)
                        App.Engine.MessageQueue.AttendanceStatusTypeUpdated(attendanceStatusType);
                    return attendanceStatusType;
                }
                else
                {
                    return new();
                }
            }
            else
		    {
			    var res = await _database.UpdateAsync(attendanceStatusType);
			    UnlockDb("SaveAttendanceStatusType");
			    if (1 == res)
                {
                    if (!FromNetMQ)
                        App.Engine.MessageQueue.AttendanceStatusTypeUpdated(attendanceStatusType);
                    return attendanceStatusType;
			    }
                else
                {
                    return new();
                }
		    }
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            UnlockDb("SaveAttendanceStatusType");
            return new();
        }
	}
}
