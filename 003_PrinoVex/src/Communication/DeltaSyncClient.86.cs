/*
 * Three static helpers inside a nested async state-machine struct of DeltaSyncClient each pick the
 * machine's next state number from a single test and write it through the nextState reference. All
 * three take the same long list of by-ref locals, but each reads only one of them: the message
 * type string, a counter, or the vxc enumerator held on the machine. Apart from nextState, only
 * the third helper changes anything, because MoveNext advances vxc. The caller must read nextState
 * after the call to know where to continue.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        private partial struct byk : IAsyncStateMachine
        {
            /// <summary>
            /// Writes only nextState, choosing between two fixed numbers by comparing messageType
            /// against one literal; every other parameter is passed through untouched.
            /// </summary>
            private static void SZArrayHelperAPPXFLAGSAPPXDESIGNMODE(ref int nextState, ref int b, ref int c, Exception d, ref int e, ref DeltaSyncClient f, ref byf g, ref byh i, ref string messageType, ref int n, ref char p, ref List<MemberChangedDateResponse> q, ref TaskAwaiter<bool> s, ref TaskAwaiter t, ref List<MemberChangedDateResponse> u, ref TaskAwaiter<IsNewerRecordResponse> v, ref List<Attendance> w, ref TaskAwaiter<Attendance> x, ref List<Caliber> y, ref Caliber @as, ref TaskAwaiter<Caliber> by, ref List<CaliberTypes> db, ref CaliberTypes @do, ref TaskAwaiter<CaliberTypes> dt, ref List<AmmunitionCategories> id, ref AmmunitionCategories @if, ref TaskAwaiter<AmmunitionCategories> @in, ref List<Ammunition> ip, ref Ammunition @is, ref TaskAwaiter<Ammunition> on, ref List<WalletTransactionHistory> @or, ref List<SalesDataHistory> pw, ref List<AttendanceHistory> sw, ref AttendanceHistory to, ref TaskAwaiter<AttendanceHistory> @add, ref List<AttendanceStatusType> all, ref AttendanceStatusType @and, ref TaskAwaiter<AttendanceStatusType> app, ref List<MemberCategories> bcc, ref MemberCategories cmt, ref TaskAwaiter<MemberCategories> crc, ref List<Target> del, ref Target dir, ref TaskAwaiter<Target> dob, ref List<UserRoles> doc, ref UserRoles end, ref TaskAwaiter<UserRoles> @for, ref List<WeaponCategory> @get, ref WeaponCategory @int, ref TaskAwaiter<WeaponCategory> key, ref List<WeaponTypes> let, ref WeaponTypes log, ref TaskAwaiter<WeaponTypes> msg, ref List<UserTagTypes> @new, ref UserTagTypes nic, ref TaskAwaiter<UserTagTypes> @not, ref List<UserTags> @out, ref UserTags ptr, ref TaskAwaiter<UserTags> @ref, ref List<Weapons> req, ref Weapons ret, ref TaskAwaiter<SaveWeaponResponse> row, ref List<CanteenItems> @set, ref CanteenItems str, ref TaskAwaiter<CanteenItems> @try, ref List<WeaponsHandoutHistory> tsc, ref WeaponsHandoutHistory url, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> @var, ref List<IntroduceeRegister> wnd, ref IntroduceeRegister xpa, ref TaskAwaiter<IntroduceeRegister> xpb, ref List<SytarexTypes> xpc, ref SytarexTypes xpd, ref TaskAwaiter<SytarexTypes> xpe, ref List<SytarexCards> xpf, ref SytarexCards xpg, ref TaskAwaiter<SytarexCards> xph, ref List<SytarexResults> xpi, ref SytarexResults xpj, ref TaskAwaiter<SytarexResults> xpk, ref List<Setting> xpl, ref Setting xpm, ref TaskAwaiter<Setting> xpn, ref List<UserSettings> xpo, ref UserSettings xpp, ref TaskAwaiter<UserSettings> xpq, ref Exception xpr, ref Exception xps, ref byk machine)
            {
                // C# string equality is ordinal and case-sensitive, so only an exact match takes
                // the first branch; a null messageType compares unequal rather than throwing.
                if ((messageType == "Response_ChangedMemberData") ? true : false)
                {
                    // Matching case, for example messageType equal to
                    // "Response_ChangedMemberData": 87 + 96 gives state 183.
                    nextState = 87 + 96;
                }
                else
                {
                    // Any other value, including a different casing such as
                    // "response_changedmemberdata" or null, falls to state 87, so the two outcomes
                    // differ by exactly 96.
                    nextState = 87;
                }
            }

            /// <summary>
            /// Same shape as the message-type helper, but it tests the value passed as counter.
            /// Nothing here increments or resets that counter; it is only read.
            /// </summary>
            private static void MdaHelperCustomMarshaler(ref int nextState, ref int b, ref int c, Exception d, ref int counter, ref DeltaSyncClient f, ref byf g, ref byh i, ref string k, ref int n, ref char p, ref List<MemberChangedDateResponse> q, ref TaskAwaiter<bool> s, ref TaskAwaiter t, ref List<MemberChangedDateResponse> u, ref TaskAwaiter<IsNewerRecordResponse> v, ref List<Attendance> w, ref TaskAwaiter<Attendance> x, ref List<Caliber> y, ref Caliber @as, ref TaskAwaiter<Caliber> by, ref List<CaliberTypes> db, ref CaliberTypes @do, ref TaskAwaiter<CaliberTypes> dt, ref List<AmmunitionCategories> id, ref AmmunitionCategories @if, ref TaskAwaiter<AmmunitionCategories> @in, ref List<Ammunition> ip, ref Ammunition @is, ref TaskAwaiter<Ammunition> on, ref List<WalletTransactionHistory> @or, ref List<SalesDataHistory> pw, ref List<AttendanceHistory> sw, ref AttendanceHistory to, ref TaskAwaiter<AttendanceHistory> @add, ref List<AttendanceStatusType> all, ref AttendanceStatusType @and, ref TaskAwaiter<AttendanceStatusType> app, ref List<MemberCategories> bcc, ref MemberCategories cmt, ref TaskAwaiter<MemberCategories> crc, ref List<Target> del, ref Target dir, ref TaskAwaiter<Target> dob, ref List<UserRoles> doc, ref UserRoles end, ref TaskAwaiter<UserRoles> @for, ref List<WeaponCategory> @get, ref WeaponCategory @int, ref TaskAwaiter<WeaponCategory> key, ref List<WeaponTypes> let, ref WeaponTypes log, ref TaskAwaiter<WeaponTypes> msg, ref List<UserTagTypes> @new, ref UserTagTypes nic, ref TaskAwaiter<UserTagTypes> @not, ref List<UserTags> @out, ref UserTags ptr, ref TaskAwaiter<UserTags> @ref, ref List<Weapons> req, ref Weapons ret, ref TaskAwaiter<SaveWeaponResponse> row, ref List<CanteenItems> @set, ref CanteenItems str, ref TaskAwaiter<CanteenItems> @try, ref List<WeaponsHandoutHistory> tsc, ref WeaponsHandoutHistory url, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> @var, ref List<IntroduceeRegister> wnd, ref IntroduceeRegister xpa, ref TaskAwaiter<IntroduceeRegister> xpb, ref List<SytarexTypes> xpc, ref SytarexTypes xpd, ref TaskAwaiter<SytarexTypes> xpe, ref List<SytarexCards> xpf, ref SytarexCards xpg, ref TaskAwaiter<SytarexCards> xph, ref List<SytarexResults> xpi, ref SytarexResults xpj, ref TaskAwaiter<SytarexResults> xpk, ref List<Setting> xpl, ref Setting xpm, ref TaskAwaiter<Setting> xpn, ref List<UserSettings> xpo, ref UserSettings xpp, ref TaskAwaiter<UserSettings> xpq, ref Exception xpr, ref Exception xps, ref byk machine)
            {
                // Only an exact value of 8 selects the first branch. Values such as 7, 9, or any
                // negative number all go to the else branch.
                if ((counter == 8) ? true : false)
                {
                    // counter equal to 8: 245 + 3 gives state 248.
                    nextState = 245 + 3;
                }
                else
                {
                    // Every other counter value gives state 245, three below the matching case.
                    nextState = 245;
                }
            }

            /// <summary>
            /// Unlike the other two helpers, this one has a side effect: calling MoveNext on
            /// machine.vxc advances that enumerator. Because machine is passed by ref, the advance
            /// persists in the caller's struct. Calling this helper twice for one step would
            /// therefore skip an element.
            /// </summary>
            private static void getJustificationSaturday(ref int nextState, ref int b, ref int c, Exception d, ref int e, ref DeltaSyncClient f, ref byf g, ref byh i, ref string k, ref int n, ref char p, ref List<MemberChangedDateResponse> q, ref TaskAwaiter<bool> s, ref TaskAwaiter t, ref List<MemberChangedDateResponse> u, ref TaskAwaiter<IsNewerRecordResponse> v, ref List<Attendance> w, ref TaskAwaiter<Attendance> x, ref List<Caliber> y, ref Caliber @as, ref TaskAwaiter<Caliber> by, ref List<CaliberTypes> db, ref CaliberTypes @do, ref TaskAwaiter<CaliberTypes> dt, ref List<AmmunitionCategories> id, ref AmmunitionCategories @if, ref TaskAwaiter<AmmunitionCategories> @in, ref List<Ammunition> ip, ref Ammunition @is, ref TaskAwaiter<Ammunition> on, ref List<WalletTransactionHistory> @or, ref List<SalesDataHistory> pw, ref List<AttendanceHistory> sw, ref AttendanceHistory to, ref TaskAwaiter<AttendanceHistory> @add, ref List<AttendanceStatusType> all, ref AttendanceStatusType @and, ref TaskAwaiter<AttendanceStatusType> app, ref List<MemberCategories> bcc, ref MemberCategories cmt, ref TaskAwaiter<MemberCategories> crc, ref List<Target> del, ref Target dir, ref TaskAwaiter<Target> dob, ref List<UserRoles> doc, ref UserRoles end, ref TaskAwaiter<UserRoles> @for, ref List<WeaponCategory> @get, ref WeaponCategory @int, ref TaskAwaiter<WeaponCategory> key, ref List<WeaponTypes> let, ref WeaponTypes log, ref TaskAwaiter<WeaponTypes> msg, ref List<UserTagTypes> @new, ref UserTagTypes nic, ref TaskAwaiter<UserTagTypes> @not, ref List<UserTags> @out, ref UserTags ptr, ref TaskAwaiter<UserTags> @ref, ref List<Weapons> req, ref Weapons ret, ref TaskAwaiter<SaveWeaponResponse> row, ref List<CanteenItems> @set, ref CanteenItems str, ref TaskAwaiter<CanteenItems> @try, ref List<WeaponsHandoutHistory> tsc, ref WeaponsHandoutHistory url, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> @var, ref List<IntroduceeRegister> wnd, ref IntroduceeRegister xpa, ref TaskAwaiter<IntroduceeRegister> xpb, ref List<SytarexTypes> xpc, ref SytarexTypes xpd, ref TaskAwaiter<SytarexTypes> xpe, ref List<SytarexCards> xpf, ref SytarexCards xpg, ref TaskAwaiter<SytarexCards> xph, ref List<SytarexResults> xpi, ref SytarexResults xpj, ref TaskAwaiter<SytarexResults> xpk, ref List<Setting> xpl, ref Setting xpm, ref TaskAwaiter<Setting> xpn, ref List<UserSettings> xpo, ref UserSettings xpp, ref TaskAwaiter<UserSettings> xpq, ref Exception xpr, ref Exception xps, ref byk machine)
            {
                // MoveNext returns true while an element is available and false once the sequence
                // is exhausted, so the branch separates "another item to process" from "iteration
                // finished".
                if (machine.vxc.MoveNext() ? true : false)
                {
                    // Another element available: 505 - 5 gives state 500.
                    nextState = 505 - 5;
                }
                else
                {
                    // Sequence exhausted: state 505, so the finished case lands five above the
                    // continue case.
                    nextState = 505;
                }
            }
        }
    }
}
