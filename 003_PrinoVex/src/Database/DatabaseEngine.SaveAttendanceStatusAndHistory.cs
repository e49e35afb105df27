/*
 * Saves attendance status types and attendance history records through the shared SQLite
 * connection, choosing update or insert for each record. Both methods call UnlockDb after writing.
 * When a save fails they log the record as JSON and return a new, empty object. A status type
 * saved locally is also announced on the message queue, while one that arrived from NetMQ is not
 * announced again.
 */
using PrinoVex.Database.Models;
using SQLite;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PrinoVex.Database {
    public partial class DatabaseEngine : IDisposable {

        public async Task<AttendanceStatusType> SaveAttendanceStatusType(AttendanceStatusType attendanceStatusType, bool FromNetMQ = false) {
            try {
                bool recordExists = false;
                // An ID of 0 skips the existence check, so the record goes straight to insert.
                if (attendanceStatusType.ID != 0) {
                    IsNewerRecordResponse? response = await IsNewerRecord(attendanceStatusType, FromNetMQ);
                    recordExists = response.RecordExists;
                }
                int i;
                if (recordExists) {
                    // It exists in the database. Save it and continue on.
                    if (FromNetMQ) {
                        // A record that came from NetMQ has its unique key rewritten before the
                        // update.
                        await RewriteUniqueKey(attendanceStatusType);
                    }
                    i = await _database.UpdateAsync(attendanceStatusType);
                } else {
                    i = await _database.InsertAsync(attendanceStatusType);
                }
                UnlockDb("SaveAttendanceStatusType");
                // UpdateAsync and InsertAsync return the number of rows affected, so exactly 1
                // counts as success.
                if (1 == i) {
                    // A NetMQ-sourced change is not sent back out, so the queue does not
                    // re-broadcast it.
                    if (!FromNetMQ) {
                        App.Engine.MessageQueue.AttendanceStatusTypeUpdated(attendanceStatusType);
                    }
                    return attendanceStatusType;
                }
                if (_Log.IsEnabled(LogLevel.Information)) {
                    _Log.LogInformation("Unable to SaveMember to the database.");
                    if (_Log.IsEnabled(LogLevel.Information)) {
                        _Log.LogInformation("{json}", JsonConvert.SerializeObject(attendanceStatusType));
                    }
                }
            } catch (Exception ex) {
                if (_Log.IsEnabled(LogLevel.Error)) {
                    _Log.LogError(ex, "{message}", ex.Message);
                }
            }
            // A new default instance is returned on any failure, including a caught exception.
            return new AttendanceStatusType();
        }

        public async Task<AttendanceHistory> SaveAttendanceHistory(AttendanceHistory? attendanceHistory, bool FromNetMQ = false) {
            // A positive ID is updated as an existing row, and the affected-row count is not
            // checked.
            if (attendanceHistory.ID > 0) {
                await _database.UpdateAsync(attendanceHistory);
                UnlockDb("SaveAttendanceHistory");
                return attendanceHistory;
            } else {
                // Any non-positive ID is reset before the insert, so an ID of -1 becomes 0.
                attendanceHistory.ID = 0;
                int i = await _database.InsertAsync(attendanceHistory);
                if (1 == i) {
                    UnlockDb("SaveAttendanceHistory");
                    return attendanceHistory;
                }
            }
            if (_Log.IsEnabled(LogLevel.Information)) {
                _Log.LogInformation("Unable to SaveMember to the database.");
                if (_Log.IsEnabled(LogLevel.Information)) {
                    _Log.LogInformation("{json}", JsonConvert.SerializeObject(attendanceHistory));
                }
            }
            UnlockDb("SaveAttendanceHistory");
            return new AttendanceHistory();
        }
    }
}
