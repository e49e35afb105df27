/*
 * Runs a client-side delta sync. It first re-sends personal keys and asks the engine's client for
 * a delta sync. It then reads each category of pending records from the local database and writes
 * them back one row at a time through the matching save call. Member administration goes first,
 * followed by attendances, calibers, ammunition, histories, weapons, tags, settings and the rest,
 * in a fixed order, each awaited before the next begins. Logout runs only if every category was
 * written and the sync request returned true; any exception ends the run and is posted to the app
 * state log.
 */
using Common.Logging;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Network;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;
using System.Diagnostics.Metrics;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace PrinoVex.Communication {
    /// <summary>
    /// Extends the base sync client with the delta-sync routine; Sync is the only member declared
    /// here.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient {
        /// <summary>
        /// When attempting to get a delta-sync, the database needs to have the correct initial state otherwise 
        /// there might be redundant data that need to be deleted before the data is inserted again.
        /// </summary>
        /// <returns></returns>
        public async Task Sync() {
            // One try block covers every step, so a failure in any fetch or save skips all later
            // categories and the logout. Rows saved before the failure stay as written, since
            // nothing in this method undoes them.
            try {
                // Runs before the delta request, so keys are re-sent even when the request below
                // throws.
                await TryResendPersonalKeysToClients();

                // The result is kept until the end and does not gate the saves below, which run
                // whether it is true or false.
                bool isAtHead = await App.Engine.Client.RequestDeltaSync();
                // Each member entry is wrapped in its own one-element list, so
                // SaveMemberAdministration is called once per row rather than once for the whole
                // set; an empty result makes no call.
                foreach (var item in await App.Engine.Database.GetMemberChangedDate()) {
                    // Attempt to save them, which should locally since we are doing a delta-sync.
                    await App.Engine.Database.SaveMemberAdministration(new List<MemberChangedDateResponse> { item });
                }

                // Well our database is in sync, let's apply the changes.
                var attendances = await App.Engine.Database.GetAttendancesForDeltaSync();
                // Every block from here on fetches one category's pending rows and then awaits one
                // save per row, so writes happen strictly one after another; an empty list just
                // skips that category.
                foreach (var attendance in attendances) {
                    // The saves in this chain pass false as their second argument, except the
                    // weapon save further down.
                    await App.Engine.Database.SaveAttendance(attendance, false);
                }
                var calibers = await App.Engine.Database.GetCalibersForDeltaSync();
                foreach (var caliber in calibers) {
                    await App.Engine.Database.SaveCaliber(caliber, false);
                }
                var caliberTypes = await App.Engine.Database.GetCaliberTypesForDeltaSync();
                foreach (var caliberType in caliberTypes) {
                    await App.Engine.Database.SaveCaliberType(caliberType, false);
                }
                var ammoCategory = await App.Engine.Database.GetAmmunitionCategoriesForDeltaSync();
                foreach (var category in ammoCategory) {
                    await App.Engine.Database.SaveAmmunitionCategory(category, false);
                }
                // Ammunition is saved after its categories, calibers and caliber types, following
                // the fixed sequence of this method.
                var ammo = await App.Engine.Database.GetAmmunitionForDeltaSync();
                foreach (var ammoType in ammo) {
                    await App.Engine.Database.SaveAmmunition(ammoType, false);
                }
                var walletTransactionsHistories = await App.Engine.Database.GetWalletTransactionHistoryForDeltaSync();
                foreach (var walletTransactionHistory in walletTransactionsHistories) {
                    await App.Engine.Database.SaveWalletTransactionHistory(walletTransactionHistory, false);
                }
                var salesDataHistories = await App.Engine.Database.GetSalesDataHistoryForDeltaSync();
                foreach (var salesHistory in salesDataHistories) {
                    await App.Engine.Database.SaveSalesDataHistory(salesHistory, false);
                }
                var attendancesHistories = await App.Engine.Database.GetAttendancesHistoryForDeltaSync();
                foreach (var attendanceHistory in attendancesHistories) {
                    await App.Engine.Database.SaveAttendanceHistory(attendanceHistory, false);
                }

                var attendanceStatusType = await App.Engine.Database.GetAttendanceStatusTypeForDeltaSync();
                foreach (var status in attendanceStatusType) {
                    await App.Engine.Database.SaveAttendanceStatusType(status, false);
                }

                var memberCategories = await App.Engine.Database.GetMemberCategoryForDeltaSync();
                foreach (var category in memberCategories) {
                    await App.Engine.Database.SaveMemberCategory(category, false);
                }

                var targets = await App.Engine.Database.GetTargetsForDeltaSync();
                foreach (var target in targets) {
                    await App.Engine.Database.SaveTarget(target, false);
                }

                var userRoles = await App.Engine.Database.GetUserRolesForDeltaSync();
                foreach (var userRole in userRoles) {
                    await App.Engine.Database.SaveUserRole(userRole, false);
                }

                var weaponCategories = await App.Engine.Database.GetWeaponCategoriesForDeltaSync();
                foreach (var weaponCategory in weaponCategories) {
                    await App.Engine.Database.SaveWeaponCategory(weaponCategory, false);
                }

                var weaponTypes = await App.Engine.Database.GetWeaponTypeForDeltaSync();
                foreach (var weaponType in weaponTypes) {
                    await App.Engine.Database.SaveWeaponType(weaponType, false);
                }

                var userTagTypes = await App.Engine.Database.GetUserTagTypeForDeltaSync();
                foreach (var userTagType in userTagTypes) {
                    await App.Engine.Database.SaveUserTagType(userTagType, false);
                }

                var userTags = await App.Engine.Database.GetUserTagsForDeltaSync();
                foreach (var userTag in userTags) {
                    await App.Engine.Database.SaveUserTag(userTag, false);
                }

                var weapons = await App.Engine.Database.GetWeaponsForDeltaSync();
                foreach (var weapon in weapons) {
                    // Uses the single-argument form, so this save gets whatever the overload does
                    // by default instead of the explicit false passed elsewhere.
                    await App.Engine.Database.SaveWeapon(weapon);
                }

                var canteenItems = await App.Engine.Database.GetCanteenItemForDeltaSync();
                foreach (var canteenItem in canteenItems) {
                    await App.Engine.Database.SaveCanteenItem(canteenItem, false);
                }

                // Read with GetHandoutWeaponsForSync rather than a DeltaSync-named query like its
                // neighbours, and each row is stored as weapon handout history.
                var handoutWeapons = await App.Engine.Database.GetHandoutWeaponsForSync();
                foreach (var handOutWeapon in handoutWeapons) {
                    await App.Engine.Database.SaveWeaponHandoutHistory(handOutWeapon, false);
                }

                var introduceeRegisters = await App.Engine.Database.GetIntroduceeRegisterForDeltaSync();
                foreach (var introduceeRegister in introduceeRegisters) {
                    await App.Engine.Database.SaveIntroduceeRegister(introduceeRegister, false);
                }

                var sytarexTypes = await App.Engine.Database.GetSytarexTypesForDeltaSync();
                foreach (var sytarexType in sytarexTypes) {
                    await App.Engine.Database.SaveSytarexTypes(sytarexType, false);
                }

                var sytarexCards = await App.Engine.Database.GetSytarexCardsForDeltaSync();
                foreach (var sytarexCard in sytarexCards) {
                    await App.Engine.Database.SaveSytarexCards(sytarexCard, false);
                }

                var sytarexResults = await App.Engine.Database.GetSytarexResultsForDeltaSync();
                foreach (var sytarexResult in sytarexResults) {
                    await App.Engine.Database.SaveSytarexResults(sytarexResult, false);
                }

                // Settings and user settings are the last two categories written before the logout
                // check.
                var settings = await App.Engine.Database.GetSettingsForDeltaSync();
                foreach (var setting in settings) {
                    await App.Engine.Database.SaveSetting(setting, false);
                }

                var userSettings = await App.Engine.Database.GetUserSettingsForDeltaSync();
                foreach (var userSetting in userSettings) {
                    await App.Engine.Database.SaveUserSetting(userSetting, false);
                }

                // Reached only if every fetch and save above completed without throwing; when the
                // request returned false, Logout is skipped.
                if (isAtHead) {
                    Logout();
                }
            } catch (Exception exception) {
                // Only the exception message is kept, appended to a fixed prefix and posted as a
                // Logger message. The stack trace and inner exceptions are not recorded, and the
                // exception does not propagate, so Sync returns normally after a failure.
                App.Engine.AppState.AddMessage(AppStateEnum.Logger, "Fout bij het sync aan client zijde: " + exception.Message);
            }
        }
    }
}
