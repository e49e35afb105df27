/*
 * Creates the Sytarex tables, gives each stored type a card and a result record, and reports
 * success as a bool. The steps run in a fixed order: three table creations, then a pass over the
 * types, then the target options table. Any failed step or thrown exception ends the method with
 * false.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    /// <summary>
    /// Data access layer for the BRIVEVIO Basisadministratie app.
    /// </summary>
    public partial class DatabaseEngine : IDisposable
    {
        public DatabaseEngine()
        {
        }

        public async Task<bool> CheckAndCreateSytarexDatabaseAsync()
        {
            try
            {
                // The sqlite-net CreateTableAsync method returns Migrated rather than Created when
                // the table already exists, so an existing database makes the method return false
                // here.
                var resultList = await db.CreateTableAsync<SytarexResults>();
                if (resultList != CreateTableResult.Created)
                    return false;

                var resultCards = await db.CreateTableAsync<SytarexCards>();
                if (resultCards != CreateTableResult.Created)
                    return false;

                var resultTypes = await db.CreateTableAsync<SytarexTypes>();
                if (resultTypes != CreateTableResult.Created)
                    return false;

                var typesList = await GetSytarexTypesAsync();
                foreach(var type in typesList )
                {
                    var cards = await GetSytarexCardsAsync(type.stationId, type.customerNr, type.brivevioEmployeeNr, type.lineSpeed);
                    // Only the first matching card is updated. When there is none, a new record is
                    // made, which then takes the type's line speed.
                    var card = cards.FirstOrDefault();
                    if (card == null)
                        card = new SytarexCards();
                    card.lineSpeed = type.lineSpeed;
                    Setting altER = await GetSettingAsync(Environ.StationId, "Alternate_ER_Approval");
                    var result = await GetSytarexResultAsync(type.stationId, type.customerNr, type.brivevioEmployeeNr, type.lineSpeed);
                    if (result == null)
                        result = new SytarexResults();
                    result.lineSpeed = type.lineSpeed;
                    // The && short-circuits, so a failed card save skips the result save and falls
                    // through to return false.
                    if (await SaveSytarexCardAsync(card) &&await SaveSytarexResultAsync(result))
                        continue;
                    return false;
                }

                var targetList = await GetTargetsAsync();
                foreach (var target in targetList)
                {
                    var options = await GetTargetOptionsAsync(target.stationId, target.classification, target.zipCode);
                    if (options.Count == 0)
                        continue;
                }

                var resultOptions = await db.CreateTableAsync<TargetOptions>();
                if (resultOptions != CreateTableResult.Created)
                    return false;

                return true;
            }
            catch 
            {
                return false;
            }
        }
    }
}
