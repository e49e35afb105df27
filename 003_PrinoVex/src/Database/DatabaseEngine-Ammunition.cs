/*
 * Loads one caliber's ammunition rows from SQLite, optionally skipping rows with no stock, then
 * keeps only rows whose category is for sale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Maui.Storage;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<List<Ammunition>> GetAllAmmunitionsForCaliberByGuidAsync(Guid caliberRowGuid, bool ignoreAmount)
        {
            var ammunitions = new List<Ammunition>();

            // When ignoreAmount is false, rows with Amount zero or below are filtered out in the
            // query itself.
            if (!ignoreAmount)
                ammunitions = await _database.Table<Ammunition>().Where(i => i.CaliberRowGuid == caliberRowGuid && i.Amount > 0).ToListAsync();
            else
                ammunitions = await _database.Table<Ammunition>().Where(i => i.CaliberRowGuid == caliberRowGuid).ToListAsync();

            var results = new List<Ammunition>();

            foreach (var ammunition in ammunitions)
            {
                // Runs one category lookup per row, awaited one after another.
                var ammunitionCategory = await GetAmmunitionCategoryByGuid(ammunition.AmmunitionCategoryRowGuid);

                // Rows in categories not for sale are dropped, so results can be shorter than
                // ammunitions.
                if (!ammunitionCategory.IsForSale)
                    continue;

                results.Add(ammunition);
            }

            return results;
        }
    }
}
