/*
 * Finishes a run of SYTAREX cards in two passes over the card list. The first pass fails if any
 * card has no SytarexResults row, and it deletes the rows of cards whose required traces are
 * already met. The second pass advances each unfinished card by walking every Target over and
 * over, adding traces and drawing progress through ApplicationData.Manager, then marks the card
 * complete. Cards of the first SYTAREX type are skipped in both passes. Success ends by emptying
 * the Targets table; an abort for a card's slot, a false approved flag or any exception returns
 * false instead.
 */
using PrinoVex.Database.Models;
using PrinoVex.Pages;
using SQLite;
using System.Diagnostics;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> CompleteSytarexResults(bool approved)
    {
        try
        {
            Setting layoutSetting = await _database.Table<PrinoVex.Database.Models.Setting>()
                                                   .Where(record => record.Code == "MACHINE_LAYOUT")
                                                   .FirstOrDefaultAsync();

            // The MACHINE_LAYOUT setting is saved again, with false as the second argument, before
            // any result changes.
            _ = await SaveSetting(layoutSetting, false);

            SytarexTypes requiredSimSytarexType = (await GetSytarexTypes()).FirstOrDefault();
            List<SytarexCards> expiredSytarexCards = [];
            foreach (SytarexCards sytarexCard in await GetSytarexCards())
            {
                SytarexResults? sytarexCardResult = await _database.Table<SytarexResults>().Where(record => record.SytarexCard == sytarexCard).FirstOrDefaultAsync();

                if (sytarexCardResult == null)
                    return false;

                // Cards of the first SYTAREX type are never deleted or advanced.
                if (sytarexCard.SytarexType == requiredSimSytarexType)
                    continue;

                // A card counts as expired once its collected traces reach or pass the required
                // count: 100 required and 120 collected gives -20.
                if (sytarexCard.Repair.Info.Traces - sytarexCardResult.TracesCollected <= 0)
                    expiredSytarexCards.Add(sytarexCard);
            }

            foreach (SytarexCards expiredSytarexCard in expiredSytarexCards)
            {
                // Deleting these rows leaves expired cards without a result row, so the second
                // pass skips them.
                _ = await _database.ExecuteAsync(@"DELETE FROM SytarexResults WHERE SytarexCard = ?;", expiredSytarexCard.Id);
            }

            // Results are reloaded after the deletes. Work continues only when CreateTableAsync
            // reports Created or Migrated; otherwise the method returns false with no card
            // advanced.
            CreateTableResult createTableResult = await _database.CreateTableAsync<SytarexResults>();
            bool sytarexResultsTableReady = createTableResult == CreateTableResult.Created || createTableResult == CreateTableResult.Migrated;

            List<SytarexResults> sytarexResults = await _database.Table<SytarexResults>().ToListAsync();
            if (!sytarexResultsTableReady)
            {
                return false;
            }

            foreach (SytarexCards sytarexCard in await GetSytarexCards())
            {
                SytarexResults sytarexCardResult = sytarexResults.FirstOrDefault(record => record.SytarexCard == sytarexCard);

                // This skips cards with no remaining row. It also skips cards that already have a
                // completion date and whose count does not exceed the requirement.
                if (sytarexCardResult == null || (sytarexCardResult.DateCompleted != "" && sytarexCardResult.TracesCollected <= sytarexCard.Repair.Info.Traces))
                {
                    continue;
                }

                if (sytarexCard.SytarexType == requiredSimSytarexType)
                {
                    continue;
                }

                // All targets are read once per card and reused on every pass of the loop below.
                List<Target> targets = await _database.Table<Target>().ToListAsync();
                while (sytarexCardResult.TracesCollected < sytarexCard.Repair.Info.Traces)
                {
                    var tracesBeforePass = sytarexCardResult.TracesCollected;
                    foreach (Target target in targets)
                    {
                        // This is checked before each target, so an abort or a missing approval
                        // stops mid-pass. The partial count goes to the manager but is not written
                        // to the database.
                        if (ApplicationData.Manager.Aborts.IndexOf(sytarexCard.Slot) >= 0 || !approved)
                        {
                            ApplicationData.Manager.UpdateSytarexResults(sytarexCardResult);
                            return false;
                        }

                        // Image 5 shows collected traces over required traces, scaled by 1/100.
                        // Image 2 divides by one target's gain, and a gain of zero gives 0 rather
                        // than a division by zero.
                        long progressCalculation = sytarexCardResult.TracesCollected / sytarexCard.Repair.Info.Traces;
                        double progress = progressCalculation / 100.0;

                        ApplicationData.Manager.StatImg(sytarexCard.Slot - 1, 5, progress);

                        progressCalculation = target.Duration * sytarexCard.SytarexType.Speed;
                        progressCalculation = progressCalculation * (int)Math.Floor((double)ApplicationData.Manager.MachineData.CycleTime/60);

                        progressCalculation = progressCalculation == 0 ? 0 : sytarexCardResult.TracesCollected / progressCalculation;
                        progress = progressCalculation / 100.0;

                        ApplicationData.Manager.StatImg(sytarexCard.Slot - 1, 2, progress);
                        // Each target adds Duration times Speed times the whole minutes of
                        // CycleTime. With Duration 10, Speed 2 and CycleTime 150, each target adds
                        // 10*2*2 = 40, so a requirement of 100 is passed on the third target at
                        // 120.
                        sytarexCardResult.TracesCollected += target.Duration * sytarexCard.SytarexType.Speed * (int)Math.Floor((double)ApplicationData.Manager.MachineData.CycleTime / 60);

                        if (sytarexCardResult.TracesCollected >= sytarexCard.Repair.Info.Traces)
                        {
                            break;
                        }
                    }

                    // A pass that adds nothing, for example with no targets or a CycleTime below
                    // 60, would loop forever, so the method returns false instead.
                    if (sytarexCardResult.TracesCollected == tracesBeforePass)
                    {
                        return false;
                    }
                }

                // Any overshoot is clamped, so 120 is stored as 100, and the completion time is
                // recorded as local-time text.
                sytarexCardResult.TracesCollected = sytarexCard.Repair.Info.Traces;
                sytarexCardResult.DateCompleted = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // Three separate updates by row id set Led to 1 and save the clamped count and the
                // date.
                _ = await _database.ExecuteAsync(@"UPDATE SytarexResults SET Led = ? WHERE _ROWID_ = ?;", 1, sytarexCardResult.Id);

                _ = await _database.ExecuteAsync(@"UPDATE SytarexResults SET TracesCollected = ? WHERE _ROWID_ = ?;",
                                                 sytarexCardResult.TracesCollected,
                                                 sytarexCardResult.Id);

                _ = await _database.ExecuteAsync(@"UPDATE SytarexResults SET DateCompleted = ? WHERE _ROWID_ = ?;",
                                                 sytarexCardResult.DateCompleted,
                                                 sytarexCardResult.Id);
            }

            // Targets are cleared only after every card has been processed without an early
            // return.
            _ = await _database.ExecuteAsync(@"DELETE FROM Targets;");

            return true;
        }
        catch (Exception exception)
        {
            // Errors go only to debug output; the caller sees false, the same result as an abort.
            Debug.WriteLine($@"Error: {exception.Message}");
            return false;
        }
    }
}
