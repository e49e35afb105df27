using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    /// <summary>
    /// Database Engine for Canteen Items
    /// Provides methods for querying and managing canteen items
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        #region Canteen Items Queries

        /// <summary>
        /// Get all canteen items that are not deleted
        /// </summary>
        public async Task<List<CanteenItems>> GetCanteenItemsAsync()
        {
            // Any failure, including a query that cannot be translated to SQL, is logged and
            // returns an empty list, so callers cannot tell an error from no items.
            try
            {
                // Filtering and ordering are translated to SQL and run in the database before the
                // list is built.
                return await _database.Table<CanteenItems>()
                    .Where(i => !i.IsDeleted)
                    .OrderBy(i => i.DisplayOrder)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<CanteenItems>();
            }
        }

        /// <summary>
        /// Get canteen items filtered by MeetsNormvoedingsrichtlijn1
        /// </summary>
        /// <param name="kioskMode">true = only items that meet the guideline, false = all items</param>
        public async Task<List<CanteenItems>> GetCanteenItemsByMeetsNormvoedingsrichtlijn1Async(bool kioskMode)
        {
            try
            {
                // When kioskMode is true the comparison equals "== true", so only guideline items
                // pass; when false this branch is skipped and no guideline filter applies.
                if (kioskMode)
                {
                    // Filter based on kioskMode
                    return await _database.Table<CanteenItems>()
                        .Where(i => !i.IsDeleted && i.MeetsNormvoedingsrichtlijn1 == kioskMode)
                        .OrderBy(i => i.DisplayOrder)
                        .ToListAsync();
                }

                // No filter, return all items
                return await _database.Table<CanteenItems>()
                    .Where(i => !i.IsDeleted)
                    .OrderBy(i => i.DisplayOrder)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<CanteenItems>();
            }
        }

        #endregion
    }
}
