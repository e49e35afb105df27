using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        /// <summary>
        /// Returns the non-empty e-mail addresses of all active ammunition managers.
        /// </summary>
        public async Task<IEnumerable<string>> GetAmmunitionManagerEmailsAsync()
        {
            // The filter runs in SQLite and the rows are loaded in full; the e-mail filter below
            // then runs in memory.
            var managers = await _database.Table<ShooterDataModel>()
                .Where(i => i.AmmunitionManager && !i.IsDeleted)
                .ToListAsync();

            // Deferred: the null/empty check runs each time the result is enumerated, over the
            // already loaded list.
            return managers
                .Select(i => i.Email)
                .Where(email => !string.IsNullOrEmpty(email));
        }

        /// <summary>
        /// Returns the caliber with the given row GUID, or a new caliber when none is found.
        /// </summary>
        public async Task<Caliber> GetCaliberByRowGuidAsync(Guid rowGuid)
        {
            try
            {
                var calibers = await _database.Table<Caliber>()
                    .Where(j => j.RowGuid == rowGuid)
                    .ToListAsync();

                // More than one match is only logged; the first row returned is used and no order
                // is imposed.
                if (calibers.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Duplicate GUID's detected in Caliber database.");

                // Callers never receive null: no match yields a new, unsaved caliber.
                return calibers.FirstOrDefault() ?? new Caliber();
            }
            catch (Exception ex)
            {
                // Any database failure is swallowed here and reported only through the log.
                _Log.LogError(ex, "");
                return new Caliber();
            }
        }

        /// <summary>
        /// Returns the caliber with the given name, or a new caliber when none is found.
        /// </summary>
        public async Task<Caliber> GetCaliberByNameAsync(string name)
        {
            try
            {
                var calibers = await _database.Table<Caliber>()
                    .Where(j => j.Name == name)
                    .ToListAsync();

                // Name is not unique-checked, so several matches are possible; the message text
                // mentions GUIDs regardless.
                if (calibers.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Duplicate GUID's detected in Caliber database.");

                return calibers.FirstOrDefault() ?? new Caliber();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new Caliber();
            }
        }
    }
}
