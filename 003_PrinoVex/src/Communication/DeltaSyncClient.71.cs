/*
 * Runs one pass of a table-by-table pull from the server into the local database, driven by a
 * chain of sync states. ProcessRequest walks a fixed series of blocks. Each block runs only when
 * its own Check...SyncStatus call returns true and asks the server for a list of changed records.
 * For most tables it then asks App.Engine.Database whether each record should be fetched in full
 * and saved. A block whose server list comes back empty calls TransitionToIdleState with the next
 * state, so the chain advances from members through to user settings and then to the payment
 * processor token step. The incoming message is read only at the end, where a payment processor
 * settings response triggers a token request and a move to FullSync.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Models.Collections;
using PrinoVex.Database.Models;
using PrinoVex.Tools;
using System.Collections.Generic;
using PrinoVex.Database.Repositories;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.Communication
{
    /// <summary>
    /// This file handles the DeltaSync client operations.
    /// </summary>
    class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// This asynchronous method processes a request and handles synchronization for various data collections such as Member, Attendance, Caliber, ammunition, sales data, attendance status types, member categories, targets, user roles, weapon categories, weapon types, user tag types, user tags, weapons, canteen items, weapon handout history, introducee registrations, SYTAREX types, SYTAREX cards, SYTAREX results, settings, and user settings. It checks the synchronization status of each data collection, retrieves any new or updated records from the server, compares them with the local records, and saves any differences to the local database. If there are no changes in a particular collection, it transitions the client back to an idle state.
        /// </summary>
        /// <param name="message">The message containing the request to be processed.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        protected override async Task ProcessRequest(Message message)
        {
            // IsBusy is cleared before the first await, so it already reads false while every
            // block below is still running.
            this.IsBusy  = false;
            // Most blocks below share one shape: a status check gates the block, a list of ids
            // with change times comes from the server, flagged records are fetched in full and
            // saved, and an empty list hands over to the next sync state. The member block opens
            // the chain and passes on to attendance.
            if (await CheckMemberSyncStatus())
            {
                // The list carries only ids and change times, and full member data is fetched per
                // id further down. A list of 50 entries where 2 are flagged costs 2 extra
                // GetMemberDto calls and 2 saves.
                List<MemberChangedDateResponse> serverResult = await GetMemberIdsAndDateTimeChanged();

                foreach (MemberChangedDateResponse item in serverResult)
                {
                    // This is the only block that screens its entries: a null entry or a null
                    // MemberId is skipped instead of being looked up, because the id here is
                    // nullable.
                    if (item?.MemberId is not null)
                    {
                        // GetValueOrDefault never falls back to its default here, since null ids
                        // were filtered out on the line above. The server's change time is passed
                        // so the database can compare it with the local copy.
                        IsNewerRecordResponse response = await App.Engine.Database.IsNewerMemberRecord(item.MemberId.GetValueOrDefault(), item.DateTimeChanged);

                        // A full fetch and save happen only when the flag is true; any other value
                        // leaves the local row untouched and moves to the next entry.
                        if (response.LocalRecordIsNewer is true)
                        {
                            // The int cast unwraps the nullable id for GetMemberDto, which is
                            // called once for each flagged record.
                            MemberDto receivedData = await GetMemberDto((int)item.MemberId);
                            await App.Engine.Database.SaveMember(receivedData);
                        }
                    }
                }

                // No transition is made when records came back, so the state only moves to
                // attendance after a round in which the server's member list is empty.
                if (serverResult is null || serverResult.Count == 0)
                {
                    await TransitionToIdleState(SyncState.SendDeltaSyncAttendance);
                }
            }
            // This block runs in the same call right after the member block, whether or not the
            // member block ran; only its own status check decides.
            if (await CheckAttendanceSyncStatus())
            {
                // Attendance entries arrive as Attendance objects, but only AttendanceId and
                // DateTimeChanged are used for the comparison below.
                List<Attendance> serverResult = await GetAttendanceIdsAndDateTimeChanged();

                foreach (Attendance item in serverResult)
                {
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerAttendanceRecord(item.AttendanceId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        // The whole list entry is handed to GetAttendance, unlike the member
                        // block, which passes only the id.
                        Attendance receivedData = await GetAttendance(item);
                        await App.Engine.Database.SaveAttendance(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // An empty attendance list moves the chain on to calibers.
                    await TransitionToIdleState(SyncState.SendDeltaSyncCaliber);
                }
            }
            if (await CheckCaliberSyncStatus())
            {
                // Calibers follow the attendance shape. Records are compared by CaliberId, fetched
                // with GetCaliber and stored with SaveCaliber.
                List<Database.Models.Caliber> serverResult = await GetCaliberIdsAndDateTimeChanged();

                foreach (Database.Models.Caliber item in serverResult)
                {
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerCaliberRecord(item.CaliberId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        Database.Models.Caliber receivedData = await GetCaliber(item);
                        await App.Engine.Database.SaveCaliber(receivedData);
                    }
                }

                  if (serverResult is null || serverResult.Count == 0)
                {
                    // An empty caliber list requests SendDeltaSyncCalibreTypes next.
                    await TransitionToIdleState(SyncState.SendDeltaSyncCalibreTypes);
                }
            }
            if (await CheckCaliberTypesSyncStatus())
            {
                List<Database.Models.CaliberTypes> serverResult = await GetCalibreTypesIdsAndDateTimeChanged();

                foreach (Database.Models.CaliberTypes item in serverResult)
                {
                    // Caliber types are keyed by CalibreId in this comparison.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerCalibreTypesRecord(item.CalibreId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        Database.Models.CaliberTypes receivedData = await GetCaliberTypes(item);
                        await App.Engine.Database.SaveCaliberTypes(receivedData);
                    }
                }

                   if (serverResult is null || serverResult.Count == 0)
                {
                    // Caliber types hand over to ammunition categories.
                    await TransitionToIdleState(SyncState.SendDeltaSyncAmmunitionCategories);
                }
            }
            if (await CheckAmmunitionCategoriesSyncStatus())
            {
                List<Database.Models.AmmunitionCategories> serverResult = await GetAmmunitionCategoriesIdsAndDateTimeChanged();

                foreach (Database.Models.AmmunitionCategories item in serverResult)
                {
                    // Ammunition categories compare on AmmunitionCategoryId, and each flagged
                    // entry costs one GetAmmunitionCategory call.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerAmmunitionCategoriesRecord(item.AmmunitionCategoryId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        Database.Models.AmmunitionCategories receivedData = await GetAmmunitionCategory(item);
                        await App.Engine.Database.SaveAmmunitionCategories(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // After ammunition categories, the chain points to ammunition itself.
                    await TransitionToIdleState(SyncState.SendDeltaSyncAmmunition);
                }
            }
            if (await CheckAmmunitionSyncStatus())
            {
                List<Database.Models.Ammunition> serverResult = await GetAmmunitionIdsAndDateTimeChanged();

                foreach (Database.Models.Ammunition item in serverResult)
                {
                    // Ammunition compares on AmmunitionId.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerAmmunitionRecord(item.AmmunitionId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        Database.Models.Ammunition receivedData = await GetAmmunition(item);
                        await App.Engine.Database.SaveAmmunition(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // Ammunition hands over to the wallet transaction state, not straight to sales
                    // data.
                    await TransitionToIdleState(SyncState.SendDeltaSyncWalletTransaction);
                }
            }
            if (await CheckWalletTransactionHistorySyncStatus())
            {
                // Wallet transaction history is compared by WalletTransactionHistoryId and stored
                // through SaveWalletTransactionHistoryAsync.
                List<WalletTransactionHistory> serverResult = await GetWalletTransactionHistoryIdsAndDateTimeChanged();



                foreach (WalletTransactionHistory item in serverResult)
                {
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerWalletTransactionHistoryRecord(item.WalletTransactionHistoryId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        WalletTransactionHistory receivedData = await GetWalletTransactionHistory(item);
                        await App.Engine.Database.SaveWalletTransactionHistoryAsync(receivedData);
                    }
                }

                if (serverResult is null || serverResult.Count == 0)
                {
                    // The wallet block passes on to sales data.
                    await TransitionToIdleState(SyncState.SendDeltaSyncSalesData);
                }
            }
            if (await CheckSalesDataSyncStatus())
            {
                // Sales data entries are SalesDataHistory rows keyed by SalesDataHistoryId.
                List<SalesDataHistory> serverResult = await GetSalesDataIdsAndDateTimeChanged();

                foreach (SalesDataHistory item in serverResult)
                {
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerSalesDataRecord(item.SalesDataHistoryId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        SalesDataHistory receivedData = await GetSalesData(item);
                        await App.Engine.Database.SaveSalesDataHistory(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // Sales data is followed by attendance history, which has its own state apart
                    // from the attendance block near the top of the chain.
                    await TransitionToIdleState(SyncState.SendDeltaSyncAttendanceHistory);
                }
            }
            if (await CheckAttendanceHistorySyncStatus())
            {
                List<AttendanceHistory> serverResult = await GetAttendanceHistoryIdsAndDateTimeChanged();

                foreach (AttendanceHistory item in serverResult)
                {
                    // Attendance history compares on AttendanceHistoryId and is fetched with
                    // GetAttendanceHistory.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerAttendanceHistoryRecord(item.AttendanceHistoryId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        AttendanceHistory receivedData = await GetAttendanceHistory(item);
                        await App.Engine.Database.SaveAttendanceHistory(receivedData);
                    }
                }

                  if (serverResult is null || serverResult.Count == 0)
                {
                    // Attendance history hands over to attendance status types.
                    await TransitionToIdleState(SyncState.SendDeltaSyncAttendanceStatusTypes);
                }
            }
            if (await CheckAttendanceStatusTypesSyncStatus())
            {
                List<AttendanceStatusType> serverResult = await GetAttendanceStatusTypesIdsAndDateTimeChanged();

                foreach (AttendanceStatusType item in serverResult)
                {
                    // Status types are keyed by AttendanceStatusId.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerAttendanceStatusTypesRecord(item.AttendanceStatusId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        AttendanceStatusType receivedData = await GetAttendanceStatusTypes(item);
                        await App.Engine.Database.SaveAttendanceStatusTypes(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // Status types pass on to member categories.
                    await TransitionToIdleState(SyncState.SendDeltaSyncMemberCategories);
                }
            }
            if (await CheckMemberCategoriesSyncStatus())
            {
                List<MemberCategories> serverResult = await GetMemberCategoriesIdsAndDateTimeChanged();

               foreach (MemberCategories item in serverResult)
                {
                    // Member categories compare on MemberCategoryId.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerMemberCategoryRecord(item.MemberCategoryId, item.DateTimeChanged);

                    // This block tests the flag with == true instead of is true. For a bool or
                    // bool? flag both forms give the same result, so only true leads to a fetch.
                    if (response.LocalRecordIsNewer == true)
                    {
                        MemberCategories receivedData = await GetMemberCategory(item);
                        await App.Engine.Database.SaveMemberCategory(receivedData);
                    }

                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // Member categories pass on to targets.
                    await TransitionToIdleState(SyncState.SendDeltaSyncTargets);
                }
            }
            if (await CheckTargetsSyncStatus())
            {
                List<Target> serverResult = await GetTargetIdsAndDateTimeChanged();

                foreach (Target item in serverResult)
                {
                    // Targets compare on TargetId and are fetched with GetTarget.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerTargetRecord(item.TargetId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        Target receivedData = await GetTarget(item);
                        await App.Engine.Database.SaveTarget(receivedData);
                    }
                }

                  if (serverResult is null || serverResult.Count == 0)
                {
                    // Targets hand over to user roles.
                    await TransitionToIdleState(SyncState.SendDeltaSyncUserRoles);
                }
            }
            if (await CheckUserRolesSyncStatus())
            {
                List<UserRoles> serverResult = await GetUserRolesIdsAndDateTimeChanged();

               foreach (UserRoles item in serverResult)
                {
                    // User roles compare on UserRoleId and are saved with SaveUserRoles.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerUserRoleRecord(item.UserRoleId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        UserRoles receivedData = await GetUserRole(item);
                        await App.Engine.Database.SaveUserRoles(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // User roles hand over to weapon categories.
                    await TransitionToIdleState(SyncState.SendDeltaSyncWeaponCategory);
                }
            }
            if (await CheckWeaponCategorySyncStatus())
            {
                List<WeaponCategory> serverResult = await GetWeaponCategoryIdsAndDateTimeChanged();

                foreach (WeaponCategory item in serverResult)
                {
                    // Weapon categories compare on WeaponCategoryId.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerWeaponCategoryRecord(item.WeaponCategoryId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        WeaponCategory receivedData = await GetWeaponCategory(item);
                        await App.Engine.Database.SaveWeaponCategory(receivedData);
                    }
                }

                if (serverResult is null || serverResult.Count == 0)
                {
                    // The weapon category block moves on to SendDeltaSyncWeaponTypes when its list is
                    // empty. The order of states is fixed by these arguments, not by the order of
                    // the blocks in this method.
                    await TransitionToIdleState(SyncState.SendDeltaSyncWeaponTypes);
                }
            }
            if (await CheckWeaponTypesSyncStatus())
            {
                List<WeaponTypes> serverResult = await GetWeaponTypesIdsAndDateTimeChanged();

                foreach (WeaponTypes item in serverResult)
                {
                    // Weapon types compare on WeaponTypeId.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerWeaponTypeRecord(item.WeaponTypeId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        WeaponTypes receivedData = await GetWeaponType(item);
                        await App.Engine.Database.SaveWeaponType(receivedData);
                    }
                }

                  if (serverResult is null || serverResult.Count == 0)
                {
                    // Weapon types pass on to user tag types.
                    await TransitionToIdleState(SyncState.SendDeltaSyncUserTagTypes);
                }
            }
            if (await CheckUserTagTypesSyncStatus())
            {
                List<UserTagTypes> serverResult = await GetUserTagTypesIdsAndDateTimeChanged();

                foreach (UserTagTypes item in serverResult)
                {
                    // User tag types compare on UserTagTypeId.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerUserTagTypeRecord(item.UserTagTypeId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        UserTagTypes receivedData = await GetUserTagType(item);
                        await App.Engine.Database.SaveUserTagTypes(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // User tag types pass on to user tags.
                    await TransitionToIdleState(SyncState.SendDeltaSyncUserTags);
                }
            }
            if (await CheckUserTagsSyncStatus())
            {
                List<UserTags> serverResult = await GetUserTagIdsAndDateTimeChanged();

                 foreach (UserTags item in serverResult)
                {
                    // User tags compare on UserTagId and are fetched with GetUserTag.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerUserTagRecord(item.UserTagId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        UserTags receivedData = await GetUserTag(item);
                        await App.Engine.Database.SaveUserTag(receivedData);
                    }
                }

                  if (serverResult is null || serverResult.Count == 0)
                {
                    // User tags hand over to weapons.
                    await TransitionToIdleState(SyncState.SendDeltaSyncWeapon);
                }
            }
            if (await CheckWeaponSyncStatus())
            {
                // Unlike the blocks above, weapon entries are not compared with the local copy or
                // fetched again. Each list entry is what gets stored.
                List<Weapons> serverResult = await GetWeaponIdsAndDateTimeChanged();

                foreach (Weapons item in serverResult)
                {
                    // Each entry goes to SaveWeapon with true as the second argument. For 4
                    // returned weapons this makes 4 save calls and no further server calls.
                    await App.Engine.Database.SaveWeapon(item, true);
                }

                    if (serverResult is null || serverResult.Count == 0)
                {
                    // Weapons pass on to canteen items.
                    await TransitionToIdleState(SyncState.SendDeltaSyncCanteenItems);
                }
            }
            if (await CheckCanteenItemsSyncStatus())
            {
                // Canteen items follow the compare, fetch and save shape, with GetCanteenItem
                // supplying the full record and SaveOrUpdateCanteenItem storing it.
                List<CanteenItems> serverResult = await GetCanteenItemsIdsAndDateTimeChanged();

                 foreach (CanteenItems item in serverResult)
                {
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerWeaponRecord((int)item.CanteenItemId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        CanteenItems receivedData = await GetCanteenItem(item);
                        await App.Engine.Database.SaveOrUpdateCanteenItem(receivedData);
                    }
                }

                if (serverResult is null || serverResult.Count == 0)
                {
                    // Canteen items hand over to weapon handout history.
                    await TransitionToIdleState(SyncState.SendDeltaSyncWeaponHandoutHistory);
                }
            }
            if (await CheckWeaponHandoutHistorySyncStatus())
            {
                // Handout history, like weapons, is saved entry by entry without a comparison or a
                // second fetch, so the list entries are the stored records.
                List<WeaponsHandoutHistory> serverResult = await GetWeaponHandoutHistoryIdsAndDateTimeChanged();

               foreach (WeaponsHandoutHistory item in serverResult)
               {
                    await App.Engine.Database.SaveWeaponHandoutHistory(item);
               }

                   if (serverResult is null || serverResult.Count == 0)
                {
                    // Handout history passes on to introducee registrations.
                    await TransitionToIdleState(SyncState.SendDeltaSyncIntroduceeRegister);
                }
            }
            if (await CheckIntroduceeRegisterSyncStatus())
            {
                List<IntroduceeRegister> serverResult = await GetIntroduceeRegisterIdsAndDateTimeChanged();

                foreach (IntroduceeRegister item in serverResult)
                {
                    // Introducee registrations are keyed by RelationId in the comparison.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerIntroduceeRegisterRecord(item.RelationId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        IntroduceeRegister receivedData = await GetIntroduceeRegister(item);
                        await App.Engine.Database.SaveIntroduceeRegister(receivedData);
                    }
                }

                if (serverResult is null || serverResult.Count == 0)
                {
                    // Introducee registrations hand over to SYTAREX types.
                    await TransitionToIdleState(SyncState.SendDeltaSyncSytarexTypes);
                }
            }
            if (await CheckSytarexTypesSyncStatus())
            {
                List<SytarexTypes> serverResult = await GetSytarexTypesIdsAndDateTimeChanged();

                 foreach (SytarexTypes item in serverResult)
                {
                    // SYTAREX types compare on SytarexTypeId.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerSytarexTypesRecord(item.SytarexTypeId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        SytarexTypes receivedData = await GetSytarexTypes(item);
                        await App.Engine.Database.SaveSytarexTypes(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // SYTAREX types pass on to SYTAREX cards.
                    await TransitionToIdleState(SyncState.SendDeltaSyncSytarexCards);
                }
            }
           
            if (await CheckSytarexCardsSyncStatus())
            {
                List<SytarexCards> serverResult = await GetSytarexCardsIdsAndDateTimeChanged();

               foreach (SytarexCards item in serverResult)
                {
                    // Cards compare on SytarexCardId and are fetched with GetSytarexCard.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerSytarexCardRecord(item.SytarexCardId, item.DateTimeChanged);

                    // As in the member category block, == true lets only a true flag through.
                    if (response.LocalRecordIsNewer == true)
                    {
                        SytarexCards receivedData = await GetSytarexCard(item);
                        await App.Engine.Database.SaveSytarexCard(receivedData);
                    }
                }

                   if (serverResult is null || serverResult.Count == 0)
                {
                    // SYTAREX cards pass on to SYTAREX results.
                    await TransitionToIdleState(SyncState.SendDeltaSyncSytarexResults);
                }
            }
            if (await CheckSytarexResultsSyncStatus())
            {
                List<SytarexResults> serverResult = await GetSytarexResultsIdsAndDateTimeChanged();

                foreach (SytarexResults item in serverResult)
                {
                    // Results compare on SytarexResultId.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerSytarexResultsRecord(item.SytarexResultId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        SytarexResults receivedData = await GetSytarexResult(item);
                        await App.Engine.Database.SaveSytarexResult(receivedData);
                    }
                }

                    if (serverResult is null || serverResult.Count == 0)
                {
                    // Results hand over to the app settings state, which the settings block below
                    // follows.
                    await TransitionToIdleState(SyncState.SendDeltaSyncAppSettings);
                }
            }
            if (await CheckSettingsSyncStatus())
            {
                // Settings compare on SettingId and are saved with SaveSetting.
                List<Setting> serverResult = await GetSettingsIdsAndDateTimeChanged();

                foreach (Setting item in serverResult)
                {
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerSettingsRecord(item.SettingId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        Setting receivedData = await GetSettings(item);
                        await App.Engine.Database.SaveSetting(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // Settings pass on to user settings.
                    await TransitionToIdleState(SyncState.SendDeltaSyncUserSettings);
                }
            }
            if (await CheckUserSettingsSyncStatus())
            {
                List<UserSettings> serverResult = await GetUserSettingsIdsAndDateTimeChanged();

                foreach (UserSettings item in serverResult)
                        {
                    // User settings compare on UserSettingsId.
                    IsNewerRecordResponse response = await App.Engine.Database.IsNewerUserSettingsRecord(item.UserSettingsId, item.DateTimeChanged);

                    if (response.LocalRecordIsNewer is true)
                    {
                        UserSettings receivedData = await GetUserSetting(item);
                        // User settings are stored through SaveOrUpdateUserSettingAsync, the
                        // counterpart of the Save calls in the other blocks.
                        await App.Engine.Database.SaveOrUpdateUserSettingAsync(receivedData);
                    }
                }

                 if (serverResult is null || serverResult.Count == 0)
                {
                    // User settings end the table chain. An empty list here moves on to getting a
                    // token from the payment processor, not to another table.
                    await TransitionToIdleState(SyncState.SendGetTokenFromPaymentProcessor);
                }
            }

            // This test runs after all the table blocks, whatever their outcome. It is the only
            // place the message argument is read.
            if (message.MessageId == "Response_GetSettingsFromPaymentProcessor")
            {
                // GetToken is awaited before the transition, so FullSync is requested only after
                // the token call finishes. An exception from GetToken would leave the transition
                // unmade.
                await App.Engine.IdentityServiceClient.GetToken();
                await TransitionToIdleState(SyncState.FullSync);
            }
        }
    }
}
