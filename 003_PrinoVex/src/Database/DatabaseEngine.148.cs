using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    #region Core

    public async Task ForceRollOverToNewAttendance()
    {
        /*
         * This method takes every attendance entry from before today and moves it over to the history table.
         */
        var currentDate = DateTime.Now.Date;

        // Strict less-than against midnight keeps every entry dated today in the table.
        var allAttendanceForYesterday = await _database.Table<Attendance>().Where(i => i.EntryDate < currentDate).ToListAsync();
        foreach (var attendance in allAttendanceForYesterday)
        {
            //Save the attendance history.
            await SaveAttendanceHistory(AttendanceHistory.Convert(attendance));
            // The entry is deleted only after its history copy is saved, so a failure in between
            // leaves a duplicate rather than a lost record.
            await DeleteAttendance(attendance);
        }

        // SelectAttendance is not filled by this method, so the logged count is whatever that
        // collection holds, not the number of entries moved.
        _Log.LogInformation("After processing the RollOverNewDayAttendance the following amount of attendees was detected: {count}", SelectAttendance.Count);
    }

    public async Task SetLastSeenEndOfDayDate(LastAppStartData lastAppStartData)
    {
        /*
         *  Once a new year has started since the last app start, every shooter's SYTAREX registration is cleared.
         */
        if (lastAppStartData.LastAppStartDate.Year < DateTime.Now.Year)
        {
            // Any earlier year triggers this, even a gap of several years, and each shooter is
            // updated one at a time.
            foreach (var shooter in await _database.Table<ShooterDataModel>().ToListAsync())
            {
                shooter.Registered_For_SYTAREX = false;
                await _database.UpdateAsync(shooter);   
            }
        }
    }

    #endregion
}
