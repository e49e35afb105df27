/*
 * Pulls a full set of member, attendance, weapon, ammunition, canteen, card and settings data
 * through realTimeDatabase as one ordered chain of awaited reads. It first gets the member changed
 * dates and hands them to Request10MembersEachTime, then reads each table in turn. After almost
 * every read it checks syncCancellationToken and returns at once if a cancel was requested, so a
 * cancel stops the chain between reads rather than in the middle of one. A few lists get an extra
 * entry built from their last or latest record, and the user settings may start DataSyncing. The
 * progress bar is set to full only when the chain runs to its end.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Database.SQL;
using PrinoVex.Helpers;
using PrinoVex.Model;
using PrinoVex.Resources.Language;
using PrinoVex.View.ContentPages.Domestic;
using PrinoVex.View.ContentPages.Login;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        #region Private Function Sequence

        /// <summary>
        /// The order is fixed: the member changed dates come first and feed the member requests
        /// before any table is read. Each later read awaits the one before it, so reads never
        /// overlap. The method returns no value, so a caller sees a cancel only as an early finish
        /// with no error.
        /// </summary>
        private async Task RetrieveDataFromDatabaseOrCache()
        {
            /* Make sure the current installed version is up-to-date */
            List<MemberChangedDateResponse> member_changed_response = await GetMemberChangedDates();
            // The changed-date list from the previous call is passed on whole, so the member
            // requests depend on that list being fetched first.
            await Request10MembersEachTime(member_changed_response);
            // The first cancel check comes after the member step, so a cancel raised during the
            // member requests still lets that step finish before the method exits.
            if (syncCancellationToken.Token.IsCancellationRequested) return;

            /* Retrieve everything from the Backoffice Database Server */
            List<Attendance> attendances = await realTimeDatabase?.GetAttendancesAsync();
            if (syncCancellationToken.Token.IsCancellationRequested) return;

            /* Get the latest caliber information */
            List<Caliber> user_caliber = await realTimeDatabase?.GetCalibersAsync();
            if (syncCancellationToken.Token.IsCancellationRequested) return;

            /* Get the latest caliber type information */
            List<CaliberTypes> user_calibertypes = await realTimeDatabase?.GetCaliberTypesAsync();
            if (syncCancellationToken.Token.IsCancellationRequested) return;

            /* Get the latest ammunition category information */
            List<AmmunitionCategories> user_ammo_categories = await realTimeDatabase?.GetAmmunitionCategoryAsync();
            if (syncCancellationToken.Token.IsCancellationRequested) return;

            /* Get the latest ammunition information */
            List<Ammunition> user_ammo = await realTimeDatabase?.GetAmmunitionAsync();
            if (syncCancellationToken.Token.IsCancellationRequested) return;

            /* Get the latest ledger cash history information */
            List<WalletTransactionHistory> wallettransactionhistory = await realTimeDatabase?.GetWalletTransactionHistoryAsync();
            if (syncCancellationToken.Token.IsCancellationRequested) return;

            List<SalesDataHistory> sales_items = await realTimeDatabase?.GetSalesDataHistoryAsync();
            if (syncCancellationToken.Token.IsCancellationRequested) return;

            /* Attendance History is complemtnary to Attendance */

            if (syncCancellationToken.IsCancellationRequested) return;

            // The rest of the work sits inside the block below, which is skipped entirely if a
            // cancel arrives while this read runs.
            List<AttendanceHistory> attendance_history = await realTimeDatabase?.GetAttendanceHistoryAsync();
            if (!syncCancellationToken.IsCancellationRequested)
            {
                /* Attendances */
                Console.WriteLine($"[{DateTime.UtcNow}] Attendance History Size: {attendance_history.Count}");
                // The latest stored attendance history record is read apart from the list above.
                // When one is returned, its Current value is appended, so the list grows by one
                // entry. Nothing is added when no record comes back.
                AttendanceHistory new_attendance_history = await realTimeDatabase?.BaseTable<AttendanceHistory>().
                    GetLastAttendanceHistoryAsync();
                if (new_attendance_history is not null)
                {
                    // Current takes the outer record's Id before it is appended, so the added
                    // entry carries the identity of the stored record.
                    new_attendance_history.Current.Id = new_attendance_history.Id;
                    attendance_history.Add(new_attendance_history.Current);
                }

                if (syncCancellationToken.IsCancellationRequested) return;

                List<AttendanceStatusType> attendance_statustype = await realTimeDatabase?.GetAttendanceStatusTypesAsync();
                if (syncCancellationToken.IsCancellationRequested) return;

                List<MemberCategories> membercategories = await realTimeDatabase?.GetMemberCategoriesAsync();
                if (syncCancellationToken.IsCancellationRequested) return;

                List<Target> target_types = await realTimeDatabase?.GetTargetsAsync();
                if (syncCancellationToken.IsCancellationRequested) return;

                List<UserRoles> user_roles = await realTimeDatabase?.GetUserRolesAsync();
                if (syncCancellationToken.IsCancellationRequested) return;

                List<WeaponCategory> weapon_categories = await realTimeDatabase?.GetWeaponCategoryAsync();
                if (syncCancellationToken.IsCancellationRequested) return;

                List<WeaponTypes> weapon_types = await realTimeDatabase?.GetWeaponTypesAsync();
                if (syncCancellationToken.IsCancellationRequested) return;

                List<UserTagTypes> tag_types = await realTimeDatabase?.GetUserTagTypesAsync();
                if (syncCancellationToken.IsCancellationRequested) return;

                List<UserTags> user_tags = await realTimeDatabase?.GetUserTagsAsync();
                if (syncCancellationToken.IsCancellationRequested) return;

                if (syncCancellationToken.IsCancellationRequested) return;

                List<Weapons> weapon_register = await realTimeDatabase?.GetWeaponsAsync();
                // The last weapon is only read when the weapon list holds at least one entry.
                if (weapon_register.Count > 0)
                {
                    // A SaveWeaponResponse is built from the last weapon with false as its second
                    // argument. When its Result has a null or empty WrId, Result takes the
                    // response's Id and is appended. For example, three weapons plus a Result with
                    // no WrId leave four entries in the list.
                    SaveWeaponResponse save_weapon = new(weapon_register.Last(), false);
                    if (string.IsNullOrEmpty(save_weapon.Result.WrId))
                    {
                        save_weapon.Result.Id = save_weapon.Id;
                        weapon_register.Add(save_weapon.Result);
                    }
                }
                if (syncCancellationToken.IsCancellationRequested) return;

                List<CanteenItems> canteen = await realTimeDatabase?.GetCanteenItemsAsync();
                if (syncCancellationToken.IsCancellationRequested) return;

                List<WeaponsHandoutHistory> weapons_handout_history = await realTimeDatabase?.GetWeaponsHandOutHistoryAsync();
                // The last hand-out entry is likewise only read when that list holds at least one
                // entry.
                if (weapons_handout_history.Count > 0)
                {
                    SaveWeaponHandoutHistoryResponse weapon_handout_save = new(weapons_handout_history.Last(), false);
                    // This follows the weapon pattern but is keyed on Wrhoh1 being null or empty.
                    // Unlike the weapon case, no Id is copied onto Result before it is added.
                    if (string.IsNullOrEmpty(weapon_handout_save.Result.Wrhoh1))
                    {
                        weapons_handout_history.Add(weapon_handout_save.Result);
                    }
                }
                if (syncCancellationToken.IsCancellationRequested) return;

                // From here on, each cancel check comes before the next read instead of after it.
                // The final read, user settings, gets its own check once it returns.
                List<IntroduceeRegister> introducees = await realTimeDatabase?.GetIntroducees();
                /* SytarexTypes is complementary to SytarexCards */


                if (syncCancellationToken.IsCancellationRequested) return;
                List<SytarexTypes> sytarex_types = await realTimeDatabase?.GetSytarexTypes();

                if (syncCancellationToken.IsCancellationRequested) return;

                List<SytarexCards> sytarex_cards = await realTimeDatabase?.GetSytarexCards();

                /* SytarexResults is complementary to SytarexCards */

                if (syncCancellationToken.IsCancellationRequested) return;

                List<SytarexResults> sytarex_results = await realTimeDatabase?.GetSytarexResults();


                if (syncCancellationToken.IsCancellationRequested) return;

                List<Setting> settings_local = await realTimeDatabase?.GetSettingsAsync();

                if (syncCancellationToken.IsCancellationRequested) return;
                List<UserSettings> user_settings = await realTimeDatabase?.GetUserSettingsAsync();

                if (syncCancellationToken.IsCancellationRequested) return;
                // The last user setting without an Id but with a PUID starts DataSyncing. Nothing
                // is started if no user settings come back.
                if (user_settings.Count > 0 && user_settings.Last().Id is null)
                {
                    if (!string.IsNullOrEmpty(user_settings.Last().PUID)) {
                        // The returned task is discarded, so DataSyncing is not awaited. This
                        // method goes on to set progress while DataSyncing may still be running,
                        // and any exception it throws is not observed here.
                        _ = DataSyncing();
                    }
                }

                // Progress reaches 1.0 only on this line, inside the not-cancelled block, so a
                // cancelled run leaves the bar where it was.
                settings_status_pb.Progress = 1.0f;
            }
        }
        #endregion
    }
}
