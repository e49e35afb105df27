/*
 * Saves print queue records and archives attendance records through the shared _database
 * connection, logging errors instead of throwing. A queue record is updated or inserted depending
 * on its ID; the purge copies each attendance row to history before deleting them all.
 */
using PrinoVex.Database.Models;
using PrinoVex.Platforms.Windows.Printers;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<bool> PrintToPhomemoQueue(PrinoVex.Database.Models.Queue queue)
        {
            try
            {
                // A nonzero ID is treated as an existing row to update; ID 0 means a new record to
                // insert.
                if (queue.ID != 0)
                {
                    var updateResult = await _database.UpdateAsync(queue);
                    // Counts as success only when exactly one row changed, so an ID with no
                    // matching row returns false.
                    if (updateResult == 1)
                        return true;
                    return false;
                }

                var insertResult = await _database.InsertAsync(queue);
                if (insertResult == 1)
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex.ToString());
                return false;
            }
        }
        #region onderhoud database

        public async Task PurgeAttendanceAsync()
        {
            try
            {
                List<Attendance> queue = await GetAllAttendees();
                // History is written before the bulk delete below, so an exception while archiving
                // skips the delete.
                foreach (var item in queue)
                {
                    await SaveAttendanceHistory(AttendanceHistory.Convert(item), false);
                }

                int count = await _database.DeleteAllAsync<Attendance>();
                _Log.LogInformation("Attendace database purged {count} items.", count);
            }
            catch (Exception ex)
            {
                _Log.LogCritical(ex.ToString());
            }
        }
        #endregion


    }
}
