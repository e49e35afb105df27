using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic;

using SQLite;

using PrinoVex.Database.Models;
using PrinoVex.Enums;

using FluentFTP;
using FluentFTP.Helpers;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region GetAllRecords

        /// <summary>
        /// Async - Retrieves all "AmmunitionCategories" records from the database
        /// </summary>
        /// <returns>A list of all "AmmunitionCategories" records</returns>
        public async Task<List<AmmunitionCategories>> GetPrevAmmunitionCategorieseAsync()
        {
            try
            {
                return await _database.Table<AmmunitionCategories>().ToListAsync();
            }
            catch (Exception ex)
            {
                // Errors are logged with an empty message and swallowed; an empty list is
                // indistinguishable from an empty table.
                _Log.LogError(ex, "");
                return new List<AmmunitionCategories>();
            }
        }
        #endregion GetAllRecords

        #region FilterAmmunitionStock

        /// <summary>
        /// Async - Filters the "AmmunitionCategories" table based on the specified filter and caliber.
        /// Based on the provided filter enum, this method returns records that match the Caliber in the "AmmunitionCategories" table
        /// </summary>
        /// <param name="filter">The filter criteria, <see cref="GlobalDefaults.eFilterAmmunitionStock"/></param>
        /// <param name="caliberRowGuid">The GUID identifying the caliber</param>
        /// <returns>A list of "AmmunitionCategories" matching the filter</returns>
        public async Task<List<AmmunitionCategories>> FilterAmmunitionCategorieseAsync(GlobalDefaults.eFilterAmmunitionStock filter, Guid caliberRowGuid)
        {
            // Starting with an empty list keeps the return value non-null on every path.
            List<AmmunitionCategories> result = new();
            try
            {
                switch (filter)
                {
                    default:
                        {
                            // Every filter value currently takes this branch, so the result holds
                            // only rows whose RowGuid equals caliberRowGuid.
                            result = await _database.Table<AmmunitionCategories>()
                                .Where(j => j.RowGuid == caliberRowGuid)
                                .ToListAsync();
                            break;
                        }

                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // Resetting here discards any partial result, so callers see an empty list on
                // failure, never null.
                result = new();
            }
            return result;
        }

        /// <summary>
        /// Async - Retrieves a specific "AmmunitionCategories" record based on the provided GUID
        /// </summary>
        /// <param name="rowGuid">The GUID identifying the specific "AmmunitionCategories" record</param>
        /// <returns>The "AmmunitionCategories" record matching the provided GUID</returns>
        public async Task<AmmunitionCategories> GetByRowGuidAmmunitionCategoriesAsync(Guid rowGuid)
        {
            // The default record is the fallback on every path where no row is found.
            AmmunitionCategories recordGuid = new AmmunitionCategories();
            try
            {
                var categories = await _database.Table<AmmunitionCategories>()
                    .Where(j => j.RowGuid == rowGuid)
                    .ToListAsync();

                // Duplicates are only logged, never removed or rejected; the first row returned is
                // still used below.
                if (categories.Count > 1 && _Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation($"Duplicate GUID's detected in AmmunitionCategories database.");

                // With no match the caller gets a new, default-initialised record rather than
                // null, so callers cannot tell "not found" from a real record by a null check.
                recordGuid = categories.FirstOrDefault() ?? new();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                // A failed query also yields a fresh default record, the same as a missing GUID.
                recordGuid = new();
            }
            return recordGuid;
        }

        #endregion FilterAmmunitionStock
    }
}
