using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        /// <summary>
        /// Get all ammunition instances whose category is not for sale (ordered by amount)
        /// </summary>
        /// <param name="ignoreAmount">If true, includes ammunition with 0 amount. Default: false</param>
        /// <returns>List of all ammunition instances</returns>
        public async Task<List<Ammunition>> GetAllAmmunition(bool ignoreAmount = false)
        {
            try
            {
                List<Ammunition> ammunitionList;
                if (ignoreAmount)
                    ammunitionList = await _database.Table<Ammunition>().ToListAsync();
                else
                    ammunitionList = await _database.Table<Ammunition>().Where(i => i.Amount > 0).ToListAsync();

                var result = new List<Ammunition>();

                foreach (var ammunition in ammunitionList)
                {
                    // Each stock row costs one more category lookup, so the listing takes one
                    // query per row on top of the table read.
                    var category = await GetAmmunitionCategoryByGuid(ammunition.AmmunitionCategoryRowGuid);
                    // Unlike GetAmmunitionByCaliber there is no null check here; a missing
                    // category throws, and the catch turns the whole listing into an empty list.
                    if (category.IsForSale)
                        continue;

                    result.Add(ammunition);
                }

                // Sorting is ascending, so the smallest stock comes first, e.g. amounts 50, 5, 20
                // give 5, 20, 50.
                return result.OrderBy(a => a.Amount).ToList();
            }
            catch (Exception ex)
            {
                // The error is logged with an empty message, so only the exception itself says
                // what failed.
                _Log.LogError(ex, "");
                return new List<Ammunition>();
            }
        }

        /// <summary>
        /// Get all ammunition instances for a specific caliber (ordered by brand, name)
        /// </summary>
        /// <param name="caliberRowGuid">Caliber RowGuid</param>
        /// <param name="ignoreAmount">If true, includes ammunition with 0 amount. Default: false</param>
        /// <returns>List of ammunition instances for the specified caliber</returns>
        public async Task<List<Ammunition>> GetAmmunitionByCaliber(Guid caliberRowGuid, bool ignoreAmount = false)
        {
            // Not wrapped in try/catch, so database errors reach the caller.
            var ammunitionList = await _database.Table<Ammunition>().ToListAsync();
            var result = new List<Ammunition>();

            foreach (var ammunition in ammunitionList)
            {
                var category = await GetAmmunitionCategoryByGuid(ammunition.AmmunitionCategoryRowGuid);
                if (category == null || category.CaliberRowGuid != caliberRowGuid)
                    continue;

                // The table read takes every row, so empty stock is dropped here; only exactly
                // zero is skipped, while the full listing keeps only amounts above zero.
                if (!ignoreAmount && ammunition.Amount == 0)
                    continue;

                result.Add(ammunition);
            }

            // Order by brand, then name (the ammunition's description)
            return result.OrderBy(a => a.Brand).ThenBy(a => a.Description).ToList();
        }
    }
}
