/*
 * Saves an attendance history record to SQLite, either updating an existing row or inserting a new
 * one, and announces the change on the message queue when exactly one row was written. Records
 * received over NetMQ are never used to overwrite an existing row; they are only inserted when no
 * matching record exists.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;
namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	public async Task<AttendanceHistory> SaveAttendanceHistory(AttendanceHistory attendanceHistory, bool FromNetMQ)
	{
		if (_Log.IsEnabled(LogLevel.Information))
			_Log.LogInformation("{json}", JsonConvert.SerializeObject(attendanceHistory));

		if (FromNetMQ)
			await ScrubAttendance();

		// A record with no member GUID is returned unchanged, and nothing is written.
		if (attendanceHistory.MemberRowGuid == Guid.Empty)
			return attendanceHistory;

		var response = await IsNewerRecord(attendanceHistory, FromNetMQ);
		try
		{
			if (response.RecordExists)
			{
				if (FromNetMQ)
				{
					await ScrubAttendance();
					UnlockDb(nameof(SaveAttendanceHistory));
					return attendanceHistory;
				}

				var rows_updated = await _database.UpdateAsync(attendanceHistory);
				UnlockDb(nameof(SaveAttendanceHistory));

				// Only a single-row write triggers the change notification, so an update that
				// touched no row is not announced.
				if (1 == rows_updated)
					App.Engine.MessageQueue.AttendanceHistoryDataUpdated(attendanceHistory);
				return attendanceHistory;
			}

			if (attendanceHistory.ID != 0 && FromNetMQ)
			{
				if (_Log.IsEnabled(LogLevel.Information))
					_Log.LogInformation("SaveAttendanceHistory(). Reset the ID to 0 for AttendanceHistoryID: {attendance_history}", attendanceHistory.ID);

				attendanceHistory.ID = 0;
			}

			var rows_affected = await _database.InsertAsync(attendanceHistory);
			UnlockDb(nameof(SaveAttendanceHistory));

			if (1 == rows_affected)
				App.Engine.MessageQueue.AttendanceHistoryDataUpdated(attendanceHistory);
			return attendanceHistory;
		}
		catch (Exception ex)
		{
			if (_Log.IsEnabled(LogLevel.Error))
				_Log.LogError(ex, "");
			// On failure a new empty AttendanceHistory is returned instead of the caller's record.
			return new AttendanceHistory();
		}
	}
}
