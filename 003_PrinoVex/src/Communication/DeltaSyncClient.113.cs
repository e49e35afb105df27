/*
 * Pulls changed records from the server and writes the ones that are newer than the local copies
 * into the local database. SyncAsync runs StartSync and then StopSync. StartSync has two paths. In
 * background mode with sync active, it only asks for a newer server date, sends insert and
 * server-date commands, and may wait before returning. Otherwise it fetches one
 * GetSyncDataResponse, checks each record through Memory, and saves the newer ones through
 * Database. It then posts succeed, or posts error after a caught failure, and clears the busy
 * state in its finally block.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Dialogs.Models;
using Microsoft.Extensions.Logging;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Exceptions thrown in StartSync's try block are caught there, so StopSync still runs
        /// after a failed sync. An exception thrown while posting the error report inside
        /// StartSync's catch would propagate instead and skip StopSync.
        /// </summary>
        public async Task SyncAsync()
        {
            await StartSync();
            await StopSync();
        }

        public async Task StopSync()
        {
            // The stop command is posted with an empty body, whichever path StartSync took.
            await CommandPost("/deltaSync/stop", "");
        }

        async Task StartSync()
        {
            try
            {
                // Both flags must be true to take the short background path. If either is false,
                // the full pull below runs instead.
                if (RunningInBackground && SyncActive)
                {
                    // The current UTC date is passed as a DateOnly, so the time of day is dropped
                    // before the server compares dates.
                    var newerServerDate = await Server.SendDateNewerServer(DateOnly.FromDateTime(DateTime.UtcNow));
                    // Both bounds are exclusive, so a returned DateOnly.MinValue (the default
                    // value) or DateOnly.MaxValue skips the insert and server-date commands. Any
                    // date strictly between them lets both commands run.
                    if (newerServerDate > DateOnly.FromDateTime(DateTime.MinValue) && newerServerDate < DateOnly.FromDateTime(DateTime.MaxValue))
                    {
                        // The lambda is awaited, so the insert command finishes before the server
                        // date is requested. StartSync does not continue until both are done.
                        await Task.Run(async () =>
                        {
                            await CommandPost("/deltaSync/insert", "");
                            // The date is interpolated into the query string with the current
                            // culture's DateOnly format.
                            await CommandGet($"/deltaSync/serverDate?date={newerServerDate}", "");
                        });
                    }

                    //check to see if app is active, if is then we need to sync slower
                    bool isActive = await Current.Command<bool>("/app/active/get");
                    if (isActive)
                    {
                        // This is a 30000 ms (30 second) pause. It runs only when the app reports
                        // itself active, and it comes before the return, so the caller's StopSync
                        // is delayed by the same amount.
                        await Task.Delay(30000);
                    }

                    // This return skips the full pull and the succeed post, but the finally block
                    // still runs SetBusy(false).
                    return;
                }
                // The busy flag is raised only on the full-pull path. The finally block clears it
                // on every exit.
                LifecycleHelper.Busy(true);
                var response = await CommandGet<GetSyncDataResponse>("/deltaSync/get", "");
                // A null or unsuccessful response ends the sync without posting succeed or error.
                if (response == null || response.Success == false) return;
                Logger?.LogDebug("Synchronization started");
                // Each `?? new()` makes a missing list behave as an empty one. Record types are
                // handled in this fixed sequence, and each item is awaited before the next one
                // starts.
                foreach (var item in response.MemberCategories ?? new())
                {
                    // The Memory check returns a flag, a model and an action. Only records flagged
                    // newer are saved, and the returned action is passed on to the save.
                    var isNewer = await Memory.IsMemberCategoriesRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<MemberCategories>(isNewer.Model, new(), isNewer.Action, false);
                }
                // Setting arrives as a single object rather than a list, so it is checked once and
                // only when present.
                if (response.Setting is not null)
                {
                    var item = response.Setting;
                    var isNewer = await Memory.IsSettingsRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<Setting>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.UserSettings ?? new())
                {
                    var isNewer = await Memory.IsUserSettingsRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<UserSettings>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.UserRoles ?? new())
                {
                    var isNewer = await Memory.IsUserRolesRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<UserRoles>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.IntroduceeRegister ?? new())
                {
                    var isNewer = await Memory.IsIntroduceeRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<IntroduceeRegister>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.Attendance ?? new())
                {
                    var isNewer = await Memory.IsAttendanceRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<Attendance>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.AttendanceStatusType ?? new())
                {
                    var isNewer = await Memory.IsAttendanceStatusTypeRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<AttendanceStatusType>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.AttendanceHistory ?? new())
                {
                    var isNewer = await Memory.IsAttendanceHistoryRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<AttendanceHistory>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.UserTagTypes ?? new())
                {
                    var isNewer = await Memory.IsUserTagTypesRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<UserTagTypes>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.UserTags ?? new())
                {
                    var isNewer = await Memory.IsUserTagsRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<UserTags>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.WalletTransactionHistory ?? new())
                {
                    var isNewer = await Memory.IsWalletTransactionHistoryRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<WalletTransactionHistory>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.SalesDataHistory ?? new())
                {
                    var isNewer = await Memory.IsSalesDataHistoryRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<SalesDataHistory>(isNewer.Model, new(), isNewer.Action, false);
                }
                // Weapons are gated on IsResult instead of IsNewer and saved through a dedicated
                // method that returns a result object.
                foreach (var item in response.Weapons ?? new())
                {
                    var isNewer = await Memory.IsWeaponsRecordNewer(item);
                    if (isNewer.IsResult)
                    {
                        var result = await Database.SaveWeapon(isNewer.Model, new(), isNewer.Action, false);
                        // A failed weapon save is logged with its message and processing moves on
                        // to the next weapon, so one bad record does not abort the sync.
                        if (result.Success == false)
                        {
                            Logger?.LogError($"Something went wrong during saving weapon, error message: {result.Message}");
                            continue;
                        }
                    }
                }
                foreach (var item in response.WeaponHandoutHistory ?? new())
                {
                    // Handout history follows the same IsResult gate and dedicated save as
                    // weapons.
                    var isNewer = await Memory.IsWeaponHandoutHistoryRecordNewer(item);
                    if (isNewer.IsResult)
                    {
                        var result = await Database.SaveWeaponHandoutHistory(isNewer.Model, new(), isNewer.Action, false);
                    }
                }
                foreach (var item in response.Target ?? new())
                {
                    var isNewer = await Memory.IsTargetRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<Target>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.Calibers ?? new())
                {
                    var isNewer = await Memory.IsCaliberRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<Caliber>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.CaliberTypes ?? new())
                {
                    var isNewer = await Memory.IsCaliberTypesRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<CaliberTypes>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.AmmunitionCategories ?? new())
                {
                    var isNewer = await Memory.IsAmmunitionCategoriesRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<AmmunitionCategories>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.Ammunition ?? new())
                {
                    var isNewer = await Memory.IsAmmunitionRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<Ammunition>(isNewer.Model, new(), isNewer.Action, false);
                }
                // Canteen items go through SaveCanteenItems with only the model. No action and no
                // extra arguments are passed, unlike the generic saves.
                foreach (var item in response.CanteenItems ?? new())
                {
                    var isNewer = await Memory.IsCanteenItemsRecordNewer(item);
                    if (isNewer.IsResult)
                        await SaveCanteenItems(isNewer.Model);
                }
                // Weapon categories and the weapon types below are also saved from the model alone
                // through their own Database methods.
                foreach (var item in response.WeaponCategory ?? new())
                {
                    var isNewer = await Memory.IsWeaponCategoryRecordNewer(item);
                    if (isNewer.IsResult)
                        await Database.SaveWeaponCategory(isNewer.Model);
                }
                foreach (var item in response.WeaponTypes ?? new())
                {
                    var isNewer = await Memory.IsWeaponTypesRecordNewer(item);
                    if (isNewer.IsResult)
                        await Database.SaveWeaponType(isNewer.Model);
                }
                // These three record types return to the generic SaveModel pattern gated on
                // IsNewer.
                foreach (var item in response.SytarexTypes ?? new())
                {
                    var isNewer = await Memory.IsSytarexTypesRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<SytarexTypes>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.SytarexCards ?? new())
                {
                    var isNewer = await Memory.IsSytarexCardsRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<SytarexCards>(isNewer.Model, new(), isNewer.Action, false);
                }
                foreach (var item in response.SytarexResults ?? new())
                {
                    var isNewer = await Memory.IsSytarexResultsRecordNewer(item);
                    if (isNewer.IsNewer)
                        await Database.SaveModel<SytarexResults>(isNewer.Model, new(), isNewer.Action, false);
                }
                // Succeed is posted only after every record type above has been processed without
                // an exception escaping.
                await CommandPost("/deltaSync/succeed", "");
                Logger?.LogDebug("Synchronization ended");
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "Error during synchronization");
                // A SocketException, or an exception whose text contains the refused-connection
                // message, clears the busy state at once, before the error report is attempted.
                if (ex is SocketException || (ex.ToString().Contains("No connection could be made because the target machine actively refused it"))) SetBusy(false);
                // The error is reported only when the shared server settings say the connection is
                // up. The full exception text is sent as the body.
                if (SharedSettings.Instance.Server.IsConnected)
                    await CommandPost("/deltaSync/error", ex.ToString());
            }
            finally
            {
                // This runs on every exit from the try block: normal completion, the background
                // early return, the failed-response return, and after the catch.
                SetBusy(false);
            }
        }
    }
}
