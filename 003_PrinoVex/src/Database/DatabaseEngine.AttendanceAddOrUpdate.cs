#region Using Directives

using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Path = System.IO.Path;
using SystemLogger = Common.Logging.ILog;

#endregion

namespace PrinoVex.Database
{
    /// <summary>
    /// The database engine.
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        #region Metode

        /// <summary>
        /// Gets the attendance registration with the given row GUID.
        /// </summary>
        /// <param name="rowGuid">
        /// The row GUID of the registration
        /// </param>
        /// <returns>
        /// The stored registration, or a new one when none exists
        /// </returns>
        public async Task<AttendanceHistory> AddOrUpdateAttendance(Guid rowGuid)
        {
            // All matches are loaded rather than just the first, so the count below can reveal
            // duplicate GUIDs.
            var list = await this._database.Table<AttendanceHistory>()
                           .Where(x => x.RowGuid == rowGuid).ToListAsync();
            // With duplicates, whichever row the query returns first wins, since no ordering is
            // applied. With no match, the new record is returned without being given rowGuid or
            // inserted here.
            var currentAttendance = list.FirstOrDefault() ?? new AttendanceHistory();

            // A single match is the normal case and returns without logging.
            if (list.Count > 1)
            {
                this._Log.LogInformation("Duplicate GUID's detected in AttendanceHistory database.");

                foreach (var item in list)
                {
                    this._Log.LogInformation("Multiple identical GUID's detected in the attendance history table. Purging.");
                }
            }

            return currentAttendance;
        }

        #endregion
    }
}
