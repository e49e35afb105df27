/*
 * Decides, for each record type the delta sync handles, whether the CloudDB copy wins, and stores
 * the record locally under a reconciled key. IsNewerRecord tests the runtime type of the object it
 * gets, hands it to the matching per-type helper, copies the helper's PrimaryKey onto the record
 * and calls the matching Database save with false as the second argument. Each helper fetches a
 * list of change dates from App.Engine.CloudDB, passing the shared timeStemp field, and finds the
 * entry for the record. It compares that date with the _updatedDate from the matching CloudDB
 * GetLastModified call. On a tie or a later CloudDB date it searches the local Database rows to
 * choose the key to save under. Only the attendance helper catches its own exceptions; the others
 * let them reach IsNewerRecord, which logs a warning and returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Routes a record by its runtime type through the is tests below, in order, and the first test
    /// that matches wins. The result is true only when the chosen helper reports IsNewer as true.
    /// An object of any type not listed falls through to false with no helper call and no save. Any
    /// exception from a helper, a CloudDB or Database call, or a save is logged and becomes false.
    /// </summary>
    private async Task<bool> IsNewerRecord(object item)
    {
        try
        {
            // Every branch follows the same three awaited steps: ask the helper, write its
            // PrimaryKey onto the record, then save through Database with false. The save runs
            // before the result is returned, so the record is stored whichever way IsNewer came
            // out. When the helper found no CloudDB entry, the key written here is 0.
            if (item is Attendance attendance)
            {
                var response = await IsNewerAttendance(attendance);
                // The key must be written before the save, because the helper's response carries
                // the local key (or 0), and the save reads it from the record.
                attendance.PrimaryKey = response.PrimaryKey;
                var updatedAttendance = await Database.SaveAttendance(attendance, false);
                // The == true comparison gives false for any IsNewer value other than true.
                return response.IsNewer == true;
            }
            else if (item is Database.Models.Caliber caliber)
            {
                // The caliber helper matches on CaliberPrimaryKey rather than on the record's own
                // key, so the key written on the next line may differ from the incoming one.
                var response = await IsNewerCaliber(caliber);
                caliber.PrimaryKey = response.PrimaryKey;
                var updatedCaliber = await Database.SaveCaliber(caliber, false);
                return response.IsNewer == true;
            }
            else if (item is Database.Models.CaliberTypes caliberType)
            {
                var response = await IsNewerCaliberType(caliberType);
                caliberType.PrimaryKey = response.PrimaryKey;
                var updatedCaliberType = await Database.SaveCaliberType(caliberType, false);
                return response.IsNewer == true;
            }
            else if (item is Database.Models.AmmunitionCategories ammunitionCategory)
            {
                // The ammunition-category helper matches on Id in both lists.
                var response = await IsNewerUpdateCategory(ammunitionCategory);
                ammunitionCategory.PrimaryKey = response.PrimaryKey;
                var updatedAmmunitionCategory = await Database.SaveAmmunitionCategory(ammunitionCategory, false);
                return response.IsNewer == true;
            }
            else if (item is Ammunition ammunition)
            {
                // The ammunition helper matches on Id in both lists.
                var response = await IsNewerUpdateAmmunition(ammunition);
                ammunition.PrimaryKey = response.PrimaryKey;
                var updatedAmmunition = await Database.SaveAmmunition(ammunition, false);
                return response.IsNewer == true;
            }
            else if (item is WalletTransactionHistory walletTransactionHistory)
            {
                // The wallet helper scopes both of its queries to the record's member.
                var response = await IsNewerWalletTransactionHistoryRecord(walletTransactionHistory);
                walletTransactionHistory.PrimaryKey = response.PrimaryKey;
                var updatedWalletTransactionHistory = await Database.SaveWalletTransactionHistory(walletTransactionHistory, false);
                return response.IsNewer == true;
            }
            else if (item is SalesDataHistory salesDataHistory)
            {
                // The sales-history helper is scoped per member, like the wallet helper.
                var response = await IsNewerSalesDataHistoryRecord(salesDataHistory);
                salesDataHistory.PrimaryKey = response.PrimaryKey;
                var updatedSalesDataHistory = await Database.SaveSalesDataHistory(salesDataHistory, false);
                return response.IsNewer == true;
            }
            else if (item is AttendanceHistory attendanceHistory)
            {
                // The attendance-history helper is also scoped per member, but it matches on Id.
                var response = await IsNewerAttendanceHistory(attendanceHistory);
                attendanceHistory.PrimaryKey = response.PrimaryKey;
                var updatedAttendanceHistory = await Database.SaveAttendanceHistory(attendanceHistory, false);
                return response.IsNewer == true;
            }
            else if (item is AttendanceStatusType attendanceStatus)
            {
                // The attendance-status helper matches on Id in both lists.
                var response = await IsNewerSaveAttendanceStatus(attendanceStatus);
                attendanceStatus.PrimaryKey = response.PrimaryKey;
                var updatedAttendanceStatus = await Database.SaveAttendanceStatus(attendanceStatus, false);
                return response.IsNewer == true;
            }
            else if (item is Database.Models.MemberCategories memberCategory)
            {
                // The member-category helper matches on Id and reads the full local
                // member-category list.
                var response = await IsNewerForLocal(memberCategory);
                memberCategory.PrimaryKey = response.PrimaryKey;
                var updatedMemberCategory = await Database.SaveMemberCategory(memberCategory, false);
                return response.IsNewer == true;
            }
            else if (item is Target target)
            {
                // The target helper matches on Id in both lists.
                var response = await IsNewerTarget(target);
                target.PrimaryKey = response.PrimaryKey;
                var updatedTarget = await Database.SaveTarget(target, false);
                return response.IsNewer == true;
            }
            else if (item is UserRoles userRole)
            {
                // The user-role helper matches on Id in both lists.
                var response = await IsNewerUserRole(userRole);
                userRole.PrimaryKey = response.PrimaryKey;
                var updatedUserRole = await Database.SaveUserRole(userRole, false);
                return response.IsNewer == true;
            }
            else if (item is WeaponCategory weaponCategory)
            {
                // The weapon-category result is stored through SaveWeaponCategories.
                var response = await IsNewerWeaponCategory(weaponCategory);
                weaponCategory.PrimaryKey = response.PrimaryKey;
                var updatedWeaponCategory = await Database.SaveWeaponCategories(weaponCategory, false);
                return response.IsNewer == true;
            }
            else if (item is WeaponTypes weaponType)
            {
                // The weapon-type helper matches on Id in both lists.
                var response = await IsNewerWeaponType(weaponType);
                weaponType.PrimaryKey = response.PrimaryKey;
                var updatedWeaponType = await Database.SaveWeaponType(weaponType, false);
                return response.IsNewer == true;
            }
            else if (item is UserTagTypes tagType)
            {
                // The user-tag-type helper searches only the local rows of the record's member.
                var response = await IsNewerUserTagTypeForLocal(tagType);
                tagType.PrimaryKey = response.PrimaryKey;
                var updatedTagType = await Database.SaveUserTagType(tagType, false);
                return response.IsNewer == true;
            }
            else if (item is UserTags tag)
            {
                // The user-tag helper, like the tag-type helper, narrows only the local search to
                // the record's member.
                var response = await IsNewerUserTagForLocal(tag);
                tag.PrimaryKey = response.PrimaryKey;
                var updatedTag = await Database.SaveUserTag(tag, false);
                return response.IsNewer == true;
            }
            else if (item is Weapons weapon)
            {
                // The returned key is cast to int here and to int? in the handout-history branch,
                // while the other branches assign it as it comes. The save's result is held in a
                // SaveWeaponResponse variable.
                var response = await IsNewerUpdateWeapon(weapon);
                weapon.PrimaryKey = (int)response.PrimaryKey;
                SaveWeaponResponse responses = await Database.SaveWeapon(weapon, false);
                return response.IsNewer == true;
            }
            else if (item is CanteenItems canteenItem)
            {
                // The canteen helper matches on Id in both lists.
                var response = await IsNewerSaveCanteenItem(canteenItem);
                canteenItem.PrimaryKey = response.PrimaryKey;
                var updatedCanteenItem = await Database.SaveCanteenItem(canteenItem, false);
                return response.IsNewer == true;
            }
            else if (item is WeaponsHandoutHistory weaponHistory)
            {
                // The handout-history helper matches on the record's PrimaryKey, so the key either
                // stays or becomes 0.
                var response = await IsNewerUpdateWeaponHandoutHistory(weaponHistory);
                weaponHistory.PrimaryKey = (int?)response.PrimaryKey;
                var updatedWeaponHistory = await Database.SaveWeaponHandoutHistory(weaponHistory, false);
                return response.IsNewer == true;
            }
            else if (item is IntroduceeRegister introducee)
            {
                // The introducee helper matches on PrimaryKey in both lists.
                var response = await IsNewerForLocalIntroducee(introducee);
                introducee.PrimaryKey = response.PrimaryKey;
                var updatedIntroducee = await Database.SaveIntroduceeRegister(introducee, false);
                return response.IsNewer == true;
            }
            else if (item is SytarexTypes sytarexType)
            {
                // The three Sytarex branches and the two settings branches all use helpers that
                // match on PrimaryKey.
                var response = await IsNewerForLocalSytarexType(sytarexType);
                sytarexType.PrimaryKey = response.PrimaryKey;
                var updatedSytarexType = await Database.SaveSytarexType(sytarexType, false);
                return response.IsNewer == true;
            }
            else if (item is SytarexCards sytarexCard)
            {
                var response = await IsNewerForLocalSytarexCard(sytarexCard);
                sytarexCard.PrimaryKey = response.PrimaryKey;
                var updatedSytarexCard = await Database.SaveSytarexCard(sytarexCard, false);
                return response.IsNewer == true;
            }
            else if (item is SytarexResults sytarexResult)
            {
                var response = await IsNewerForLocalSytarexResult(sytarexResult);
                sytarexResult.PrimaryKey = response.PrimaryKey;
                var updatedSytarexResult = await Database.SaveSytarexResult(sytarexResult, false);
                return response.IsNewer == true;
            }
            else if (item is Setting setting)
            {
                // Global settings go through GetAllModifiedSettings and GetAllSettingsAsync.
                var response = await IsNewerForLocalSetting(setting);
                setting.PrimaryKey = response.PrimaryKey;
                var updatedSetting = await Database.SaveSetting(setting, false);
                return response.IsNewer == true;
            }
            else if(item is UserSettings userSetting)
            {
                // Per-user settings use the same pattern, through GetAllModifiedUserSettings and
                // GetAllUserSettingsAsync.
                var response = await IsNewerForLocalUserSetting(userSetting);
                userSetting.PrimaryKey = response.PrimaryKey;
                var updatedUserSetting = await Database.SaveUserSetting(userSetting, false);
                return response.IsNewer == true;
            }
            // Reached only when no is test matched; no helper runs and nothing is saved.
            return false;
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, not the record or its type. Exceptions from
            // every helper except the attendance one land here, as do failures in any save. In
            // those cases false is returned without a save.
            Logger.LogWarning($"[DeltaSync] IsNewerRecord failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Attendance is keyed by member and party together. The CloudDB entry must match both
    /// MemberPrimaryKey and PartyPrimaryKey, and the local row is found by a UniqueKey string built
    /// from the same two values.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerAttendance(Attendance item)
    {
        try
        {
            // The full list of changed attendances is fetched on every call; nothing is cached
            // between records. So syncing several attendances repeats this request once per
            // record.
            List<MemberChangedDateResponse> members = await App.Engine.CloudDB.GetAllModifiedAttendances(timeStemp);
            // Find the date of the current member in this party 
            var memberDate = members.Where(x => x.PrimaryKey == item.MemberPrimaryKey && x.PartyPrimaryKey == item.PartyPrimaryKey).FirstOrDefault();
            // A missing entry, or one without a date, means there is nothing to take. The helper
            // returns IsNewer false with key 0, and IsNewerRecord then saves the record with that
            // 0.
            if (memberDate == null || memberDate.UpdtedDate == null)
                return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

            // The ?? fallback never applies here, because the null case has already returned
            // above.
            DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
            var modifiedItem = await App.Engine.CloudDB.GetLastModifiedAttendance(item);

            // A null result from GetLastModifiedAttendance turns into DateTime.MinValue, so any
            // dated CloudDB entry then counts as newer.
            DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

            // Return true if the remote is newer
            if (remoteDate >= localDate)
            {
                // The whole local attendance list is read and searched in memory; FirstOrDefault
                // means the first row with a matching UniqueKey wins if there are several.
                var members2 = await App.Engine.Database.GetAttendancesAsync();
                // The key is the member key, a hyphen, then the party key. For example, member 12
                // in party 7 gives the string 12-7, which must equal the stored UniqueKey exactly.
                var found = members2.FirstOrDefault(a => a.UniqueKey == item.MemberPrimaryKey + "-" + item.PartyPrimaryKey);
                if (found != null)
                {
                    // The record takes the local row's key, so the save that follows in
                    // IsNewerRecord carries the existing row's key.
                    item.PrimaryKey = found.PrimaryKey;
                }
                else
                {
                    // 0 marks a record with no local row, so the save receives it without an
                    // existing local key.
                    item.PrimaryKey = 0;
                }
                return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
            }
            // When the CloudDB date is older, the key is whatever the record came in with, not 0
            // as in the early return.
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };

        }
        catch (Exception ex)
        {
            // The log text reads IsNewerAttendanceForLocal. Because the exception is caught here,
            // IsNewerRecord still goes on to save the attendance with its incoming key, whereas a
            // failure in any other helper skips the save.
            Logger.LogWarning($"[DeltaSync] IsNewerAttendanceForLocal failed for {item.PrimaryKey}: {ex.Message}");
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
        }
    }

    /// <summary>
    /// The match uses CaliberPrimaryKey on both sides; the incoming PrimaryKey plays no part in the
    /// lookup and is replaced by the local row's key or by 0.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerCaliber(Database.Models.Caliber item)
    {
        // There is no try block here, so a failed fetch propagates to IsNewerRecord, which logs it
        // and returns false before any save.
        List<MemberChangedDateResponse> caliber = await App.Engine.CloudDB.GetAllModifiedCalibers(timeStemp);
        var memberDate = caliber.Where(x => x.PrimaryKey == item.CaliberPrimaryKey).FirstOrDefault();
        // The early return sends key 0 even if the record arrived with a key.
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedCaliber(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var members2 = await App.Engine.Database.GetCalibersAsync();
            // Example: incoming CaliberPrimaryKey 5 with PrimaryKey 0, and a local row with
            // CaliberPrimaryKey 5 and PrimaryKey 31. The record leaves with PrimaryKey 31.
            var found = members2.FirstOrDefault(a => a.CaliberPrimaryKey == item.CaliberPrimaryKey);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Matched on Id in the CloudDB list and in the local list. The same Id-based steps are used by
    /// the ammunition-category, ammunition, attendance-status, member-category, target, user-role,
    /// weapon-category, weapon-type and canteen-item helpers.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerCaliberType(Database.Models.CaliberTypes item)
    {
        // Unlike the attendance helper, this method has no handler of its own; a failure in any
        // await here ends the whole IsNewerRecord call with false.
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedCaliberTypes(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        // The record itself is passed to GetLastModifiedCaliberType, so the second date depends on
        // what that call finds for it, not on the list above.
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedCaliberType(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetCaliberTypesAsync();
            // The local list is scanned in full; a duplicate Id resolves to the first row
            // returned.
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        // The false result keeps the incoming key, so the record is saved under the key it arrived
        // with.
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    private async Task<IsNewerRecordResponse> IsNewerUpdateCategory(Database.Models.AmmunitionCategories item)
    {
        // Fetched again for each ammunition category passed to IsNewerRecord.
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedAmmunitionCategories(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedAmmunitionCategory(item);

        // Example: GetLastModifiedAmmunitionCategory returns a row with _updatedDate null, so
        // localDate is MinValue and any dated CloudDB entry wins.
        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetAmmunitionCategoriesAsync();
            // An Id present in CloudDB but absent locally yields key 0 on the next lines.
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    private async Task<IsNewerRecordResponse> IsNewerUpdateAmmunition(Ammunition item)
    {
        // Ammunition follows the same Id matching as ammunition categories, against
        // GetAmmunitionsAsync.
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedAmmunitions(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedAmmunition(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetAmmunitionsAsync();
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Wallet transactions are scoped to one member. MemberPrimaryKey, or 0 when it is null,
    /// narrows both the CloudDB query and the local query, and the entry is matched on
    /// TransactionPrimaryKey.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerWalletTransactionHistoryRecord(WalletTransactionHistory item)
    {
        // A null member key is sent as 0, so such a record is compared against whatever the calls
        // return for member 0.
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedWalletTransactionHistories(timeStemp, item.MemberPrimaryKey ?? 0);
        var memberDate = items.Where(x => x.PrimaryKey == item.TransactionPrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedWalletTransactionHistory(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // Only this member's local transactions are searched. A row with the same
            // TransactionPrimaryKey under another member is not found, and the key becomes 0.
            var items2 = await App.Engine.Database.GetWalletTransactionHistoryForMemberAsync(item.MemberPrimaryKey ?? 0);
            var found = items2.FirstOrDefault(a => a.TransactionPrimaryKey == item.TransactionPrimaryKey);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Scoped per member like the wallet helper, with the match on SalesHistoryPrimaryKey.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerSalesDataHistoryRecord(SalesDataHistory item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedSalesDataHistories(timeStemp, item.MemberPrimaryKey ?? 0);
        var memberDate = items.Where(x => x.PrimaryKey == item.SalesHistoryPrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        // The cast cannot meet a null here, because a null UpdtedDate has already returned above;
        // the value equals the ?? form used in the other helpers.
        DateTime remoteDate = (DateTime)memberDate.UpdtedDate;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedSalesDataHistory(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // Local sales history is read per member, using the same 0 fallback as the CloudDB
            // query above.
            var items2 = await App.Engine.Database.GetSalesDataHistoryForMemberAsync(item.MemberPrimaryKey ?? 0);
            var found = items2.FirstOrDefault(a => a.SalesHistoryPrimaryKey == item.SalesHistoryPrimaryKey);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Member-scoped on both sides, with the match on Id instead of a dedicated history key.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerAttendanceHistory(AttendanceHistory item)
    {
        // The member key goes into the CloudDB query too, so an entry listed only under another
        // member is treated as missing and gives key 0.
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedAttendanceHistories(timeStemp, item.MemberPrimaryKey ?? 0);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedAttendanceHistory(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // The local search uses the same member scope, keeping both sides consistent for a
            // record with a null member key (both use 0).
            var items2 = await App.Engine.Database.GetAttendanceHistoryForMemberAsync(item.MemberPrimaryKey ?? 0);
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Attendance statuses are global: no member scope is applied on either side, and the match is
    /// on Id.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerSaveAttendanceStatus(AttendanceStatusType item)
    {

        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedAttendanceStatusType(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        // This compares against GetLastModifiedAttendanceStatus, while the local rows come from
        // GetAttendanceStatusesAsync; the two calls are separate reads.
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedAttendanceStatus(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetAttendanceStatusesAsync();
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Member categories are matched on Id against the full local list from
    /// GetMemberCategoriesAsync.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerForLocal(Database.Models.MemberCategories item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedMemberCategories(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        // The record is passed whole to GetLastModifiedMemberCategory; only the _updatedDate of
        // what it returns is used.
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedMemberCategory(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetMemberCategoriesAsync();
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Targets are matched on Id, with no member scope.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerTarget(Target item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedTargets(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        // A missing last-modified target makes the comparison MinValue, so the CloudDB copy wins.
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedTarget(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetTargetsAsync();
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// User roles are matched on Id against the full local role list.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerUserRole(UserRoles item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedUserRoles(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedUserRole(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // On a tie or a later CloudDB date the record's key is replaced; on an older date it
            // is left untouched.
            var items2 = await App.Engine.Database.GetUserRolesAsync();
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Weapon categories are matched on Id; IsNewerRecord saves the outcome through
    /// SaveWeaponCategories.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerWeaponCategory(WeaponCategory item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedWeaponCategories(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedWeaponCategory(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetWeaponCategoriesAsync();
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Weapon types are matched on Id against GetWeaponTypesAsync.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerWeaponType(WeaponTypes item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedWeaponTypes(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedWeaponType(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetWeaponTypesAsync();
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// The CloudDB fetch is not scoped by member here, but the local lookup is. Only rows returned
    /// for MemberPrimaryKey, or 0 when it is null, are searched.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerUserTagTypeForLocal(UserTagTypes item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedUserTagTypes(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedUserTagType(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // A local row with the same Id under another member is not in this list, so in that
            // case the key becomes 0.
            var items2 = await App.Engine.Database.GetUserTagTypesForMemberAsync(item.MemberPrimaryKey ?? 0);
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Same split as the tag-type helper: an unscoped CloudDB list, with the local search limited
    /// to the record's member.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerUserTagForLocal(UserTags item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedUserTags(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedUserTag(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // With a null MemberPrimaryKey, the search runs over member 0's tags.
            var items2 = await App.Engine.Database.GetUserTagsForMemberAsync(item.MemberPrimaryKey ?? 0);
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Matched on PrimaryKey itself in both lists, so the key can only stay as it was or drop to 0.
    /// Incoming 42 with a local row 42 stays 42; with no local row 42 it becomes 0.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerUpdateWeapon(Database.Models.Weapons item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedWeapons(timeStemp);
        // A weapon that has not yet been given a key is looked up under its default key value.
        var memberDate = items.Where(x => x.PrimaryKey == item.PrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedWeapon(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetWeaponsAsync();
            var found = items2.FirstOrDefault(a => a.PrimaryKey == item.PrimaryKey);
            // found?.PrimaryKey ?? 0 is the compact form of the found/else blocks used in the
            // other helpers.
            item.PrimaryKey = found?.PrimaryKey ?? 0;
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Canteen items are matched on Id; the local rows come from GetCanteenItemAsync.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerSaveCanteenItem(CanteenItems item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedCanteenItems(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.Id).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        // The comparison date comes from GetLastModifiedCanteenItems for this record.
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedCanteenItems(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetCanteenItemAsync();
            var found = items2.FirstOrDefault(a => a.Id == item.Id);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Handout history is matched on PrimaryKey on both sides, as with weapons, so the outcome is
    /// the incoming key or 0.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerUpdateWeaponHandoutHistory(WeaponsHandoutHistory item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedWeaponHandoutHistories(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.PrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedWeaponHandoutHistory(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // The full local handout history is read for each record checked.
            var items2 = await App.Engine.Database.GetWeaponHistoryAsync();
            var found = items2.FirstOrDefault(a => a.PrimaryKey == item.PrimaryKey);
            item.PrimaryKey = found?.PrimaryKey ?? 0;
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Introducees are matched on PrimaryKey, so a record new to the local store comes back with
    /// key 0.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerForLocalIntroducee(Database.Models.IntroduceeRegister item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedIntroducees(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.PrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedIntroducee(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // GetLocalIntroduceesAsync supplies the rows searched here.
            var items2 = await App.Engine.Database.GetLocalIntroduceesAsync();
            var found = items2.FirstOrDefault(a => a.PrimaryKey == item.PrimaryKey);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// SYTAREX types are matched on PrimaryKey on both sides.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerForLocalSytarexType(Database.Models.SytarexTypes item)
    {
        // Fetched per call, like every other list in this file.
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedSytarexTypes(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.PrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        // A null result here makes every dated CloudDB entry count as newer.
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedSytarexType(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            var items2 = await App.Engine.Database.GetSytarexTypesAsync();
            // Because the match is on the same key, a found row only confirms that key; the result
            // differs from the input only when it drops to 0.
            var found = items2.FirstOrDefault(a => a.PrimaryKey == item.PrimaryKey);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// SYTAREX cards are matched on PrimaryKey on both sides.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerForLocalSytarexCard(Database.Models.SytarexCards item)
    {
        // Sytarex cards follow the Sytarex type steps exactly, against the card lists.
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedSytarexCards(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.PrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedSytarexCard(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // A card missing locally leaves with key 0 for the save in IsNewerRecord.
            var items2 = await App.Engine.Database.GetSytarexCardsAsync();
            var found = items2.FirstOrDefault(a => a.PrimaryKey == item.PrimaryKey);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// SYTAREX results are matched on PrimaryKey on both sides.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerForLocalSytarexResult(Database.Models.SytarexResults item)
    {
        // Results are compared the same way, against GetLastModifiedSytarexResult.
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedSytarexResults(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.PrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedSytarexResult(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // The local rows come from GetSytarexResultssAsync.
            var items2 = await App.Engine.Database.GetSytarexResultssAsync();
            var found = items2.FirstOrDefault(a => a.PrimaryKey == item.PrimaryKey);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// Settings are matched on PrimaryKey with no member scope on either side.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerForLocalSetting(Database.Models.Setting item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedSettings(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.PrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedSetting(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // All local settings are read and searched for the same key.
            var items2 = await App.Engine.Database.GetAllSettingsAsync();
            var found = items2.FirstOrDefault(a => a.PrimaryKey == item.PrimaryKey);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }

    /// <summary>
    /// User settings are matched on PrimaryKey, and the lists are not scoped by member in either
    /// call.
    /// </summary>
    private async Task<IsNewerRecordResponse> IsNewerForLocalUserSetting(Database.Models.UserSettings item)
    {
        List<MemberChangedDateResponse> items = await App.Engine.CloudDB.GetAllModifiedUserSettings(timeStemp);
        var memberDate = items.Where(x => x.PrimaryKey == item.PrimaryKey).FirstOrDefault();
        if (memberDate == null || memberDate.UpdtedDate == null)
            return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = 0 };

        DateTime remoteDate = memberDate.UpdtedDate ?? DateTime.MinValue;
        var modifiedItem = await App.Engine.CloudDB.GetLastModifiedUserSetting(item);

        DateTime localDate = modifiedItem?._updatedDate ?? DateTime.MinValue;

        // Return true if the remote is newer
        if (remoteDate >= localDate)
        {
            // The whole local user-setting list is searched, so keys must be unique across users
            // for the first match to be the right row.
            var items2 = await App.Engine.Database.GetAllUserSettingsAsync();
            var found = items2.FirstOrDefault(a => a.PrimaryKey == item.PrimaryKey);
            if (found != null)
            {
                item.PrimaryKey = found.PrimaryKey;
            }
            else
            {
                item.PrimaryKey = 0;
            }
            return new IsNewerRecordResponse { IsNewer = true, PrimaryKey = item.PrimaryKey };
        }
        return new IsNewerRecordResponse { IsNewer = false, PrimaryKey = item.PrimaryKey };
    }


}
