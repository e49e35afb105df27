/*
 * Finds the attendance status type named by constAfgemeld, loads the attendance records with that
 * status, and for each one logs it as JSON and saves a history copy through SaveAttendanceHistory.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;
using System.Linq.Expressions;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        private async Task ProcessMessage()
        {
            // The status is matched by its RowGuid, because attendance rows refer to their status
            // through StatusTypeRowGuid.
            var afgemeld = (await GetAttendanceStatusTypeByName(constAfgemeld)).RowGuid;
            var afgemeldDtos = await _database.Table<Attendance>().Where(i => i.StatusTypeRowGuid == afgemeld).ToListAsync();

            // This loads every attendance record, whatever its status; only the cancelled ones are
            // copied into the history.
            var RoosterDtos = await _database.Table<Attendance>().ToListAsync();

            foreach (Attendance r in afgemeldDtos)
            {
                // Checking the level first skips the JSON serialization when Information logging
                // is off.
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("{json}", JsonConvert.SerializeObject(r));
                // Each save is awaited before the next starts, so the records are written one at a
                // time in list order.
                await SaveAttendanceHistory(AttendanceHistory.Convert(r), false);
            }
        }
    }
}
