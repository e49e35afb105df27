/*
 * Builds card rows from stored results. For each type, it takes the results whose type Guid
 * matches and skips those without a positive Shot5. It then resolves the result's caliber name to
 * a caliber row Guid and inserts one card, numbered 1, per remaining result.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> SytarexCardsAdd()
    {
        List<SytarexTypes> sytarexTypes = await _database.Table<SytarexTypes>().ToListAsync();
        // All results are loaded once and filtered in memory per type, so only the caliber lookup
        // queries inside the loop.
        List<SytarexResults> allSytarexResults = await _database.Table<SytarexResults>().ToListAsync();
        foreach (SytarexTypes sytarexType in sytarexTypes)
        {
            List<SytarexResults> sytarexResults = allSytarexResults.Where(result => result.SytarexTypeRowGuid == sytarexType.RowGuid).ToList();
            foreach (SytarexResults currentSytarexResult in sytarexResults)
            {
                if (!(currentSytarexResult.Shot5 > 0))
                    continue;

                List<Caliber> calibers = await _database.Table<Caliber>().Where(caliber => caliber.Name == currentSytarexResult.Caliber).ToListAsync();
                // When no caliber name matches, a newly constructed Caliber's Guid is used
                // instead.
                Guid caliberRowGuid = (calibers?.FirstOrDefault() ?? new Caliber()).RowGuid;

                // The card year comes from the result's last change date, while the card's own
                // change date is the current time.
                var entity = new SytarexCards()
                {
                    SytarexTypeRowGuid = sytarexType.RowGuid,
                    MemberRowGuid = currentSytarexResult.MemberRowGuid,
                    SytarexYear = currentSytarexResult.LastChangeDate.Year,
                    SytarexCardNumber = 1,
                    CaliberRowGuid = caliberRowGuid,
                    LastChangeDate = DateTime.Now
                };

                await _database.InsertAsync(entity);
            }
        }

        // Returns true however many cards were inserted, including none.
        return true;
    }
}
