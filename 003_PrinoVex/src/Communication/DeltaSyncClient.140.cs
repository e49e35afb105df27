/*
 * Pulls server-side changes into the local database, one table after another. GetSyncDataFull
 * builds one SQL date condition from the cut-off date and asks the server for each table's list of
 * changed record ids and dates. For each listed record that IsNewerRecordAsync accepts, it
 * downloads the full record through the resolved IClient and hands it to that table's save helper.
 * Members are fetched first, and their relation numbers filter the member-scoped lists:
 * attendance, wallet, sales, attendance history, user tags, assigned weapons, introducees and user
 * settings. Every call is awaited in turn, so tables are processed strictly in the written order.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Runs one full pull pass, with changedDate as the cut-off for both the server-side filter
        /// and the per-record newer check. There is no try/catch, so an exception from any list,
        /// download or save ends the pass, and the tables after it are not synced on this call.
        /// </summary>
        public async Task GetSyncDataFull(string changedDate)
        {
            // Stays empty when changedDate is empty, so the list calls then receive no date
            // condition.
            string dateClause = "";
            // A null changedDate passes this test. The null-conditional Replace then yields null,
            // which string concatenation treats as empty, giving " (ChangedDate > '')".
            if (changedDate != "")
            {
                // Single quotes are doubled so the value stays one SQL string literal: an input of
                // a'b produces " (ChangedDate > 'a''b')".
                dateClause = " (ChangedDate > '" + changedDate?.Replace("'", "''") + "')";
            }
            //Get sync recordds
            var memberResult = await GetMemberIsUpdatedListAsync(dateClause, "");
            // Starts empty so the member-scoped lists below always receive a list, even when no
            // member changed.
            List<MemberChangedDateResponse> lstMembers = new List<MemberChangedDateResponse>();
            if (memberResult != null && memberResult.Count > 0)
            {
                // Only RelationNumber is copied, because these objects serve as the member filter
                // for later list calls and are never saved themselves.
                lstMembers = (from x in memberResult select new MemberChangedDateResponse { RelationNumber = x.RelationNumber }).ToList();
            }

            if (memberResult != null)
            foreach (var item in memberResult)
            {              
              // Members are keyed by relation number rather than a numeric id. The download below
              // happens only when this check returns true for the remote ChangedDate against the
              // cut-off.
              var isNewer = await this.IsNewerRecordAsync("Members", item.RelationNumber, item.ChangedDate, changedDate);

                if (isNewer)
                {
                    // The download goes through the IClient resolved from DependencyService on
                    // each iteration, not through this instance directly. A null result means
                    // nothing is saved for that member, and the loop continues.
                    var member = await DependencyService.Resolve<IClient>().DownloadMember(item.RelationNumber);
                    if (member != null)
                        await MemberLogic.SaveSingleMemberAsync(member);
                }
            }

            // Attendance is limited to the changed members gathered above, so with no changed
            // members the filter list passed here is empty.
            var attendanceResult = await GetAttendanceListAsync(dateClause, lstMembers, "");
            foreach (var item in attendanceResult)
            {
                // Ids are turned into strings because IsNewerRecordAsync takes the record key as
                // text for every table.
                var isNewer = await this.IsNewerRecordAsync("Attendances", item.AttendanceId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var attendance = await DependencyService.Resolve<IClient>().DownloadAttendance(item.AttendanceId);
                    if (attendance != null)
                        await AttendanceMethods.SaveAttendanceAsync(attendance);
                }

            }

            // Reference tables such as calibers take only the date clause and are not scoped to
            // members.
            var caliberResult = await GetCaliberListAsync(dateClause);
            foreach (var item in caliberResult)
            {
                // The table name passed here is the key IsNewerRecordAsync uses for this table. It
                // is singular "Caliber" while most others are plural, so keep it exactly as
                // written when copying this pattern.
                var isNewer = await this.IsNewerRecordAsync("Caliber", item.CaliberId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadCaliber(item.CaliberId);

                    if (virtualItem != null)
                        await CaliberHelper.SaveCaliberAsync(virtualItem);

                }

            }

            var caliberTypeResult = await GetCaliberTypeListAsync(dateClause);

            foreach (var item in caliberTypeResult)
            {
                var isNewer = await this.IsNewerRecordAsync("CaliberTypes", item.CaliberTypeId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadCaliberType(item.CaliberTypeId);

                    if (virtualItem != null)
                        await CaliberTypeHelper.SaveCaliberTypeAsync(virtualItem);

                }

            }


            // Each block from here repeats the same sequence of list, newer check, download and
            // save; only the table name, id field and helper differ.
            var ammunitionCategoryResult = await GetAmmunitionCategoryListAsync(dateClause);
            foreach (var item in ammunitionCategoryResult)
            {
                var isNewer = await this.IsNewerRecordAsync("AmmunitionCategories", item.AmmunitionCategoryId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadAmmunitionCategory(item.AmmunitionCategoryId);

                    if (virtualItem != null)
                        await AmmunitionCategoryHelper.SaveAmmunitionCategoryAsync(virtualItem);
                }

            }


            var ammunitionResult = await GetAmmunitionListAsync(dateClause);
            foreach (var item in ammunitionResult)
            {
                var isNewer = await this.IsNewerRecordAsync("Ammunition", item.AmmunitionId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadAmmunition(item.AmmunitionId);
                    if (virtualItem != null)
                        await AmmunitionHelper.SaveAmmunitionAsync(virtualItem);

                }

            }


            // Wallet transactions skip IsNewerRecordAsync, so every record the list returns is
            // downloaded and saved. The date clause and the member list are the only filters.
            var walletTransactionResult = await GetWalletTransactionHistoryListAsync(dateClause, lstMembers);
            foreach (var item in walletTransactionResult)
            {
                var virtualItem = await DependencyService.Resolve<IClient>().DownloadWalletTransaction(item.WalletTransactionHistoryId);

                if (virtualItem != null)
                    await WalletTransactionHistoryLogic.SaveWalletTransactionHistoryAsync(virtualItem);

            }


            // Like wallet transactions, sales records have no per-record newer check: every listed
            // record is downloaded and saved.
            var salesDataResult = await GetSalesDataHistoryListAsync(dateClause, lstMembers);
            foreach (var item in salesDataResult)
            {
                var virtualItem = await DependencyService.Resolve<IClient>().DownloadSalesData(item.SalesDataHistoryId);

                if (virtualItem != null)
                    await SalesDataHistoryLogic.SaveSalesDataHistoryAsync(virtualItem);

            }


            // Attendance history is member-scoped like attendance, but unlike wallet and sales
            // data it does go through the newer check.
            var attendanceHistoryResult = await GetAttendanceHistoryListAsync(dateClause, lstMembers);
            foreach (var item in attendanceHistoryResult)
            {
                var isNewer = await this.IsNewerRecordAsync("AttendanceHistory", item.AttendanceHistoryId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadAttendanceHistory(item.AttendanceHistoryId);

                    if (virtualItem != null)
                        await AttendanceHistoryHelper.SaveAttendanceHistoryAsync(virtualItem);

                }

            }


            var attendanceTypeResult = await GetAttendanceTypeListAsync(dateClause);
            foreach (var item in attendanceTypeResult)
            {
                var isNewer = await this.IsNewerRecordAsync("AttendanceStatusTypes", item.AttendanceStatusTypeId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadAttendanceType(item.AttendanceStatusTypeId);

                    if (virtualItem != null)
                        await AttendanceStatusTypeMethods.SaveAttendanceStatusTypeAsync(virtualItem);

                }

            }

            // Member categories are saved after the members that were already stored at the start
            // of this pass.
            var categoryResult = await GetMemberCategoryListAsync(dateClause);
            foreach (var item in categoryResult)
            {
                var isNewer = await this.IsNewerRecordAsync("MemberCategories", item.MemberCategoryId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadMemberCategory(item.MemberCategoryId);
                    if (virtualItem != null)
                        await MemberCategoriesLogic.SaveMemberCategoryAsync(virtualItem);

                }

            }

            var targetResult = await GetTargetListAsync(dateClause);
            foreach (var item in targetResult)
            {
                var isNewer = await this.IsNewerRecordAsync("Targets", item.TargetId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadTarget(item.TargetId);

                    if (virtualItem != null)
                        await TargetHelper.SaveTargetAsync(virtualItem);

                }

            }

            var userRoleResult = await GetUserRoleListAsync(dateClause);
            foreach (var item in userRoleResult)
            {
                var isNewer = await this.IsNewerRecordAsync("UserRoles", item.UserRoleId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadUserRole(item.UserRoleId);

                    if (virtualItem != null)
                        await UserRolesHelper.SaveUserRoleAsync(virtualItem);

                }

            }

            var weaponCategoryResult = await GetWeaponCategoryListAsync(dateClause);
            foreach (var item in weaponCategoryResult)
            {
                var isNewer = await this.IsNewerRecordAsync("WeaponCategories", item.WeaponCategoryId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadWeaponCategory(item.WeaponCategoryId);
                    if (virtualItem != null)
                        await WeaponCategoryHelper.SaveWeaponCategoryAsync(virtualItem);
                }

            }

            var weaponTypesResult = await GetWeaponTypeListAsync(dateClause);
            foreach (var item in weaponTypesResult)
            {
                var isNewer = await this.IsNewerRecordAsync("WeaponTypes", item.WeaponTypeId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadWeaponType(item.WeaponTypeId);
                    if (virtualItem != null)
                        await WeaponTypeHelper.SaveWeaponTypeAsync(virtualItem);

                }

            }

            var userTagTypeResult = await GetUserTagTypeListAsync(dateClause);      
            foreach (var item in userTagTypeResult)
            {
                var isNewer = await this.IsNewerRecordAsync("UserTagTypes", item.UserTagTypeId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadUserTagType(item.UserTagTypeId);

                    if (virtualItem != null)
                        await UserTagTypesHelper.SaveUserTagTypeAsync(virtualItem);

                }

            }

            // User tags are member-scoped, while the user tag types saved just above are not.
            var userTagResult = await GetUserTagListAsync(dateClause,lstMembers);
            foreach (var item in userTagResult)
            {
                var isNewer = await this.IsNewerRecordAsync("UserTags", item.UserTagId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadUserTag(item.UserTagId);
                    if (virtualItem != null)
                        await UserTagsHelper.SaveUserTagAsync(virtualItem);

                }

            }

            // The full weapon list is fetched before the assigned-weapon list, but it is processed
            // only after all assigned weapons have been saved.
            var weaponResult = await GetWeaponListAsync(dateClause);
            // Assigned weapons are scoped only by the changed members, not by the date clause.
            var assignedWeapons = await GetAssignedWeaponsListAsync(lstMembers, "");
            //get assinged weapons download and store without changeDate compare, as overwrites from back to front
            foreach (var item in assignedWeapons)
            {
                //No changedCheck, as records are changed online and don't get updated correctly.
                var virtualItem = await DependencyService.Resolve<IClient>().DownloadWeapon(item.WeaponId);

                if (virtualItem != null)
                {
                    var result = await WeaponHelpers.SaveWeaponAsync(virtualItem);
                    // A failed save is reported with the member's relation number and the helper's
                    // error text, and the loop then moves on to the next weapon.
                    if (!result.Successfull)
                    {
                        Functions.APIErrorLogMessages.SendErrorMessage(item.RelationNumber, "", result.ErrorMessage);
                    }
                }


            }
                //get unassigned weapons 
            foreach (var item in weaponResult)
            {
                // A weapon already saved in the assigned loop can appear here again. It is
                // downloaded and saved a second time only if the newer check passes.
                var isNewer = await this.IsNewerRecordAsync("Weapons", item.WeaponId.ToString(), item.ChangedDate, changedDate);
                //filter out already synced weapons, as those records are changed in DB.
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadWeapon(item.WeaponId);
                    if (virtualItem != null)
                    {
                        // The save result is not inspected here, so failures in this loop send no
                        // error message.
                        var result = await WeaponHelpers.SaveWeaponAsync(virtualItem);
                    }                   
                }
            }
            

            var canteenItemResult = await GetCanteenItemListAsync(dateClause);
            foreach (var item in canteenItemResult)
            {
                var isNewer = await this.IsNewerRecordAsync("CanteenItems", item.CanteenItemId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadCanteenItem(item.CanteenItemId);

                    if (virtualItem != null)
                        await CanteenItemsHelper.SaveCanteenItemAsync(virtualItem);

                }

            }


            var weaponHandoutHistoryResult = await GetWeaponHandoutHistoryListAsync(dateClause);
            foreach (var item in weaponHandoutHistoryResult)
            {
                // For this table the newer check uses CreateDate rather than ChangedDate, while
                // the list is still fetched with the same ChangedDate clause.
                var isNewer = await this.IsNewerRecordAsync("WeaponsHandoutHistory", item.WeaponHandoutHistoryId.ToString(), item.CreateDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadWeaponHandoutHistory(item.WeaponHandoutHistoryId);

                    if (virtualItem != null)
                        await WeaponHandoutHistoryHelper.SaveWeaponHandoutHistoryAsync(virtualItem, 0);

                }

            }

            // Introducee registers are member-scoped and also go through the newer check.
            var introduceeRegisterResult = await GetIntroduceeRegisterListAsync(dateClause, lstMembers);
            foreach (var item in introduceeRegisterResult)
            {
                var isNewer = await this.IsNewerRecordAsync("IntroduceeRegisters", item.IntroduceeRegisterId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadIntroduceeRegister(item.IntroduceeRegisterId);

                    if (virtualItem != null)
                        await IntroduceeRegisterLogic.SaveIntroduceeRegisterAsync(virtualItem);

                }

            }


            var sytarexTypeResult = await GetSytarexTypeListAsync(dateClause);
            foreach (var item in sytarexTypeResult)
            {
                var isNewer = await this.IsNewerRecordAsync("SytarexTypes", item.SytarexTypeId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    // SytarexType and Setting downloads take the id as a string, while the other
                    // downloads take it as it comes from the list.
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadSytarexType(item.SytarexTypeId.ToString());

                    if (virtualItem != null)
                        await SytarexTypeHelper.SaveSytarexTypeAsync(virtualItem);

                }

            }


            var sytarexCardResult = await GetSytarexCardListAsync(dateClause);
            foreach (var item in sytarexCardResult)
            {
                var isNewer = await this.IsNewerRecordAsync("SytarexCards", item.SytarexCardId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    // Sytarex cards and results pass their ids unchanged, unlike the Sytarex types
                    // above.
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadSytarexCard(item.SytarexCardId);

                    if (virtualItem != null)
                        await SytarexCardHelper.SaveSytarexCardAsync(virtualItem);

                }

            }

            var sytarexResultResult = await GetSytarexResultListAsync(dateClause);
            foreach (var item in sytarexResultResult)
            {
                var isNewer = await this.IsNewerRecordAsync("SytarexResults", item.SytarexResultId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadSytarexResult(item.SytarexResultId);

                    if (virtualItem != null)
                        await SytarexResultHelper.SaveSytarexResultAsync(virtualItem);

                }

            }

            // Settings are not member-scoped; the user settings below are.
            var settingResult = await GetSettingListAsync(dateClause);
            foreach (var item in settingResult)
            {
                var isNewer = await this.IsNewerRecordAsync("Settings", item.SettingId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadSetting(item.SettingId.ToString());

                    if (virtualItem != null)
                        await SettingHelper.SaveSettingAsync(virtualItem);

                }

            }

            // This is the last step of the pass; once it completes, each table above has been
            // processed once for this cut-off.
            var userSettingResult = await GetUserSettingListAsync(dateClause, lstMembers);
            foreach (var item in userSettingResult)
            {
                var isNewer = await this.IsNewerRecordAsync("UserSettings", item.UserSettingId.ToString(), item.ChangedDate, changedDate);
                if (isNewer)
                {
                    var virtualItem = await DependencyService.Resolve<IClient>().DownloadUserSetting(item.UserSettingId);

                    if (virtualItem != null)
                        await UserSettingHelpers.SaveUserSettingAsync(virtualItem);

                }

            }

        }
    }
}
