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
        #region SytarexCards table related logic

        /// <summary>
        /// Get a list of all SytarexCards in the database
        /// </summary>
        /// <param name="sytarexTypeRowGuid">The database RowGuid of the SytarexType</param>
        /// <param name="sytarexYear">The year of the SytarexCard must equal this value for it to be selected.</param>
        /// <returns>A possibly empty list of SytarexCards</returns>
        public async Task<List<SytarexCards>> GetSytarexCardsAsync(Guid sytarexTypeRowGuid, int sytarexYear = 0)
        {
            // Matches only cards of this type whose year equals sytarexYear exactly and that are not
            // deleted; with the default of 0, only cards stored with year 0 match. Unlike the
            // other lookups here, errors are not caught and reach the caller.
            var sytarexCards = await _database.Table<SytarexCards>().Where(i => i.SytarexTypeRowGuid == sytarexTypeRowGuid && i.SytarexYear == sytarexYear && !i.IsDeleted).ToListAsync();
            // Keeps the first card for each RowGuid, so duplicate rows, e.g. three rows sharing
            // one RowGuid, come back as a single card.
            return sytarexCards.DistinctBy(x => x.RowGuid).ToList();
        }
        #endregion

        #region Calibers table related logic

        /// <summary>
        /// Get a list of all Calibers in the database
        /// </summary>
        /// <returns>A possibly empty list of Calibers that listed in the database</returns>
        public async Task<List<Caliber>> GetCalibersAndSortAsync()
        {
            try
            {
                // No ordering is applied here; rows come back in the order the query returns them.
                return await _database.Table<Caliber>().ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
            }
            // Always return something.
            return new List<Caliber>();
        }
        #endregion

        #region CanteenItem table related logic
        public async Task<CanteenItems> GetCanteenItemAsync(Guid rowGuid)
        {
            try
            {
                var tble = await _database.Table<CanteenItems>().Where(j => j.RowGuid == rowGuid).ToListAsync();

                // Duplicates are only logged; the first matching row is still returned.
                if (tble.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Duplicate GUID's detected in CanteenItems database.");

                // No match gives a new empty item rather than null, so callers never receive null.
                return (tble?.FirstOrDefault()) ?? new CanteenItems();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
            }
            // Always return something.
            return new CanteenItems();
        }
        #endregion
    }
}
