/*
 * Handles response messages for the delta sync client by switching on each response's key. A
 * keep-alive response can report the service as up. Each "Response_GetAll...ChangedDateAndId"
 * response carries a chunk of records for one table. That chunk is deserialized and passed to the
 * matching Get...IdsOnDevice lookup. If the lookup returns anything, those entries are serialized
 * and sent back under the paired "Request_Get...WithId" key through GetDataAsync as a differential
 * sync. Any key not listed here goes on to HandleDeltaSyncAsync, so this switch adds keys in front
 * of that handler rather than replacing it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Services;
using TcpClient = System.Net.Sockets.TcpClient;
using Timer = System.Timers.Timer;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// This runs first for a received object. It returns true for every key it recognises,
        /// whether or not a follow-up request was sent. For any other key it returns whatever
        /// HandleDeltaSyncAsync returns.
        /// </summary>
        protected override async Task<bool> HandleDataResponseAsync(DataHandlerObject receivedObject)
        {
            // The key must equal one of the literal case strings exactly, because a C# string
            // switch compares ordinally and is case-sensitive. Any other spelling falls through to
            // HandleDeltaSyncAsync.
            var key = receivedObject.DataTransferObject.SyncData.Key;
            // Every case ends in return true, so no case runs into the next or reaches the call
            // after the switch. A null key matches no case and is also passed to
            // HandleDeltaSyncAsync.
            switch (key)
            {
                // A keep-alive reply only updates status and sends no request.
                case "Response_KeepAlive":
                    // Status is raised as up only when this Wi-Fi flag is set. Otherwise the reply
                    // is consumed without effect, and nothing in this method ever reports the
                    // service as down.
                    if (InternetConnectivity.IsBrivevioWifiConnected)
                        InvokeServiceStatus(true);
                    // This is returned even when no status was raised, so a keep-alive never
                    // reaches HandleDeltaSyncAsync.
                    return true;
                // This case sets the pattern the table cases below repeat: read the chunk, ask the
                // device-side lookup which entries to request, and request them only if there are
                // any.
                case "Response_GetAllMembersChangedDateAndId":
                    // Members are the one case whose chunk is read as MemberChangedDateResponse
                    // instead of the table's own model type. The same type's ToJson then builds
                    // the outgoing payload, so the two must stay in step.
                    var ids = receivedObject.DataTransferObject.GetChunkData<List<MemberChangedDateResponse>>();
                    // Here the lookup gets true as a second argument, while several other tables
                    // call theirs with the list alone. Only the count and contents of the returned
                    // list matter to this method.
                    var requestedData = await GetMemberIdsOnDevice(ids, true);
                    // An empty list means nothing is requested. For example, if the chunk holds 40
                    // entries and the lookup returns 5, one request carrying those 5 is sent; if
                    // it returns 0, the case just returns true.
                    if (requestedData.Count > 0)
                    {
                        // GetDataAsync is awaited, so the case finishes only after its task
                        // completes. Its result is discarded, so the outcome of the follow-up
                        // never changes the true returned below.
                        _ = await GetDataAsync(new DataTransferObject(MemberChangedDateResponse.ToJson(requestedData),
                            "Request_GetMembersWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    // This is reached with or without a request having been sent.
                    return true;
                // Attendance uses the Attendance model for both reading the chunk and building the
                // request, and its lookup takes no flag.
                case "Response_GetAllAttendanceChangedDateAndId":
                    var attendanceIds = receivedObject.DataTransferObject.GetChunkData<List<Attendance>>();
                    var requestedAttendances = await GetAttendanceIdsOnDevice(attendanceIds);
                    if (requestedAttendances.Count > 0)
                    {
                        // The request key says Attendances (plural) while the response key says
                        // Attendance. These are separate protocol strings and must be changed
                        // together with the peer, not derived from each other.
                        _ = await GetDataAsync(new DataTransferObject(Attendance.ToJson(requestedAttendances),
                            "Request_GetAttendancesWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    // Returned even if the lookup found nothing to request.
                    return true;
                // Calibers follow the same steps, with the plural only in the request key.
                case "Response_GetAllCaliberChangedDateAndId":
                    var caliberIds = receivedObject.DataTransferObject.GetChunkData<List<Caliber>>();
                    var requestedCalibers = await GetCaliberIdsOnDevice(caliberIds);
                    if (requestedCalibers.Count > 0)
                    {
                        // Caliber.ToJson serializes exactly the entries the lookup returned,
                        // nothing more.
                        _ = await GetDataAsync(new DataTransferObject(Caliber.ToJson(requestedCalibers),
                            "Request_GetCalibersWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // Caliber types pass true to their lookup, as do members, ammunition categories,
                // ammunition, attendance status types, weapon types and user settings.
                case "Response_GetAllCaliberTypesChangedDateAndId":
                    var caliberTypeIds = receivedObject.DataTransferObject.GetChunkData<List<CaliberTypes>>();
                    var requestedCaliberTypes = await GetCaliberTypesIdsOnDevice(caliberTypeIds, true);
                    if (requestedCaliberTypes.Count > 0)
                    {
                        // The payload type and the chunk type are the same model here, so what is
                        // sent back has the same shape as what was read.
                        _ = await GetDataAsync(new DataTransferObject(CaliberTypes.ToJson(requestedCaliberTypes),
                            "Request_GetCaliberTypesWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // Ammunition categories use the same steps, with the flagged lookup.
                case "Response_GetAllAmmunitionCategoriesChangedDateAndId":
                    var ammoCatIds = receivedObject.DataTransferObject.GetChunkData<List<AmmunitionCategories>>();
                    var requestedAmmoCats = await GetAmmunitionCategoryIdsOnDevice(ammoCatIds, true);
                    if (requestedAmmoCats.Count > 0)
                    {
                        // This is sent only when at least one category came back from the lookup.
                        _ = await GetDataAsync(new DataTransferObject(AmmunitionCategories.ToJson(requestedAmmoCats),
                            "Request_GetAmmunitionCategoriesWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // Both keys for ammunition use the singular word Ammunition.
                case "Response_GetAllAmmunitionChangedDateAndId":
                    var ammoIds = receivedObject.DataTransferObject.GetChunkData<List<Ammunition>>();
                    var requestedAmmo = await GetAmmunitionIdsOnDevice(ammoIds, true);
                    if (requestedAmmo.Count > 0)
                    {
                        // The follow-up uses the same Differential sync type as every other table
                        // request in this method.
                        _ = await GetDataAsync(new DataTransferObject(Ammunition.ToJson(requestedAmmo),
                            "Request_GetAmmunitionWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // The wallet transaction history chunk is read as the full
                // WalletTransactionHistory model, and the lookup is called without the flag.
                case "Response_GetAllWalletTransactionHistoryChangedDateAndId":
                    var walletTransactionHistoryIds =
                        receivedObject.DataTransferObject.GetChunkData<List<WalletTransactionHistory>>();
                    var requestedWalletTransactionHistory =
                        await GetWalletTransactionHistoryIdsOnDevice(walletTransactionHistoryIds);
                    if (requestedWalletTransactionHistory.Count > 0)
                    {
                        // The request reuses the same _configLoader as all other requests built
                        // here.
                        _ = await GetDataAsync(
                            new DataTransferObject(
                                WalletTransactionHistory.ToJson(requestedWalletTransactionHistory),
                                "Request_GetWalletTransactionHistoryWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // Sales data history follows the same unflagged pattern.
                case "Response_GetAllSalesDataHistoryChangedDateAndId":
                    var salesDataHistoryIds =
                        receivedObject.DataTransferObject.GetChunkData<List<SalesDataHistory>>();
                    var requestedSalesDataHistory = await GetSalesDataHistoryIdsOnDevice(salesDataHistoryIds);
                    if (requestedSalesDataHistory.Count > 0)
                    {
                        // Only the entries returned by GetSalesDataHistoryIdsOnDevice are
                        // serialized into this request.
                        _ = await GetDataAsync(
                            new DataTransferObject(SalesDataHistory.ToJson(requestedSalesDataHistory),
                                "Request_GetSalesDataHistoryWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // Attendance history is handled separately from the attendance table, with its own
                // pair of keys.
                case "Response_GetAllAttendanceHistoryChangedDateAndId":
                    var attendanceHistoryIds =
                        receivedObject.DataTransferObject.GetChunkData<List<AttendanceHistory>>();
                    var requestedAttendanceHistory =
                        await GetAttendanceHistoryIdsOnDevice(attendanceHistoryIds);
                    if (requestedAttendanceHistory.Count > 0)
                    {
                        // The request key drops the GetAll prefix and the ChangedDateAndId suffix
                        // and adds WithId, which is the naming every table case here follows.
                        _ = await GetDataAsync(
                            new DataTransferObject(AttendanceHistory.ToJson(requestedAttendanceHistory),
                                "Request_GetAttendanceHistoryWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // Attendance status types pass true to their lookup.
                case "Response_GetAllAttendanceStatusTypesChangedDateAndId":
                    var attendanceStatusTypeIds =
                        receivedObject.DataTransferObject.GetChunkData<List<AttendanceStatusType>>();
                    var requestedAttendanceStatusTypes = await GetAttendanceStatusTypeIdsOnDevice(
                        attendanceStatusTypeIds,
                        true);
                    if (requestedAttendanceStatusTypes.Count > 0)
                    {
                        // This is sent only if the flagged lookup returned at least one status
                        // type.
                        _ = await GetDataAsync(
                            new DataTransferObject(
                                AttendanceStatusType.ToJson(requestedAttendanceStatusTypes),
                                "Request_GetAttendanceStatusTypesWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // Member categories use their own model for both the chunk and the payload.
                case "Response_GetAllMemberCategoriesChangedDateAndId":
                    var memberCategoriesIds =
                        receivedObject.DataTransferObject.GetChunkData<List<MemberCategories>>();
                    var requestedMemberCategories = await GetMemberCategoriesIdsOnDevice(memberCategoriesIds);
                    if (requestedMemberCategories.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(MemberCategories.ToJson(requestedMemberCategories),
                                "Request_GetMemberCategoriesWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // Targets use the plural form in both keys.
                case "Response_GetAllTargetsChangedDateAndId":
                    var targetIds =
                        receivedObject.DataTransferObject.GetChunkData<List<Target>>();
                    var requestedTargets = await GetTargetsIdsOnDevice(targetIds);
                    if (requestedTargets.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(Target.ToJson(requestedTargets),
                                "Request_GetTargetsWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // User roles follow the same steps with an unflagged lookup.
                case "Response_GetAllUserRolesChangedDateAndId":
                    var userRolesIds =
                        receivedObject.DataTransferObject.GetChunkData<List<UserRoles>>();
                    var requestedUserRoles = await GetUserRolesIdsOnDevice(userRolesIds);
                    if (requestedUserRoles.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(UserRoles.ToJson(requestedUserRoles),
                                "Request_GetUserRolesWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // Weapon categories use the plural in both keys while the model, WeaponCategory,
                // is singular.
                case "Response_GetAllWeaponCategoriesChangedDateAndId":
                    var weaponCategoriesIds =
                        receivedObject.DataTransferObject.GetChunkData<List<WeaponCategory>>();
                    var requestedWeaponCategories = await GetWeaponCategoryIdsOnDevice(weaponCategoriesIds);
                    if (requestedWeaponCategories.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(WeaponCategory.ToJson(requestedWeaponCategories),
                                "Request_GetWeaponCategoriesWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // Weapon types pass true to their lookup.
                case "Response_GetAllWeaponTypesChangedDateAndId":
                    var weaponTypesIds =
                        receivedObject.DataTransferObject.GetChunkData<List<WeaponTypes>>();
                    var requestedWeaponTypes = await GetWeaponTypeIdsOnDevice(weaponTypesIds, true);
                    if (requestedWeaponTypes.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(WeaponTypes.ToJson(requestedWeaponTypes),
                                "Request_GetWeaponTypesWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // User tag types and user tags are separate cases with separate keys and lookups.
                case "Response_GetAllUserTagTypesChangedDateAndId":
                    var userTagTypesIds =
                        receivedObject.DataTransferObject.GetChunkData<List<UserTagTypes>>();
                    var requestedUserTagTypes = await GetUserTagTypesIdsOnDevice(userTagTypesIds);
                    if (requestedUserTagTypes.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(UserTagTypes.ToJson(requestedUserTagTypes),
                                "Request_GetUserTagTypesWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // User tags are read and re-sent as the UserTags model.
                case "Response_GetAllUserTagsChangedDateAndId":
                    var userTagsIds =
                        receivedObject.DataTransferObject.GetChunkData<List<UserTags>>();
                    var requestedUserTags = await GetUserTagsIdsOnDevice(userTagsIds);
                    if (requestedUserTags.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(UserTags.ToJson(requestedUserTags),
                                "Request_GetUserTagsWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // Weapons use the unflagged lookup.
                case "Response_GetAllWeaponsChangedDateAndId":
                    var weaponsIds =
                        receivedObject.DataTransferObject.GetChunkData<List<Weapons>>();
                    var requestedWeapons = await GetWeaponsIdsOnDevice(weaponsIds);
                    if (requestedWeapons.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(Weapons.ToJson(requestedWeapons),
                                "Request_GetWeaponsWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // The response key says CanteenItem while the request key says CanteenItems.
                // Renaming one string does not rename the other.
                case "Response_GetAllCanteenItemChangedDateAndId":
                    var canteenIds =
                        receivedObject.DataTransferObject.GetChunkData<List<CanteenItems>>();
                    var requestedCanteenItems = await GetCanteenItemsIdsOnDevice(canteenIds);
                    if (requestedCanteenItems.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(CanteenItems.ToJson(requestedCanteenItems),
                                "Request_GetCanteenItemsWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // The response and request keys here say WeaponHandout while the model is
                // WeaponsHandoutHistory.
                case "Response_GetAllWeaponHandoutHistoryChangedDateAndId":
                    var weaponHandoutHistoryIds =
                        receivedObject.DataTransferObject.GetChunkData<List<WeaponsHandoutHistory>>();
                    var requestedWeaponHandoutHistory =
                        await GetWeaponHandoutHistoryIdsOnDevice(weaponHandoutHistoryIds);
                    if (requestedWeaponHandoutHistory.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(WeaponsHandoutHistory.ToJson(requestedWeaponHandoutHistory),
                                "Request_GetWeaponHandoutHistoryWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // Entries for the introducee register come back from the lookup as model objects,
                // even though the variable name says Ids.
                case "Response_GetAllIntroduceeRegisterChangedDateAndId":
                    var introduceeRegisterIds =
                        receivedObject.DataTransferObject.GetChunkData<List<IntroduceeRegister>>();
                    var requestedIntroduceeRegisterIds =
                        await GetIntroduceeRegisterIdsOnDevice(introduceeRegisterIds);
                    if (requestedIntroduceeRegisterIds.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(
                                IntroduceeRegister.ToJson(requestedIntroduceeRegisterIds),
                                "Request_GetIntroduceeRegisterWithId", _configLoader),
                            SyncTypeEnum.Differential);
                    }

                    return true;
                // The three Sytarex cases use singular Type, Card and Result in both keys, while
                // their models are plural.
                case "Response_GetAllSytarexTypeChangedDateAndId":
                    var sytarexTypesIds =
                        receivedObject.DataTransferObject.GetChunkData<List<SytarexTypes>>();
                    var requestedSytarexTypes = await GetSytarexTypesIdsOnDevice(sytarexTypesIds);
                    if (requestedSytarexTypes.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(SytarexTypes.ToJson(requestedSytarexTypes),
                                "Request_GetSytarexTypeWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // Sytarex cards keep the singular Card in both the response and the request key.
                case "Response_GetAllSytarexCardChangedDateAndId":
                    var sytarexCardsIds =
                        receivedObject.DataTransferObject.GetChunkData<List<SytarexCards>>();
                    var requestedSytarexCards = await GetSytarexCardsIdsOnDevice(sytarexCardsIds);
                    if (requestedSytarexCards.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(SytarexCards.ToJson(requestedSytarexCards),
                                "Request_GetSytarexCardWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // Sytarex results likewise keep the singular Result in both keys.
                case "Response_GetAllSytarexResultChangedDateAndId":
                    var sytarexResultsIds =
                        receivedObject.DataTransferObject.GetChunkData<List<SytarexResults>>();
                    var requestedSytarexResults = await GetSytarexResultsIdsOnDevice(sytarexResultsIds);
                    if (requestedSytarexResults.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(SytarexResults.ToJson(requestedSytarexResults),
                                "Request_GetSytarexResultWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // Settings pair Response_GetAllSettingChangedDateAndId with
                // Request_GetSettingWithId, both singular.
                case "Response_GetAllSettingChangedDateAndId":
                    var settingsIds =
                        receivedObject.DataTransferObject.GetChunkData<List<Setting>>();
                    var requestedSettings = await GetSettingsIdsOnDevice(settingsIds);
                    if (requestedSettings.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(Setting.ToJson(requestedSettings),
                                "Request_GetSettingWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    return true;
                // User settings are the last table case and pass true to their lookup.
                case "Response_GetAllUserSettingChangedDateAndId":
                    var userSettingsIds =
                        receivedObject.DataTransferObject.GetChunkData<List<UserSettings>>();
                    var requestedUserSettings = await GetUserSettingIdsOnDevice(userSettingsIds, true);
                    if (requestedUserSettings.Count > 0)
                    {
                        _ = await GetDataAsync(
                            new DataTransferObject(UserSettings.ToJson(requestedUserSettings),
                                "Request_GetUserSettingWithId", _configLoader), SyncTypeEnum.Differential);
                    }

                    // Like every case above, this one returns true, so user setting responses
                    // never reach the delta handler.
                    return true;
            }

            // Only keys that matched no case get here, including a null key. HandleDeltaSyncAsync
            // decides both what happens and what this method returns.
            return await HandleDeltaSyncAsync(receivedObject);
        }
    }
}
