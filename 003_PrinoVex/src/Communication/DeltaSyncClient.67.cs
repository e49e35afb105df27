/*
 * Turns incoming JSON sync replies into local database writes, and sends requests about increase
 * and decrease cards. HandleSerializedMessage reads an envelope of type ClientMessage and picks a
 * handler by comparing the envelope's Name to the nameof of a response class. It then deserializes
 * the envelope's Value string into that class and hands the result to Repository insert-or-update
 * methods. Paired Get... and StartChangedDate_... replies reach the same repository method, so a
 * full pull and a pull from a changed date are stored the same way. One reply instead carries a
 * plain number that is parsed into MonthOld.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using PrinoVex.Common.Exceptions;
using PrinoVex.Common.Helpers;
using PrinoVex.Common.Logging;
using PrinoVex.Database.Models;
using PrinoVex.Database.Repository;
using Interop.bpacSDK14E;
using ServerCommon.Communication.Models;
using ILogger = PrinoVex.Common.Logging.ILogger;

namespace PrinoVex.Communication;

/// <summary>
/// Derives from SyncClient and implements IClient. Repository and MonthOld are members rather than
/// locals, so the repository it writes to and the number it stores stay in place between messages.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Handles one message in two passes. The outer JSON must match ClientMessage, whose Value
    /// holds the inner reply as a JSON string, and that string is deserialized again into the type
    /// chosen by Name. For example, an envelope with Name "Response_GetTargets" and a Value holding
    /// a Values array of three targets leads to three awaited InsertOrUpdateTargetAsync calls.
    /// Exceptions from deserialization or from the repository are not caught here and reach the
    /// caller.
    /// </summary>
    private async Task HandleSerializedMessage(string json)
    {
        // A JSON literal null gives a null envelope, and the method then does nothing. Malformed
        // JSON makes JsonSerializer throw a JsonException, and a null json string throws an
        // ArgumentNullException.
        var response = JsonSerializer.Deserialize<ClientMessage>(json);
        // An envelope without a Name is dropped without error, since there is nothing to dispatch
        // on.
        if (response?.Name is not null)
        {
            // Matching uses nameof, so the text compared is the short class name. Renaming a
            // response class changes which Name it answers to, and the sending side has to use the
            // same text for the reply to be handled.
            switch (response.Name)
            {
                case nameof(Response_CheckIntroduceeBySytarexUid):
                    // Most cases pass response.Value to Deserialize without checking it first.
                    // JsonSerializer.Deserialize throws ArgumentNullException for a null string,
                    // so only the cases that test Value beforehand skip an envelope with no
                    // payload.
                    var introReceivedAfterThisDateResponse = JsonSerializer.Deserialize<Response_CheckIntroduceeBySytarexUid>(response.Value);
                    if (introReceivedAfterThisDateResponse is not null)
                    {
                        // Introducees goes to the repository as one list, so the whole batch is
                        // handled in a single awaited call rather than one call per item.
                        await Repository.InsertOrUpdateIntroduceesListAsync(introReceivedAfterThisDateResponse.Introducees);
                    }
                    break;
                case nameof(Response_GetChangedSytarexCards):
                    var lastChangedDateResponse = JsonSerializer.Deserialize<Response_GetChangedSytarexCards>(response.Value);
                    if (lastChangedDateResponse is not null)
                    {
                        // Changed Sytarex cards are stored as one batch taken from the reply's
                        // Values list.
                        await Repository.InsertOrUpdateSytarexCardsListAsync(lastChangedDateResponse.Values);
                    }
                    break;
                case nameof(Response_GetChangedSytarexResults):
                    var savedSytarexResultsResponse = JsonSerializer.Deserialize<Response_GetChangedSytarexResults>(response.Value);
                    if (savedSytarexResultsResponse is not null)
                    {
                        // Follows the same batch pattern as the card reply, passing the whole
                        // Values list of results in one call.
                        await Repository.InsertOrUpdateSytarexResultsListAsync(savedSytarexResultsResponse.Values);
                    }
                    break;
                case nameof(Response_GetChangedSytarexTypes):
                    var savedSytarexTypesResponse = JsonSerializer.Deserialize<Response_GetChangedSytarexTypes>(response.Value);
                    if (savedSytarexTypesResponse is not null)
                    {
                        // Sytarex types are also stored as one batch from Values.
                        await Repository.InsertOrUpdateSytarexTypesListAsync(savedSytarexTypesResponse.Values);
                    }
                    break;            
                case nameof(Response_GetChangedIntroducees):
                    var IntroduceesReceivedAfterThisDateResponse = JsonSerializer.Deserialize<Response_GetChangedIntroducees>(response.Value);
                    if (IntroduceesReceivedAfterThisDateResponse is not null)
                    {
                        // This reply and Response_CheckIntroduceeBySytarexUid both end in
                        // InsertOrUpdateIntroduceesListAsync, one reading Values and the other
                        // Introducees. Both reply shapes therefore update the same local
                        // introducee data.
                        await Repository.InsertOrUpdateIntroduceesListAsync(IntroduceesReceivedAfterThisDateResponse.Values);
                    }
                    break;
                case nameof(Response_GetIntroductionFormChangedBefore):
                    var IntroductionFormReceivedAfterThisDateResponse = JsonSerializer.Deserialize<Response_GetIntroductionFormChangedBefore>(response.Value);
                    break;
                case nameof(Response_GetIntroduceeRegistered):                                    
                    var introduceeRegisteredResponse =  JsonSerializer.Deserialize<Response_GetIntroduceeRegistered>(response.Value);
                    if (introduceeRegisteredResponse is not null)
                    {
                        // A registration is forwarded only when both the reply and its nested
                        // Value are present. A reply that deserializes without a Value causes no
                        // write.
                        if (introduceeRegisteredResponse.Value is not null)
                        {
                            await Repository.IntroduceeRegisteredAsync(introduceeRegisteredResponse.Value);                        }
                    }
                    break;
                case nameof(Response_CheckMemberChangedDate):
                    var memberReceivedAfterThisDateResponse =  JsonSerializer.Deserialize<Response_CheckMemberChangedDate>(response.Value);
                    if (memberReceivedAfterThisDateResponse is not null)
                    {
                        // The whole reply object is passed rather than one of its members. The
                        // call therefore needs an InsertOrUpdateMemberOnChangedDateAsync overload
                        // that accepts this reply type, alongside the single-header form used in
                        // the next case.
                        await Repository.InsertOrUpdateMemberOnChangedDateAsync(memberReceivedAfterThisDateResponse);
                      }
                    break;
                case nameof(Response_GetMemberChangedDates):
                    var membersNewerResponse = JsonSerializer.Deserialize<Response_GetMemberChangedDates>(response.Value);
                    if (membersNewerResponse is not null)
                    {
                        // Each member header is written by its own awaited call, in list order. If
                        // one header throws, the loop stops: earlier headers are already written
                        // and later ones are not.
                        foreach (var memberHeader in membersNewerResponse.Values)
                        {
                            await Repository.InsertOrUpdateMemberOnChangedDateAsync(memberHeader);
                        }
                    }
                    break;
                case nameof(Response_CheckAttendance):
                    var attendanceReceivedAfterThisDateResponse = JsonSerializer.Deserialize<Response_CheckAttendance>(response.Value);
                    if (attendanceReceivedAfterThisDateResponse is not null)
                    {
                        // Attendance is nested and checked separately, so a reply that
                        // deserializes but carries no attendance record writes nothing.
                        if (attendanceReceivedAfterThisDateResponse.Attendance is not null)
                        {
                            await Repository.InsertOrUpdateAttendanceAsync(attendanceReceivedAfterThisDateResponse.Attendance);
                        }
                    }
                    break;
                case nameof(Response_GetAttendanceStartingFrom):
                    var attendanceStartingFrom = JsonSerializer.Deserialize<Response_GetAttendanceStartingFrom>(response.Value);
                    if (attendanceStartingFrom is not null)
                    {
                        // Attendance records from the start point onward are written one at a
                        // time, through the same single-record method the check reply uses.
                        foreach (var attendance in attendanceStartingFrom.Values)
                        {
                            await Repository.InsertOrUpdateAttendanceAsync(attendance);
                        }
                    }
                    break;
                case nameof(Response_CheckCalibers):
                    var calibersResponse = JsonSerializer.Deserialize<Response_CheckCalibers>(response.Value);
                    if (calibersResponse is not null)
                    {
                        // CaliberList goes in as a whole here. Response_CheckCaliber below loops
                        // and passes one caliber at a time, so InsertOrUpdateCaliberAsync is
                        // called both with a list and with a single item.
                        await Repository.InsertOrUpdateCaliberAsync(calibersResponse.CaliberList);
                    }
                    break;
                case nameof(Response_GetCalibers):
                    var calibersValues = JsonSerializer.Deserialize<Response_GetCalibers>(response.Value);
                    if (calibersValues is not null)
                    {
                        // The full caliber pull uses the same list-taking form as the check reply,
                        // so both leave the same stored result for the same calibers.
                        await Repository.InsertOrUpdateCaliberAsync(calibersValues.Values);
                    }
                    break;
                case nameof(Response_CheckCaliber):
                    var CaliberListResponse = JsonSerializer.Deserialize<Response_CheckCaliber>(response.Value);
                    if (CaliberListResponse is not null)
                    {
                        // Each caliber in CaliberList is written by its own awaited call, so the
                        // writes happen in list order.
                        foreach (var caliber in CaliberListResponse.CaliberList)
                        {
                            await Repository.InsertOrUpdateCaliberAsync(caliber);
                        }
                    }
                    break;
                case nameof(Response_GetCaliberTypes):
                    var caliberTypesResponse = JsonSerializer.Deserialize<Response_GetCaliberTypes>(response.Value);
                    if (caliberTypesResponse is not null)
                    {
                        // The full caliber type pull passes its whole Values list in one call.
                        await Repository.InsertOrUpdateCaliberTypeAsync(caliberTypesResponse.Values);
                    }
                    break;
                case nameof(Response_StartChangedDate_GetCaliberTypes):
                    var caliberTypesStartChangedDResponse = JsonSerializer.Deserialize<Response_StartChangedDate_GetCaliberTypes>(response.Value);
                    if (caliberTypesStartChangedDResponse is not null)
                    {
                        // The start-changed-date caliber type reply uses the same list method as
                        // the full pull. The stored result therefore does not depend on which
                        // request produced the reply.
                        await Repository.InsertOrUpdateCaliberTypeAsync(caliberTypesStartChangedDResponse.Values);
                    }
                    break;
                case nameof(Response_GetAmmunitionCategories):
                    var ammunitionCategoriesResponse = JsonSerializer.Deserialize<Response_GetAmmunitionCategories>(response.Value);
                    if (ammunitionCategoriesResponse is not null)
                    {
                        // Ammunition categories are upserted one per await, in the order the reply
                        // lists them.
                        foreach (var ammunitionCategory in ammunitionCategoriesResponse.Values)
                        {
                            await Repository.InsertOrUpdateAmmunitionCategoryAsync(ammunitionCategory);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDateGetAmmunitionCategories):
                    var ammunitionCategoriesStartChangedDateResponse = JsonSerializer.Deserialize<Response_StartChangedDateGetAmmunitionCategories>(response.Value);
                    if (ammunitionCategoriesStartChangedDateResponse is not null)
                    {
                        // Matches the full category pull item for item, so a pull from a changed
                        // date updates the same rows.
                        foreach (var ammunitionCategory in ammunitionCategoriesStartChangedDateResponse.Values)
                        {
                            await Repository.InsertOrUpdateAmmunitionCategoryAsync(ammunitionCategory);
                        }
                    }
                    break;
                case nameof(Response_GetAmmunition):
                    var ammunitionResponse = JsonSerializer.Deserialize<Response_GetAmmunition>(response.Value);
                    if (ammunitionResponse is not null)
                    {
                        foreach (var ammunition in ammunitionResponse.Values)
                        {
                            // Each ammunition entry from the full pull is upserted by its own
                            // awaited call.
                            await Repository.InsertOrUpdateAmmunitionAsync(ammunition);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetAmmunition):
                    var ammunitionStartChangedDateResponse = JsonSerializer.Deserialize<Response_StartChangedDateGetAmmunition>(response.Value);
                    if (ammunitionStartChangedDateResponse is not null)
                    {
                        foreach (var ammunition in ammunitionStartChangedDateResponse.Values)
                        {
                            // Ammunition changed since the start date goes through the same
                            // per-item upsert as the full pull.
                            await Repository.InsertOrUpdateAmmunitionAsync(ammunition);
                        }
                    }
                    break;
                case nameof(Response_GetMemberWalletTransactions_StartDate):
                    var transactionsStartChangedDateResponse = JsonSerializer.Deserialize<Response_GetMemberWalletTransactions_StartDate>(response.Value);
                    if (transactionsStartChangedDateResponse is not null)
                    {
                        Repository.InsertTransactionWalletHistory(transactionsStartChangedDateResponse.Values);
                    }
                    break;
                case nameof(Response_GetAmmunitionSalesDataForMember_StartDate):
                    var ammunitionSalesDataStartChangedDateResponse = JsonSerializer.Deserialize<Response_GetAmmunitionSalesDataForMember_StartDate>(response.Value);
                    if (ammunitionSalesDataStartChangedDateResponse is not null)
                    {
                        // Sales history for a member from the start date is handed over as one
                        // list. Whether rows already present are replaced or added to is decided
                        // inside InsertAmmunitionSalesDataHistory.
                        await Repository.InsertAmmunitionSalesDataHistory(ammunitionSalesDataStartChangedDateResponse.Values);
                    }
                    break;
                case nameof(Response_GetAttendanceHistory):
                    var attendanceHistoryResponse = JsonSerializer.Deserialize<Response_GetAttendanceHistory>(response.Value);
                    if (attendanceHistoryResponse is not null)
                    {
                        foreach (var attendanceHistory in attendanceHistoryResponse.Values)
                        {
                            // Attendance history entries are upserted one per await, in list
                            // order.
                            await Repository.InsertOrUpdateAttendanceHistoryAsync(attendanceHistory);
                        }
                    }
                    break;
                case nameof(Response_GetAttendanceHistory_StartImportantDate):
                    var attendanceHistoryStartChangedDResponse = JsonSerializer.Deserialize<Response_GetAttendanceHistory_StartImportantDate>(response.Value);
                    if (attendanceHistoryStartChangedDResponse is not null)
                    {
                        foreach (var attendanceHistory in attendanceHistoryStartChangedDResponse.Values)
                        {
                            // The start-important-date variant writes through the same
                            // InsertOrUpdateAttendanceHistoryAsync, one record at a time.
                            await Repository.InsertOrUpdateAttendanceHistoryAsync(attendanceHistory);
                        }
                    }
                    break;
                case nameof(Response_GetAttendanceStatusTypes):
                    var attendanceStatusTypAttendanceStatusTypesResponse = JsonSerializer.Deserialize<Response_GetAttendanceStatusTypes>(response.Value);
                    if (attendanceStatusTypAttendanceStatusTypesResponse is not null)
                    {
                        foreach (var attendanceStatusType in attendanceStatusTypAttendanceStatusTypesResponse.Values)
                        {
                            // Attendance status types from the full pull are upserted one by one.
                            await Repository.InsertOrUpdateAttendanceStatusTypeAsync(attendanceStatusType);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetAttendanceStatusTypes):
                    var attendaceStatusTypeStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetAttendanceStatusTypes>(response.Value);
                    if (attendaceStatusTypeStart is not null)
                    {
                        foreach (var attendanceStatusType in attendaceStatusTypeStart.Values)
                        {
                            // Status types changed since the start date use the same per-item
                            // method as the full pull.
                            await Repository.InsertOrUpdateAttendanceStatusTypeAsync(attendanceStatusType);
                        }
                    }
                    break;
                case nameof(Response_GetMemberCategories):
                    var memberCategories = JsonSerializer.Deserialize<Response_GetMemberCategories>(response.Value);
                    if (memberCategories is not null)
                    {
                        foreach (var memberCategory in memberCategories.Values)
                        {
                            // Member categories are written one per await from Values.
                            await Repository.InsertOrUpdateMemberCategoryAsync(memberCategory);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetMemberCategories):
                    var memberCategoriesStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetMemberCategories>(response.Value);
                    if (memberCategoriesStart is not null)
                    {
                        foreach (var memberCategory in memberCategoriesStart.Values)
                        {
                            // The start-changed-date variant stores member categories the same way
                            // as the full pull.
                            await Repository.InsertOrUpdateMemberCategoryAsync(memberCategory);
                        }
                    }
                    break;
                case nameof(Response_CheckTarget):
                    var TargetByTargetNandChangedDate = JsonSerializer.Deserialize<Response_CheckTarget>(response.Value);
                    if (TargetByTargetNandChangedDate is not null)
                    {
                        // Check replies carry their results in Targets rather than Values. All
                        // three target replies end in InsertOrUpdateTargetAsync, one target per
                        // await.
                        foreach (var newTarget in TargetByTargetNandChangedDate.Targets)
                        {
                            await Repository.InsertOrUpdateTargetAsync(newTarget);
                        }
                    }
                    break;
                case nameof(Response_GetTargets):
                    var TargetsResponse = JsonSerializer.Deserialize<Response_GetTargets>(response.Value);
                    if (TargetsResponse is not null)
                    {
                        foreach (var newTarget in TargetsResponse.Values)
                        {
                            // The full target pull upserts each target from Values in turn.
                            await Repository.InsertOrUpdateTargetAsync(newTarget);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetTargets):
                    var TargetsStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetTargets>(response.Value);
                    if (TargetsStart is not null)
                    {
                        foreach (var newTarget in TargetsStart.Values)
                        {
                            await Repository.InsertOrUpdateTargetAsync(newTarget);
                        }
                    }
                    break;
                case nameof(Response_GetUserRoles):
                    var userRolesResponse = JsonSerializer.Deserialize<Response_GetUserRoles>(response.Value);
                    if (userRolesResponse is not null)
                    {
                        foreach (var newUserRole in userRolesResponse.Values)
                        {
                            // User roles are upserted one at a time, so a failure partway leaves
                            // the earlier roles stored.
                            await Repository.InsertOrUpdateUserRoleAsync(newUserRole);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetUserRoles):
                    var userRolesStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetUserRoles>(response.Value);
                    if (userRolesStart is not null)
                    {
                        foreach (var newUserRole in userRolesStart.Values)
                        {
                            // Roles changed since the start date go through the same method as the
                            // full pull.
                            await Repository.InsertOrUpdateUserRoleAsync(newUserRole);
                        }
                    }
                    break;
                case nameof(Response_GetWeaponCategories):
                    var weaponCategoriesResponse = JsonSerializer.Deserialize<Response_GetWeaponCategories>(response.Value);
                    if (weaponCategoriesResponse is not null)
                    {
                        foreach (var newWeaponCategory in weaponCategoriesResponse.Values)
                        {
                            // Weapon categories are written one per await from the full pull.
                            await Repository.InsertOrUpdateWeaponCategoryAsync(newWeaponCategory);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetWeaponCategories):
                    var weaponCategoriesStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetWeaponCategories>(response.Value);
                    if (weaponCategoriesStart is not null)
                    {
                        foreach (var newWeaponCategory in weaponCategoriesStart.Values)
                        {
                            // Weapon categories changed since the start date use the same per-item
                            // upsert.
                            await Repository.InsertOrUpdateWeaponCategoryAsync(newWeaponCategory);
                        }
                    }
                    break;
                case nameof(Response_GetWeaponTypes):
                    var weaponTypesResponse = JsonSerializer.Deserialize<Response_GetWeaponTypes>(response.Value);
                    if (weaponTypesResponse is not null)
                    {
                        foreach (var newWeaponType in weaponTypesResponse.Values)
                        {
                            // Weapon types are upserted one at a time in list order.
                            await Repository.InsertOrUpdateWeaponTypeAsync(newWeaponType);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetWeaponTypes):
                    var weaponTypesStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetWeaponTypes>(response.Value);
                    if (weaponTypesStart is not null)
                    {
                        foreach (var newWeaponType in weaponTypesStart.Values)
                        {
                            await Repository.InsertOrUpdateWeaponTypeAsync(newWeaponType);
                        }
                    }
                    break;
                case nameof(Response_GetUserTagTypes):
                    var userTagTypesResponse = JsonSerializer.Deserialize<Response_GetUserTagTypes>(response.Value);
                    if (userTagTypesResponse is not null)
                    {
                        foreach (var tagType in userTagTypesResponse.Values)
                        {
                            // User tag types are upserted one per await.
                            await Repository.InsertOrUpdateUserTagTypeAsync(tagType);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetUserTagTypes):
                    var userTagTypesStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetUserTagTypes>(response.Value);
                    if (userTagTypesStart is not null)
                    {
                        foreach (var tagType in userTagTypesStart.Values)
                        {
                            await Repository.InsertOrUpdateUserTagTypeAsync(tagType);
                        }
                    }
                    break;
                case nameof(Response_GetUserTags):
                    var userTagsResponse = JsonSerializer.Deserialize<Response_GetUserTags>(response.Value);
                    if (userTagsResponse is not null)
                    {
                        foreach (var tag in userTagsResponse.Values)
                        {
                            // User tags are written one per await through
                            // InsertOrUpdateUserTagAsync, the same method the start-changed-date
                            // variant uses.
                            await Repository.InsertOrUpdateUserTagAsync(tag);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetUserTags):
                    var userTagsStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetUserTags>(response.Value);
                    if (userTagsStart is not null)
                    {
                        foreach (var tag in userTagsStart.Values)
                        {
                            await Repository.InsertOrUpdateUserTagAsync(tag);
                        }
                    }
                    break;
                case nameof(Response_GetWeapons):
                    var weaponsResponse = JsonSerializer.Deserialize<Response_GetWeapons>(response.Value);
                    if (weaponsResponse is not null)
                    {
                        foreach (var weapon in weaponsResponse.Values)
                        {
                            // Weapons from the full pull are upserted one at a time.
                            await Repository.InsertOrUpdateWeaponAsync(weapon);
                        }
                    }
                    break;
                case nameof(Response_SaveWeapon):
                    // Unlike most cases, Value is tested before deserializing, so an envelope with
                    // no payload is skipped instead of throwing ArgumentNullException.
                    if (response.Value is not null)
                    {
                        var savedWeaponResponse = JsonSerializer.Deserialize<Response_SaveWeapon>(response.Value);
                        if (savedWeaponResponse is not null)
                        {

                            // The whole Response_SaveWeapon object is handed over, so
                            // InsertWeaponReceivedFromServer decides which of its fields become
                            // the stored weapon.
                            await Repository.InsertWeaponReceivedFromServer(savedWeaponResponse);


                        }
                    }

                    break;
                case nameof(Response_StartChangedDate_GetWeapons):
                    var weaponsStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetWeapons>(response.Value);
                    if (weaponsStart is not null)
                    {
                        foreach (var weapon in weaponsStart.Values)
                        {
                            // Weapons changed since the start date use the same per-item upsert as
                            // the full pull, so both pulls leave the same row for the same weapon.
                            await Repository.InsertOrUpdateWeaponAsync(weapon);
                        }
                    }
                    break;
                case nameof(Response_GetCanteenItems):
                    var canteenItemsResponse = JsonSerializer.Deserialize<Response_GetCanteenItems>(response.Value);
                    if (canteenItemsResponse is not null)
                    {
                        foreach (var item in canteenItemsResponse.Values)
                        {
                            // Canteen items are upserted one per await from the full pull.
                            await Repository.InsertOrUpdateCanteenItemAsync(item);
                        }
                    }
                    break;
                case nameof(Response_StartChangedDate_GetCanteenItems):
                    var canteenItemsStart = JsonSerializer.Deserialize<Response_StartChangedDate_GetCanteenItems>(response.Value);
                    if (canteenItemsStart is not null)
                    {
                        foreach (var item in canteenItemsStart.Values)
                        {
                            // Canteen items changed since the start date are stored the same way
                            // as the full pull.
                            await Repository.InsertOrUpdateCanteenItemAsync(item);
                        }
                    }
                    break;
                case nameof(Response_GetSalesDataHistories):
                    var orderHeadersResponse = JsonSerializer.Deserialize<Response_GetSalesDataHistories>(response.Value);
                    if (orderHeadersResponse is not null)
                    {                      
                        foreach (var historyItem in orderHeadersResponse.Values)
                        {
                            // Each sales history entry in Values is upserted by its own awaited
                            // call.
                            await Repository.InsertOrUpdateSalesHistoryAsync(historyItem);
                        }

                    }
                    break;
                case nameof(Response_GetWeaponHandoutHistory):
                    // Value is checked first here as well, so a missing payload means no handout
                    // rows are written.
                    if (response.Value is not null)
                    {
                        var savedWeaponResponse = JsonSerializer.Deserialize<Response_GetWeaponHandoutHistory>(response.Value);
                        if (savedWeaponResponse is not null)
                        {
                            foreach (var weaponHandoutHistory in savedWeaponResponse.Values)
                            {                        

                                // Handout history entries are inserted one per await, in the order
                                // the reply lists them.
                                await Repository.InsertWeaponHandoutHistoryFromServer(weaponHandoutHistory);


                            }
                        }
                    }
                    break;
                case nameof(Response_GetWeaponTagPairingHistory):
                    // A null Value is skipped before deserializing, as in the other guarded cases.
                    if (response.Value is not null)
                    {
                        var savedWeaponTagPairingHistoriesResponse = JsonSerializer.Deserialize<Response_GetWeaponTagPairingHistory>(response.Value);
                        if (savedWeaponTagPairingHistoriesResponse is not null)
                        {
                            // Pairing histories go to the repository as one list in a single
                            // awaited call.
                            await Repository.InsertOrUpdateWeaponTagPairingHistoriesAsync(savedWeaponTagPairingHistoriesResponse.Values);
                        }
                    }
                    break;
                case nameof(Response_GetOldestOrderMonthActive):
                    if (response.Value is not null)
                    {
                        // Value here is a plain number in text, not a JSON document. long.Parse
                        // allows surrounding whitespace and a leading sign, so " 12" sets MonthOld
                        // to 12. "12.5" or a quoted "\"12\"" throws FormatException, a value
                        // outside the Int64 range throws OverflowException, and in those cases
                        // MonthOld keeps its earlier value.
                        MonthOld = long.Parse(response.Value);
                    }
                    break;
                // A Name that this switch does not list ends here with no write and no error.
                default:
                    break;
            }
        }
    }

    public async Task InitiateDataPullAsync()
    {
        try
        {
        }
        finally
        {
        }
    }

    /// <summary>
    /// Check Increase Card with <paramref name="cardUidCode"/>
    /// </summary>
    public async Task<bool> CheckCardIsIncreaseAsync(string cardUidCode)
    {
        // Builds a Request_IsIncrease from the card uid and waits for SendRequestAsync to finish
        // before the method completes. Any exception from sending propagates to the caller.
        var response = await SendRequestAsync(new Request_IsIncrease(cardUidCode));
        return true;
         
    }

    /// <summary>
    /// Create an Increase Card with <paramref name="cardUidCode"/>
    /// </summary>
    public async Task<bool> CreateCardIsIncreaseAsync(string cardUidCode)
    {
        // Sends a Request_IsIncrease for the card uid and reads the reply string as
        // Response_IsIncrease. A malformed reply makes JsonSerializer throw a JsonException here.
        var response = await SendRequestAsync(new Request_IsIncrease(cardUidCode));
        var ifde =  JsonSerializer.Deserialize<Response_IsIncrease>(response);
        return true;

    }

    /// <summary>
    /// Check Decrease Card with <paramref name="cardUidCode"/>
    /// </summary>
    public async Task<bool> CheckCardIsDecreaseAsync(string cardUidCode)
    {
        // Sends a Request_IsDecrease carrying the card uid and awaits the reply string.
        var response = await SendRequestAsync(new Request_IsDecrease(cardUidCode));
        return true;
         
    }

    /// <summary>
    /// Create an Decrease Card 
    /// </summary>
    public async Task CreateCardIsDecreaseAsync(string cardUidCode)
    {
        // Sends a Request_IsDecrease for the card uid. Any exception from SendRequestAsync reaches
        // the caller.
        var response = await SendRequestAsync(new Request_IsDecrease(cardUidCode));
        return  ;
         
    }

}
