using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Caliber / Caliber Types


        /// <summary>
        /// Retrieves collection of CaliberType objects from database.
        /// </summary>
        /// <returns>List of CaliberType objects.</returns>
        public async Task<List<CaliberTypes>> GetCaliberTypesListAsync()
        {
            // The check skips the logging call when Debug is off.
            if (_Log.IsEnabled(LogLevel.Debug))
                _Log.LogDebug("{method}", nameof(GetCaliberTypesListAsync));

            // The whole table is loaded and then sorted by Name in memory, so the cost grows with
            // table size.
            List<CaliberTypes> list = [.. (await _database.Table<CaliberTypes>().ToListAsync())
                .OrderBy(i => i.CalibeName)];
            return list;
        }

        /// <summary>
        /// Get a single Caliber record.
        /// </summary>
        /// <param name="rowGuid">Globally Unique Identifier for the Caliber record.</param>
        /// <returns>Caliber record (if found), otherwise a new empty record.</returns>
        public async Task<Caliber> GetCaliberAsync(Guid rowGuid)
        {
            try
            {
                List<Caliber> list = await _database.Table<Caliber>()
                    .Where(i => i.RowGuid == rowGuid).ToListAsync();

                // Duplicates are only reported, never rejected, and only when Information logging
                // is enabled.
                if (list.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Duplicate GUID's detected in Caliber database.");

                // Callers never receive null: a missing GUID yields a new empty Caliber, and with
                // duplicates the first row the query returns wins.
                return list.FirstOrDefault() ?? new Caliber();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "{message}");
                // Any query failure is logged and turned into an empty record, so callers cannot
                // tell an error from a missing row.
                return new Caliber();
            }
        }

        /// <summary>
        /// Get the Caliber ID for a given Caliber record Globaly Unique Identifier (GUID).
        /// </summary>
        /// <param name="rowGuid">Globally Unique Identifier for a Caliber record.</param>
        /// <returns>Primary key ID of a Caliber record.</returns>
        public async Task<int> GetCaliberIDAsync(Guid rowGuid)
        {
            try
            {
                List<Caliber> list = await _database.Table<Caliber>()
                    .Where(i => i.RowGuid == rowGuid).ToListAsync();

                // A GUID with no match yields the ID of a new Caliber rather than throwing. Unlike
                // GetCaliberAsync, duplicates are not logged here.
                return (list.FirstOrDefault() ?? new Caliber()).ID;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "{message}");
                return 0;
            }
        }

        #endregion Caliber / Caliber Types
    }
}
