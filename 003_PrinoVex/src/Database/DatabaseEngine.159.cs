/*
 * Stamps attendance and attendance-history records with the current time and checks each with
 * IsNewerRecord. Attendance is then announced through OnAttendanceChanged; history is written
 * under LockDb/UnlockDb and reported to App.Engine.MessageQueue.
 */
#nullable enable

using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

using System;
using System.Security.Cryptography;
using Microsoft.Maui.Platform;
using PrinoVex.Database.DbEventArgs;

namespace PrinoVex.Database
{
	public partial class DatabaseEngine
	{
		public async Task<Models.Attendance> SaveAttendance(Models.Attendance attendance, bool FromNetMQ)
		{
			attendance.LastChangeDate = DateTime.Now;

			IsNewerRecordResponse response = new();
			response = await IsNewerRecord(attendance, FromNetMQ);

			OnAttendanceChanged?.Invoke(this, new AttendanceChangedEventArgs()
			{
				Attendance = attendance
			});

			return attendance;
		}

		public async Task<AttendanceHistory> SaveAttendanceHistory(AttendanceHistory attendanceHistory, bool FromNetMQ)
		{
			// Also insert UniqueKey if empty
			await RewriteUniqueKey(attendanceHistory);

			IsNewerRecordResponse response = new();
			attendanceHistory.LastChangeDate = DateTime.Now;
			response = await IsNewerRecord(attendanceHistory, FromNetMQ); 

			// Records arriving from NetMQ are stored only when IsNewerRecord says they are newer;
			// local saves always go on to the write.
			if (FromNetMQ && !response.IsNewerRecord)
				return attendanceHistory;

			// Wait for lock
			await LockDb("SaveAttendanceHistory");

			int result = 0;
			// ID 0 marks a record not yet in the database, so it is inserted; a nonzero ID is
			// updated instead and logged as unexpected.
			if (attendanceHistory.ID == 0)
			{
				// Insert
				result = await _database.InsertAsync(attendanceHistory);
			}
			else
			{
				_Log.LogInformation("SaveAttendanceHistory(). Received an attendance history with a DB ID whereas expected 0!");
				// Update
				result = await _database.UpdateAsync(attendanceHistory);
			}

			UnlockDb("SaveAttendanceHistory");

			// Only a write that affected exactly one row is forwarded to the message queue.
			if (1 == result)
				App.Engine.MessageQueue.AttendanceHistoryDataUpdated(attendanceHistory);

			return attendanceHistory;
		}
	}
}
