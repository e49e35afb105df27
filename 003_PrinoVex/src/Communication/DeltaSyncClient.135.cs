/*
 * Turns the JSON text in the `response` member's `Data` into typed lists, and most methods then
 * save each row to the local database through `App.Engine.Database`. Saves are awaited one at a
 * time, in array order. Every method has the same shape: read `response.Data`, return false when
 * deserialization gives null, otherwise loop and return true. None of them takes an argument or
 * fetches data, so the caller must load `response` with the matching payload before calling. Text
 * that isn't valid JSON throws from `JsonConvert`, and a throwing save ends the method with the
 * earlier rows already written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Diag;
using PrinoVex.Popup;
using PrinoVex.Utils;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Tables;
using Task = System.Threading.Tasks.Task;

namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {

        /// <summary>
        /// Update historical data
        /// Worldline for example
        /// </summary>
        internal async Task<bool> UpdatePOSHistory()
        {
            // The body should be a JSON array of wallet transaction history rows. A JSON literal
            // null deserializes to null and takes the false path, while malformed text throws
            // instead of returning false.
            List<WalletTransactionHistory>? posHistoryData = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(response.Data);

            if (posHistoryData != null)
            {
                foreach (var posHistory in posHistoryData)
                {
                }

                // Reached for any non-null list, so an empty array also counts as success.
                return true;
            }

            return false;
        }


        /// <summary>
        /// Update historical sales
        /// </summary>
        internal async Task<bool> UpdateSalesHistory()
        {
            // Sales history follows the POS pattern with SalesDataHistory rows; the result only
            // reports whether the body parsed to a list.
            List<SalesDataHistory>? salesHistoryData = JsonConvert.DeserializeObject<List<SalesDataHistory>>(response.Data);

            if (salesHistoryData != null)
            {
                foreach (var salesHistory in salesHistoryData)
                {
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Attendance history rows are stored one by one. Each save is awaited before the next
        /// starts, so for an array [a, b, c] the database receives a, then b, then c.
        /// </summary>
        internal async Task<bool> UpdateAttendanceHistory()
        {
            List<AttendanceHistory>? attendanceHistoryData = JsonConvert.DeserializeObject<List<AttendanceHistory>>(response.Data);

            if (attendanceHistoryData != null)
            {
                foreach (AttendanceHistory attendanceHistory in attendanceHistoryData)
                {
                    //save to local db
                    await App.Engine.Database.SaveAttendanceHistory(attendanceHistory, asIs: true);
                }

                return true;
            }

            // False means the body deserialized to null and nothing was written.
            return false;
        }


        internal async Task<bool> UpdateAttendanceStatus()
        {
            // Attendance status types take the same path as attendance history, through
            // SaveAttendanceStatus with asIs set.
            List<AttendanceStatusType>? attendanceStatusData = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(response.Data);

            if (attendanceStatusData != null)
            {
                foreach (AttendanceStatusType attendanceStatus in attendanceStatusData)
                {
                    //save to local db
                    await App.Engine.Database.SaveAttendanceStatus(attendanceStatus, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateMemberStatus()
        {
            // At this point `response.Data` must hold an array of member categories; the method
            // does not check which request produced the payload.
            List<MemberCategories>? memberCategoriesData = JsonConvert.DeserializeObject<List<MemberCategories>>(response.Data);

            if (memberCategoriesData != null)
            {
                foreach (MemberCategories memberCategories in memberCategoriesData)
                {
                    //save to local db
                    await App.Engine.Database.SaveMemberCategory(memberCategories, asIs: true);
                }

                return true;
            }

            return false;
        }

        internal async Task<bool> UpdateMemberTargets()
        {
            // Targets are read from `response.Data` and saved in array order through SaveTarget.
            List<Target>? targetData = JsonConvert.DeserializeObject<List<Target>>(response.Data);

            if (targetData != null)
            {
                foreach (Target target in targetData)
                {
                    //save to local db
                    await App.Engine.Database.SaveTarget(target, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateMemberRoles()
        {
            // Each role row goes to SaveMemberRole; a two-element array makes two awaited saves
            // before true is returned.
            List<UserRoles>? memRolesData = JsonConvert.DeserializeObject<List<UserRoles>>(response.Data);

            if (memRolesData != null)
            {
                foreach (UserRoles r in memRolesData)
                {
                    //save to local db
                    await App.Engine.Database.SaveMemberRole(r, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateMemberWeaponCategories()
        {
            List<WeaponCategory>? memWeaponCategoriesData = JsonConvert.DeserializeObject<List<WeaponCategory>>(response.Data);

            if (memWeaponCategoriesData != null)
            {
                // The loop variable is declared nullable, so a null element in the JSON array
                // reaches SaveMemberWeaponCategory as null with no check here.
                foreach (WeaponCategory? r in memWeaponCategoriesData)
                {
                    //save to local db
                    await App.Engine.Database.SaveMemberWeaponCategory(r, asIs: true);
                }

                return true;
            }

            return false;
        }

        internal async Task<bool> UpdateWeaponTypes()
        {
            List<WeaponTypes>? weaponTypesData = JsonConvert.DeserializeObject<List<WeaponTypes>>(response.Data);

            if (weaponTypesData != null)
            {
                // Weapon types are saved with asIs set, one awaited call per element.
                foreach (WeaponTypes r in weaponTypesData)
                {
                    //save to local db
                    await App.Engine.Database.SaveWeaponType(r, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateMemberTagTypes()
        {
            // Tag types are saved through SaveMemberTagType in the order the array lists them.
            List<UserTagTypes>? userTagTypesData = JsonConvert.DeserializeObject<List<UserTagTypes>>(response.Data);

            if (userTagTypesData != null)
            {
                foreach (UserTagTypes r in userTagTypesData)
                {
                    //save to local db
                    await App.Engine.Database.SaveMemberTagType(r, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateMemberTags()
        {
            List<UserTags>? userTagsData = JsonConvert.DeserializeObject<List<UserTags>>(response.Data);

            if (userTagsData != null)
            {
                // As with weapon categories, elements are typed nullable and passed to
                // SaveMemberTag unchecked.
                foreach (UserTags? r in userTagsData)
                {
                    //save to local db
                    await App.Engine.Database.SaveMemberTag(r, asIs: true);
                }

                return true;
            }

            return false;
        }



        internal async Task<bool> UpdateWeapons()
        {
            List<Weapons>? weaponsData = JsonConvert.DeserializeObject<List<Weapons>>(response.Data);

            if (weaponsData != null)
            {
                // The true result depends only on the body deserializing to a list, not on the
                // SaveWeaponResponse each row's save returns.
                foreach (Weapons row in weaponsData)
                {
                    //save to local db
                    SaveWeaponResponse save = await App.Engine.Database.SaveWeapon(row, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateCanteenItems()
        {
            List<CanteenItems>? canteenItemsData = JsonConvert.DeserializeObject<List<CanteenItems>>(response.Data);

            if (canteenItemsData != null)
            {
                // SaveCanteenItem takes no asIs argument, unlike most saves here. It returns a
                // CanteenItems value that is written to the debug output.
                foreach (CanteenItems str in canteenItemsData)
                {
                    //save to local db
                    CanteenItems canteenItem = await App.Engine.Database.SaveCanteenItem(str);
                    // Debug.WriteLine is compiled only into builds that define DEBUG, so release
                    // builds skip this trace. The item is printed through its ToString.
                    Debug.WriteLine($"Saved Canteen Item {canteenItem}");
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateWeaponHandouts()
        {
            List<WeaponsHandoutHistory>? wep_handoutData = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(response.Data);

            if (wep_handoutData != null)
            {
                // Handout history rows are saved with asIs set. The returned
                // SaveWeaponHandoutHistoryResponse does not affect the result.
                foreach (WeaponsHandoutHistory row in wep_handoutData)
                {
                    //save to local db
                    SaveWeaponHandoutHistoryResponse save = await App.Engine.Database.SaveWeaponHandoutHistory(row, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateMemberIntroduceeRegister()
        {
            List<IntroduceeRegister>? introduceeRegisterData = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(response.Data);

            if (introduceeRegisterData != null)
            {
                // SaveIntroduceeRegister, like the canteen save, is called without asIs. Only
                // deserialization decides the return value.
                foreach (IntroduceeRegister row in introduceeRegisterData)
                {
                    //save to local db
                    IntroduceeRegister introducee = await App.Engine.Database.SaveIntroduceeRegister(row);
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Update historical data
        /// </summary>
        internal async Task<bool> UpdateCaliberHistory()
        {
            // The row is passed by the named argument caliber together with asIs.
            List<Caliber>? historyData = JsonConvert.DeserializeObject<List<Caliber>>(response.Data);

            if (historyData != null)
            {
                foreach (Caliber history in historyData)
                {
                    //save to local db
                    await App.Engine.Database.SaveCaliber(caliber: history, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateCaliberTypeHistory()
        {
            // Caliber types are saved through the named argument caliberTypes; an empty array
            // saves nothing and returns true.
            List<CaliberTypes>? historyData = JsonConvert.DeserializeObject<List<CaliberTypes>>(response.Data);

            if (historyData != null)
            {
                foreach (CaliberTypes history in historyData)
                {
                    //save to local db
                    await App.Engine.Database.SaveCaliberType(caliberTypes: history, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateAmmunitionCategoryHistory()
        {
            // Ammunition categories are passed by the named argument ammunitionCategories, each
            // awaited in turn.
            List<AmmunitionCategories>? historyData = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(response.Data);

            if (historyData != null)
            {
                foreach (AmmunitionCategories history in historyData)
                {
                    //save to local db
                    await App.Engine.Database.SaveAmmunitionCategory(ammunitionCategories: history, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateAmmunitionHistory()
        {
            // Ammunition rows follow the same pattern; if one save throws, the rows before it stay
            // saved and the later ones are not attempted.
            List<Ammunition>? historyData = JsonConvert.DeserializeObject<List<Ammunition>>(response.Data);

            if (historyData != null)
            {
                foreach (Ammunition history in historyData)
                {
                    //save to local db
                    await App.Engine.Database.SaveAmmunition(ammunition: history, asIs: true);
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// SYTAREX types are saved with asIs: true. A null body returns false.
        /// </summary>
        internal async Task<bool> UpdateSytarexHistory()
        {
            List<SytarexTypes>? sytarexTypesData = JsonConvert.DeserializeObject<List<SytarexTypes>>(response.Data);

            if (sytarexTypesData != null)
            {
                // Each type is awaited before the next, so the saves reach the database in array
                // order.
                foreach (SytarexTypes r in sytarexTypesData)
                {
                    //save to local db
                    await App.Engine.Database.SaveSytarexType(r, asIs: true);
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// SYTAREX cards are saved in list order. A failing save stops the loop and leaves earlier
        /// cards stored.
        /// </summary>
        internal async Task<bool> UpdateSytarexCardsHistory()
        {
            List<SytarexCards>? sytarexCardsData = JsonConvert.DeserializeObject<List<SytarexCards>>(response.Data);

            if (sytarexCardsData != null)
            {
                // Each card is saved with asIs set.
                foreach (SytarexCards r in sytarexCardsData)
                {
                    //save to local db
                    await App.Engine.Database.SaveSytarexCard(r, asIs: true);
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// SYTAREX results are saved with asIs: true. An empty list returns true.
        /// </summary>
        internal async Task<bool> UpdateSytarexResultsHistory()
        {
            List<SytarexResults>? sytarexResultsData = JsonConvert.DeserializeObject<List<SytarexResults>>(response.Data);

            if (sytarexResultsData != null)
            {
                // Each result row is awaited in array order before true is returned.
                foreach (SytarexResults r in sytarexResultsData)
                {
                    //save to local db
                    await App.Engine.Database.SaveSytarexResult(r, asIs: true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateSettings()
        {
            // SaveSetting gets true as a positional argument rather than as asIs:. Which parameter
            // it fills depends on that method's signature.
            List<Setting>? settingData = JsonConvert.DeserializeObject<List<Setting>>(response.Data);

            if (settingData != null)
            {
                foreach (var setting in settingData)
                {
                    //save to local db
                    await App.Engine.Database.SaveSetting(setting, true);
                }

                return true;
            }

            return false;
        }


        internal async Task<bool> UpdateUserSettings()
        {
            // User settings pass true positionally to SaveUserSetting, as UpdateSettings does. A
            // null body returns false with nothing saved.
            List<UserSettings>? settingData = JsonConvert.DeserializeObject<List<UserSettings>>(response.Data);

            if (settingData != null)
            {
                foreach (var userSetting in settingData)
                {
                    //save to local db
                    await App.Engine.Database.SaveUserSetting(userSetting, true);
                }

                return true;
            }

            return false;
        }
    }
}
