/*
 * Applies data returned or pushed by the sync server to the local SQLite store by switching on the
 * runtime type of the incoming object. Typed DataTransferContainer batches are merged with the
 * local rows changed since the batch's lastUpdateDate. Single entities are upserted by trying an
 * insert and, if that reports false, sending the same object to the matching update call. A
 * BaseResponse is routed by its Class and Method strings to code that deserializes its JSON Data
 * and saves each item in order. The database and member-event services are resolved once per call
 * and shared by every branch, and exceptions raised while dispatching are caught and written to
 * the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Database.Storage;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Derives from SyncClient and implements IClient; the method below turns a received server
    /// payload into local database writes or member events.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Process a response received from the server and store its data in the local database.
        /// </summary>
        public async Task processResponse(object response)
        {
            // Holds the local rows, as reported by the database layer, that changed after the
            // incoming batch's lastUpdateDate; each container branch passes them alongside the
            // server data so the update call can reconcile both sides.
            List<MemberChangedDateResponse> changedRecords = null;
            // Steers the insert-then-update fallback and holds the outcome of the most recent
            // write; its value is not returned, since the method completes without a result.
            bool result = false;
            // Both services come from the MAUI DependencyService, are resolved before the try
            // block, and are reused by every branch below.
            ISQLite _sQLite = DependencyService.Get<ISQLite>();
            MemberEvents memberEvents = DependencyService.Get<MemberEvents>();

            // Every write inside the try is awaited one at a time, so if one item throws, the
            // earlier items of the same batch stay written and the rest of the batch is skipped.
            try
            {
                // Cases are tested top to bottom against the object's runtime type and the first
                // match wins; an object that matches none falls to the default case and nothing is
                // written.
                switch (response)
                {
                    // Container branches share one pattern: read the local changes since the
                    // server's lastUpdateDate, then hand the server rows and those local changes
                    // together to the matching UpdateChangedRecords call, which performs the
                    // merge.
                    case DataTransferContainer<SytarexTypes> resultList:
                        changedRecords = await _sQLite.SytarexTypeGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.SytarexTypeUpdateChangedRecords(resultList.Data, changedRecords);
                        break;

                    // Cards and results batches below follow the same get-changed-then-merge order
                    // as the types batch above.
                    case DataTransferContainer<SytarexCards> resultList:
                        changedRecords = await _sQLite.SytarexCardGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.SytarexCardsUpdateChangedRecords(resultList.Data, changedRecords);
                        break;

                    case DataTransferContainer<SytarexResults> resultList:
                        changedRecords = await _sQLite.SytarexResultsGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.SytarexResultsUpdateChangedRecords(resultList.Data, changedRecords);
                        break;

                    // A lone MemberCategories object is upserted: when InsertMemberCategory
                    // reports false, the same object goes to UpdateMemberCategory. Setting, User
                    // and most list items further down use this same insert-then-update pattern.
                    case MemberCategories memberCategory:
                        result = await _sQLite.InsertMemberCategory(memberCategory);
                        if (!result)
                            result = await _sQLite.UpdateMemberCategory(memberCategory);
                        break;

                    // Unlike the other container branches, this one keeps the merge call's outcome
                    // in result; the merge goes through MemebrCategoryUpdateChangedRecords.
                    case DataTransferContainer<MemberCategories> resultList:
                        changedRecords = await _sQLite.MemberCategoryGetChangedRecords(resultList.lastUpdateDate);
                        result = await _sQLite.MemebrCategoryUpdateChangedRecords(resultList.Data, changedRecords);
                        break;

                    // A single Setting gets the same insert-then-update treatment as a single
                    // member category.
                    case Setting setting:
                        result = await _sQLite.InsertSettings(setting);
                        if (!result)
                            result = await _sQLite.UpdateSetting(setting);
                        break;

                    case DataTransferContainer<Setting> resultList:
                        changedRecords = await _sQLite.SettingGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.SettingUpdateChangedRecords(resultList.Data, changedRecords);
                        break;

                    // When the insert reports false, UpdateUser is called with false as its second
                    // argument.
                    case User user:
                        result = await _sQLite.InsertUser(user);
                        if (!result)
                            result = await _sQLite.UpdateUser(user, false);
                        break;

                    case DataTransferContainer<UserSettings> resultList:
                        changedRecords = await _sQLite.UserSettingGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.UserSettingUpdateChangedRecords(resultList.Data, changedRecords);
                        break;

                    // Targets, attendance and user-role batches each use their own get-changed and
                    // merge calls in the same order as the other containers.
                    case DataTransferContainer<Target> resultList:
                        changedRecords = await _sQLite.TargetGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.TargetUpdateChangedRecords(resultList.Data, changedRecords);
                        break;

                    case DataTransferContainer<Attendance> resultList:
                        changedRecords = await _sQLite.AttendanceGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.AttendanceUpdateChangedRecords(resultList.Data, changedRecords);
                        break;

                    case DataTransferContainer<UserRoles> resultList:
                        changedRecords = await _sQLite.UserRoleGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.UserRoleUpdateChangedRecords(resultList.Data, changedRecords);
                        break;
                    // Wallet transaction and sales history batches are merged the same way as the
                    // other containers.
                    case DataTransferContainer<WalletTransactionHistory> resultList:
                        changedRecords = await _sQLite.WalletTransactionHistoryGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.WalletTransactionHistoryUpdateChangedRecords(resultList.Data, changedRecords);
                        break;
                    case DataTransferContainer<SalesDataHistory> resultList:
                        changedRecords = await _sQLite.SalesDataHistoryGetChangedRecords(resultList.lastUpdateDate);
                        await _sQLite.SalesDataHistoryUpdateChangedRecords(resultList.Data, changedRecords);
                        break;
                    // A BaseResponse wraps a reply addressed by Class and Method name; both are
                    // matched as exact, case-sensitive strings, and a pair with no branch leaves
                    // the database untouched.
                    case BaseResponse baseResponse:
                        var subResponse = baseResponse.response;
                        switch (subResponse.Class)
                        {
                            case "Caliber":
                                switch (subResponse.Method)
                                {
                                    case "saveCalibres":
                                        // Data is a JSON string; Newtonsoft's DeserializeObject
                                        // returns null for a JSON null, which the next check
                                        // skips, while malformed JSON throws and is logged by the
                                        // catch.
                                        List<Caliber> calibres = JsonConvert.DeserializeObject<List<Caliber>>(subResponse.Data);
                                        if (calibres != null)
                                        {
                                            // Each caliber is upserted and awaited before the next
                                            // one, so items are written in list order.
                                            foreach (var calibre in calibres)
                                            {
                                                result = await _sQLite.InsertCalibre(calibre);
                                                if (!result)
                                                    result = await _sQLite.UpdateCalibre(calibre);
                                            }
                                        }
                                        break;
                                }
                                break;

                            // Handled exactly like the Caliber class above, but reached through a
                            // different class name and the singular method name saveCaliber.
                            case "DataTransmissionCaliber":
                                switch (subResponse.Method)
                                {
                                    case "saveCaliber":
                                        List<Caliber> calibres = JsonConvert.DeserializeObject<List<Caliber>>(subResponse.Data);
                                        if (calibres != null)
                                        {
                                            foreach (var calibre in calibres)
                                            {
                                                result = await _sQLite.InsertCalibre(calibre);
                                                if (!result)
                                                    result = await _sQLite.UpdateCalibre(calibre);
                                            }
                                        }
                                        break;
                                }
                                break;

                            // Member categories sent inside a BaseResponse are upserted item by
                            // item, matching the single MemberCategories case in the outer switch.
                            case "MemberCategories":
                                switch (subResponse.Method)
                                {
                                    case "saveMemberCategories":
                                        List<MemberCategories> memberCategories = JsonConvert.DeserializeObject<List<MemberCategories>>(subResponse.Data);
                                        if (memberCategories != null)
                                        {
                                            foreach (var memberCategory in memberCategories)
                                            {
                                                result = await _sQLite.InsertMemberCategory(memberCategory);
                                                if (!result)
                                                    result = await _sQLite.UpdateMemberCategory(memberCategory);
                                            }
                                        }
                                        break;
                                }
                                break;

                            // CaliberTypes, AmmunitionCategories and Ammunition below all use the
                            // per-item insert-then-update pattern with their own database calls.
                            case "CaliberTypes":
                                switch (subResponse.Method)
                                {
                                    case "saveCaliberTypes":
                                        List<CaliberTypes> caliberTypesList = JsonConvert.DeserializeObject<List<CaliberTypes>>(subResponse.Data);
                                        if (caliberTypesList != null)
                                        {
                                            foreach (var calibreTypes in caliberTypesList)
                                            {
                                                result = await _sQLite.InsertCaliberTypes(calibreTypes);
                                                if (!result)
                                                    result = await _sQLite.UpdateCaliberTypes(calibreTypes);
                                            }
                                        }
                                        break;
                                }
                                break;

                            case "AmmunitionCategories":
                                switch (subResponse.Method)
                                {
                                    case "saveAmmunitionCategories":
                                        List<AmmunitionCategories> ammunitionCategoriesList = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(subResponse.Data);
                                        if (ammunitionCategoriesList != null)
                                        {
                                            foreach (var ammunitionCategories in ammunitionCategoriesList)
                                            {
                                                result = await _sQLite.InsertAmmunitionCategories(ammunitionCategories);
                                                if (!result)
                                                    result = await _sQLite.UpdateAmmunitionCategories(
                                                        ammunitionCategories);
                                            }
                                        }

                                        break;
                                }

                                break;

                            case "Ammunition":
                                switch (subResponse.Method)
                                {
                                    case "saveAmmunition":
                                        List<Ammunition> ammunitions = JsonConvert.DeserializeObject<List<Ammunition>>(subResponse.Data);
                                        if (ammunitions != null)
                                        {
                                            foreach (var ammunition in ammunitions)
                                            {
                                                result = await _sQLite.InsertAmmunition(ammunition);
                                                if (!result)
                                                    result = await _sQLite.UpdateAmmunition(ammunition);
                                            }
                                        }

                                        break;
                                }

                                break;

                            // Each weapon category goes through a single SaveWeaponCategory call
                            // rather than an insert-then-update pair.
                            case "WeaponCategory":
                                switch (subResponse.Method)
                                {
                                    case "saveWeaponCategory":
                                        List<WeaponCategory> weaponCategories = JsonConvert.DeserializeObject<List<WeaponCategory>>(subResponse.Data);
                                        if (weaponCategories != null)
                                        {
                                            foreach (var weaponCategory in weaponCategories)
                                            {
                                                WeaponCategory row = await _sQLite.SaveWeaponCategory(weaponCategory);
                                            }
                                        }
                                        break;
                                }
                                break;

                            // The DataTransmission class carries weapon types under the method
                            // saveWeaponType.
                            case "DataTransmission":
                                switch (subResponse.Method)
                                {
                                    case "saveWeaponType":
                                        List<WeaponTypes> weaponTypes = JsonConvert.DeserializeObject<List<WeaponTypes>>(subResponse.Data);
                                        if (weaponTypes != null)
                                        {
                                            foreach (var weaponType in weaponTypes)
                                            {
                                                result = await _sQLite.InsertWeaponTypes(weaponType);
                                                if (!result)
                                                    result = await _sQLite.UpdateWeaponTypes(weaponType);
                                            }
                                        }
                                        break;
                                }
                                break;

                            case "Weapon":
                                switch (subResponse.Method)
                                {
                                    case "saveWeapon":
                                        // Under the Weapon class, saveWeapon payloads are read as
                                        // UserTags records and upserted through the user-tag
                                        // calls, while the Weapons class below reads the same
                                        // method name as Weapons records.
                                        List<UserTags> userTags = JsonConvert.DeserializeObject<List<UserTags>>(subResponse.Data);

                                        if (userTags != null)
                                        {
                                            foreach (var weapon in userTags)
                                            {
                                                result = await _sQLite.InsertUserTag(weapon);
                                                if (!result)
                                                    result = await _sQLite.UpdateUserTag(weapon);
                                            }
                                        }
                                        break;
                                }

                                break;

                            case "Weapons":
                                switch (subResponse.Method)
                                {
                                    // getWeapons is recognised but triggers no local write.
                                    case "getWeapons":
                                        break;

                                    case "saveWeapon":
                                        List<Weapons> weapons = JsonConvert.DeserializeObject<List<Weapons>>(subResponse.Data);
                                        if (weapons != null)
                                        {
                                            foreach (var weapon in weapons)
                                            {
                                                // The second argument is true only when the item's
                                                // isWeapons equals 0; for example, isWeapons 0
                                                // passes true and isWeapons 1 passes false.
                                                SaveWeaponResponse row =
                                                    await _sQLite.CreateWeapons(weapon, weapon.isWeapons == 0);
                                            }
                                        }

                                        break;

                                    case "saveWeaponHandoutHistory":
                                        List<WeaponsHandoutHistory> weaponsHandoutHistory =
                                            JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(subResponse.Data);
                                        if (weaponsHandoutHistory != null)
                                        {
                                            foreach (var weaponsHandoutHistoryItem in weaponsHandoutHistory)
                                            {
                                                // Handout history items go to
                                                // CreateWeaponHandoutHistory with the flag fixed to
                                                // true.
                                                SaveWeaponHandoutHistoryResponse handoutResponse =
                                                    await _sQLite.CreateWeaponHandoutHistory(weaponsHandoutHistoryItem, true);
                                            }
                                        }

                                        break;
                                    // Any other Weapons method is accepted and ignored.
                                    default:
                                        break;
                                }

                                break;

                            case "Introducee":
                                switch (subResponse.Method)
                                {
                                    case "sendIntroducee":
                                        // lastSyncTime is read from the envelope rather than from
                                        // Data, and it travels with the deserialized introducee to
                                        // the event raise.
                                        int lastSyncTime = subResponse.lastSyncTime;
                                        IntroduceeRegister introducee = JsonConvert.DeserializeObject<IntroduceeRegister>(subResponse.Data);
                                        // Nothing is written to the database on this path; the
                                        // introducee is handed on through
                                        // MemberEvents.SendIntroduceeResolved.
                                        memberEvents.SendIntroduceeResolved(introducee, lastSyncTime);
                                        break;
                                }

                                break;

                            case "Wallet":
                                switch (subResponse.Method)
                                {
                                    case "saveWalletTransaction":
                                        // If Data deserializes to null, the foreach throws and
                                        // control moves to the catch, which logs the
                                        // Wallet.saveWalletTransaction pair.
                                        List<WalletTransactionHistory> walletTransactionHistories = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(subResponse.Data);
                                        foreach (var walletTransactionHistory in walletTransactionHistories)
                                        {
                                            // Each transaction is stored first, with the flag set
                                            // to true only when its UpdatePending is 0.
                                            // WalletUpdate then runs for the same transaction, so
                                            // the two calls stay paired for each item.
                                            await _sQLite.InsertWalletTransactionHistory(walletTransactionHistory, walletTransactionHistory.UpdatePending == 0);
                                            await _sQLite.WalletUpdate(walletTransactionHistory);
                                        }
                                        break;
                                }

                                break;

                            case "Calender":
                                switch (subResponse.Method)
                                {
                                    // Each item in the list is a Target that is saved first and
                                    // may then produce a weapon table entry.
                                    case "saveToCalender":
                                        List<Target> targets = JsonConvert.DeserializeObject<List<Target>>(subResponse.Data);
                                        if (targets != null)
                                        {
                                            foreach (var target in targets)
                                            {
                                                // TargetGet looks up the local copy: a null result
                                                // sends the target to TargetInsert with false, and
                                                // otherwise it goes to TargetSaveFromServer. The
                                                // same targetResult also decides which weapon-table
                                                // call runs below.
                                                var targetResult = await _sQLite.TargetGet(target);
                                                if (targetResult == null)
                                                    result = await _sQLite.TargetInsert(target, false);
                                                else
                                                    result = await _sQLite.TargetSaveFromServer(target);


                                                // result1 holds the weapon-table call's outcome for
                                                // this iteration only.
                                                PlaceWeaponTableItem result1 = null;
                                                // Only targets that have a PId and whose Type equals
                                                // TYPE_RANGE_WITH_WEAPON get a weapon-table entry;
                                                // every other target ends after being saved.
                                                if (target.PId != null)
                                                {
                                                    switch (target.Type)
                                                    {
                                                        case (int)enumCalender.CalenderTypes.TYPE_RANGE_WITH_WEAPON:
                                                            // For a target not yet stored locally, the entry is
                                                            // created with a name built from UserId and PId; for
                                                            // example, UserId 7 and PId 42 give "7-w-42" and the
                                                            // title "Weapon for target 42".
                                                            if (targetResult == null)
                                                                result1 = await _sQLite.placeWeponsTables(0,
                                                                    target.UserId + "-w-" + target.PId,
                                                                    "Weapon for target " + target.PId, target.DateTime,
                                                                    target.UserId, target.UId, target.PId, target.Id, 0,
                                                                    false);
                                                            else
                                                            {
                                                                // For a target already stored,
                                                                // placeWeponsTablesFromSave is used and the name is
                                                                // built from UserId and UId instead, while the title
                                                                // still uses PId; for example, UserId 7, UId 9 and
                                                                // PId 42 give "7-w-9" and "Weapon for target 42".
                                                                result1 = await _sQLite.placeWeponsTablesFromSave(0,
                                                                    target.UserId + "-w-" + target.UId,
                                                                    "Weapon for target " + target.PId, target.DateTime,
                                                                    target.UserId, target.UId, target.PId, target.Id, 0,
                                                                    false);
                                                            }

                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                }

                                break;
                            // Setting lists use the same upsert as the single Setting case in the
                            // outer switch, one item at a time.
                            case "Setting":
                                switch (subResponse.Method)
                                {
                                    case "saveSettings":
                                        List<Setting> settings = JsonConvert.DeserializeObject<List<Setting>>(subResponse.Data);
                                        if (settings != null)
                                        {
                                            foreach (var setting in settings)
                                            {
                                                result = await _sQLite.InsertSettings(setting);
                                                if (!result)
                                                    result = await _sQLite.UpdateSetting(setting);
                                            }
                                        }
                                        break;
                                }
                                break;

                            case "Canteen":
                                switch (subResponse.Method)
                                {
                                    case "saveCanteenItems":
                                        List<CanteenItems> canteenItems = JsonConvert.DeserializeObject<List<CanteenItems>>(subResponse.Data);
                                        if (canteenItems != null)
                                        {
                                            foreach (var canteenItem in canteenItems)
                                            {
                                                // Like weapon categories, canteen items go through
                                                // one save call per item instead of an
                                                // insert-then-update pair.
                                                CanteenItems row = await _sQLite.SaveCanteenItems(canteenItem);
                                            }
                                        }
                                        break;
                                }
                                break;

                            // UserTags replies are accepted and ignored.
                            case "UserTags":
                                break;

                            // Attendance replies carry one of three kinds of list, selected by
                            // Method; each item is passed to its own create call in list order.
                            case "Attendance":
                                switch (subResponse.Method)
                                {
                                    case "saveAttendance":
                                        List<Attendance> attendances = JsonConvert.DeserializeObject<List<Attendance>>(subResponse.Data);
                                        if (attendances != null)
                                        {
                                            foreach (var attendance in attendances)
                                            {
                                                Attendance row =
                                                    await _sQLite.CreateAttendanceFromServer(attendance);
                                            }
                                        }

                                        break;

                                    // Status types are created one by one through CreateStatus.
                                    case "saveStatus":
                                        List<AttendanceStatusType> attendanceStatusTypes = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(subResponse.Data);
                                        if (attendanceStatusTypes != null)
                                        {
                                            foreach (var attendanceStatusType in attendanceStatusTypes)
                                            {
                                                AttendanceStatusType row =
                                                    await _sQLite.CreateStatus(attendanceStatusType);
                                            }
                                        }

                                        break;

                                    case "saveAttendanceHistory":
                                        List<AttendanceHistory> attendanceHistories = JsonConvert.DeserializeObject<List<AttendanceHistory>>(subResponse.Data);
                                        if (attendanceHistories != null)
                                        {
                                            foreach (var attendanceHistory in attendanceHistories)
                                            {
                                                // Attendance history items are created with the flag
                                                // fixed to true, as with the weapon handout history
                                                // above.
                                                AttendanceHistory row =
                                                    await _sQLite.CreateAttendanceHistory(attendanceHistory, true);
                                            }
                                        }

                                        break;

                                    default:
                                        break;
                                }

                                break;

                            // Unknown Class names end here and are dropped without logging.
                            default:
                                break;
                        }
                        break;

                    // Any other response object, including null, matches no type pattern and is
                    // ignored without an error.
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                // For a BaseResponse, the failing Class.Method pair is printed; for any other
                // response type both parts are null, so the printed line is just ".". The
                // exception message follows, and the exception is not rethrown.
                var failedResponse = (response as BaseResponse)?.response;
                Console.WriteLine(failedResponse?.Class + "." + failedResponse?.Method);
                Console.WriteLine(ex.Message);
            }

            // The task completes normally even after a logged failure, so callers cannot tell from
            // it which writes succeeded.
            return;
        }
    }
}
