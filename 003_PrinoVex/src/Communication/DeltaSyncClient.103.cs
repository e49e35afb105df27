/*
 * Builds a delta-sync response by checking whether the server changed, then awaiting one table
 * fetch after another and turning each non-empty result into a Change that holds the list, a
 * table-name string and a Dutch display label. If the server-change check reports true, it returns
 * early and fetches nothing. Member changes are fetched first because five later lists
 * (attendances, member categories, user tags, weapons and canteen items) may be passed through
 * FilterNewerChanges together with them before being added. The Changes list keeps the order of
 * the if-blocks, which matches the fetch order.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.Platform;
using System.Diagnostics.Metrics;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Delta-sync client built on SyncClient; the fetch helpers and FilterNewerChanges it calls are
    /// used here without being declared in this class body.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Gathers every table's pending rows and returns them as a PerformFullSyncResponse,
        /// reusing the full-sync response shape so the same State and Changes fields carry the
        /// result.
        /// </summary>
        public async Task<PerformFullSyncResponse> PerformDeltaSyncAsync(PerformFullSyncRequest request)
        {
            // This check runs before any fetch, so when it reports true no table is read and the
            // caller gets DbChangeCountMismatch, a Dutch retry message and an empty Changes list
            // rather than null. Only a result equal to true aborts.
            if (Settings.CheckServerChanged() == true)
                return new PerformFullSyncResponse() { State = PerformFullSyncResponse.StateEnum.DbChangeCountMismatch, ErrorMessage = "De database is gewijzigd sinds het laatste synchronisatie. Probeer het opnieuw..", Changes = [] };


            // Member changes are awaited first and kept for the filter calls below. The fetches
            // run strictly one after another, and ConfigureAwait(false) lets each continuation
            // resume without returning to the captured context, such as the UI thread. An
            // exception from any fetch leaves the method, so no partial response is built.
            List<MemberChangedDateResponse> memberChanges = await UpdateMembersFromServer().ConfigureAwait(false);

            List<Attendance> attendances = await GetAttendances().ConfigureAwait(false);

            List<Caliber> calibers = await GetCalibers().ConfigureAwait(false);
            List<CaliberTypes> caliberTypes = await GetCaliberTypes().ConfigureAwait(false);

            List<AmmunitionCategories> ammunitionCategories = await GetAmmunitionCategories().ConfigureAwait(false);
            List<Ammunition> ammunition = await GetAmmunition().ConfigureAwait(false);

            List<WalletTransactionHistory> walletTransactionHistory = await UpdateWalletHistoryFromServer().ConfigureAwait(false);
            List<SalesDataHistory> salesdata = await UpdateSalesDataHistoryFromServer().ConfigureAwait(false);

            List<AttendanceHistory> attendanceHistories = await GetAttendanceHistories().ConfigureAwait(false);
            List<AttendanceStatusType> attendanceStatusTypes = await GetAttendanceStatusTypes().ConfigureAwait(false);
            List<MemberCategories> memberCategories = await GetMemberCategories().ConfigureAwait(false);
            List<Target> targets = await GetTargets().ConfigureAwait(false);
            List<UserRoles> userRoles = await GetUserRoles().ConfigureAwait(false);
            List<UserTags> userTags = await GetUserTags().ConfigureAwait(false);
            List<WeaponCategory> weaponCategories = await GetWeaponCategories().ConfigureAwait(false);
            List<Weapons> weapons = await GetWeapons().ConfigureAwait(false);

            List<WeaponsHandoutHistory> weaponHandoutHistory = await UpdateWeaponHandoutHistoryFromServer().ConfigureAwait(false);

            List<WeaponTypes> weaponTypes = await GetWeaponTypes().ConfigureAwait(false);

            List<CanteenItems> canteenitems = await GatCanteenItems().ConfigureAwait(false);

            /*
             * Mollie specific tables are skipped
             */

            List<IntroduceeRegister> introduceeRegister = await GetIntroduceeRegister().ConfigureAwait(false);
            // The three SYTAREX lists are fetched together and added unfiltered near the end, in
            // the same order.
            List<SytarexTypes> sytarexTypes = await GetSytarexTypes().ConfigureAwait(false);
            List<SytarexCards> sytarexCards = await GetSytarexCards().ConfigureAwait(false);
            List<SytarexResults> sytarexResults = await GetSytarexResults().ConfigureAwait(false);

            List<UserSettings> userSettings = await GetUserSettings().ConfigureAwait(false);

            // Changes starts as an empty collection, so the Count checks below are valid and a
            // sync with nothing new returns an empty list. State is not assigned on this path and
            // keeps the response type's default.
            PerformFullSyncResponse performFullSyncResponse = new() { Changes = [] };
            // Members are added before any other table. Until the next Change is added,
            // Changes.Count > 0 therefore holds exactly when memberChanges is non-empty.
            if (memberChanges.Count > 0)
            {
                // nameof yields only the final identifier, so TableName here is the string
                // "Members" and not a qualified path.
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = memberChanges,
                    TableName = nameof(DbConstants.Tables.Members),
                    Label = "Ledenlijst"
                });
            }

            // only filter newer changes if there are any members
            if (performFullSyncResponse.Changes.Count > 0)
            {
                // The filtered list replaces attendances, so the Count check below sees only what
                // the filter kept. If the filter returns an empty list, no Attendance change is
                // added even though rows were fetched.
                attendances = await FilterNewerChanges(memberChanges, attendances).ConfigureAwait(false);
            }

            if (attendances.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = attendances,
                    TableName = nameof(DbConstants.Tables.Attendance),
                    Label = "Aanwezigheden bijgewerkt"
                });
            }

            if (calibers.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = calibers,
                    TableName = nameof(DbConstants.Tables.Calibers),
                    Label = "Kaliberlijst bijgewerkt"
                });
            }

            if (caliberTypes.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = caliberTypes,
                    TableName = nameof(DbConstants.Tables.CaliberTypes),
                    Label = "Kalibersoortenlijst bijgewerkt"
                });
            }

            if (ammunitionCategories.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = ammunitionCategories,
                    TableName = nameof(DbConstants.Tables.AmmunitionCategories),
                    Label = "Munitiecategorielijst bijgewerkt"
                });
            }

            if (ammunition.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = ammunition,
                    TableName = nameof(DbConstants.Tables.Ammunition),
                    Label = "Munitielijst bijgewerkt"
                });
            }

            if (walletTransactionHistory.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = walletTransactionHistory,
                    TableName = nameof(DbConstants.Tables.WalletTransactionHistory),
                    Label = "Portemonnee transactiegeschiedenis bijgewerkt"
                });
            }

            if (salesdata.Count > 0)
            {
                // Rows fetched as SalesDataHistory are filed under the SalesData table name, so
                // the name follows the DbConstants entry and not the list type.
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = salesdata,
                    TableName = nameof(DbConstants.Tables.SalesData),
                    Label = "Streepjesverkoop bijgewerkt"
                });
            }

            if (attendanceHistories.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = attendanceHistories,
                    TableName = nameof(DbConstants.Tables.AttendanceHistory),
                    Label = "Aanwezigheidsgeschiedenis bijgewerkt"
                });
            }

            if (attendanceStatusTypes.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = attendanceStatusTypes,
                    TableName = nameof(DbConstants.Tables.AttendanceStatusTypes),
                    Label = "Aanwezigheidsstatusenlijst bijgewerkt"
                });
            }

            // This guard tests whether any Change has been added so far, not memberChanges itself.
            // For example, with no member changes but three new calibers, Changes.Count is 1 and
            // member categories still go through FilterNewerChanges with an empty memberChanges
            // list.
            if (performFullSyncResponse.Changes.Count > 0)
            {
                memberCategories = await FilterNewerChanges(memberChanges, memberCategories).ConfigureAwait(false);
            }

            if (memberCategories.Count > 0)
            {
                // MemberCategories rows use the Categories table constant, so the stored name is
                // "Categories".
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = memberCategories,
                    TableName = nameof(DbConstants.Tables.Categories),
                    Label = "Ledencategorielijst bijgewerkt"
                });
            }

            if (targets.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = targets,
                    TableName = nameof(DbConstants.Tables.Targets),
                    Label = "Doellijst bijgewerkt"
                });
            }

            if (userRoles.Count > 0)
            {
                // UserRoles rows are named "Roles" after their DbConstants entry.
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = userRoles,
                    TableName = nameof(DbConstants.Tables.Roles),
                    Label = "Gebruikersrollenlijst bijgewerkt"
                });
            }

            // This is the same whole-list guard, so targets, roles or any earlier table can make
            // it true by this point.
            if (performFullSyncResponse.Changes.Count > 0)
            {
                userTags = await FilterNewerChanges(memberChanges, userTags).ConfigureAwait(false);
            }

            if (userTags.Count > 0)
            {
                // UserTags rows are named "Tags" after their DbConstants entry.
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = userTags,
                    TableName = nameof(DbConstants.Tables.Tags),
                    Label = "Gebruikerslabels bijgewerkt"
                });
            }

            if (weaponCategories.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = weaponCategories,
                    TableName = nameof(DbConstants.Tables.WeaponCategories),
                    Label = "Wapencategorielijst bijgewerkt"
                });
            }

            // Weapons are filtered under the same guard, which weapon categories added just above
            // can now satisfy on their own.
            if (performFullSyncResponse.Changes.Count > 0)
            {
                weapons = await FilterNewerChanges(memberChanges, weapons).ConfigureAwait(false);
            }

            if (weapons.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = weapons,
                    TableName = nameof(DbConstants.Tables.Weapons),
                    Label = "Wapenlijst bijgewerkt"
                });
            }

            if (weaponHandoutHistory.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = weaponHandoutHistory,
                    TableName = nameof(DbConstants.Tables.WeaponHandoutHistory),
                    Label = "Wapenuitgiftegeschiedenis bijgewerkt"
                });
            }

            if (weaponTypes.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = weaponTypes,
                    TableName = nameof(DbConstants.Tables.WeaponTypes),
                    Label = "Wapensoortenlijst bijgewerkt"
                });
            }

            // Canteen items are the last list that can be filtered. Every list after this one is
            // added exactly as fetched.
            if (performFullSyncResponse.Changes.Count > 0)
            {
                canteenitems = await FilterNewerChanges(memberChanges, canteenitems).ConfigureAwait(false);
            }

            if (canteenitems.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = canteenitems,
                    TableName = nameof(DbConstants.Tables.CanteenItems),
                    Label = "Kantine artikelenlijst bijgewerkt"
                });
            }

            // Introducee registrations are added without a member filter, as are the SYTAREX tables
            // and the user settings below.
            if (introduceeRegister.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = introduceeRegister,
                    TableName = nameof(DbConstants.Tables.IntroduceeRegister),
                    Label = "Introducés geregistreerd"
                });
            }

            // Each SYTAREX table gets its own Change, so an update to results alone adds one entry
            // and leaves types and cards out.
            if (sytarexTypes.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = sytarexTypes,
                    TableName = nameof(DbConstants.Tables.SytarexTypes),
                    Label = "SYTAREX Typenlijst bijgewerkt"
                });
            }

            if (sytarexCards.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = sytarexCards,
                    TableName = nameof(DbConstants.Tables.SytarexCards),
                    Label = "SYTAREX kaartenlijst bijgewerkt"
                });
            }

            if (sytarexResults.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = sytarexResults,
                    TableName = nameof(DbConstants.Tables.SytarexResults),
                    Label = "SYTAREX Resultatenlijst bijgewerkt"
                });
            }

            // User settings are checked last, so when present they are always the final entry in
            // Changes.
            if (userSettings.Count > 0)
            {
                performFullSyncResponse.Changes.Add(new Change()
                {
                    Table = userSettings,
                    TableName = nameof(DbConstants.Tables.UserSettings),
                    Label = "Gebruikersinstellingen bijgewerkt"
                });
            }

            // Changes lists only tables with rows, in the fixed block order from members to user
            // settings. An unchanged database yields an empty list with State left at its default.
            return performFullSyncResponse;
        }
    }
}
