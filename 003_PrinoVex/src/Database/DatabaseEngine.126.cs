/*
 * Seeds lookup rows into the SQLite connection held in _database. migrateData looks up two caliber
 * rows by name, writes their RowGuids into the SytarexTypes seed JSON, then deserializes the
 * entries and upserts each one. addMemberCategories inserts five member categories with fixed IDs
 * 0 to 4 and a new random RowGuid each.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Rewrites the seed JSON so competition types point at caliber rows already in the
        /// database, then stores each type. Calibers named ".30 M1" and "45-70 GOVT" must already
        /// exist, or reading a RowGuid throws.
        /// </summary>
        private async Task migrateData()
        {
            // Caliber migrations
            string sytarexTypesJson = SeedQuery.AddSytarexTypesQuery;
            var Caliber = await _database.Table<Caliber>().Where(i => i.Name == ".30 M1").FirstOrDefaultAsync();
            // String.Replace swaps every occurrence of that GUID text, so each seeded type that
            // refers to it gets this caliber's RowGuid.
            sytarexTypesJson = sytarexTypesJson.Replace("90c2bd10-5c41-4b61-99c1-9e140c0ff54e", Caliber.RowGuid.ToString());

            // The Caliber variable is reused for the second lookup, after the first GUID has been
            // written.
            Caliber = await _database.Table<Caliber>().Where(i => i.Name == "45-70 GOVT").FirstOrDefaultAsync();
            sytarexTypesJson = sytarexTypesJson.Replace("15e264ae-55ca-414b-9b03-d4afaf1a3179", Caliber.RowGuid.ToString());

            // If the JSON deserializes to null, an empty list takes its place, so the loop stores
            // nothing.
            List<SytarexTypes> sytarexSources = JsonConvert.DeserializeObject<List<SytarexTypes>>(sytarexTypesJson) ?? new List<SytarexTypes>();
            foreach (var sytarexSource in sytarexSources)
            {
                // InsertOrReplace works by primary key, so running this again replaces entries
                // that have the same key.
                int result = await _database.InsertOrReplaceAsync(sytarexSource);
            }
        }

        /// <summary>
        /// The method returns true or throws: a failed insert surfaces as an exception, never as
        /// false.
        /// </summary>
        private async Task<bool> addMemberCategories()
        {
            // MemberCategories
            await _database.InsertAsync(new MemberCategories 
            { 
                Name = "Niet geselecteerd",
                ID = 0,
                RowGuid = Guid.NewGuid() 
            });
            await _database.InsertAsync(new MemberCategories 
            { 
                Name = "hoofdlid",
                ID = 1,
                RowGuid = Guid.NewGuid() 
            });
            await _database.InsertAsync(new MemberCategories 
            { 
                Name = "gastlid",
                ID = 2,
                RowGuid = Guid.NewGuid() 
            });
            await _database.InsertAsync(new MemberCategories 
            { 
                Name = "aspirant",
                ID = 3,
                RowGuid = Guid.NewGuid() 
            });
            await _database.InsertAsync(new MemberCategories 
            { 
                Name = "inschrijf",
                ID = 4,
                RowGuid = Guid.NewGuid() 
            });

            return true;
        }
    }
}
