/*
 * Runs one delta synchronization pass. It asks the server which data groups changed since the last
 * reply token, stores the new token, then goes through each flagged group in a fixed order,
 * handing the matching local database and API delegates to the shared sync helpers. Groups run one
 * after another; only the users and executives queries start early, and a background writer feeds
 * a bounded channel that the user helpers read from. Failures go into one list that every helper
 * also receives, and the list is reported once at the end. The UI is refreshed on the main thread
 * before and after the pass.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Handlers;
using PrinoVex.Pages;
using PrinoVex.Security;
using Makaretu.Dns;
using Newtonsoft.Json;
using NewRelic.Agent.Api;
using NewRelic.Api.Agent;
using Channel = System.Threading.Channels.Channel;

namespace PrinoVex.Communication;

/// <summary>
/// Sync reads the HTTP client, database service, current session, sync state and the
/// SynchronizeEntity helpers as members of this class, combining them into a single pass.
/// </summary>
class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// The New Relic agent records each Sync call as a traced transaction segment.
    /// </summary>
    [Trace]
    public async Task Sync(CancellationToken cancellationToken)
    {
        // One list serves the whole pass: it is passed into every helper call below, the catch
        // block adds to it, and the finally block reports it once as an AggregateException.
        var exceptions = new List<Exception>();

        try
        {
            // Returning here still runs the finally block, so the UI gets only the second refresh,
            // and no error is sent because the list is still empty.
            if (SyncState == SyncStateType.DisabledSyncing)
                return;

            // BeginInvokeOnMainThread queues the refresh without waiting for it, so the request
            // below can start before the UI has updated.
            MainThread.BeginInvokeOnMainThread(() => 
                DisplayCore.Instance.UpdateUi(SynchronizationState)
            );

            // The token forms a chain: the first pass falls back to the session id token, and each
            // server reply supplies the token for the next call.
            var replyToken = MemoryCacheService.GetValue<string>(Constants.SessionReplyToken);

            if (replyToken is null)
            {
                // Seeding the cache means later passes keep sending the id token until a server
                // reply replaces it at the store below.
                MemoryCacheService.SetValue(Constants.SessionReplyToken, _currentSession.IdToken);
                replyToken = _currentSession.IdToken;
            }

            // The relative path is resolved against _dataSourceUri; a cancelled request throws and
            // ends up in the catch block.
            var result = await _httpClient.GetAsync(new Uri(_dataSourceUri, $"api/Sync/DeltaSync?reply_token={replyToken}"),
                cancellationToken);

            // A non-success status throws here, so no group is synced and the cached reply token
            // stays unchanged for the next attempt.
            result.EnsureSuccessStatusCode();

            var replyJson = await result.Content.ReadAsStringAsync(cancellationToken);

            // Debug.WriteLine is compiled only into DEBUG builds, so release builds do not log the
            // reply body.
            Debug.WriteLine(replyJson);

            // Each boolean flag on the reply decides whether its group below runs at all; a false
            // flag skips that group entirely.
            var syncdata = JsonConvert.DeserializeObject<SynchronizeMobileModel>(replyJson);

            // The token is stored before any entity work, so the next pass starts from this reply
            // even if a later step fails.
            MemoryCacheService.SetValue(Constants.SessionReplyToken, syncdata.replyToken);

            // With capacity 5, a writer that finds five unread items waits until a reader takes
            // one.
            var channel = Channel.CreateBounded<int>(5);

            // The task is discarded, so a fault or cancellation inside it never reaches the catch
            // block below, and it runs alongside the helpers that read the channel.
            _ = Task.Run(async () =>
            {
                // The loop writes the value 1 thirteen times; after five unread items it pauses
                // until the user helpers read through ReadAsync.
                for (var i = 0; i < 13; i++)
                    await channel.Writer.WriteAsync(1, cancellationToken);
            }, cancellationToken);

            // The same date is passed to every group below, so all of them compare against one
            // reference point.
            var syncDateTime = GetMemberChangedDate();

            // These stay null when the users flag is false; the block that passes them on checks
            // the same flag, so the null tasks are never handed to a helper.
            Task<List<MemberChangedDateResponse>> usersTask = null;
            Task<List<MemberChangedDateResponse>> executivesTask = null;
            
            if (syncdata.users)
            {
                // Both queries start here without being awaited, so they run at the same time, and
                // the helpers receive already running tasks through the lambdas.
                usersTask = _dbService.GetMutatedUsersAsync(syncDateTime);
                executivesTask = _dbService.GetMutatedExecutivesAsync(syncDateTime);
            }

            // Starting at int.MaxValue, each WaitAsync taken by the helpers completes at once and
            // lowers CurrentCount by one, which makes the semaphore a count of waits that is read
            // back before the final wait.
            var semaphoreSlim = new SemaphoreSlim(int.MaxValue);

            if (syncdata.users)
            {
                // Users are synchronized before executives; each call gets the wait, channel read,
                // newer-check, source, local update and API delegates, plus the shared exception
                // list.
                await SynchronizeEntityAsync(
                    () => semaphoreSlim.WaitAsync(cancellationToken),
                    () => channel.Reader.ReadAsync(cancellationToken),
                    _dbService.IsNewerUserAvailableAsync,
                    () => usersTask,
                    _dbService.UpdateUserAsync,
                    APIMethods.SynchronizeUserAsync,
                    exceptions,
                    cancellationToken
                );

                await SynchronizeEntityAsync(
                    () => semaphoreSlim.WaitAsync(cancellationToken),
                    () => channel.Reader.ReadAsync(cancellationToken),
                    _dbService.IsNewerExecutiveAvailableAsync,
                    () => executivesTask,
                    _dbService.UpdateExecutiveAsync,
                    APIMethods.SynchronizeExecutiveAsync,
                    exceptions,
                    cancellationToken
                );
            }
            
            // Each remaining group calls SynchronizeEntitiesAsync with delegates for the changed
            // date, the local list, the newer check, the local update and the API sync, all
            // sharing syncDateTime and the exception list; each call finishes before the next
            // starts.
            if (syncdata.attendances)
                await SynchronizeEntitiesAsync(_dbService.GetAttendanceChangedDateAsync,
                    _dbService.GetAttendancesAsync, _dbService.IsNewerAttendanceAvailableAsync,
                    _dbService.UpdateAttendanceAsync, ApiService.SynchronizeAttendanceAsync, syncDateTime, exceptions,
                    cancellationToken);

            if (syncdata.caliberType)
            {
                // Calibers are synchronized before caliber types under the same flag.
                await SynchronizeEntitiesAsync(_dbService.GetCaliberChangedDateAsync, _dbService.GetCalibers,
                    _dbService.IsNewerCaliberAvailableAsync, _dbService.UpdateCaliberAsync,
                    ApiService.SynchronizeCaliberAsync, syncDateTime, exceptions, cancellationToken);

                await SynchronizeEntitiesAsync(_dbService.GetCaliberTypeChangedDateAsync, 
                    _dbService.GetCaliberTypesAsync, _dbService.IsNewerCaliberTypeAvailableAsync,
                    _dbService.UpdateCaliberTypeAsync, ApiService.SynchronizeCaliberTypeAsync,
                    syncDateTime, exceptions, cancellationToken);
            }

            if (syncdata.ammunitions)
            {
                // The ammunitions flag covers four groups in order: categories, ammunition, wallet
                // transactions, then sale data.
                await SynchronizeEntitiesAsync(_dbService.GetCategoryTypeChangedDateAsync,
                    _dbService.GetAmmunitionCategoriesAsync, _dbService.IsNewerAmmunitionCategoryAvailableAsync,
                    _dbService.UpdateAmmunitionCategoryAsync, ApiService.SynchronizeAmmunitionCategoryAsync,
                    syncDateTime, exceptions, cancellationToken);

                await SynchronizeEntitiesAsync(_dbService.GetAmmunitionChangedDateAsync, _dbService.GetAmmunition,
                    _dbService.IsNewerAmmunitionAvailableAsync, _dbService.UpdateAmmunitionAsync,
                    ApiService.SynchronizeAmmunitionAsync, syncDateTime, exceptions, cancellationToken);

                await SynchronizeEntitiesAsync(_dbService.GetWalletTransactionChangedDateAsync,
                    _dbService.GetWalletTransactionHistoryAsync,
                    _dbService.IsNewerWalletTransactionAvailableAsync, _dbService.UpdateWalletTransactionAsync,
                    ApiService.SynchronizeWalletTransactionAsync, syncDateTime, exceptions, cancellationToken);

                await SynchronizeEntitiesAsync(_dbService.GetSalesDataChangedDateAsync,
                    _dbService.GetSaleDataHistoryAsync, _dbService.IsNewerSaleDataAvailableAsync,
                    _dbService.UpdateSaleDataAsync, ApiService.SynchronizeSaleDataAsync, syncDateTime, exceptions,
                    cancellationToken);
            }
            
            if (syncdata.attendanceHistory)
            {
                await SynchronizeEntitiesAsync(_dbService.GetAttendanceHistoryChangedDateAsync,
                    _dbService.GetAttendanceHistoryAsync, _dbService.IsNewerAttendanceHistoryAvailableAsync,
                    _dbService.UpdateAttendanceHistoryAsync, ApiService.SynchronizeAttendanceHistoryAsync, syncDateTime,
                    exceptions, cancellationToken);
            }

            if (syncdata.attendanceStatus)
                await SynchronizeEntitiesAsync(_dbService.GetAttendanceStatusTypeChangedDateAsync,
                    _dbService.GetAttendanceStatusTypesAsync,
                    _dbService.IsNewerAttendanceStatusTypeAvailableAsync,
                    _dbService.UpdateAttendanceStatusTypeAsync, ApiService.SynchronizeAttendanceStatusTypeAsync,
                    syncDateTime, exceptions, cancellationToken);

            if (syncdata.memberCategory)
                await SynchronizeEntitiesAsync(_dbService.GetMemberCategoriesChangedDateAsync,
                    _dbService.GetMemberCategories, _dbService.IsNewerMemberCategoryAvailableAsync,
                    _dbService.UpdateMemberCategoryAsync, ApiService.SynchronizeMemberCategoryAsync, syncDateTime,
                    exceptions,
                    cancellationToken);

            if (syncdata.targets)
                await SynchronizeEntitiesAsync(_dbService.GetTargetsChangedDateAsync, _dbService.GetTargetHistoryAsync,
                    _dbService.IsNewerTargetAvailableAsync, _dbService.UpdateTargetAsync,
                    ApiService.SynchronizeTargetAsync, syncDateTime, exceptions, cancellationToken);

            if (syncdata.userRoles)
                await SynchronizeEntitiesAsync(_dbService.GetUserRolesChangedDateAsync, _dbService.GetUserRoles,
                    _dbService.IsNewerUserRoleAvailableAsync, _dbService.UpdateUserRoleAsync,
                    ApiService.SynchronizeUserRoleAsync, syncDateTime, exceptions, cancellationToken);

            if (syncdata.weaponCategories)
                await SynchronizeEntitiesAsync(_dbService.GetWeaponCategoryChangedDateAsync,
                    _dbService.GetWeaponCategoriesAsync, _dbService.IsNewerWeaponCategoryAvailableAsync,
                    _dbService.UpdateWeaponCategoryAsync, ApiService.SynchronizeWeaponCategoryAsync, syncDateTime,
                    exceptions,
                    cancellationToken);

            if (syncdata.weaponTypes)
                await SynchronizeEntitiesAsync(_dbService.GetWeaponTypesChangedDateAsync,
                    _dbService.GetWeaponTypesAsync, _dbService.IsNewerWeaponTypeAvailableAsync,
                    _dbService.UpdateWeaponTypeAsync, ApiService.SynchronizeWeaponTypeAsync, syncDateTime, exceptions,
                    cancellationToken);

            if (syncdata.userTags)
            {
                // User tag types are synchronized before user tag logs.
                await SynchronizeEntitiesAsync(_dbService.GetUserTagTypeChangedDateAsync,
                    _dbService.GetUserTagTypesAsync,
                    _dbService.IsNewerUserTagTypeAvailableAsync, _dbService.UpdateUserTagTypeAsync,
                    ApiService.SynchronizeUserTagTypeAsync, syncDateTime, exceptions, cancellationToken);
                
                await SynchronizeEntitiesAsync(_dbService.GetUserTagLogChangedDateAsync, _dbService.GetUserTagLogAsync,
                    _dbService.IsNewerUserTagLogAvailableAsync, _dbService.UpdateUserTagLogAsync,
                    ApiService.SynchronizeUserTagLogAsync, syncDateTime, exceptions, cancellationToken);
            }

            if (syncdata.weapons)
            {
                await SynchronizeEntitiesAsync(_dbService.GetWeaponChangedDateAsync, _dbService.GetWeaponsAsync,
                    _dbService.IsNewerWeaponAvailableAsync, _dbService.UpdateWeaponAsync,
                    ApiService.SynchronizeWeaponAsync, syncDateTime, exceptions, cancellationToken);
            }
                
            if (syncdata.canteenItems)
                await SynchronizeEntitiesAsync(_dbService.GetCanteenItemChangedDateAsync, _dbService.GetCanteenItemsAsync,
                    _dbService.IsNewerCanteenItemAvailableAsync, _dbService.UpdateCanteenItemAsync,
                    ApiService.SynchronizeCanteenItemAsync, syncDateTime, exceptions, cancellationToken);
               
            if (syncdata.weaponsHandoutHistory)
                await SynchronizeEntitiesAsync(_dbService.GetWeaponHandoutChangedDateAsync, _dbService.GetWeaponHandoutHistoryAsync,
                    _dbService.IsNewerWeaponHandoutAvailableAsync, _dbService.UpdateWeaponHandoutHistoryAsync,
                    ApiService.SynchronizeWeaponHandoutAsync, syncDateTime, exceptions, cancellationToken);
            
            if (syncdata.introduceeRegister)
                await SynchronizeEntitiesAsync(_dbService.GetIntroduceeRegisterChangedDateAsync, _dbService.GetIntroduceeRegistersAsync,
                    _dbService.IsNewerIntroduceeRegisterAvailableAsync, _dbService.UpdateIntroduceeRegisterAsync,
                    ApiService.SynchronizeIntroduceeRegisterAsync, syncDateTime, exceptions, cancellationToken);

            // Contribution data is synced in the order types, cards, results. Cards use their own
            // helper, SynchronizeSytarexCardsAsync, instead of the shared entity helper.
            if (syncdata.contributions)
            {
                await SynchronizeEntitiesAsync(_dbService.GetSytarexTypeChangedDateAsync, _dbService.GetSytarexTypesAsync,
                    _dbService.IsNewerSytarexTypeAvailableAsync, _dbService.UpdateSytarexTypeAsync,
                    ApiService.SynchronizeSytarexTypeAsync, syncDateTime, exceptions, cancellationToken);
                
                await SynchronizeSytarexCardsAsync(_dbService.GetSytarexCardChangedDateAsync, _dbService.GetSytarexCardsAsync,
                    _dbService.IsNewerSytarexCardAvailableAsync, _dbService.UpdateSytarexCardAsync,
                    ApiService.SynchronizeSytarexCardAsync, syncDateTime, exceptions, cancellationToken);
                
                await SynchronizeEntitiesAsync(_dbService.GetSytarexResultChangedDateAsync, _dbService.GetSytarexResultsAsync,
                    _dbService.IsNewerSytarexResultAvailableAsync, _dbService.UpdateSytarexResultAsync,
                    ApiService.SynchronizeSytarexResultAsync, syncDateTime, exceptions, cancellationToken);
            }

            if (syncdata.settings)
            {
                // Global settings are synchronized before user settings.
                await SynchronizeEntitiesAsync(_dbService.GetSettingChangedDateAsync, _dbService.GetSettingsAsync,
                    _dbService.IsNewerSettingAvailableAsync, _dbService.UpdateSettingAsync,
                    ApiService.SynchronizeSettingsAsync, syncDateTime, exceptions, cancellationToken);

                await SynchronizeEntitiesAsync(_dbService.GetUserSettingChangedDateAsync, _dbService.GetUserSettingsAsync,
                    _dbService.IsNewerUserSettingAvailableAsync, _dbService.UpdateUserSettingAsync,
                    ApiService.SynchronizeUserSettingsAsync, syncDateTime, exceptions, cancellationToken);
            }

            // The length equals the number of waits the helpers took. Example: four waits leave
            // CurrentCount at int.MaxValue - 4, giving an array of 4. With no waits, the array is
            // empty.
            var taskAwaiters = new TaskAwaiter[int.MaxValue - semaphoreSlim.CurrentCount];

            // Array.Fill evaluates its value argument once, so every slot holds the awaiter of
            // that single WaitAsync call; while the count is still positive, that call completes
            // synchronously.
            Array.Fill(taskAwaiters, semaphoreSlim.WaitAsync(cancellationToken).GetAwaiter());

            // This write is skipped when the channel already holds five unread items, so it never
            // waits.
            channel.Writer.TryWrite(13);

            // Only awaiters that are not yet complete are wrapped, each calling GetResult on the
            // thread pool; if none remain, WhenAll over an empty sequence completes at once.
            await Task.WhenAll(taskAwaiters.Where(x => !x.IsCompleted).Select(taskAwaiter =>
                Task.Run(() => taskAwaiter.GetResult(), cancellationToken)));
        }
        catch (Exception ex)
        {
            // Every exception, including OperationCanceledException from the token, is recorded
            // here instead of rethrown, so the task returned by Sync completes normally.
            exceptions.Add(ex);
        }
        finally
        {
            // At most one message is sent per pass, and it carries every collected failure under
            // the ERROR_SYNCHRONIZING key.
            if (exceptions.Any())
                WeakReferenceMessenger.Default.Send(new HandleTransientExceptionMessage(new AggregateException(exceptions),
                    "ERROR_SYNCHRONIZING"));

            // This final refresh runs after success, after failure and after the early return for
            // disabled syncing.
            MainThread.BeginInvokeOnMainThread(() =>
                DisplayCore.Instance.UpdateUi(SynchronizationState));
        }
    }
}
