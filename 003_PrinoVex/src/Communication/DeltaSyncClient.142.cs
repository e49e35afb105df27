/*
 * Three static steps of the nested struct byk, which implements IAsyncStateMachine for a
 * DeltaSyncClient, are kept here. Each step receives the machine's whole working set by reference,
 * so any value it writes is seen by whichever step runs next. Two of the steps branch on a command
 * character. One reads the character at position 12 of the command string into commandChar and
 * picks state 74 for 'A' or 25 otherwise; the other tests the stored commandChar and picks 126 for
 * 'T' or 60 otherwise. The third step writes no state value; it logs that the client is ready,
 * raises the client's _ReadyForNextcommand flag and puts 661 into nextState. Branch targets are
 * computed with arithmetic, a 0-or-1 match flag times the jump size plus a fallback value, and
 * because commandChar is shared by reference, a test of it sees position 12 only if the reading
 * step ran first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Interfaces;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        private partial struct byk : IAsyncStateMachine
        {
            /// <summary>
            /// Tests the commandChar already held in the shared locals against 'T' and writes the
            /// chosen target into state. It never reads command itself, so its result depends on
            /// whatever earlier step last assigned commandChar; if none did, it tests the
            /// character's default value, which is not 'T' and therefore yields 60. It takes the
            /// same full parameter list as the other two steps here but reads only commandChar and
            /// writes only state.
            /// </summary>
            static void DenyChildAttachEras(
            ref int state,
            ref int nextState,
            ref int auxiliaryState,
            Exception caughtException,
            ref int counter,
            ref DeltaSyncClient client,
            ref byf commandContext,
            ref byh messageContext,
            ref string command,
            ref int index,
            ref char commandChar,
            ref List<MemberChangedDateResponse> changedMembers,
            ref TaskAwaiter<bool> boolAwaiter,
            ref TaskAwaiter awaiter,
            ref List<MemberChangedDateResponse> remoteChangedMembers,
            ref TaskAwaiter<IsNewerRecordResponse> newerRecordAwaiter,
            ref List<Attendance> attendances,
            ref TaskAwaiter<Attendance> attendanceAwaiter,
            ref List<Caliber> calibers,
            ref Caliber caliber,
            ref TaskAwaiter<Caliber> caliberAwaiter,
            ref List<CaliberTypes> caliberTypesList,
            ref CaliberTypes caliberTypes,
            ref TaskAwaiter<CaliberTypes> caliberTypesAwaiter,
            ref List<AmmunitionCategories> ammunitionCategoriesList,
            ref AmmunitionCategories ammunitionCategories,
            ref TaskAwaiter<AmmunitionCategories> ammunitionCategoriesAwaiter,
            ref List<Ammunition> ammunitionList,
            ref Ammunition ammunition,
            ref TaskAwaiter<Ammunition> ammunitionAwaiter,
            ref List<WalletTransactionHistory> walletTransactions,
            ref List<SalesDataHistory> salesData,
            ref List<AttendanceHistory> attendanceHistories,
            ref AttendanceHistory attendanceHistory,
            ref TaskAwaiter<AttendanceHistory> attendanceHistoryAwaiter,
            ref List<AttendanceStatusType> attendanceStatusTypes,
            ref AttendanceStatusType attendanceStatusType,
            ref TaskAwaiter<AttendanceStatusType> attendanceStatusTypeAwaiter,
            ref List<MemberCategories> memberCategoriesList,
            ref MemberCategories memberCategories,
            ref TaskAwaiter<MemberCategories> memberCategoriesAwaiter,
            ref List<Target> targets,
            ref Target target,
            ref TaskAwaiter<Target> targetAwaiter,
            ref List<UserRoles> userRolesList,
            ref UserRoles userRoles,
            ref TaskAwaiter<UserRoles> userRolesAwaiter,
            ref List<WeaponCategory> weaponCategories,
            ref WeaponCategory weaponCategory,
            ref TaskAwaiter<WeaponCategory> weaponCategoryAwaiter,
            ref List<WeaponTypes> weaponTypesList,
            ref WeaponTypes weaponTypes,
            ref TaskAwaiter<WeaponTypes> weaponTypesAwaiter,
            ref List<UserTagTypes> userTagTypesList,
            ref UserTagTypes userTagTypes,
            ref TaskAwaiter<UserTagTypes> userTagTypesAwaiter,
            ref List<UserTags> userTagsList,
            ref UserTags userTags,
            ref TaskAwaiter<UserTags> userTagsAwaiter,
            ref List<Weapons> weaponsList,
            ref Weapons weapons,
            ref TaskAwaiter<SaveWeaponResponse> saveWeaponAwaiter,
            ref List<CanteenItems> canteenItemsList,
            ref CanteenItems canteenItems,
            ref TaskAwaiter<CanteenItems> canteenItemsAwaiter,
            ref List<WeaponsHandoutHistory> handoutHistories,
            ref WeaponsHandoutHistory handoutHistory,
            ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> saveHandoutAwaiter,
            ref List<IntroduceeRegister> introducees,
            ref IntroduceeRegister introducee,
            ref TaskAwaiter<IntroduceeRegister> introduceeAwaiter,
            ref List<SytarexTypes> sytarexTypesList,
            ref SytarexTypes sytarexTypes,
            ref TaskAwaiter<SytarexTypes> sytarexTypesAwaiter,
            ref List<SytarexCards> sytarexCardsList,
            ref SytarexCards sytarexCards,
            ref TaskAwaiter<SytarexCards> sytarexCardsAwaiter,
            ref List<SytarexResults> sytarexResultsList,
            ref SytarexResults sytarexResults,
            ref TaskAwaiter<SytarexResults> sytarexResultsAwaiter,
            ref List<Setting> settings,
            ref Setting setting,
            ref TaskAwaiter<Setting> settingAwaiter,
            ref List<UserSettings> userSettingsList,
            ref UserSettings userSettings,
            ref TaskAwaiter<UserSettings> userSettingsAwaiter,
            ref Exception exception,
            ref Exception innerException,
            ref byk stateMachine)
            {
                // Plain char equality is case-sensitive, so a lowercase 't' or any other character
                // gives 0, and only an exact 'T' gives 1.
                int isMatch = commandChar == 'T' ? 1 : 0;
                // Multiplying the 0/1 flag by 66 yields either 0 or 66, the distance between the
                // two possible targets, so no conditional jump is needed to choose between them.
                int selectedState = isMatch * 66;
                // Adds the fallback base of 60. Traced: commandChar 'T' gives 1 * 66 + 60 = 126;
                // commandChar 'X' gives 0 * 66 + 60 = 60.
                selectedState += 60;
                // Only state is written here; nextState and auxiliaryState keep whatever values
                // they held before the call.
                state = selectedState;
            }
            /// <summary>
            /// Marks the shared client as able to accept another command and records that at Debug
            /// level, tagged with the client's remote IP. Unlike the two branching steps, it writes
            /// nextState rather than state, and it writes the fixed value 661 with no dependence on
            /// the command text or commandChar.
            /// </summary>
            static void FastResourceComparerIPermission(
            ref int state,
            ref int nextState,
            ref int auxiliaryState,
            Exception caughtException,
            ref int counter,
            ref DeltaSyncClient client,
            ref byf commandContext,
            ref byh messageContext,
            ref string command,
            ref int index,
            ref char commandChar,
            ref List<MemberChangedDateResponse> changedMembers,
            ref TaskAwaiter<bool> boolAwaiter,
            ref TaskAwaiter awaiter,
            ref List<MemberChangedDateResponse> remoteChangedMembers, ref TaskAwaiter<IsNewerRecordResponse> newerRecordAwaiter, ref List<Attendance> attendances, ref TaskAwaiter<Attendance> attendanceAwaiter, ref List<Caliber> calibers, ref Caliber caliber, ref TaskAwaiter<Caliber> caliberAwaiter, ref List<CaliberTypes> caliberTypesList, ref CaliberTypes caliberTypes, ref TaskAwaiter<CaliberTypes> caliberTypesAwaiter, ref List<AmmunitionCategories> ammunitionCategoriesList, ref AmmunitionCategories ammunitionCategories, ref TaskAwaiter<AmmunitionCategories> ammunitionCategoriesAwaiter, ref List<Ammunition> ammunitionList, ref Ammunition ammunition, ref TaskAwaiter<Ammunition> ammunitionAwaiter, ref List<WalletTransactionHistory> walletTransactions, ref List<SalesDataHistory> salesData, ref List<AttendanceHistory> attendanceHistories, ref AttendanceHistory attendanceHistory, ref TaskAwaiter<AttendanceHistory> attendanceHistoryAwaiter, ref List<AttendanceStatusType> attendanceStatusTypes, ref AttendanceStatusType attendanceStatusType, ref TaskAwaiter<AttendanceStatusType> attendanceStatusTypeAwaiter, ref List<MemberCategories> memberCategoriesList, ref MemberCategories memberCategories, ref TaskAwaiter<MemberCategories> memberCategoriesAwaiter, ref List<Target> targets, ref Target target, ref TaskAwaiter<Target> targetAwaiter, ref List<UserRoles> userRolesList, ref UserRoles userRoles, ref TaskAwaiter<UserRoles> userRolesAwaiter, ref List<WeaponCategory> weaponCategories, ref WeaponCategory weaponCategory, ref TaskAwaiter<WeaponCategory> weaponCategoryAwaiter, ref List<WeaponTypes> weaponTypesList, ref WeaponTypes weaponTypes, ref TaskAwaiter<WeaponTypes> weaponTypesAwaiter, ref List<UserTagTypes> userTagTypesList, ref UserTagTypes userTagTypes, ref TaskAwaiter<UserTagTypes> userTagTypesAwaiter, ref List<UserTags> userTagsList, ref UserTags userTags, ref TaskAwaiter<UserTags> userTagsAwaiter, ref List<Weapons> weaponsList, ref Weapons weapons, ref TaskAwaiter<SaveWeaponResponse> saveWeaponAwaiter, ref List<CanteenItems> canteenItemsList, ref CanteenItems canteenItems, ref TaskAwaiter<CanteenItems> canteenItemsAwaiter, ref List<WeaponsHandoutHistory> handoutHistories, ref WeaponsHandoutHistory handoutHistory, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> saveHandoutAwaiter, ref List<IntroduceeRegister> introducees, ref IntroduceeRegister introducee, ref TaskAwaiter<IntroduceeRegister> introduceeAwaiter, ref List<SytarexTypes> sytarexTypesList, ref SytarexTypes sytarexTypes, ref TaskAwaiter<SytarexTypes> sytarexTypesAwaiter, ref List<SytarexCards> sytarexCardsList, ref SytarexCards sytarexCards, ref TaskAwaiter<SytarexCards> sytarexCardsAwaiter, ref List<SytarexResults> sytarexResultsList, ref SytarexResults sytarexResults, ref TaskAwaiter<SytarexResults> sytarexResultsAwaiter, ref List<Setting> settings, ref Setting setting, ref TaskAwaiter<Setting> settingAwaiter, ref List<UserSettings> userSettingsList, ref UserSettings userSettings, ref TaskAwaiter<UserSettings> userSettingsAwaiter, ref Exception exception, ref Exception innerException, ref byk stateMachine)
            {
                // The "{ip}" placeholder is a structured-logging template argument filled from
                // client._RemoteIP, so the address is logged as a named property as well as in the
                // rendered text.
                client._Log.LogDebug("({ip}) DeltaSync_Client: Ready for NEXT message.", client._RemoteIP);
                // The flag is set on the client instance reached through the ref parameter, so the
                // change outlives this step and is visible to any other code that reads
                // _ReadyForNextcommand on the same client.
                client._ReadyForNextcommand = true;
                // state itself is left unchanged here; whatever code later reads nextState decides
                // when the value 661 takes effect.
                nextState = 661;
            }
            /// <summary>
            /// Reads one character of the command text into the shared commandChar and selects the
            /// next state from it. Because commandChar is passed by reference, the character stays
            /// available after this step returns, which is what the 'T' test in the first step
            /// relies on.
            /// </summary>
            static void getKeyNameObjectHandleOnStack(
            ref int state,
            ref int nextState,
            ref int auxiliaryState,
            Exception caughtException,
            ref int counter,
            ref DeltaSyncClient client,
            ref byf commandContext,
            ref byh messageContext,
            ref string command,
            ref int index,
            ref char commandChar,
            ref List<MemberChangedDateResponse> changedMembers,
            ref TaskAwaiter<bool> boolAwaiter,
            ref TaskAwaiter awaiter,
            ref List<MemberChangedDateResponse> remoteChangedMembers,
            ref TaskAwaiter<IsNewerRecordResponse> newerRecordAwaiter,
            ref List<Attendance> attendances,
            ref TaskAwaiter<Attendance> attendanceAwaiter,
            ref List<Caliber> calibers,
            ref Caliber caliber,
            ref TaskAwaiter<Caliber> caliberAwaiter,
            ref List<CaliberTypes> caliberTypesList,
            ref CaliberTypes caliberTypes,
            ref TaskAwaiter<CaliberTypes> caliberTypesAwaiter,
            ref List<AmmunitionCategories> ammunitionCategoriesList,
            ref AmmunitionCategories ammunitionCategories,
            ref TaskAwaiter<AmmunitionCategories> ammunitionCategoriesAwaiter,
            ref List<Ammunition> ammunitionList,
            ref Ammunition ammunition,
            ref TaskAwaiter<Ammunition> ammunitionAwaiter,
            ref List<WalletTransactionHistory> walletTransactions,
            ref List<SalesDataHistory> salesData,
            ref List<AttendanceHistory> attendanceHistories,
            ref AttendanceHistory attendanceHistory,
            ref TaskAwaiter<AttendanceHistory> attendanceHistoryAwaiter,
            ref List<AttendanceStatusType> attendanceStatusTypes,
            ref AttendanceStatusType attendanceStatusType,
            ref TaskAwaiter<AttendanceStatusType> attendanceStatusTypeAwaiter,
            ref List<MemberCategories> memberCategoriesList,
            ref MemberCategories memberCategories,
            ref TaskAwaiter<MemberCategories> memberCategoriesAwaiter,
            ref List<Target> targets,
            ref Target target,
            ref TaskAwaiter<Target> targetAwaiter,
            ref List<UserRoles> userRolesList,
            ref UserRoles userRoles,
            ref TaskAwaiter<UserRoles> userRolesAwaiter,
            ref List<WeaponCategory> weaponCategories,
            ref WeaponCategory weaponCategory,
            ref TaskAwaiter<WeaponCategory> weaponCategoryAwaiter,
            ref List<WeaponTypes> weaponTypesList,
            ref WeaponTypes weaponTypes,
            ref TaskAwaiter<WeaponTypes> weaponTypesAwaiter,
            ref List<UserTagTypes> userTagTypesList,
            ref UserTagTypes userTagTypes,
            ref TaskAwaiter<UserTagTypes> userTagTypesAwaiter,
            ref List<UserTags> userTagsList,
            ref UserTags userTags,
            ref TaskAwaiter<UserTags> userTagsAwaiter,
            ref List<Weapons> weaponsList,
            ref Weapons weapons,
            ref TaskAwaiter<SaveWeaponResponse> saveWeaponAwaiter,
            ref List<CanteenItems> canteenItemsList,
            ref CanteenItems canteenItems,
            ref TaskAwaiter<CanteenItems> canteenItemsAwaiter,
            ref List<WeaponsHandoutHistory> handoutHistories,
            ref WeaponsHandoutHistory handoutHistory,
            ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> saveHandoutAwaiter,
            ref List<IntroduceeRegister> introducees,
            ref IntroduceeRegister introducee,
            ref TaskAwaiter<IntroduceeRegister> introduceeAwaiter,
            ref List<SytarexTypes> sytarexTypesList,
            ref SytarexTypes sytarexTypes,
            ref TaskAwaiter<SytarexTypes> sytarexTypesAwaiter,
            ref List<SytarexCards> sytarexCardsList,
            ref SytarexCards sytarexCards,
            ref TaskAwaiter<SytarexCards> sytarexCardsAwaiter,
            ref List<SytarexResults> sytarexResultsList,
            ref SytarexResults sytarexResults,
            ref TaskAwaiter<SytarexResults> sytarexResultsAwaiter,
            ref List<Setting> settings,
            ref Setting setting,
            ref TaskAwaiter<Setting> settingAwaiter,
            ref List<UserSettings> userSettingsList,
            ref UserSettings userSettings,
            ref TaskAwaiter<UserSettings> userSettingsAwaiter,
            ref Exception exception,
            ref Exception innerException,
            ref byk stateMachine)
            {
                // Index 12 is the thirteenth character, so command must be non-null and at least
                // 13 characters long. A shorter string throws IndexOutOfRangeException and a null
                // one throws NullReferenceException, in both cases before commandChar or state is
                // touched.
                char selectorChar = command[12];
                // Writing the character into the ref parameter, not only the local, lets later
                // steps test the same character without indexing command again.
                commandChar = selectorChar;
                // Exact, case-sensitive match on 'A'; 'a' or any other character gives 0.
                int isMatch = commandChar == 'A' ? 1 : 0;
                // 49 is the gap between the two targets, so this yields 0 or 49.
                int selectedState = isMatch * 49;
                // Adds the fallback base of 25. Traced: a command whose character at index 12 is
                // 'A' gives 1 * 49 + 25 = 74; one with 'T' there gives 0 * 49 + 25 = 25, while
                // commandChar still holds 'T' for a later test.
                selectedState += 25;
                // Only state changes; nextState and auxiliaryState are untouched by this step.
                state = selectedState;
            }
        }
    }
}
