/*
 * Runs one two-way delta synchronisation between the local database and the server, with a busy
 * flag that rejects a second run while one is in progress. DeltaSync first downloads every remote
 * table into local lists. It then optionally backs up, checks sync access, pushes local changes by
 * timestamp, uploads targets and members, and writes the downloaded lists into the local store in
 * dependency order. Next it uses the server's per-table id lists to reconcile seasons and, through
 * DeleteByTimestamp, handles records reported as removed, then relinks foreign keys to server ids
 * for each table the user may access. Finally it uploads records added later and stores the sync
 * time; progress runs in numbered steps from 0 to 50, and any exception inside the run ends it
 * with an alert and a false result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Filters;
using PrinoVex.Helpers.ErrorLoggers;
using PrinoVex.Helpers.Models;
using PrinoVex.Helpers.UserInput;
using PrinoVex.Presentation.ViewModels;
using PrinoVex.Settings;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Communication;

/// <summary>
/// Builds the delta sync flow out of the fetch, save, load, upload and FK-update helpers and the
/// deltaSyncIsRunning flag it inherits, none of which are declared in this class. It exposes two
/// DeltaSync overloads as the entry points.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Parameterless overload that always passes validateRecords as true, so a successful run also
    /// ends by switching the current view to stock management and re-evaluating views.
    /// </summary>
    public async Task<bool> DeltaSync()
    {
        return await DeltaSync(true);
    }

    /// <summary>
    /// Returns true only when every step inside the try completes. A call made while another run is
    /// active returns false at once, and any exception inside the try also yields false. The
    /// validateRecords argument affects nothing until the very end of a successful run.
    /// </summary>
    public async Task<bool> DeltaSync(bool validateRecords)
    {
        // The flag is set right after this check and cleared on both the success path and the
        // exception path. A second call made while a run is suspended at an await is therefore
        // rejected with an alert instead of interleaving its uploads and saves with the first run.
        if (deltaSyncIsRunning)
        {
            ShowAlerts.ShowErrorAlert("Synchroniseren mislukt. Nog bezig met een andere synchronisatie.", 
                "Sync mislukt (BUSY)");
            return false;
        }

        deltaSyncIsRunning = true;

        try
        {
            // Step 0 is reported before the first network call, so progress is shown even while
            // the long series of fetches below is still running.
            await SetProgress(0);

            #region Variables
            List<UploadResult> failedUploads = new();

            // Every remote table is fetched before any local change is uploaded, so these lists
            // are a snapshot of the server from before this run. They supply the id lists for the
            // timestamp uploads and are later written locally in the Downloads and Saves region.
            // If any fetch throws, the outer catch ends the run before anything is uploaded or
            // saved.
            List<Member> remoteMemberRecords = await GetMembers();
            // Seasons come back as Target records. This list is written through SaveTargets and
            // also drives the Targets_Episode reconciliation in the Ids region.
            List<Target> remoteSeasonRecords = await GetSeasons();
            List<Attendance> remoteAttendanceRecords = await GetAttendance();
            List<Caliber> remoteCaliberRecords = await GetCalibers();
            List<CaliberTypes> remoteCaliberTypesRecords = await GetCaliberTypes();
            List<AmmunitionCategories> remoteAmmoCategoriesRecords = await GetAmmoCategories();
            List<Ammunition> remoteBasicAmmunitionRecords = await GetBasicAmmunition();
            List<WalletTransactionHistory> remoteWalletTransactionHistoryRecords = await GetWalletTransactionHistory();
            List<SalesDataHistory> remoteSalesDataHistoryRecords = await GetSalesDataHistory();
            List<AttendanceHistory> remoteAttendanceHistoryRecords = await GetAttendanceHistory();
            List<AttendanceStatusType> remoteAttendanceStatusTypeRecords = await GetAttendanceStatusType();
            List<MemberCategories> remoteMemberCategoriesRecords = await GetMemberCategories();
            List<Target> remoteTargets = await GetTargetsEP(null);
            List<UserRoles> remoteUserRoles = await GetUserRoles();
            List<WeaponCategory> remoteWeaponCategories = await GetWeaponCategories();
            List<WeaponTypes> remoteWeaponTypes = await GetWeaponTypes();
            List<UserTagTypes> remoteUserTagTypes = await GetUsertagTypes();
            List<UserTags> remoteUserTags = await GetUserTags();
            List<Weapons> remoteWeapons = await GetWeapons();
            List<CanteenItems> remoteCanteenItems = await GetCanteenItems();
            List<WeaponsHandoutHistory> remoteWeaponsHandoutHistory = await GetWeaponHandoutHistory();
            List<IntroduceeRegister> remoteIntroduceeRegister = await GetIntroduceeRegister();
            List<SytarexTypes> remoteSytarexTypes = await GetSytarexTypes();
            List<SytarexCards> remoteSytarexCards = await GetSytarexCardTransactionsAsync();
            List<SytarexResults> remoteSytarexResults = await GetSytarexResults();
            List<Setting> remoteSettings = await GetSettings();
            List<Setting> remoteSettings2 = await GetSettings2();
            List<UserSettings> remoteUserSettingsList = await GetUserSettings();
            // Fetched with the other snapshot lists and handed to its own loader right after the
            // user settings are loaded.
            List<MemberChangedDateResponse> lessSettingsSytarexResultsChangedDates = await GetLessSettingsSytarexResultsChangedDates();
            #endregion Variables
            
            #region Checks
            // The backup and the access check run after all downloads but before the first upload,
            // so a backup taken here holds the local data as it was before this run changed
            // anything. If the access check throws, the catch ends the run without uploading.
            if(appSettings.BackupBeforeSync)
            {
                await SaveAndUploadDatabase();
            }
            await CheckUserHasAccessToSync();
            // The second SetProgress argument changes between phases (64, 56, 43, 48 and finally
            // 50), while the step number rises by one per stage.
            await SetProgress(1, 64); // Show that something is happening
            #endregion Checks
            
            #region Uploads
            // By Timestamp. We will handle most changes by timestamp check, however records added later than last date
            // or records deleted on the client that changed on the server will be covered by ids later
            // Targets are excluded - timestamp check doesn't work due to ff fields being saved - we will check ids later
            await UploadRecordsByTimestamp(remoteMemberRecords.Select(x => x.BadgeNumber).ToList(), 
                BuildUploadCall("Members/timestamp/uploads?date="), DatabaseAccess.members); 
            // we will run targets by timestamp after uploading members that are linked it
            await UploadRecordsByTimestamp(remoteAmmoCategoriesRecords.Select(x => x.AmmoCategoryId).ToList(),
                BuildUploadCall("UpdateAmmoCategories/timestamp/uploads?date="), DatabaseAccess.ammunitionCategories);
            // Each call pairs the ids the server returned for one table, read through that table's
            // own key property (Key, ATypeId, CId and so on), with an endpoint built from a path
            // ending in ?date= and with the matching DatabaseAccess table. The calls run strictly
            // one after another, and members go first so that records linked to members are pushed
            // after them.
            await UploadRecordsByTimestamp(remoteAttendanceHistoryRecords.Select(x => x.Id).ToList(),
                BuildUploadCall("UpdateAttendanceHistory/timestamp/uploads?date="), DatabaseAccess.attendanceHistory);
            await UploadRecordsByTimestamp(remoteAttendanceRecords.Select(x => x.Key).ToList(), 
                BuildUploadCall("UpdateAttendance/timestamp/uploads?date="), DatabaseAccess.attendance); 
            await UploadRecordsByTimestamp(remoteAttendanceStatusTypeRecords.Select(x => x.ATypeId).ToList(),
                BuildUploadCall("UpdateAttendanceStatusTypes/timestamp/uploads?date="), 
                DatabaseAccess.attendanceStatusType);
            await UploadRecordsByTimestamp(remoteBasicAmmunitionRecords.Select(x => x.AmmoId).ToList(), 
                BuildUploadCall("UpdateAmmunition/timestamp/uploads?date="), DatabaseAccess.ammunition); 
            await UploadRecordsByTimestamp(remoteCanteenItems.Select(x => x.CId).ToList(), 
                BuildUploadCall("Canteen/timestamp/uploads?date="), 
                DatabaseAccess.canteenItems);
            await UploadRecordsByTimestamp(remoteCaliberTypesRecords.Select(x => x.BasicAmmoCaliberTypeId).ToList(),
                BuildUploadCall("UpdateCaliberType/timestamp/uploads?date="), 
                DatabaseAccess.caliberTypes);
            await UploadRecordsByTimestamp(remoteCaliberRecords.Select(x => x.CaliberId).ToList(), 
                BuildUploadCall("UpdateCalibers/timestamp/uploads?date="), 
                DatabaseAccess.calibers);
            await UploadRecordsByTimestamp(remoteSytarexCards.Select(x => x.Id).ToList(), 
                BuildUploadCall("UpdateSytarexCards/timestamp/uploads?date="), 
                DatabaseAccess.sytarexCards);
            await UploadRecordsByTimestamp(remoteSytarexTypes.Select(x => x.ITypeId).ToList(), 
                BuildUploadCall("UpdateSytarexTypes/timestamp/uploads?date="), 
                DatabaseAccess.sytarexTypes);
            await UploadRecordsByTimestamp(remoteSytarexResults.Select(x => x.ResultId).ToList(), 
                BuildUploadCall("UpdateSytarexResults/timestamp/uploads?date="), 
                DatabaseAccess.sytarexResults);
            await UploadRecordsByTimestamp(remoteIntroduceeRegister.Select(x => x.Id).ToList(), 
                BuildUploadCall("UpdateIntroductionRegister/timestamp/uploads?date="), 
                DatabaseAccess.introduceeRegister);
            await UploadRecordsByTimestamp(remoteMemberCategoriesRecords.Select(x => x.MInstId).ToList(), 
                BuildUploadCall("UpdateMemberCategories/timestamp/uploads?date="), 
                DatabaseAccess.memberCategories);
            await UploadRecordsByTimestamp(remoteSalesDataHistoryRecords.Select(x => x.Id).ToList(), 
                BuildUploadCall("UpdateSalesData/timestamp/uploads?date="), 
                DatabaseAccess.salesData);
            // Only the first settings list supplies ids here. The second list, from GetSettings2,
            // is used only by LoadSettings2 in the save phase.
            await UploadRecordsByTimestamp(remoteSettings.Select(x => x.SettingsId).ToList(), 
                BuildUploadCall("Settings/timestamp/uploads?date="), 
                DatabaseAccess.settings);
            await UploadRecordsByTimestamp(remoteUserRoles.Select(x => x.RoleId).ToList(), 
                BuildUploadCall("UpdateUserRoles/timestamp/uploads?date="), 
                DatabaseAccess.userRoles);
            await UploadRecordsByTimestamp(remoteUserSettingsList.Select(x => x.Id).ToList(), 
                BuildUploadCall("UpdateUserSettings/timestamp/uploads?date="), 
                DatabaseAccess.userSettings);
            await UploadRecordsByTimestamp(remoteUserTags.Select(x => x.UserTagId).ToList(), 
                BuildUploadCall("UpdateUserTags/timestamp/uploads?date="), 
                DatabaseAccess.userTags);
            await UploadRecordsByTimestamp(remoteUserTagTypes.Select(x => x.UserTagTypeId).ToList(), 
                BuildUploadCall("UpdateUserTagTypes/timestamp/uploads?date="), 
                DatabaseAccess.userTagTypes);
            await UploadRecordsByTimestamp(remoteWalletTransactionHistoryRecords.Select(x => x.Id).ToList(), 
                BuildUploadCall("UpdateWalletTransactionHistory/timestamp/uploads?date="), 
                DatabaseAccess.walletTransactionHistory);
            await UploadRecordsByTimestamp(remoteWeaponCategories.Select(x => x.WeaponCatId).ToList(), 
                BuildUploadCall("UpdateWeaponCategories/timestamp/uploads?date="), 
                DatabaseAccess.weaponCategory);
            await UploadRecordsByTimestamp(remoteWeaponsHandoutHistory.Select(x => x.Id).ToList(), 
                BuildUploadCall("UpdateWeaponHandoutHistory/timestamp/uploads?date="), 
                DatabaseAccess.weaponHandoutHistory);
            await UploadRecordsByTimestamp(remoteWeapons.Select(x => x.WeaponId).ToList(), 
                BuildUploadCall("UpdateWeapons/timestamp/uploads?date="), 
                DatabaseAccess.weapons);
            await UploadRecordsByTimestamp(remoteWeaponTypes.Select(x => x.WeaponTypeId).ToList(), 
                BuildUploadCall("UpdateWeaponTypes/timestamp/uploads?date="), 
                DatabaseAccess.weaponTypes);

            // More race conditions x.x; first we fetch all members, and then all records that are linked to them
            // following tables: AttendanceMaterial, MemberMaterial (wapper), MemberValidation, MemberMemberCategories
            // We can't do that, as then, we would check if record A was added after the date, and if it was added
            // after the fetch, we would Insert, and then after the insert we would link part A to part B
            // To make sure that B is already linked to A before we fetch B, we need to fetch B before A is added
            #endregion Uploads

            Debug.WriteLine("Upload Results: " + failedUploads.Count + " fails. Details: " 
                            + string.Join(", ", failedUploads.Select(x => x.Key.ToString() + " x" + x.Value.FailedUploads)));

            // Step 2 marks the end of the timestamp uploads. Targets are handled separately next,
            // because they are not part of the timestamp pass.
            await SetProgress(2, 56);

            #region Additional checks
            // Target have data that we want to upload, if we upload the records, and the records are older, the FF db records are lost
            // if we are to check server external ID that doesn't exist, we will upload all targets every time
            // for now this is the only safe option in order to avoid data loss
            // This will also remove aby ammo records w/ count for targets that weren't updated in the last 24 hours
            await UploadTargets();
            // Targets go up here, before members, and once more among the later uploads near the
            // end of the run.
            await SetProgress(3, 56);

            // The external IDs are tracked by client DB ID. First we need to determine which records did we upload
            // and which already exist on the server. We will upload them first before and then fetch.
            // Existing records will be uploaded with timestamp anyway...
            // External ids is the newest/last big upload to avoid race conditions/mismatching records
            await UploadMembers(true);
            await SetProgress(4, 56);
            #endregion Additional checks

            #region Downloads and Saves
            // Members are saved first from the snapshot taken at the start. The Load and Save
            // calls after it follow the dependency order noted inline, so tables that others refer
            // to, such as caliber types before ammunition, are written before the tables that use
            // them.
            await SaveMembers(remoteMemberRecords);
            await SetProgress(5);
            // Load first that is needed for targets, ammunition, users...
            LoadCaliberTypes(remoteCaliberTypesRecords); // ammo depends on this one
            await SetProgress(6);
            LoadCalibers(remoteCaliberRecords); // usertags depends on that one
            await SetProgress(7);
            LoadAmmoCategories(remoteAmmoCategoriesRecords); // ammo depends on this one
            await SetProgress(8);
            await SaveBasicAmmunition(remoteBasicAmmunitionRecords);
            await SetProgress(9);
            // SaveTargets receives the season list and runs after caliber types, calibers,
            // ammunition categories and basic ammunition have been written locally.
            await SaveTargets(remoteSeasonRecords);
            await SetProgress(10);
            await SaveAttendance(remoteAttendanceRecords);
            await SetProgress(11);
            await LoadSalesDataHistory(remoteSalesDataHistoryRecords);
            await SetProgress(12);
            await LoadAttendanceHistory(remoteAttendanceHistoryRecords);
            await SetProgress(13);
            LoadAttendanceStatusType(remoteAttendanceStatusTypeRecords);
            await SetProgress(14);
            await SaveMemberCategories(remoteMemberCategoriesRecords);
            await SetProgress(15);
            LoadUserRoles(remoteUserRoles);
            await SetProgress(16);
            await SaveWeaponCategories(remoteWeaponCategories);
            await SetProgress(17);
            LoadWeaponTypes(remoteWeaponTypes);
            await SetProgress(18);
            await LoadUserTagTypes(remoteUserTagTypes);
            await SetProgress(19);
            // User tag types are loaded before user tags, and calibers were loaded earlier because
            // user tags depend on them, per the inline note.
            await LoadUserTags(remoteUserTags);
            await SetProgress(20);
            LoadWeaponHandoutHistoryTypes(remoteWeaponsHandoutHistory);
            await SetProgress(21);
            await LoadWeapons(remoteWeapons);
            await SetProgress(22);
            LoadCanteenItems(remoteCanteenItems);
            await SetProgress(23);
            await LoadSytarexTypes(remoteSytarexTypes);
            await SetProgress(24);
            await LoadIntroduceeRegister(remoteIntroduceeRegister);
            await SetProgress(25);
            await LoadSytarexCards(remoteSytarexCards);
            await SetProgress(26);
            LoadSytarexResults(remoteSytarexResults);
            await SetProgress(27);
            await LoadSettings(remoteSettings);
            await SetProgress(28);
            await LoadSettings2(remoteSettings2);
            await SetProgress(29);
            await LoadUserSettings(remoteUserSettingsList);
            await SetProgress(30);
            await LoadLessSettingsSytarexResultsChangedDates(lessSettingsSytarexResultsChangedDates);

            // Records that require a record that is not synced by timestamp yet
            await SavePayloadEP(await GetPayload());
            await SetProgress(31);
            // GetAmmunition is a separate call from GetBasicAmmunition, whose result fed
            // SaveBasicAmmunition earlier. SaveAmmunition therefore runs once basic ammunition,
            // calibers and categories already exist locally.
            await SaveAmmunition(await GetAmmunition());
            await SetProgress(32);
            await SaveWalletTransactions(await GetWalletTransactions());
            await SetProgress(33);
            #endregion Downloads and Saves

            #region Ids
            // Read ids of remote records that user had access to last time that we donwloaded records
            List<DeltaIdsResponse> deltaIdsResponses = await ReadDeltaIdsResponse();
            // The season reconciliation and the deletion pass below both run only when the server
            // returned at least one table entry. With an empty response the run goes straight to
            // relinking.
            await SetProgress(34);
            // if we received anything in the response...
            if (deltaIdsResponses.Count > 0)
            {
                // Seasons are special - after FF is set in db, we don't receive timestamp update
                foreach(Target remoteSeasonRecord in remoteSeasonRecords)
                {
                    // Finds the Targets_Episode entry and, inside it, the id whose ClientId equals
                    // this season's ExternalId. Because of the null-conditional, a response
                    // without a Targets_Episode entry simply yields null and the season is
                    // skipped.
                    Target? data = deltaIdsResponses.FirstOrDefault(x => x.TableName == "Targets_Episode")
                        ?.Ids.FirstOrDefault(x => x.ClientId == remoteSeasonRecord.ExternalId);
                    if(data != null)
                    {
                        // Reads targets for the same ExternalId, and the season is re-saved only
                        // when the first one returned has the Id the server listed. For example,
                        // ExternalId 12 listed with Id 40 matches a first result with Id 40. A
                        // different Id or an empty result leaves the entry untouched.
                        List<Target> existingSeasonClient = await GetTargetsEP(remoteSeasonRecord.ExternalId);
                        if(existingSeasonClient.Count > 0 && existingSeasonClient.First().Id == data.Id)
                        {
                            await SaveTargetEP(remoteSeasonRecord);
                            // Removing the matched id before DeleteByTimestamp runs keeps that
                            // season out of the deletion pass; in the example, ClientId 12 is no
                            // longer passed on for Targets_Episode. First cannot fail here,
                            // because data was found inside that same entry.
                            deltaIdsResponses.First(x => x.TableName == "Targets_Episode").Ids.Remove(data);
                        }
                    }
                }
                await SetProgress(35, 43);

                // Records that were removed by remote user and still exist on the local DB...
                await DeleteByTimestamp(deltaIdsResponses);
                await SetProgress(36, 43);
            }
            #endregion Ids

            #region Link client external ids with server ids for client
            // update FKs on client side to remote db ids - so it will match with Database data
            if (await CheckHasAccess("Attendance"))
            {
                // Each relink block reads the current local rows and hands them to the matching
                // Update...FKs helper, but only when the user has the named access. The rows are
                // read after the downloads and the deletion pass above, so the helpers work on the
                // merged local data.
                List<Attendance> attendances = await DbContext.GetAttendance();
                await UpdateAttendanceFKs(attendances);
            }
            
            await SetProgress(37, 43);
            if (await CheckHasAccess("AttendanceHistory"))
            {
                List<AttendanceHistory> attendancesHistories = await DbContext.GetAttendanceHistory(null);
                await UpdateAttendanceHistoryFKs(attendancesHistories);
            }
            
            await SetProgress(38, 43);
            if (await CheckHasAccess("MemberCategories"))
            {
                List<MemberCategories> memberCategories = await DbContext.GetMemberCategories();
                await UpdateMemberCategoriesFKs(memberCategories);
            }
            
            await SetProgress(39, 43);
            // User settings are relinked when the user has Settings or StockData access. The
            // StockData check is awaited only when Settings access is false.
            if (await CheckHasAccess("Settings") || await CheckHasAccess("StockData"))
            {
                List<UserSettings> userSettings = await DbContext.GetUserSettings();
                await UpdateUserSettingsFKs(userSettings);
            }
            
            await SetProgress(40, 48);
            if (await CheckHasAccess("Weapons"))
            {
                List<Weapons> weapons = await DbContext.GetWeapons(null);
                await UpdateWeaponsFKs(weapons);
            }
            await SetProgress(41, 48);
            // SytarexTransactions access covers both SYTAREX results and SYTAREX card transactions, so it is
            // checked once for each.
            if (await CheckHasAccess("SytarexTransactions"))
            {
                List<SytarexResults> sytarexResults = await DbContext.GetSytarexResults();
                await UpdateSytarexResultsFKs(sytarexResults);
            }

            await SetProgress(42, 48);
            if (await CheckHasAccess("SytarexTransactions"))
            {
                List<SytarexCards> sytarexCards = await DbContext.GetSytarexCardTransactions();
                await UpdateSytarexCardTransactionsFKs(sytarexCards);
            }

            // Member category links are relinked under the MemberCategories access check.
            if (await CheckHasAccess("MemberCategories"))
            {
                // Member categories are read again here instead of reusing the earlier list, so
                // this pass works on rows read after UpdateMemberCategoriesFKs has run. Step 43 is
                // reported only when this access check passes.
                await SetProgress(43, 48);
                List<MemberCategories> memberCategories = await DbContext.GetMemberCategories();
                await UpdateLinkMemberCategoryFKs(memberCategories);
            }

            if (await CheckHasAccess("IntrIntrodRegister"))
            {
                await SetProgress(44, 48);
                List<IntroduceeRegister> introduceesRegisters = await DbContext.GetIntroduceeRegisters(null);
                await UpdateIntroductionRegisterFKs(introduceesRegisters);
            }

            if (await CheckHasAccess("Members"))
            {
                // for the last records, link external ids to real server ids if it is not yet synceder
                await SetProgress(45, 48);
                // Under Members access, user roles are relinked before members. Without that
                // access, both steps 45 and 46 are skipped.
                List<UserRoles> userRoles = await DbContext.GetUserRoles();
                await UpdateUserRolesFKs(userRoles);
    
                await SetProgress(46, 48);
                List<Member> members = await DbContext.GetMembers(null, true);
                await UpdateMemberFKs(members);
            }

            await SetProgress(47, 48);
            #endregion Link client external ids with server ids for client

            #region Upload records that were added later
            // New records on the client with external ids (not in method because of above checks reasons)
            // as some records are linked together, we can't reverse upload sequence!
            await UploadMembers();
            await UploadTargets();
            await UploadAttendance();
            await UploadAttendanceHistory();
            await UploadAttendanceStatusType();
            await UploadAmmoCategories();
            await UploadCalibers();
            await UploadCaliberTypes();
            await UploadAmmunition();
            await UploadWalletTransactionHistory();
            await UploadSalesDataHistory();
            await UploadMemberCategories();
            await UploadUserRoles();
            await UploadWeaponCategories();
            await UploadWeaponTypes();
            await UploadUserTagTypes();
            await UploadUserTags();
            await UploadWeaponsHandoutHistory();
            await UploadWeapons();
            await UploadCanteenItems();
            await UploadIntroduceeRegister();
            await UploadSytarexTypes();
            await UploadSytarexCards();
            await UploadSytarexResults();
            await UploadSetting();
            await UploadUserSettings();
            
            // Payload: save payload (upload on relogin)
            await DbContext.SavePayload(new Payload(appSettings));
            #endregion Upload records that were added later

            #region Dates
            // Mark dates and times of when this last sync took place
            Preferences.Default.Set("DeltaDownloadDateTime", DateTime.Now.ToString());
            // These preference writes happen only after every step above succeeded, so an
            // exception earlier leaves both stored dates at their previous values. The stored text
            // is DateTime.Now.ToString() in the current culture's format. Each DateTime.Now here
            // is read separately, so the logged time can differ slightly from the stored one.
            Debug.WriteLine("SyncTime is now: " + DateTime.Now);
            LogAction($"Reset DeltaDownloadDateTime to {DateTime.Now}");

            // DownloadDateTime gets the same kind of value as DeltaDownloadDateTime, so both read
            // as this run's completion time.
            Preferences.Default.Set("DownloadDateTime", DateTime.Now.ToString());
            Debug.WriteLine("SyncTime is now: " + DateTime.Now);
            LogAction($"Reset DownloadDateTime to {DateTime.Now}");
            #endregion Dates
            
            // Skipped when DeltaSync(false) is called. Every data step above runs the same either
            // way; only step 48 and the view switch depend on this flag.
            if(validateRecords)
            {
                await SetProgress(48);
                // The current view type is logged first. CurrentViewModelType is then set to
                // StockManagementViewModel's full name, falling back to an empty string if
                // FullName were null, and ReEvaluateView is called so the views are evaluated
                // again with that type.
                var viewModelType = MainPageViewModel.CurrentViewModelType;
                LogAction($"Reset DownloadDateTime to {DateTime.Now}. Set stock to repopulate from {viewModelType} (remote sync)");
                MainPageViewModel.CurrentViewModelType = typeof(StockManagementViewModel).FullName ?? "";
                viewModelType = MainPageViewModel.CurrentViewModelType;
                LogAction($"DeltaSync: Set stock to repopulate from {viewModelType} (remote sync)");
                Helpers.ReRenderViews.ReEvaluateView();
            }
            
            await SetProgress(49);
            
        }
        catch (Exception ex)
        {
            // The busy flag is cleared first so later calls are not rejected. The error is then
            // written to file, shown to the user and logged, and false is returned without
            // reaching step 50. Anything already uploaded or saved before the failure stays as it
            // is.
            deltaSyncIsRunning = false;
            ErrorFileHandler.WriteErrorFile("Database error ",ex);
            ShowAlerts.ShowErrorAlert(ex.Message, "Sync Error");
            LogAction("Delta sync failed: ", ex);
            return false;
        }

        // Step 50, with the extra true argument, is reported only on success and outside the try.
        // The busy flag is cleared right after it.
        await SetProgress(50, 50, true);

        deltaSyncIsRunning = false;
        return true;
    }

    /// <summary>
    /// Walks a fixed list of server table names. For each entry that has ids and that the user may
    /// access, it passes the entry's ClientId values to ProcessDeletedByTimestamp with the matching
    /// local table, clears that entry's ids and waits 100 ms before the next table. Episode and
    /// Targets_Episode both map to DatabaseAccess.target. Any exception is logged and rethrown, so
    /// DeltaSync's catch reports it and returns false.
    /// </summary>
    private async Task DeleteByTimestamp(List<DeltaIdsResponse> deltaIdsResponses)
    {
        try
        {
            // The id count is tested first, so CheckHasAccess is awaited only for tables that
            // actually have ids. A missing entry gives null, and null > 0 is false in C#, so that
            // table is skipped. If the response holds two entries with the same TableName, only
            // the first is checked and processed.
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "Members")?.Ids.LongCount() > 0 
                && await CheckHasAccess("Members"))
            {
                // Only the ClientId of each listed id is passed on. For example, ids {ClientId 5,
                // Id 80} and {ClientId 9, Id 81} become the list 5, 9.
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "Members").Ids.Select(x => x.ClientId).ToList(),
                    DatabaseAccess.members);
                // Clearing mutates the caller's response, so each table's ids are handed to
                // ProcessDeletedByTimestamp at most once per call, even though DeltaSync keeps the
                // same list object.
                deltaIdsResponses.First(x => x.TableName == "Members").Ids.Clear();
                // The 100 ms pause is taken only after a table was actually processed; skipped
                // tables add no delay.
                await Task.Delay(100);
            }

            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "Attendance")?.Ids.LongCount() > 0
                && await CheckHasAccess("Attendance"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "Attendance").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.attendance);
                deltaIdsResponses.First(x => x.TableName == "Attendance").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "Ammunition")?.Ids.LongCount() > 0
                && await CheckHasAccess("Ammunition"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "Ammunition").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.ammunition);
                deltaIdsResponses.First(x => x.TableName == "Ammunition").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "Canteen")?.Ids.LongCount() > 0
                && await CheckHasAccess("Canteen"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "Canteen").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.canteenItems);
                deltaIdsResponses.First(x => x.TableName == "Canteen").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "SalesData")?.Ids.LongCount() > 0
                && await CheckHasAccess("SalesData"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "SalesData").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.salesData);
                deltaIdsResponses.First(x => x.TableName == "SalesData").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "StockData")?.Ids.LongCount() > 0
                && await CheckHasAccess("StockData"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "StockData").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.stockData);
                deltaIdsResponses.First(x => x.TableName == "StockData").Ids.Clear();
                await Task.Delay(100);
            }

            // The server name WalletTransactions maps to the local walletTransactionHistory table,
            // and access is checked under that same server name.
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "WalletTransactions")?.Ids.LongCount() > 0
                && await CheckHasAccess("WalletTransactions"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "WalletTransactions").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.walletTransactionHistory);
                deltaIdsResponses.First(x => x.TableName == "WalletTransactions").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "AttendanceHistory")?.Ids.LongCount() > 0
                && await CheckHasAccess("AttendanceHistory"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "AttendanceHistory").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.attendanceHistory);
                deltaIdsResponses.First(x => x.TableName == "AttendanceHistory").Ids.Clear();
                await Task.Delay(100);
            }
            
            // Server name ALteCat maps to attendanceStatusType, and the access check uses the same
            // name.
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "ALteCat")?.Ids.LongCount() > 0
                && await CheckHasAccess("ALteCat"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "ALteCat").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.attendanceStatusType);
                deltaIdsResponses.First(x => x.TableName == "ALteCat").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "Episode")?.Ids.LongCount() > 0
                && await CheckHasAccess("Episode"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "Episode").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.target);
                deltaIdsResponses.First(x => x.TableName == "Episode").Ids.Clear();
                await Task.Delay(100);
            }
            
            // Targets_Episode arrives here without the ids that DeltaSync removed during season
            // reconciliation, so only unmatched seasons reach the target table through this block.
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "Targets_Episode")?.Ids.LongCount() > 0
                && await CheckHasAccess("Targets_Episode"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "Targets_Episode").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.target);
                deltaIdsResponses.First(x => x.TableName == "Targets_Episode").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "Calibers")?.Ids.LongCount() > 0
                && await CheckHasAccess("Calibers"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "Calibers").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.calibers);
                deltaIdsResponses.First(x => x.TableName == "Calibers").Ids.Clear();
                await Task.Delay(100);
            }
            
            // CalTyp maps to caliberTypes, with access checked under CalTyp.
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "CalTyp")?.Ids.LongCount() > 0
                && await CheckHasAccess("CalTyp"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "CalTyp").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.caliberTypes);
                deltaIdsResponses.First(x => x.TableName == "CalTyp").Ids.Clear();
                await Task.Delay(100);
            }
            
            // The three SYTAREX blocks check access under SYTAREXCards, SYTAREXTyp and SYTAREXRes,
            // while relinking in DeltaSync checks SytarexTransactions for both results and cards.
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "SYTAREXCards")?.Ids.LongCount() > 0
                && await CheckHasAccess("SYTAREXCards"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "SYTAREXCards").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.sytarexCards);
                deltaIdsResponses.First(x => x.TableName == "SYTAREXCards").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "SYTAREXTyp")?.Ids.LongCount() > 0
                && await CheckHasAccess("SYTAREXTyp"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "SYTAREXTyp").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.sytarexTypes);
                deltaIdsResponses.First(x => x.TableName == "SYTAREXTyp").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "SYTAREXRes")?.Ids.LongCount() > 0
                && await CheckHasAccess("SYTAREXRes"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "SYTAREXRes").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.sytarexResults);
                deltaIdsResponses.First(x => x.TableName == "SYTAREXRes").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "Settings")?.Ids.LongCount() > 0
                && await CheckHasAccess("Settings"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "Settings").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.settings);
                deltaIdsResponses.First(x => x.TableName == "Settings").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "IntrIntrodRegister")?.Ids.LongCount() > 0
                && await CheckHasAccess("IntrIntrodRegister"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "IntrIntrodRegister").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.introduceeRegister);
                deltaIdsResponses.First(x => x.TableName == "IntrIntrodRegister").Ids.Clear();
                await Task.Delay(100);
            }
            
            // MedCat maps to memberCategories. Relinking in DeltaSync guards the same table with
            // MemberCategories access instead.
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "MedCat")?.Ids.LongCount() > 0
                && await CheckHasAccess("MedCat"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "MedCat").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.memberCategories);
                deltaIdsResponses.First(x => x.TableName == "MedCat").Ids.Clear();
                await Task.Delay(100);
            }

            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "UserRoles")?.Ids.LongCount() > 0
                && await CheckHasAccess("UserRoles"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "UserRoles").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.userRoles);
                deltaIdsResponses.First(x => x.TableName == "UserRoles").Ids.Clear();
                await Task.Delay(100);
            }

            // WepKat maps to weaponCategory and WepTyp to weaponTypes, each checked under its own
            // server name.
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "WepKat")?.Ids.LongCount() > 0
                && await CheckHasAccess("WepKat"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "WepKat").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.weaponCategory);
                deltaIdsResponses.First(x => x.TableName == "WepKat").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "WepTyp")?.Ids.LongCount() > 0
                && await CheckHasAccess("WepTyp"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "WepTyp").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.weaponTypes);
                deltaIdsResponses.First(x => x.TableName == "WepTyp").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "UserTagTypes")?.Ids.LongCount() > 0
                && await CheckHasAccess("UserTagTypes"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "UserTagTypes").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.userTagTypes);
                deltaIdsResponses.First(x => x.TableName == "UserTagTypes").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "UserTags")?.Ids.LongCount() > 0
                && await CheckHasAccess("UserTags"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "UserTags").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.userTags);
                deltaIdsResponses.First(x => x.TableName == "UserTags").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "WepHandoutHistory")?.Ids.LongCount() > 0
                && await CheckHasAccess("WepHandoutHistory"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "WepHandoutHistory").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.weaponHandoutHistory);
                deltaIdsResponses.First(x => x.TableName == "WepHandoutHistory").Ids.Clear();
                await Task.Delay(100);
            }
            
            if (deltaIdsResponses.FirstOrDefault(x => x.TableName == "Weapons")?.Ids.LongCount() > 0
                && await CheckHasAccess("Weapons"))
            {
                await ProcessDeletedByTimestamp(
                    deltaIdsResponses.First(x => x.TableName == "Weapons").Ids
                        .Select(x => x.ClientId).ToList(),
                    DatabaseAccess.weapons);
                deltaIdsResponses.First(x => x.TableName == "Weapons").Ids.Clear();
                await Task.Delay(100);
            }
        }
        catch (Exception ex)
        {
            // The bare throw keeps the original stack trace, and DeltaSync's catch then clears the
            // busy flag and returns false. Tables processed before the failure keep their
            // deletions and their cleared id lists.
            ErrorLogger.LogError(ex);
            throw;
        }
        
    }
};
