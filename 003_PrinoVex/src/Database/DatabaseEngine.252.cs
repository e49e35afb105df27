/*
 * Seeds default rows at startup. Each setting returned by LoadAllSettings is looked up by key and
 * saved when no stored row matches. After that, the SytarexTypes, SytarexCards, SytarexResults and
 * Target tables are created and filled with fixed Dutch names, but only when each table's load
 * comes back empty. Types are seeded before cards because each card stores the ID of the type it
 * belongs to.
 */
using PrinoVex.Database.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Returns true on every path that completes; if a load or save throws, the exception
        /// propagates out of the method.
        /// </summary>
        private async Task<bool> InitializeSettings()
        {
            List<Setting> settings = await LoadAllSettings();
            foreach (Setting setting in settings)
            {
                // Skip if setting already exists in database
                Setting existing = await LoadSetting(setting.Key);
                // A stored setting is recognised by a non-empty RowGuid, so the result of
                // LoadSetting is tested against Guid.Empty rather than against null.
                if (existing.RowGuid == Guid.Empty)
                {
                    existing = await SaveSetting(setting);
                }
            }

            // SytarexTypes
            await _database.CreateTableAsync<SytarexTypes>();
            // Seeding depends only on the row count. A table that already holds any rows, even
            // different ones, is left unchanged on every run.
            List<SytarexTypes> currentTypes = await LoadSytarexTypes(0);
            if (currentTypes.Count == 0)
            {
                await SaveSytarexTypes(new SytarexTypes { Name = "Dier" }, true);
                await SaveSytarexTypes(new SytarexTypes { Name = "Object" }, true);
                currentTypes = await LoadSytarexTypes(0);
            }

            // SytarexCards default data voor SytarexTypes Dier en Object
            await _database.CreateTableAsync<SytarexCards>();
            List<SytarexCards> currentCards = await LoadSytarexCards();
            if (currentCards.Count == 0)
            {
                // Zero is the marker for a type that was not found. Example: if the types load as
                // Dier with ID 1 and Object with ID 2, the loop sets dier to 1 and object_ to 2.
                // If a name is missing or spelled differently, its variable stays 0.
                int dier = 0;
                int object_ = 0;
                // currentTypes is read again after the default types are saved, so a run that
                // seeds the types also seeds the cards. Any
                // count other than exactly two also skips card seeding.
                if (currentTypes.Count == 2)
                {
                    foreach (SytarexTypes type in currentTypes)
                    {
                        if (type.Name == "Dier")
                        {
                            dier = type.ID;
                        }
                        else if (type.Name == "Object")
                        {
                            object_ = type.ID;
                        }
                    }
                }

                // Cards are written only when both type IDs are positive, so no card is ever
                // linked to ID 0. Each type gets six cards, and both groups end with their own
                // "Overig" entry.
                if (dier > 0 && object_ > 0)
                {
                    // SytarexCards default data voor SytarexTypes Dier
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = dier, Name = "Hond" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = dier, Name = "Kat" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = dier, Name = "Vogel" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = dier, Name = "Konijn" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = dier, Name = "Knaagdier" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = dier, Name = "Overig" }, true);

                    // SytarexCards default data voor SytarexTypes Object
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = object_, Name = "Box" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = object_, Name = "Kist" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = object_, Name = "Plastiek" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = object_, Name = "Tank" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = object_, Name = "Opbergdoos" }, true);
                    await SaveSytarexCards(new SytarexCards { SytarexType_ID = object_, Name = "Overig" }, true);
                }
            }

            // SytarexResults
            await _database.CreateTableAsync<SytarexResults>();
            // Result names are seeded separately from types and cards. An empty SytarexResults
            // table is filled even when card seeding was skipped.
            List<SytarexResults> currentResults = await LoadSytarexResults(0);
            if (currentResults.Count == 0)
            {
                await SaveSytarexResults(new SytarexResults { Name = "Datamatrix" }, true);
                await SaveSytarexResults(new SytarexResults { Name = "Apewaarden" }, true);
            }

            // Targets
            await _database.CreateTableAsync<Target>();
            // The twelve target names are inserted in a fixed order, and only when the Target
            // table is completely empty. A table that holds only some of these names gets no more
            // added.
            List<Target> currentTargets = await LoadTargets(0);
            if (currentTargets.Count == 0)
            {
                await SaveTarget(new Target { Name = "Roze" }, true);
                await SaveTarget(new Target { Name = "Gele" }, true);
                await SaveTarget(new Target { Name = "Lichtblauwe" }, true);
                await SaveTarget(new Target { Name = "Oranje" }, true);
                await SaveTarget(new Target { Name = "Paarse" }, true);
                await SaveTarget(new Target { Name = "Groene" }, true);
                await SaveTarget(new Target { Name = "Witte" }, true);
                await SaveTarget(new Target { Name = "Bruine" }, true);
                await SaveTarget(new Target { Name = "Donkerblauwe" }, true);
                await SaveTarget(new Target { Name = "Rode" }, true);
                await SaveTarget(new Target { Name = "Grijze" }, true);
                await SaveTarget(new Target { Name = "Zwarte" }, true);
            }

            return true;
        }
    }
}
