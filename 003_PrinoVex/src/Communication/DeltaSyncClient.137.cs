/*
 * Merges one batch of changes, received as an ApiSyncResult, into the local database through
 * SQLiteRepository.Instance, one record kind at a time. ProcessApiResult walks the batch's
 * collections in a fixed order. For each record it overwrites the incoming id, first copying it
 * into a dedicated field for members and the history kinds. It then awaits isNewerRecord and
 * passes only records that return true to AddRecord. Members differ: they arrive grouped under
 * keys, and each group's newest record_date travels with the group to two repository calls instead
 * of per-record inserts. The caller's SyncResult is the shared state: skip and save totals grow
 * per record, and one per-kind index grows per non-empty section before each progress callback.
 */
using PrinoVex.Communication.Enums;
using PrinoVex.Communication.Helpers;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Database.Repository;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Extends SyncClient and implements IClient; the class body holds no fields, so everything the
    /// override below changes is either the passed-in SyncResult, the records inside the passed-in
    /// ApiSyncResult, or whatever SQLiteRepository.Instance and DatabaseHelper store.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// A section runs only when its collection is non-null and non-empty: `?.Count` yields a
        /// null int? for a null collection, and null &gt; 0 is false, so a missing collection is
        /// treated like an empty one and its callback is not fired. Records are handled one after
        /// another with an awaited check, so each collection's order is kept. The records in result
        /// are changed in place (their ids reset), so the caller sees the new ids afterwards. If
        /// any call throws, sections already handled stay written; nothing here undoes earlier
        /// inserts.
        /// </summary>
        public override async Task ProcessApiResult(ApiSyncResult result, SyncResult syncResult, HandleProgressResult progressCallback)
        {
            try
            {
                // ==================== Members ====================
                if (result.members?.Count > 0)
                {
                    // One response object is built per group, so this list ends with exactly as
                    // many entries as result.members has pairs, including groups whose records
                    // were all skipped and therefore had nothing added to their members list.
                    List<MemberChangedDateResponse> membersChangedDates = new List<MemberChangedDateResponse>();
                    foreach (var pair in result.members)
                    {
                        MemberChangedDateResponse memberChangedDateResponse = new MemberChangedDateResponse();
                        // Starts as null so the first record always sets it; later records replace
                        // it only when strictly later. Example: dates 10:00, 12:00, 11:00 give
                        // 10:00, then 12:00, and 11:00 leaves 12:00 in place. The maximum is taken
                        // before the newer check, so skipped records count toward it too.
                        DateTimeOffset? newestChangedDate = null;

                        foreach (var member in pair.Value)
                        {
                            if (!newestChangedDate.HasValue || member.record_date > newestChangedDate)
                            {
                                newestChangedDate = member.record_date;
                            }

                            // The server's id must be copied into service_member_id before the
                            // next line overwrites it; in the other order service_member_id would
                            // receive -1 and the incoming id would be lost.
                            member.service_member_id = member.id;
                            member.id = -1;

                            // The check receives the record after both assignments above, so it
                            // sees id as -1 and the copied value in service_member_id.
                            bool newer = await SQLiteRepository.Instance.isNewerRecord(member);
                            if (newer)
                            {
                                // Newer members are not inserted one by one as the other kinds
                                // are; they are gathered into this group's response and reach the
                                // repository only through the list handed over after the loop.
                                memberChangedDateResponse.members.Add(member);
                            }
                            else
                                syncResult.TotalSkippedCount++;

                            Console.WriteLine($"Member ID: {member.id}, RecordDate: {member.record_date}");
                        }
                        // The group's key becomes pageId, tying the collected members and their
                        // newest date back to the group they arrived in.
                        memberChangedDateResponse.pageId = pair.Key;
                        // Stays null when a group's value holds no records, since the inner loop
                        // never runs.
                        memberChangedDateResponse.newestChangedDateTime = newestChangedDate;
                        membersChangedDates.Add(memberChangedDateResponse);
                    }

                    // Both calls run once, after every group has been gathered; within this method
                    // the collected members are handed over only through the first call's
                    // argument, and the second call takes no arguments.
                    SQLiteRepository.Instance.CallProcedureStoreChangedMemberDates(membersChangedDates);
                    SQLiteRepository.Instance.CallProcedureSaveMember();
                    // The prefix increment advances MemberIndex once for the whole members
                    // section, not per group or record. Example: from 0 it becomes 1, and the
                    // callback receives 1, TotalMemberCount and "Members". The total comes from
                    // whoever filled syncResult.
                    progressCallback(++syncResult.MemberIndex, syncResult.TotalMemberCount, @"Members");
                }

                // ==================== Attendances ====================
                if (result.attendances?.Count > 0)
                {
                    foreach (var attendance in result.attendances)
                    {
                        // Only id is reset here; unlike the history kinds further down, the
                        // incoming id is not copied into any other field before it is overwritten.
                        attendance.id = -1;

                        // The check is awaited while AddRecord below is called without await, so
                        // each record's check completes before its insert is started.
                        bool newer = await SQLiteRepository.Instance.isNewerRecord(attendance);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(attendance);
                            // Incremented only after AddRecord returns, so a record whose insert
                            // throws is not counted, and the exception leaves this method.
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    // Same one-step advance as for members: from 0, AttendanceIndex becomes 1
                    // before it is passed along with TotalAttendanceCount.
                    progressCallback(++syncResult.AttendanceIndex, syncResult.TotalAttendanceCount, @"Attendance");
                }

                // ==================== Caliber ====================
                if (result.calibers?.Count > 0)
                {
                    // Follows the same reset, check and insert steps as attendances; each record
                    // is either saved or skipped, so save plus skip grows by exactly the
                    // collection's count.
                    foreach (var caliber in result.calibers)
                    {
                        caliber.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(caliber);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(caliber);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    // The label strings passed to the callback are chosen per section and do not
                    // always match the section headings, as "Caliber" and "CaliberTypes" show.
                    progressCallback(++syncResult.CaliberIndex, syncResult.TotalCaliberCount, @"Caliber");
                }

                // ==================== Caliber_Types ====================
                if (result.caliberTypes?.Count > 0)
                {
                    // Caliber types are processed after calibers only because of the order of
                    // these blocks; nothing here checks one kind against the other.
                    foreach (var calibertype in result.caliberTypes)
                    {
                        calibertype.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(calibertype);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(calibertype);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.CaliberTypeIndex, syncResult.TotalCaliberTypeCount, @"CaliberTypes");
                }

                // ==================== Ammunition_Categories ====================
                if (result.ammunitionCategories?.Count > 0)
                {
                    // Ammunition categories come before result.ammunitions in this order, and each
                    // section's checks and inserts finish before the next section starts.
                    foreach (var ammocat in result.ammunitionCategories)
                    {
                        ammocat.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(ammocat);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(ammocat);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.AmmoCategoryIndex, syncResult.TotalAmmoCategoryCount, @"AmmoCategory");
                }

                // ==================== Ammunition_Types ====================
                if (result.ammunitions?.Count > 0)
                {
                    foreach (var ammotype in result.ammunitions)
                    {
                        ammotype.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(ammotype);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(ammotype);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.AmmoTypeIndex, syncResult.TotalAmmoTypeCount, @"AmmoType");
                }

                // ==================== WalletHistory ====================
                if (result.walletTransactionHistory?.Count > 0)
                {
                    foreach (var transaction in result.walletTransactionHistory)
                    {
                        // The incoming id is saved into member_wallet_transaction_history_id
                        // before the reset, the same copy-then-overwrite order as for members;
                        // reversing the two lines would store -1.
                        transaction.member_wallet_transaction_history_id = transaction.id;
                        transaction.id = -1;

                        // As with members, the check receives the record with id already set to -1
                        // and the copied value in place.
                        bool newer = await SQLiteRepository.Instance.isNewerRecord(transaction);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(transaction);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.WalletTransactionHistoryIndex, syncResult.TotalWalletTransactionHistoryCount, @"WalletTransactionHistory");
                }

                // ==================== SalesDataHistory ====================
                if (result.salesDataHistory?.Count > 0)
                {
                    foreach (var transaction in result.salesDataHistory)
                    {
                        // Sales data history keeps its incoming id in sales_data_history_id; the
                        // assignment must stay above the reset for the same reason as above.
                        transaction.sales_data_history_id = transaction.id;
                        transaction.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(transaction);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(transaction);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.SaleDataHistoryIndex, syncResult.TotalSaleDataHistoryCount, @"SaleDataHistory");
                }

                // ==================== AttendanceHistory ====================
                if (result.attendanceHistory?.Count > 0)
                {
                    foreach (var attendance in result.attendanceHistory)
                    {
                        // Unlike the attendances section, attendance history records keep their
                        // incoming id in member_attendance_history_id before id becomes -1.
                        attendance.member_attendance_history_id = attendance.id;
                        attendance.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(attendance);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(attendance);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.AttendanceHistoryIndex, syncResult.TotalAttendanceHistoryCount, @"AttendanceHistory");
                }

                // ==================== AttendanceStatusType ====================
                if (result.attendanceStatusTypes?.Count > 0)
                {
                    foreach (var attendanceStatus in result.attendanceStatusTypes)
                    {
                        // Status types carry no copy of their incoming id; after this line the id
                        // they arrived with cannot be recovered from the record.
                        attendanceStatus.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(attendanceStatus);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(attendanceStatus);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.AttendanceStatusTypeIndex, syncResult.TotalAttendanceStatusTypeCount, @"AttendanceStatusType");
                }

                // ==================== MemberCategory ====================
                if (result.memberCategories?.Count > 0)
                {
                    foreach (var membercategory in result.memberCategories)
                    {
                        membercategory.id = -1;

                        // Member categories are handled here, after members were already handed
                        // over above; nothing in this method orders the two by dependency.
                        bool newer = await SQLiteRepository.Instance.isNewerRecord(membercategory);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(membercategory);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.MemberCategoryIndex, syncResult.TotalMemberCategoryCount, @"MemberCategory");
                }

                // ==================== Target ====================
                if (result.targets?.Count > 0)
                {
                    foreach (var target in result.targets)
                    {
                        // Same reset, check and insert pattern; a null element in result.targets
                        // would throw at this assignment and end the whole method.
                        target.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(target);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(target);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.TargetIndex, syncResult.TotalTargetCount, @"Target");
                }

                // ==================== User ====================
                if (result.users?.Count > 0)
                {
                    foreach (var user in result.users)
                    {
                        user.id = -1;

                        // Users go through the same newer check as every other kind; only those
                        // for which it returns true are added and counted as saved.
                        bool newer = await SQLiteRepository.Instance.isNewerRecord(user);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(user);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.UserIndex, syncResult.TotalUserCount, @"User");
                }

                // ==================== UserRoles ====================
                if (result.userRoles?.Count > 0)
                {
                    foreach (var userrole in result.userRoles)
                    {
                        // User roles follow users in this order, with the same reset, check and
                        // insert.
                        userrole.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(userrole);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(userrole);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.UserRoleIndex, syncResult.TotalUserRoleCount, @"UserRole");
                }

                // ==================== WeaponCategory ====================
                if (result.weaponCategories?.Count > 0)
                {
                    foreach (var weaponcategory in result.weaponCategories)
                    {
                        weaponcategory.id = -1;

                        // Weapon categories, weapon types and weapons are handled in three
                        // separate sections, each with its own index and callback, in the order
                        // written here.
                        bool newer = await SQLiteRepository.Instance.isNewerRecord(weaponcategory);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(weaponcategory);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.WeaponCategoryIndex, syncResult.TotalWeaponCategoryCount, @"WeaponCategory");
                }

                // ==================== WeaponType ====================
                if (result.weaponTypes?.Count > 0)
                {
                    foreach (var weapontype in result.weaponTypes)
                    {
                        // Same pattern as the sections above; the index advanced below belongs to
                        // weapon types only.
                        weapontype.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(weapontype);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(weapontype);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.WeaponTypeIndex, syncResult.TotalWeaponTypeCount, @"WeaponType");
                }

                // ==================== UserTagType ====================
                if (result.userTagTypes?.Count > 0)
                {
                    foreach (var usertagtype in result.userTagTypes)
                    {
                        // User tag types are processed before user tags in this method's order.
                        usertagtype.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(usertagtype);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(usertagtype);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.UserTagTypeIndex, syncResult.TotalUserTagTypeCount, @"UserTagType");
                }

                // ==================== UserTag ====================
                if (result.userTags?.Count > 0)
                {
                    foreach (var usertag in result.userTags)
                    {
                        usertag.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(usertag);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(usertag);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    // Advances UserTagIndex by one for the section, whatever the number of user
                    // tags saved or skipped.
                    progressCallback(++syncResult.UserTagIndex, syncResult.TotalUserTagCount, @"UserTag");
                }

                // ==================== Weapon ====================
                if (result.weapons?.Count > 0)
                {
                    foreach (var weapon in result.weapons)
                    {
                        // Weapons arrive as their own collection and pass through the same reset,
                        // check and insert as the kinds above.
                        weapon.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(weapon);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(weapon);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.WeaponIndex, syncResult.TotalWeaponCount, @"Weapon");
                }

                // ==================== CanteenItems ====================
                if (result.canteenItems?.Count > 0)
                {
                    foreach (var canteenItem in result.canteenItems)
                    {
                        // Canteen items keep no copy of their incoming id; id becomes -1 before
                        // the check.
                        canteenItem.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(canteenItem);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(canteenItem);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    // The index and total passed here are the canteen-item fields of syncResult,
                    // used as they are named.
                    progressCallback(++syncResult.CanteenItemsIndex, syncResult.TotalCanteenItemssCount, @"CanteenItems");
                }

                // ==================== WeaponHandoutHistory ====================
                if (result.weaponsHandoutHistory?.Count > 0)
                {
                    foreach (var weaponhandoutHistory in result.weaponsHandoutHistory)
                    {
                        // The incoming id is copied into weapon_handout_history_id before the
                        // reset, the same copy-first order as the other history kinds.
                        weaponhandoutHistory.weapon_handout_history_id = weaponhandoutHistory.id;
                        weaponhandoutHistory.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(weaponhandoutHistory);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(weaponhandoutHistory);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.WeaponHandoutHistoryIndex, syncResult.TotalWeaponHandoutHistoryCount, @"WeaponHandoutHistory");
                }

                // ==================== IntroduceeRegister ====================
                if (result.introduceeRegisters?.Count > 0)
                {
                    foreach (var introduceeRegister in result.introduceeRegisters)
                    {
                        // Same reset, check and insert pattern as the other non-history kinds.
                        introduceeRegister.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(introduceeRegister);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(introduceeRegister);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.IntroduceeRegistersIndex, syncResult.TotalIntroduceeRegistersCount, @"IntroduceeRegister");
                }

                // ==================== SytarexTypes ====================
                if (result.sytarexTypes?.Count > 0)
                {
                    foreach (var icctype in result.sytarexTypes)
                    {
                        // Same reset, check and insert for each entry of result.sytarexTypes.
                        icctype.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(icctype);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(icctype);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.SytarexTypesIndex, syncResult.TotalSytarexTypesCount, @"SytarexType");
                }

                // ==================== SytarexCard ====================
                if (result.sytarexCards?.Count > 0)
                {
                    foreach (var sytarexCard in result.sytarexCards)
                    {
                        // Cards follow the types section and go through the same reset, check and
                        // insert.
                        sytarexCard.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(sytarexCard);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(sytarexCard);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.SytarexCardsIndex, syncResult.TotalSytarexCardsCount, @"SytarexCard");
                }

                // ==================== SytarexResult ====================
                if (result.sytarexResults?.Count > 0)
                {
                    foreach (var iccresult in result.sytarexResults)
                    {
                        // Same pattern as the two preceding sections; the index and total below
                        // belong to results only.
                        iccresult.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(iccresult);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(iccresult);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.SytarexResultsIndex, syncResult.TotalSytarexResultsCount, @"SytarexResult");
                }

                // ==================== Settings ====================
                if (result.settings?.Count > 0)
                {
                    // The whole collection is serialized with Newtonsoft.Json before the loop
                    // changes any ids, so the stored JSON keeps the ids exactly as they arrived.
                    String settingsS = JsonConvert.SerializeObject(result.settings);
                    if (settingsS != null && settingsS.Length > 0)
                    {
                        // This whole-collection save happens even if every setting is later
                        // skipped by the newer check, since it runs before and apart from the
                        // loop.
                        DatabaseHelper.SaveToRalnonorRemoteServiceSetting(settingsS);
                    }

                    foreach (var setting in result.settings)
                    {
                        // Settings are the only kind whose id is set to -3; members and every
                        // other section use -1.
                        setting.id = -3;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(setting);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(setting);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    progressCallback(++syncResult.SettingIndex, syncResult.TotalSettingCount, @"Setting");
                }

                // ==================== UserSettings ====================
                if (result.userSettings?.Count > 0)
                {
                    // Serialized before the loop for the same reason as settings, so the saved
                    // JSON carries the incoming ids.
                    String userSettingsS = JsonConvert.SerializeObject(result.userSettings);
                    if(userSettingsS != null && userSettingsS.Length > 0)
                    {
                        // Stored through DatabaseHelper's user-setting save rather than the
                        // settings save used above, before any per-record work.
                        DatabaseHelper.SaveToRalnonorRemoteServiceUserSetting(userSettingsS);
                    }

                    foreach (var usersetting in result.userSettings)
                    {
                        // Unlike settings, user settings take -1 like the other kinds before the
                        // newer check.
                        usersetting.id = -1;

                        bool newer = await SQLiteRepository.Instance.isNewerRecord(usersetting);
                        if (newer)
                        {
                            SQLiteRepository.Instance.AddRecord(usersetting);
                            syncResult.TotalSaveCount++;
                        }
                        else
                            syncResult.TotalSkippedCount++;
                    }

                    // The last section: after this callback the method returns, with every
                    // non-empty section's index advanced by exactly one.
                    progressCallback(++syncResult.UserSettingIndex, syncResult.TotalUserSettingCount, @"UserSetting");
                }
            }
            catch (Exception ex)
            {
                // `throw;` rethrows the caught exception with its original stack trace, so callers
                // receive the failure exactly as raised.
                throw;
            }
        }
    }
}
