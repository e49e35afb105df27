/*
 * Deletes synced attendance rows from the SQLite table, raising a change event for each with its
 * status set to the type found by constAfgemeld, and prunes backup files whose names carry a
 * timestamp more than 31 days old.
 */
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable

    {
        public async Task<int> DeleteAttendancesAfterSyncedStatusAsync(List<Attendance> attendanceToDelete)
        {
            int deletedCount = 0;
            var status = await GetAttendanceStatusTypeByName(constAfgemeld);

            var statusID = status.RowGuid;
            foreach (var attendance in attendanceToDelete)
            {
                // Deletes by RowGuid, so a row that is already gone adds zero to the total.
                var count = await _database.Table<Attendance>().DeleteAsync(i => i.RowGuid == attendance.RowGuid);
                deletedCount += count;

                // The in-memory object still exists after the row is removed, so listeners receive
                // it with the looked-up status.
                attendance.StatusTypeRowGuid = statusID;
                OnAttendanceChanged?.Invoke(this, new AttendanceChangedEventArgs { Attendance = attendance });
            }

            return deletedCount;
        }

        public async void DeleteOldBackups(string backupPath)
        {
            if (!Directory.Exists(backupPath))
                return;

            var files = Directory.EnumerateFiles(backupPath);
            // Pruning starts only once the folder holds 31 or more files.
            if (files.Count() < 31)
                return;

            foreach (var file in files)
            {
                try
                {
                    var fileName = Path.GetFileName(file);
                    // Only names shaped prefix_timestamp.extension give three parts; extra
                    // underscores or dots skip the file.
                    var parts = fileName.Split(new char[] { '_', '.' });
                    if (parts.Length != 3)
                        continue;

                    // A malformed timestamp throws here and is logged below, and the loop moves
                    // on.
                    var backupDate = DateTime.ParseExact(parts[1], "yyyyMMddHHmmssfff", null);
                    if (backupDate < DateTime.Now.AddDays(-31))
                        File.Delete(file);
                }
                catch (Exception ex)
                {
                    if (_Log.IsEnabled(LogLevel.Error))
                        _Log.LogError(ex, "Could not remove old backup file");
                }
            }
        }
    }
}
