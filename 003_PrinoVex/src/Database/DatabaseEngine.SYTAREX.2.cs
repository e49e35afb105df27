/*
 * Loads SYTAREX settings and lookup data into in-memory caches, creating and seeding tables on
 * first use. It first copies every Setting row into _settingsCache. It then fills _sytarexType,
 * _sytarexCards and _sytarexResults, each only when that cache is empty, so later calls reuse
 * loaded data. Types are keyed by their SytarexType text and cards and results by ID, and cards
 * and results are limited to the Country_ID setting. The method returns true on its only return
 * path.
 */
#nullable enable
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
/// <summary>
/// Initialiseert DB voor SYTAREX geheel
/// </summary>
    private async Task<bool> InitializeSytarexDatabaseAsync()
    {
        var settings = await _conn.Table<Setting>().ToListAsync();
        foreach (var set in settings)
        {
            _settingsCache[set.Name] = set;
        }

        await GetPaymentOption();

// SYTAREX types
        if (_sytarexType.Count == 0)
        {
            var sytarexTypes = await _conn.Table<SytarexTypes>().ToListAsync();
            foreach (var sytarexType in sytarexTypes)
            {
                // Rows sharing a SytarexType text overwrite one another, so the last row read wins
                // until the country loop below.
                _sytarexType[sytarexType.SytarexType] = sytarexType;
            }

            // An empty SytarexTypes table is treated as first use: the hidden SYTAREX card target is
            // created and the default types are seeded.
            if (_sytarexType.Count == 0)
            {
                // The Target table is created before the hidden SYTAREX card target is stored.
                // Once this target exists, the default Target JSON skips its own copy.
                await CreateTableIfNotExistAsync<Target>();
                await SaveTarget(new Target
                {
                    Amount = 9999999,
                    Barcode = "02230011",
                    TargetName = "SYTAREX competitiekaart",
                    Description = "Eerste 5 kaarten zijn onderdeel van de SYTAREX en zijn gratis.",
                    Price = 0,
                    Photo = string.Empty,
                    IsReadOnly = true,
                    IsProtected = true,
                    IsVisible = false
                }, false);

                // The default types are saved through ReadDefaultJsonFileAsync, then the table is
                // read back so the cached rows carry their stored IDs.
                await ReadDefaultJsonFileAsync<SytarexTypes>();

                var values = await _conn.Table<SytarexTypes>().ToListAsync();
                foreach (var sytarexType in values)
                {
                    // Rows with ID 0 are skipped here and in the country loop below.
                    if (sytarexType.ID == 0) continue;
                    // Known types get an image under ImagePath; "sytarex" and "sytarex-gratis"
                    // share one, and any other type keeps its stored Photo.
                    switch (sytarexType.SytarexType)
                    {
                        case "sytarex":
                        {
                            sytarexType.Photo = ImagePath + "sytarex.png";
                        }
                            break;

                        case "sytarex-gratis":
                        {
                            sytarexType.Photo = ImagePath + "sytarex.png";
                        }
                            break;

                        case "wbs":
                        {
                            sytarexType.Photo = ImagePath + "wbs.png";
                        }
                            break;

                        case "clubkaart":
                        {
                            sytarexType.Photo = ImagePath + "nbsb.png";
                        }
                            break;
                    }

                    // Every read-back row is updated and cached, including rows whose photo did
                    // not change.
                    await _conn.UpdateAsync(sytarexType);
                    _sytarexType[sytarexType.SytarexType] = sytarexType;
                }
            }

            // During seeding _sytarexType holds every type regardless of country; the loop below then
            // replaces entries only for types whose Country_ID matches the club setting.
            await LoadSetting("Country_ID");

            var val = await _conn.Table<SytarexTypes>().ToListAsync();
            foreach (var sytarexType in val)
            {
                if (sytarexType.ID == 0) continue;

                // Without a cached Country_ID, no entry is replaced and the unfiltered entries
                // stay.
                if (_settingsCache.TryGetValue("Country_ID", out var setting))
                {
                    if (sytarexType.Country_ID == setting.ValueInt)
                    {
                        _sytarexType[sytarexType.SytarexType] = sytarexType;
                    }
                }
            }
        }

// SYTAREX Cards
        if (_sytarexCards.Count == 0)
        {
            await CreateTableIfNotExistAsync<SytarexCards>();
            await LoadSetting("Country_ID");

            // Indexes _settingsCache directly and relies on LoadSetting having put Country_ID
            // there.
            var sytarexCards = await _conn.Table<SytarexCards>().Where(x => x.Country_ID == _settingsCache["Country_ID"].ValueInt)
                .ToListAsync();

            foreach (var sytarexCard in sytarexCards)
            {
                _sytarexCards[sytarexCard.ID] = sytarexCard;
            }
        }

// Sytarex Competition/Results
        if (_sytarexResults.Count == 0)
        {
            await CreateTableIfNotExistAsync<SytarexResults>();
            await LoadSetting("Country_ID");

            // Sorted by RangeBegin when read, then keyed by ID in the cache.
            var sytarexResults = await _conn.Table<SytarexResults>()
                .Where(x => x.Country_ID == _settingsCache["Country_ID"].ValueInt)
                .OrderBy(x => x.RangeBegin).ToListAsync();
            foreach (var sytarexResult in sytarexResults)
            {
                _sytarexResults[sytarexResult.ID] = sytarexResult;
            }
        }

        return true;
    }
}
