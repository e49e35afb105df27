/*
 * Reassigns each Sytarex type's default caliber and relinks its results to the matching card. All
 * types and results are loaded once. Results are grouped per type and deduplicated by RowGuid. For
 * each result, a caliber is chosen by the type's name, saved on the type, and used to find a card
 * for that type and caliber.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> UpdateSytarexDefaultCalibers()
    {
        var sytarexTypes = await _database.Table<SytarexTypes>().ToListAsync();
        var sytarexResults = await _database.Table<SytarexResults>().ToListAsync();

        foreach (var sytarexType in sytarexTypes)
        {
            var typeResults = sytarexResults.Where(i => i.SytarexTypeRowGuid == sytarexType.RowGuid).ToList();

            foreach (var sytarexResult in typeResults.DistinctBy(i => i.RowGuid).ToList())
            {
                // Defaults to .308 Win, looked up again for every result; if no caliber is found,
                // the RowGuid of a new Caliber is used.
                var caliberRowGuid = ((await _database.Table<Caliber>()
                        .Where(i => i.Name == ".308 Win").ToListAsync()).FirstOrDefault() ?? new Caliber())
                    .RowGuid;


                if (sytarexType.Name.Contains("KKG", StringComparison.OrdinalIgnoreCase))
                    caliberRowGuid = ((await _database.Table<Caliber>().Where(i => i.RowGuid == sytarexType.DefaultSytarexCaliber).ToListAsync()).FirstOrDefault() ?? new Caliber()).RowGuid;

                // Checked after KKG, so a name containing both gets .30-06 Springfield.
                if (sytarexType.Name.Contains("30M1", StringComparison.OrdinalIgnoreCase))
                    caliberRowGuid = ((await _database.Table<Caliber>().Where(i => i.Name == ".30-06 Springfield").ToListAsync()).FirstOrDefault() ?? new Caliber()).RowGuid;


                sytarexType.DefaultSytarexCaliber = caliberRowGuid;

                await _database.UpdateAsync(sytarexType);

                var sytarexCard = await _database.Table<SytarexCards>()
                    .Where(i => i.SytarexTypeRowGuid == sytarexType.RowGuid && i.CaliberRowGuid == caliberRowGuid)
                    .FirstOrDefaultAsync();

                // Without a matching card, the result keeps its existing card link.
                if (sytarexCard is not null)
                {
                    sytarexResult.SytarexCardRowGuid = sytarexCard.RowGuid;
                    await _database.UpdateAsync(sytarexResult);
                }
            }
        }

        // Always returns true; failures surface as exceptions from the awaited calls.
        return true;
    }
}
