/*
 * Deletes a batch of attendance records from the database, logging each record against the remote
 * address before one bulk delete.
 */
using PrinoVex.Communicate;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Criteria;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Mollie.Api.Models.Terminal;
using System.Collections.Generic;
using System.Threading.Tasks;
using static PrinoVex.Database.Interface.ISettingsModel;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Every record passed in is treated as old and removed; an empty list logs nothing.
        /// </summary>
        private async Task SynchronizeAttendance(List<Attendance> attendances)
        {
            // Holds the same attendance references as the input, in the same order.
            List<Attendance> removeAttendances = new List<Attendance>();

            foreach (var attendance in attendances)
            {
                // The structured placeholders are filled by the remote IP, the member row GUID and
                // the entry date.
                _Log.LogInformation("({remote_ip}) This record is old and need to be removed: {member} - {entry_date}", _RemoteIP, attendance.MemberRowGuid, attendance.EntryDate);
                removeAttendances.Add(attendance);
            }

            // One awaited call deletes the whole batch after the loop, and it still runs when the
            // list is empty.
            await App.Engine.Database.DeleteAttendancesAfterSyncedStatusAsync(removeAttendances);
        }
    }
}
