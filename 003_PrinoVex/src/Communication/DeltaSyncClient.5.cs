/*
 * Holds three steps of an asynchronous synchronisation state machine that work on lists of
 * database models decoded from server responses. Each step is a static method that receives every
 * local of the machine by reference, does one small piece of work and writes the number of the
 * next step into state. All three steps have the same parameter types, so they can be called
 * interchangeably with one shared argument list. The only branching data they read are the
 * response text held in closure and the character in kind.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        private partial struct byk : IAsyncStateMachine
        {
            /// <summary>
            /// Unconditional step: it reads none of its other arguments and sets the next state to
            /// the fixed value 569, so every call ends up in the same place.
            /// </summary>
            private static void IEnumeratorResourceConsumptionAttribute(ref int state, ref int b, ref int c, Exception d, ref int e, ref DeltaSyncClient f, ref byf g, ref byh i, ref string k, ref int n, ref char p, ref List<MemberChangedDateResponse> q, ref TaskAwaiter<bool> s, ref TaskAwaiter t, ref List<MemberChangedDateResponse> u, ref TaskAwaiter<IsNewerRecordResponse> v, ref List<Attendance> w, ref TaskAwaiter<Attendance> x, ref List<Caliber> y, ref Caliber @as, ref TaskAwaiter<Caliber> by, ref List<CaliberTypes> db, ref CaliberTypes @do, ref TaskAwaiter<CaliberTypes> dt, ref List<AmmunitionCategories> id, ref AmmunitionCategories @if, ref TaskAwaiter<AmmunitionCategories> @in, ref List<Ammunition> ip, ref Ammunition @is, ref TaskAwaiter<Ammunition> on, ref List<WalletTransactionHistory> @or, ref List<SalesDataHistory> pw, ref List<AttendanceHistory> sw, ref AttendanceHistory to, ref TaskAwaiter<AttendanceHistory> @add, ref List<AttendanceStatusType> all, ref AttendanceStatusType @and, ref TaskAwaiter<AttendanceStatusType> app, ref List<MemberCategories> bcc, ref MemberCategories cmt, ref TaskAwaiter<MemberCategories> crc, ref List<Target> del, ref Target dir, ref TaskAwaiter<Target> dob, ref List<UserRoles> doc, ref UserRoles end, ref TaskAwaiter<UserRoles> @for, ref List<WeaponCategory> @get, ref WeaponCategory @int, ref TaskAwaiter<WeaponCategory> key, ref List<WeaponTypes> let, ref WeaponTypes log, ref TaskAwaiter<WeaponTypes> msg, ref List<UserTagTypes> @new, ref UserTagTypes nic, ref TaskAwaiter<UserTagTypes> @not, ref List<UserTags> @out, ref UserTags ptr, ref TaskAwaiter<UserTags> @ref, ref List<Weapons> req, ref Weapons ret, ref TaskAwaiter<SaveWeaponResponse> row, ref List<CanteenItems> @set, ref CanteenItems str, ref TaskAwaiter<CanteenItems> @try, ref List<WeaponsHandoutHistory> tsc, ref WeaponsHandoutHistory url, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> @var, ref List<IntroduceeRegister> wnd, ref IntroduceeRegister xpa, ref TaskAwaiter<IntroduceeRegister> xpb, ref List<SytarexTypes> xpc, ref SytarexTypes xpd, ref TaskAwaiter<SytarexTypes> xpe, ref List<SytarexCards> xpf, ref SytarexCards xpg, ref TaskAwaiter<SytarexCards> xph, ref List<SytarexResults> xpi, ref SytarexResults xpj, ref TaskAwaiter<SytarexResults> xpk, ref List<Setting> xpl, ref Setting xpm, ref TaskAwaiter<Setting> xpn, ref List<UserSettings> xpo, ref UserSettings xpp, ref TaskAwaiter<UserSettings> xpq, ref Exception xpr, ref Exception xps, ref byk xpt)
            {
                // Because state is passed by reference, this write is the step's whole effect.
                state = 569;
            }

            /// <summary>
            /// Decodes the data of the response held in the closure into caliber type records, then
            /// picks one of two next states depending on whether decoding gave a list.
            /// </summary>
            private static void getDaylightNamecPropertiesToTest(ref int state, ref int b, ref int c, Exception d, ref int e, ref DeltaSyncClient f, ref byf g, ref byh closure, ref string k, ref int n, ref char p, ref List<MemberChangedDateResponse> q, ref TaskAwaiter<bool> s, ref TaskAwaiter t, ref List<MemberChangedDateResponse> u, ref TaskAwaiter<IsNewerRecordResponse> v, ref List<Attendance> w, ref TaskAwaiter<Attendance> x, ref List<Caliber> y, ref Caliber @as, ref TaskAwaiter<Caliber> by, ref List<CaliberTypes> caliberTypes, ref CaliberTypes @do, ref TaskAwaiter<CaliberTypes> dt, ref List<AmmunitionCategories> id, ref AmmunitionCategories @if, ref TaskAwaiter<AmmunitionCategories> @in, ref List<Ammunition> ip, ref Ammunition @is, ref TaskAwaiter<Ammunition> on, ref List<WalletTransactionHistory> @or, ref List<SalesDataHistory> pw, ref List<AttendanceHistory> sw, ref AttendanceHistory to, ref TaskAwaiter<AttendanceHistory> @add, ref List<AttendanceStatusType> all, ref AttendanceStatusType @and, ref TaskAwaiter<AttendanceStatusType> app, ref List<MemberCategories> bcc, ref MemberCategories cmt, ref TaskAwaiter<MemberCategories> crc, ref List<Target> del, ref Target dir, ref TaskAwaiter<Target> dob, ref List<UserRoles> doc, ref UserRoles end, ref TaskAwaiter<UserRoles> @for, ref List<WeaponCategory> @get, ref WeaponCategory @int, ref TaskAwaiter<WeaponCategory> key, ref List<WeaponTypes> let, ref WeaponTypes log, ref TaskAwaiter<WeaponTypes> msg, ref List<UserTagTypes> @new, ref UserTagTypes nic, ref TaskAwaiter<UserTagTypes> @not, ref List<UserTags> @out, ref UserTags ptr, ref TaskAwaiter<UserTags> @ref, ref List<Weapons> req, ref Weapons ret, ref TaskAwaiter<SaveWeaponResponse> row, ref List<CanteenItems> @set, ref CanteenItems str, ref TaskAwaiter<CanteenItems> @try, ref List<WeaponsHandoutHistory> tsc, ref WeaponsHandoutHistory url, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> @var, ref List<IntroduceeRegister> wnd, ref IntroduceeRegister xpa, ref TaskAwaiter<IntroduceeRegister> xpb, ref List<SytarexTypes> xpc, ref SytarexTypes xpd, ref TaskAwaiter<SytarexTypes> xpe, ref List<SytarexCards> xpf, ref SytarexCards xpg, ref TaskAwaiter<SytarexCards> xph, ref List<SytarexResults> xpi, ref SytarexResults xpj, ref TaskAwaiter<SytarexResults> xpk, ref List<Setting> xpl, ref Setting xpm, ref TaskAwaiter<Setting> xpn, ref List<UserSettings> xpo, ref UserSettings xpp, ref TaskAwaiter<UserSettings> xpq, ref Exception xpr, ref Exception xps, ref byk xpt)
            {
                // The JSON literal null gives a null list, while an empty array "[]" gives an
                // empty but non-null list, so an empty array still counts as having items below.
                List<CaliberTypes>? decoded = JsonConvert.DeserializeObject<List<CaliberTypes>?>(closure.response.Data);
                // The decoded list is written back through the ref parameter, so later steps see
                // it in caliberTypes after this step returns.
                caliberTypes = decoded;
                int hasItems;
                // hasItems is a 0 or 1 flag that only records whether the list exists, not how
                // many entries it holds.
                if (caliberTypes == null) hasItems = 0; else
                {
                    hasItems = 1;
                }
                // Turns the flag into a state number without a branch: a null list gives 0 * 1 +
                // 225 = 225, and any list, even an empty one, gives 1 * 1 + 225 = 226.
                int nextState = hasItems * 1 + 225;
                state = nextState;
            }

            /// <summary>
            /// Chooses the next state from the character in kind alone, and leaves every other
            /// argument unchanged.
            /// </summary>
            private static void MethodOnTypeBuilderInstantiationsetExternalThreading(ref int state, ref int b, ref int c, Exception d, ref int e, ref DeltaSyncClient f, ref byf g, ref byh i, ref string k, ref int n, ref char kind, ref List<MemberChangedDateResponse> q, ref TaskAwaiter<bool> s, ref TaskAwaiter t, ref List<MemberChangedDateResponse> u, ref TaskAwaiter<IsNewerRecordResponse> v, ref List<Attendance> w, ref TaskAwaiter<Attendance> x, ref List<Caliber> y, ref Caliber @as, ref TaskAwaiter<Caliber> by, ref List<CaliberTypes> db, ref CaliberTypes @do, ref TaskAwaiter<CaliberTypes> dt, ref List<AmmunitionCategories> id, ref AmmunitionCategories @if, ref TaskAwaiter<AmmunitionCategories> @in, ref List<Ammunition> ip, ref Ammunition @is, ref TaskAwaiter<Ammunition> on, ref List<WalletTransactionHistory> @or, ref List<SalesDataHistory> pw, ref List<AttendanceHistory> sw, ref AttendanceHistory to, ref TaskAwaiter<AttendanceHistory> @add, ref List<AttendanceStatusType> all, ref AttendanceStatusType @and, ref TaskAwaiter<AttendanceStatusType> app, ref List<MemberCategories> bcc, ref MemberCategories cmt, ref TaskAwaiter<MemberCategories> crc, ref List<Target> del, ref Target dir, ref TaskAwaiter<Target> dob, ref List<UserRoles> doc, ref UserRoles end, ref TaskAwaiter<UserRoles> @for, ref List<WeaponCategory> @get, ref WeaponCategory @int, ref TaskAwaiter<WeaponCategory> key, ref List<WeaponTypes> let, ref WeaponTypes log, ref TaskAwaiter<WeaponTypes> msg, ref List<UserTagTypes> @new, ref UserTagTypes nic, ref TaskAwaiter<UserTagTypes> @not, ref List<UserTags> @out, ref UserTags ptr, ref TaskAwaiter<UserTags> @ref, ref List<Weapons> req, ref Weapons ret, ref TaskAwaiter<SaveWeaponResponse> row, ref List<CanteenItems> @set, ref CanteenItems str, ref TaskAwaiter<CanteenItems> @try, ref List<WeaponsHandoutHistory> tsc, ref WeaponsHandoutHistory url, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> @var, ref List<IntroduceeRegister> wnd, ref IntroduceeRegister xpa, ref TaskAwaiter<IntroduceeRegister> xpb, ref List<SytarexTypes> xpc, ref SytarexTypes xpd, ref TaskAwaiter<SytarexTypes> xpe, ref List<SytarexCards> xpf, ref SytarexCards xpg, ref TaskAwaiter<SytarexCards> xph, ref List<SytarexResults> xpi, ref SytarexResults xpj, ref TaskAwaiter<SytarexResults> xpk, ref List<Setting> xpl, ref Setting xpm, ref TaskAwaiter<Setting> xpn, ref List<UserSettings> xpo, ref UserSettings xpp, ref TaskAwaiter<UserSettings> xpq, ref Exception xpr, ref Exception xps, ref byk xpt)
            {
                // The comparison is case-sensitive. For example, kind 'I' gives 1 * 52 + 30 = 82,
                // while 'i', any other letter or '\0' gives 0 * 52 + 30 = 30.
                int nextState = (kind == 'I' ? 1 : 0) * 52 + 30;
                state = nextState;
            }
        }
    }
}
