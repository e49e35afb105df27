/*
 * Pulls incremental changes for many entity kinds from the server and stores them locally.
 * deltaSync cancels the keep-alive timer and starts one background task per kind. Each task runs
 * _DeltaSync_SyncEntities with an endpoint, a settings key and a semaphore. That method pages
 * through the server by posting a cursor until no usable cursor comes back, keeps every returned
 * record in memory, then saves them all while holding the given semaphore. Kinds that share a
 * semaphore save one kind at a time, while their downloads still overlap.
 */
using System.Net.Http.Json;
using System.Net.Mail;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Requests;
using PrinoVex.Communication.Responses;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Hubs;
using PrinoVex.Hubs.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using Taldano.Extension;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Handles one entity kind. T serves as both the reply type and the stored record type, because
    /// the reply's data items are collected into a List&lt;T&gt; and saved directly. Errors
    /// anywhere are logged and swallowed, so the caller never sees a failure.
    /// </summary>
    private async Task _DeltaSync_SyncEntities<T> (string url, SemaphoreSlim semaphore, CancellationToken token, System.Timers.Timer timer, string settingKey) where T : class, IBaseApiResponse<T>
    {
        try
        {
            await _Log.InfoAsync("Starting " + settingKey + " Delta Sync...", CurrentMethodName as string);

            // The setting's value is never read here. Only its presence matters, and a missing key
            // skips the whole sync for this kind.
            var historySetting = new Database.Repositories.SettingsRepository().getSetting(settingKey);
            
            if (historySetting != null)
            {
                // The first request sends an empty cursor. Each later request sends the first
                // cursor entry from the previous reply.
                string toDate = "";
                
                (string toDate, Newtonsoft.Json.Linq.JToken token) lastSyncCursor = (toDate, null);

                // Records from every page are held here so that all saves happen under a single
                // semaphore hold once paging has ended.
                List<T> elements = [];

                do
                {
                    T r = null;

                    await _Log.InfoAsync("Delta Sync " + settingKey + ": Cursor is " + lastSyncCursor.toDate + "...", CurrentMethodName as string);

                    // Each page is a POST to a relative URL with a 15 second timeout. No HTTP
                    // status is checked before the body is parsed.
                    var result = await ApiClient.Instance().requestPost(url, new DeltaUpdateSyncRequest 
                    { 
                        cursor = lastSyncCursor.toDate 
                    }, 
                    isRelativeUrl: true, 
                    timeout: TimeSpan.FromSeconds(15));

                    try
                    {
                        // .Result blocks the thread until the body is parsed. A parse failure or a
                        // cancellation through token lands in the catch below and is treated as no
                        // reply, as is a null Content.
                        r = result.Content?.ReadFromJsonAsync<T>(cancellationToken: token).Result;
                    }
                    catch(Exception)
                    {
                        await _Log.InfoAsync("Delta Sync " + settingKey + ": Result was " + Newtonsoft.Json.JsonConvert.SerializeObject(result) + "...", CurrentMethodName as string);
                        r = null;
                    }

                    // A reply that is not successful, or that lists any errors, contributes no
                    // records.
                    if (r != null && (!r.succes || r.errors != null && r.errors.Any()))
                        lastSyncCursor = (null, null);                    
                    else if (r != null && r.data != null)
                    {
                        elements.AddRange(r.data);

                        await _Log.InfoAsync("Delta Sync " + settingKey + ": Got " + r.data.Count + " new records!...", CurrentMethodName as string);
                    }
                    else
                        await _Log.InfoAsync("Delta Sync " + settingKey + ": No new records!...", CurrentMethodName as string);

                    // Paging continues only when a reply arrived with at least two cursor entries.
                    // For example, a cursor of two entries sends its first entry on the next
                    // request, while a null reply or a one-entry cursor ends the loop.
                    lastSyncCursor = r == null || r.cursor == null || r.cursor.Count < 2 ? (null, null) : (r.cursor[0], r.cursor[1]);
                }
                while (lastSyncCursor.toDate != null);

                // When no page returned records, nothing is saved and the semaphore is never
                // taken.
                if (elements.Any())
                {
                    await _Log.InfoAsync("Delta Sync " + settingKey + ": Got total of " + elements.Count + " new " + settingKey + " records!", CurrentMethodName as string);

                    // Waits without the cancellation token, so a stop request does not interrupt a
                    // task queued behind another kind that shares this semaphore.
                    await semaphore.WaitAsync();
                    _Log.Info("Delta Sync " + settingKey + ": Semaphore locked.", new MethodClass().getCallerName());

                    try
                    {
                        // Records are saved one at a time in the order the pages returned them,
                        // with safeMode on. If one save throws, the remaining records are skipped
                        // and the outer catch logs the exception.
                        foreach (var item in elements)
                            await item.save(safeMode: true);
                    }
                    finally
                    {
                        _Log.Info("Delta Sync " + settingKey + ": Semaphore unlocked.", new MethodClass().getCallerName());
                        // Releasing in finally means a failed save cannot leave the semaphore
                        // held, which would otherwise block every other kind that uses it.
                        semaphore.Release();
                    }
                }                
            }
        }
        catch (Exception ex)
        {
            await _Log.ErrorAsync(ex, CurrentMethodName as string);
        }

        // Placed after the catch, so an end line is logged even when the sync failed.
        await _Log.InfoAsync("Ending " + settingKey + " Delta Sync...", CurrentMethodName as string);
    }

    /// <summary>
    /// Launches every delta sync and returns without waiting for any of them to finish.
    /// </summary>
    public async Task deltaSync()
    {
        try
        {
            // Cancelled before the syncs are launched, and nothing in this method restarts it.
            _KeepAliveTimer.Cancel();
            
            if (_Log.IsEnabled(LogLevel.Information))
                await _Log.InfoAsync("DELTA SYNCS Started...", CurrentMethodName as string);
            
            // Each Task.Run result is discarded, so all kinds download concurrently. The order of
            // these lines does not fix the order in which kinds finish or save.
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<MemberChangedDateResponse>("sync/members", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_MEMBERS_CHANGED_DATE"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<Attendance>("sync/listAttendances", _AttendancesSyncServiceSemaphore, _Token, _LongKeepAliveTimer, "SYNC_ATTENDANCES"));
            
            // Calibers, caliber types, weapon categories, weapon types and weapons all pass
            // _WeaponsSyncServiceSemaphore, so their saves run one kind at a time.
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<Caliber>("sync/listCalibers", _WeaponsSyncServiceSemaphore, _Token, _LongKeepAliveTimer, "SYNC_CALIBERS"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<CaliberTypes>("sync/listCaliberTypes", _WeaponsSyncServiceSemaphore, _Token, _LongKeepAliveTimer, "SYNC_CALIBERS_TYPES"));

            // Ammunition categories and ammunitions share a semaphore, so one kind's saves wait
            // for the other's to finish.
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<AmmunitionCategories>("sync/listAmmunitionCategories", _AmmunitionSyncServiceSemaphore, _Token, _LongKeepAliveTimer, "SYNC_AMMO_CATEGORIES"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<Ammunition>("sync/listAmmunitions", _AmmunitionSyncServiceSemaphore, _Token, _LongKeepAliveTimer, "SYNC_AMMUNITIONS"));

            // Wallet history, member categories, user tags, introducee register, Sytarex data and
            // settings all reuse _MemberSyncSemaphore along with members.
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<WalletTransactionHistory>("sync/listWalletHistory", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_WALLET_HISTORY"));
            
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<SalesDataHistory>("sync/listSalesDataHistory", _SalesHistorySyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_SALES_HISTORY"));
            // Attendance history and attendance status types share
            // _AttendanceHistorySyncSemaphore, so their saves never overlap.
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<AttendanceHistory>("sync/listAttendanceHistory", _AttendanceHistorySyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_ATTENDANCE_HISTORY"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<AttendanceStatusType>("sync/listAttendanceStatusTypes", _AttendanceHistorySyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_ATTENDANCE_STATUS_TYPES"));
            
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<MemberCategories>("sync/listMemberCategories", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_MEMBER_CATEGORIES"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<Target>("sync/listTargets", _TargetsSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_TARGETS"));
 
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<UserRoles>("sync/listUserRoles", _UsersSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_USER_ROLES"));
            
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<WeaponCategory>("sync/listWeaponCategories", _WeaponsSyncServiceSemaphore, _Token, _LongKeepAliveTimer, "SYNC_WEAPON_CATEGORIES"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<WeaponTypes>("sync/listWeaponTypes", _WeaponsSyncServiceSemaphore, _Token, _LongKeepAliveTimer, "SYNC_WEAPON_TYPES"));
            
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<UserTagTypes>("sync/listUserTagTypes", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_USER_TAG_TYPES"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<UserTags>("sync/listUserTags", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_USER_TAGS"));

            _ = Task.Run(async () => await _DeltaSync_SyncEntities<Weapons>("sync/listWeapons", _WeaponsSyncServiceSemaphore, _Token, _LongKeepAliveTimer, "SYNC_WEAPONS"));            
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<CanteenItems>("sync/listCanteenItems", _CanteenItemSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_CANTEEN_ITEMS"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<WeaponsHandoutHistory>("sync/listWeaponsHandoutHistory", _WeaponsHandoutHistorySyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_WEAPONS_HANDOUT_HISTORY"));            
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<IntroduceeRegister>("sync/listIntroduceeRegister", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_INTRODUCEE_REGISTER"));            

            _ = Task.Run(async () => await _DeltaSync_SyncEntities<SytarexTypes>("sync/listSytarexTypes", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_SYTAREX_TYPES"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<SytarexCards>("sync/listSytarexCards", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_SYTAREX_CARDS"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<SytarexResults>("sync/listSytarexResults", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_SYTAREX_RESULTS"));

            _ = Task.Run(async () => await _DeltaSync_SyncEntities<Setting>("sync/listSettings", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_SETTINGS"));
            _ = Task.Run(async () => await _DeltaSync_SyncEntities<UserSettings>("sync/listUserSettings", _MemberSyncSemaphore, _Token, _LongKeepAliveTimer, "SYNC_USER_SETTINGS"));
        }
        catch(Exception ex)
        {
            // Only failures while cancelling the timer, logging or launching tasks reach this
            // catch. Errors inside the launched syncs are logged by _DeltaSync_SyncEntities
            // itself.
            await _Log.ErrorAsync(ex, CurrentMethodName as string);
        }
        finally
        {
            // Logged once every task has been launched, which is usually before any sync has
            // finished.
            if (_Log.IsEnabled(LogLevel.Information))
                await _Log.InfoAsync("DELTA SYNCS Ended...", CurrentMethodName as string);
        }
    }
}
