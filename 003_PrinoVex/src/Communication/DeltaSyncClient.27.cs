/*
 * Runs a delta synchronisation of member and ammunition data against a web service.
 * DeltaSynchronizationAsync refuses to start while App.Engine.DeltaSync is set. Otherwise it asks
 * the service which members changed since syncDate and works through them in batches. Each batch
 * is filtered through IsNewerRecord, and the members that remain are queued through the database
 * layer. After that it rebuilds canteen indexes, recomputes member tags, saves ammunition and
 * clears a name cache. The engine flags SyncInProgress, SyncCompleted, DeltaSync and SyncFailed
 * are the state shared with other code. Database optimisation runs afterwards whenever no
 * exception was recorded, including when the call was refused.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    using Common;
    using Database;

    /// <summary>
    /// Client voor Delta Synchronisatie
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Runs the whole delta sync for changes since syncDate. Failures inside the sync are
        /// logged and flagged on App.Engine, not rethrown to the caller.
        /// </summary>
        public async Task DeltaSynchronizationAsync(DateTime syncDate)
        {
            // Holds the most recently started CanteenIndex task; it is reused by the index step
            // and the member-tags step.
            Task tb = null;

            // Bescherming tegen het dubbel aanroepen van de DeltaSync methode.
            bool syncCheck = false;
            // Set only by the outer catch; a non-null value skips the database optimisation that
            // follows the sync block.
            Exception exception = null;
            // Only used to report an optimisation failure in the final log line.
            Exception exTimer = null;
            // DeltaSync is set to true inside the try below and cleared in its finally, so a
            // second call during a running sync only logs an error.
            if (!App.Engine.DeltaSync)
            {
                syncCheck = true;
                App.Log.Info($"Deltasync gestart.");
            }
            else
            {
                App.Log.Error("Deltasync module aanroep poging tweede keer leidt tot beeindiging");
            }

            // Delta-synchronisatie mag alleen gestart worden, wanneer "App.Engine.DeltaSync" == onwaar.
            if (syncCheck)
            {
                try
                {
                    // Laat aan geïnteresseerden weten dat er een datasynchronisatie bezig is.
                    App.Engine.SyncInProgress = true;
                    // Reset here and set back to true in the finally, so SyncCompleted reads false
                    // only while this run is active.
                    App.Engine.SyncCompleted = false;
                    App.Engine.DeltaSync = true;

                    // Vraag om de laatste gegevens uit te lezen.
                    var url = $"{SyncDataPath}/MemberChangedDate";
                    App.Log.Info($"Controleren leden met wijzigingen. URL: {url}");

                    var data = new MemberChangedDateRequest { SyncDate = syncDate };
                    // A null result skips all member processing and logs that nothing changed, but
                    // ammunition is still synchronised afterwards.
                    var members = await GetAsync<List<MemberChangedDateResponse>, MemberChangedDateRequest>(url, data);
                    if (members != null)
                    {
                        App.Log.Info($"Er zijn {members.Count} leden met wijzigingen.");
                        var task = new Stopwatch();
                        // Steps through the list in batches of App.DividerAmount; with 120 members
                        // and a divider of 50, i takes 0, 50 and 100.
                        for (var i = 0; i < members.Count; i += App.DividerAmount)
                        {
                            // The count is the smaller of the remaining members and the divider,
                            // so the batches in that example hold 50, 50 and 20 members.
                            var bottom = members.GetRange(i, (members.Count - i < App.DividerAmount) ? members.Count - i : App.DividerAmount);
                            if (bottom != null)
                            {
                                App.Log.Info($"Leden: {string.Join(",", bottom.Select(lid => lid.MemberId))}");
                                var tasks = new List<Task<bool>>();

                                // The IsNewerRecord calls are started without awaiting, so the
                                // checks for one batch run concurrently.
                                foreach (var item in bottom)
                                {
                                    // Only the members for which IsNewerRecord returns true are
                                    // queued below.
                                    var task2 = IsNewerRecord("Members", item.ModifiedDate, item.CreatedDate);
                                    tasks.Add(task2);
                                }

                                try
                                {
                                    if (tasks.Count > 0)
                                    {
                                        // WhenAll returns results in task order, so newer[n]
                                        // belongs to bottom[n]; for example, [true,false,true]
                                        // keeps only the first and third members.
                                        var newer = await Task.WhenAll(tasks.ToArray());
                                        bottom = bottom.Where((lid, n) => newer[n]).ToList();
                                        App.Log.Info($"Bezig met {bottom.Count} leden: {string.Join(",", bottom.Select(lid => lid.MemberId))}");
                                        tasks.Clear();
                                    }

                                    try
                                    {
                                        // The stopwatch is reused for every batch; Restart makes
                                        // the timer log cover only this batch's queueing loop.
                                        task.Restart();
                                        foreach (var item in bottom)
                                        {
                                            App.Log.Info($"Verwerken lid met lidnummer {item.MemberId}");
                                            // Members are queued one at a time; a false or null
                                            // result is logged and the loop continues with the
                                            // next member.
                                            var cf = await App.Engine.Database.MemberApiRequest(item.MemberId, item.ModifiedDate, item.CreatedDate);
                                            if (!cf.GetValueOrDefault())
                                            {
                                                App.Log.Error($"Deltasync: Probleem bij het queueën van lid {item.MemberId} met nummer {item.MemberId}");
                                            }
                                        }

                                        task.Stop();
                                        App.Log.Timer($"Deltasync {bottom.Count} members DB Queue = {task.ElapsedMilliseconds}");
                                    }
                                    catch (Exception ex)
                                    {
                                        // A queueing exception is caught per batch so later
                                        // batches still run; the message includes the batch entry
                                        // with the smallest MemberId.
                                        App.Log.Warning($"Fout bij deltasync wegschrijven leden naar database. Laatste aflopende lidnummer: {bottom.OrderBy(dr => dr.MemberId).First()}", ex);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Catches failures from the concurrent IsNewerRecord checks
                                    // for this batch; i is the offset of the batch in the member
                                    // list.
                                    App.Log.Error($"Probleem met i-hate-family in category {i}.", ex);
                                }
                            }
                        }

                        App.Log.Info("Verwerken leden-wijzigingen afgerond.");
                        // Read only after every batch has been queued, so it reflects the members
                        // processed above.
                        var getmembers = App.Engine.Database.GetDeltaMembers();
                        try
                        {
                            try
                            {
                                var indexTasks = new List<Task>();
                                // First starts an index task for the member columns, then one task
                                // per changed member that has a MemberId.
                                tb = App.Engine.Database.CanteenIndex("Members", "MemberId,CreatedDate");
                                indexTasks.Add(tb);
                                foreach (var member in getmembers)
                                {
                                    if (member.MemberId != null)
                                    {
                                        tb = App.Engine.Database.CanteenIndex("Members", member.MemberId);
                                        indexTasks.Add(tb);
                                    }
                                }

                                // All CanteenIndex tasks started above are awaited here.
                                await Task.WhenAll(indexTasks);

                                // Runs only after all index tasks have finished; an exception from
                                // any of them skips this call and is logged by the inner catch.
                                var task2 = App.Engine.Database.OptimizeAll();
                                await task2;
                            }
                            catch (Exception ex)
                            {
                                App.Log.Error("Er ging iets mis bij het aanpassen van de lid-betaalstatus.", ex);
                            }
                        }
                        catch (Exception ex)
                        {
                            App.Log.Error("Er ging iets mis bij het toevoegen van contant betaald Transacties.", ex);
                        }
                        finally
                        {
                            // Logged whether or not the index and optimise step succeeded.
                            App.Log.Info("Afhandelen niet betaald Transacties afgerond.");
                        }

                        // Memberstags synchroniseren.
                        try
                        {
                            App.Log.Info("Memberstags opvragen...");
                            App.Log.Info("INIT Memberstags");
                            // Cleared so the null check below awaits only a task started in the
                            // tags loop, not one left from the index step.
                            tb = null;
                            var getmemberstags = await App.Engine.Database.GetDeltaMemberTags("MemberId");
                            foreach (var memberstags in getmemberstags)
                            {
                                // Tags are computed sequentially; each one then starts a
                                // CanteenIndex task, and only the last of these is awaited below.
                                await App.Engine.Database.ComputeMemberTags(memberstags);
                                tb = App.Engine.Database.CanteenIndex("Members", memberstags);
                            }

                            if (tb != null)
                            {
                                await tb;
                            }

                            App.Log.Info($"DONE Memberstags");
                        }
                        catch
                        {
                            // A tag failure is logged without its exception and does not end the
                            // sync; the ammunition step still runs.
                            App.Log.Error("Er ging iets mis bij het updaten van de memberstags in de database.");
                        }
                    }
                    else
                    {
                        App.Log.Info($"Er zijn geen leden met wijzigingen.");
                    }

                    // Munitie synchroniseren.
                    var ammunitionUrl = $"{SyncDataPath}/Ammunition";
                    // Reuses the same request, and so the same syncDate, against the ammunition
                    // endpoint; an exception here reaches the outer catch and marks the sync as
                    // failed.
                    var ammunitions = await GetAsync<List<Ammunition>, MemberChangedDateRequest>(ammunitionUrl, data);
                    if (ammunitions != null)
                    {
                        foreach (var ammunition in ammunitions)
                        {
                            await App.Engine.Database.SaveAmmunition(ammunition, true);
                        }
                    }

                    // Schiet keys uit de caches kwijt.
                    App.Log.Info("Cache: MemberFullNameExists leegmaken");
                    // Reached only when every earlier step either succeeded or was caught by its
                    // own handler.
                    App.Engine.Database.MemberFullNameLanguage.Clear();
                }
                catch (Exception ex)
                {
                    // Er is iets foutgegaan bij Delta-Synchronisatie.
                    // Schrijf de foutmelding weg in het logboekbestand.
                    App.Log.Error("Delta-Synchronisatie gefaald.", ex);
                    // Kept so the optimisation after the finally is skipped for a failed sync.
                    exception = ex;

                    // Laat aan geïnteresseerden weten dat er bij Delta-Synchronisatie iets is foutgegaan.
                    App.Engine.SyncFailed = true;
                }
                finally
                {
                    // Laat aan geïnteresseerden weten dat de datasynchronisatie is beëindigd.
                    App.Engine.SyncInProgress = false;
                    // The finally runs on both success and failure, so SyncCompleted becomes true
                    // either way and consumers must read SyncFailed; DeltaSync is released for the
                    // next call.
                    App.Engine.SyncCompleted = true;
                    App.Engine.DeltaSync = false;
                    App.Log.Info("Deltasync afgerond");
                }
            }

            try
            {
                if (exception == null)
                {
                    // Also runs when the call was refused at the start, because exception is still
                    // null in that case.
                    var optimizeTask = App.Engine.Database.OptimizeDatabase();
                    await optimizeTask;
                }
            }
            catch (Exception ex)
            {
                App.Log.Error("Databaseoptimisatie gefaald.", ex);
                exTimer = ex;
            }
            finally
            {
                // Always logged; the exception part is empty when optimisation succeeded.
                App.Log.Info($"Databaseoptimisatie is afgerond. Exception: {exTimer}");
            }
        }

        /// <summary>
        /// Controleert via de webservice of een record nieuwer is
        /// </summary>
        /// <param name="tableName">Naam van de tabel.</param>
        /// <param name="ModifiedDate">Laatste wijzigingsdatum</param>
        /// <param name="CreatedDate">Aanmaakdatum</param>
        /// <returns>bool</returns>
        private async Task<bool> IsNewerRecord(string tableName, DateTime? ModifiedDate, DateTime? CreatedDate)
        {
            // If the database check returns false, the record counts as not newer and the web
            // service is never called.
            var isWithinLastMonth = await App.Engine.Database.IsWithinLastMonth(tableName, ModifiedDate, CreatedDate);

            if (!isWithinLastMonth)
            {
                return false;
            }
            else
            {
                var url = $"{SyncMetaDataPath}/isNewerRecord";
                var data = new IsNewerRecordRequest { TableName = tableName, ModifiedDate = ModifiedDate, CreatedDate = CreatedDate };
                // Passes the request's own WithWaiting and SendFault values to GetAsync along with
                // the request data.
                var result = await GetAsync<IsNewerRecordResponse, IsNewerRecordRequest>(url, data, data.WithWaiting, data.SendFault);

                if (result != null)
                {
                    // Returns true only when the service explicitly sets QueueDataDownload to
                    // true.
                    return result.QueueDataDownload == true;
                }
                else
                {
                    // A missing response counts as not newer, so the member is left out of its
                    // batch's queueing.
                    return false;
                }
            }
        }
    }
}
