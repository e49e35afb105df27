/*
 * Holds four static step methods of the nested struct bzm, which implements IAsyncStateMachine
 * inside LiveSyncServer. Each method takes the same long list of ref parameters, so it reads and
 * writes the caller's variables and the bzm instance xqo directly instead of copies. Each ends by
 * writing integer step codes into a, or into b and c. The steps choose between two codes from a
 * character, reply to a client after an awaited save, reply with an empty JSON object, or pass a
 * caught exception to xqo.wcf. Both replies go through f.Send tagged "Response_" plus
 * xqo.wcr.Request, which links each answer to the request it serves.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private partial struct bzm : IAsyncStateMachine
        {
            /// <summary>
            /// Picks the next step code from the single character in k and changes nothing else.
            /// </summary>
            private static void FailedComCompatibleVersionAttribute(ref int a, ref int b, ref int c, Exception d, ref int e, ref LiveSyncServer f, ref string g, ref int i, ref char k, ref string n, ref string p, ref RequestLiveSyncClientConnect q, ref Exception s, ref string t, ref TaskAwaiter<ShooterDataModel> u, ref ShooterDataModel v, ref DateTime w, ref string x, ref TaskAwaiter<bool> y, ref string @as, ref TaskAwaiter<Attendance> by, ref Attendance db, ref Guid @do, ref string dt, ref TaskAwaiter<WeaponCategory> id, ref WeaponCategory @if, ref string @in, ref TaskAwaiter<Caliber> ip, ref Caliber @is, ref string on, ref TaskAwaiter<SaveWeaponResponse> @or, ref SaveWeaponResponse pw, ref string sw, ref TaskAwaiter<AmmunitionCategories> to, ref AmmunitionCategories @add, ref string all, ref TaskAwaiter<Ammunition> @and, ref Ammunition app, ref string bcc, ref TaskAwaiter<Target> cmt, ref Target crc, ref string del, ref List<WalletTransactionHistory> dir, ref List<WalletTransactionHistory>.Enumerator dob, ref WalletTransactionHistory doc, ref string end, ref SalesDataHistory @for, ref string @get, ref TaskAwaiter<AttendanceHistory> @int, ref AttendanceHistory key, ref string let, ref TaskAwaiter<CaliberTypes> log, ref CaliberTypes msg, ref string @new, ref TaskAwaiter<WeaponTypes> nic, ref WeaponTypes @not, ref string @out, ref TaskAwaiter<AttendanceStatusType> ptr, ref AttendanceStatusType @ref, ref string req, ref TaskAwaiter<MemberCategories> ret, ref MemberCategories row, ref string @set, ref TaskAwaiter<UserRoles> str, ref UserRoles @try, ref string tsc, ref TaskAwaiter<CanteenItems> url, ref CanteenItems @var, ref TaskAwaiter wnd, ref string xpa, ref string xpb, ref string xpc, ref Wallet xpd, ref string xpe, ref TaskAwaiter<IntroduceeRegister> xpf, ref string xpg, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> xph, ref bzf xpi, ref string xpj, ref bzg xpk, ref string xpl, ref bzh xpm, ref string xpn, ref bzi xpo, ref string xpp, ref bzj xpq, ref string xpr, ref string xps, ref TaskAwaiter<SytarexTypes> xpt, ref string xpu, ref TaskAwaiter<SytarexResults> xpv, ref string xpw, ref TaskAwaiter<SytarexCards> xpx, ref string xpy, ref TaskAwaiter<UserTagTypes> xpz, ref string xqa, ref TaskAwaiter<UserTags> xqb, ref string xqc, ref TaskAwaiter<Setting> xqd, ref Setting xqe, ref string xqf, ref TaskAwaiter<UserSettings> xqg, ref TaskAwaiter<PdfResult> xqh, ref PdfResult xqi, ref long xqj, ref string xqk, ref string xql, ref Exception xqm, ref Exception xqn, ref bzm xqo)
            {
                // The comparison gives 1 or 0, so the result can only be 118 or 60. If k is 'W'
                // the code is 1 * 58 + 60 = 118. Any other character, including a lowercase 'w',
                // gives 0 * 58 + 60 = 60.
                int next = (k == 'W' ? 1 : 0) * 58 + 60;
                a = next;
            }

            /// <summary>
            /// Completes the awaited weapon-handout save, reports success to the requesting client,
            /// and then sets a to 388.
            /// </summary>
            private static void MethodBuilderInstantiationFamORAssem(ref int a, ref int b, ref int c, Exception d, ref int e, ref LiveSyncServer f, ref string g, ref int i, ref char k, ref string n, ref string p, ref RequestLiveSyncClientConnect q, ref Exception s, ref string t, ref TaskAwaiter<ShooterDataModel> u, ref ShooterDataModel v, ref DateTime w, ref string x, ref TaskAwaiter<bool> y, ref string @as, ref TaskAwaiter<Attendance> by, ref Attendance db, ref Guid @do, ref string dt, ref TaskAwaiter<WeaponCategory> id, ref WeaponCategory @if, ref string @in, ref TaskAwaiter<Caliber> ip, ref Caliber @is, ref string on, ref TaskAwaiter<SaveWeaponResponse> @or, ref SaveWeaponResponse pw, ref string sw, ref TaskAwaiter<AmmunitionCategories> to, ref AmmunitionCategories @add, ref string all, ref TaskAwaiter<Ammunition> @and, ref Ammunition app, ref string bcc, ref TaskAwaiter<Target> cmt, ref Target crc, ref string del, ref List<WalletTransactionHistory> dir, ref List<WalletTransactionHistory>.Enumerator dob, ref WalletTransactionHistory doc, ref string end, ref SalesDataHistory @for, ref string @get, ref TaskAwaiter<AttendanceHistory> @int, ref AttendanceHistory key, ref string let, ref TaskAwaiter<CaliberTypes> log, ref CaliberTypes msg, ref string @new, ref TaskAwaiter<WeaponTypes> nic, ref WeaponTypes @not, ref string @out, ref TaskAwaiter<AttendanceStatusType> ptr, ref AttendanceStatusType @ref, ref string req, ref TaskAwaiter<MemberCategories> ret, ref MemberCategories row, ref string @set, ref TaskAwaiter<UserRoles> str, ref UserRoles @try, ref string tsc, ref TaskAwaiter<CanteenItems> url, ref CanteenItems @var, ref TaskAwaiter wnd, ref string xpa, ref string xpb, ref string xpc, ref Wallet xpd, ref string xpe, ref TaskAwaiter<IntroduceeRegister> xpf, ref string xpg, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> xph, ref bzf xpi, ref string xpj, ref bzg xpk, ref string xpl, ref bzh xpm, ref string xpn, ref bzi xpo, ref string xpp, ref bzj xpq, ref string xpr, ref string xps, ref TaskAwaiter<SytarexTypes> xpt, ref string xpu, ref TaskAwaiter<SytarexResults> xpv, ref string xpw, ref TaskAwaiter<SytarexCards> xpx, ref string xpy, ref TaskAwaiter<UserTagTypes> xpz, ref string xqa, ref TaskAwaiter<UserTags> xqb, ref string xqc, ref TaskAwaiter<Setting> xqd, ref Setting xqe, ref string xqf, ref TaskAwaiter<UserSettings> xqg, ref TaskAwaiter<PdfResult> xqh, ref PdfResult xqi, ref long xqj, ref string xqk, ref string xql, ref Exception xqm, ref Exception xqn, ref bzm xqo)
            {
                // The response value is thrown away, and this call is made for its side effect.
                // TaskAwaiter.GetResult rethrows any exception from a faulted task, so a failed
                // save stops here before any success text is built or sent.
                xph.GetResult();
                // The five slots alternate fixed text and values. The message reads "Succesfully
                // updated / added: <guid> ( change date: <yyyyMMdd>)", using that exact spelling
                // and those spaces.
                string[] array = new string[5];
                array[0] = "Succesfully updated / added: ";
                string[] array2 = array;
                int num = 1;
                // The row GUID is stored in the ref parameter @do before it is formatted. The
                // caller's variable keeps this value after the method returns.
                @do = xqo.wea.RowGuid;
                array2[num] = @do.ToString();
                array[2] = " ( change date: ";
                string[] array3 = array;
                int num2 = 3;
                // The change date is likewise kept in the caller's w. Only its date part,
                // formatted as yyyyMMdd, goes into the text, so the time of day is lost.
                w = xqo.wea.LastChangeDate;
                array3[num2] = w.ToString("yyyyMMdd");
                array[4] = ")";
                string text = string.Concat(array);
                xpg = text;
                // The reply object is built with App.Engine.CommunicationsPassword and serialized
                // with Newtonsoft.Json. The finished message is placed in Data. The same response
                // ID is passed as the second argument to Send.
                f.Send(JsonConvert.SerializeObject((object)new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                    // Prefixing "Response_" to the incoming request name means each kind of
                    // request gets a fixed reply ID. For example, a request named "SaveX" is
                    // answered as "Response_SaveX".
                    RequestID = "Response_" + xqo.wcr.Request,
                    Data = xpg
                }), "Response_" + xqo.wcr.Request);
                // This path and the empty-reply path in InheritableWellKnownObjectMode both set a
                // to 388, so the two end in the same way.
                a = 388;
            }

            /// <summary>
            /// Handles a caught exception passed in as d. It ends the work by handing that
            /// exception to xqo.wcf and sets the codes in b and c instead of a.
            /// </summary>
            private static void getCustomAttributeTypeAllowTrailingWhite(ref int a, ref int b, ref int c, Exception d, ref int e, ref LiveSyncServer f, ref string g, ref int i, ref char k, ref string n, ref string p, ref RequestLiveSyncClientConnect q, ref Exception s, ref string t, ref TaskAwaiter<ShooterDataModel> u, ref ShooterDataModel v, ref DateTime w, ref string x, ref TaskAwaiter<bool> y, ref string @as, ref TaskAwaiter<Attendance> by, ref Attendance db, ref Guid @do, ref string dt, ref TaskAwaiter<WeaponCategory> id, ref WeaponCategory @if, ref string @in, ref TaskAwaiter<Caliber> ip, ref Caliber @is, ref string on, ref TaskAwaiter<SaveWeaponResponse> @or, ref SaveWeaponResponse pw, ref string sw, ref TaskAwaiter<AmmunitionCategories> to, ref AmmunitionCategories @add, ref string all, ref TaskAwaiter<Ammunition> @and, ref Ammunition app, ref string bcc, ref TaskAwaiter<Target> cmt, ref Target crc, ref string del, ref List<WalletTransactionHistory> dir, ref List<WalletTransactionHistory>.Enumerator dob, ref WalletTransactionHistory doc, ref string end, ref SalesDataHistory @for, ref string @get, ref TaskAwaiter<AttendanceHistory> @int, ref AttendanceHistory key, ref string let, ref TaskAwaiter<CaliberTypes> log, ref CaliberTypes msg, ref string @new, ref TaskAwaiter<WeaponTypes> nic, ref WeaponTypes @not, ref string @out, ref TaskAwaiter<AttendanceStatusType> ptr, ref AttendanceStatusType @ref, ref string req, ref TaskAwaiter<MemberCategories> ret, ref MemberCategories row, ref string @set, ref TaskAwaiter<UserRoles> str, ref UserRoles @try, ref string tsc, ref TaskAwaiter<CanteenItems> url, ref CanteenItems @var, ref TaskAwaiter wnd, ref string xpa, ref string xpb, ref string xpc, ref Wallet xpd, ref string xpe, ref TaskAwaiter<IntroduceeRegister> xpf, ref string xpg, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> xph, ref bzf xpi, ref string xpj, ref bzg xpk, ref string xpl, ref bzh xpm, ref string xpn, ref bzi xpo, ref string xpp, ref bzj xpq, ref string xpr, ref string xps, ref TaskAwaiter<SytarexTypes> xpt, ref string xpu, ref TaskAwaiter<SytarexResults> xpv, ref string xpw, ref TaskAwaiter<SytarexCards> xpx, ref string xpy, ref TaskAwaiter<UserTagTypes> xpz, ref string xqa, ref TaskAwaiter<UserTags> xqb, ref string xqc, ref TaskAwaiter<Setting> xqd, ref Setting xqe, ref string xqf, ref TaskAwaiter<UserSettings> xqg, ref TaskAwaiter<PdfResult> xqh, ref PdfResult xqi, ref long xqj, ref string xqk, ref string xql, ref Exception xqm, ref Exception xqn, ref bzm xqo)
            {
                // The exception is copied into the ref parameter xqn, so the caller can still see
                // the same exception object after this step.
                Exception exception = d;
                xqn = exception;
                // Writes -2 to xqo.wce and clears xqo.wci. Because xqo is passed by ref, these
                // changes land on the caller's bzm instance and not on a copy.
                xqo.wce = -2;
                xqo.wci = null;
                // SetException is called only after the fields above are reset. Any code that runs
                // as a result therefore sees wce already set to -2 and wci already null.
                xqo.wcf.SetException(xqn);
                // This is the only step here that sets both b and c. It leaves a untouched.
                b = 469;
                c = 403;
            }

            /// <summary>
            /// Sends a reply for the current request with an empty JSON object, "{}", as its data
            /// and builds no message. It then sets a to the same code, 388, as the success reply.
            /// </summary>
            private static void InheritableWellKnownObjectMode(ref int a, ref int b, ref int c, Exception d, ref int e, ref LiveSyncServer f, ref string g, ref int i, ref char k, ref string n, ref string p, ref RequestLiveSyncClientConnect q, ref Exception s, ref string t, ref TaskAwaiter<ShooterDataModel> u, ref ShooterDataModel v, ref DateTime w, ref string x, ref TaskAwaiter<bool> y, ref string @as, ref TaskAwaiter<Attendance> by, ref Attendance db, ref Guid @do, ref string dt, ref TaskAwaiter<WeaponCategory> id, ref WeaponCategory @if, ref string @in, ref TaskAwaiter<Caliber> ip, ref Caliber @is, ref string on, ref TaskAwaiter<SaveWeaponResponse> @or, ref SaveWeaponResponse pw, ref string sw, ref TaskAwaiter<AmmunitionCategories> to, ref AmmunitionCategories @add, ref string all, ref TaskAwaiter<Ammunition> @and, ref Ammunition app, ref string bcc, ref TaskAwaiter<Target> cmt, ref Target crc, ref string del, ref List<WalletTransactionHistory> dir, ref List<WalletTransactionHistory>.Enumerator dob, ref WalletTransactionHistory doc, ref string end, ref SalesDataHistory @for, ref string @get, ref TaskAwaiter<AttendanceHistory> @int, ref AttendanceHistory key, ref string let, ref TaskAwaiter<CaliberTypes> log, ref CaliberTypes msg, ref string @new, ref TaskAwaiter<WeaponTypes> nic, ref WeaponTypes @not, ref string @out, ref TaskAwaiter<AttendanceStatusType> ptr, ref AttendanceStatusType @ref, ref string req, ref TaskAwaiter<MemberCategories> ret, ref MemberCategories row, ref string @set, ref TaskAwaiter<UserRoles> str, ref UserRoles @try, ref string tsc, ref TaskAwaiter<CanteenItems> url, ref CanteenItems @var, ref TaskAwaiter wnd, ref string xpa, ref string xpb, ref string xpc, ref Wallet xpd, ref string xpe, ref TaskAwaiter<IntroduceeRegister> xpf, ref string xpg, ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> xph, ref bzf xpi, ref string xpj, ref bzg xpk, ref string xpl, ref bzh xpm, ref string xpn, ref bzi xpo, ref string xpp, ref bzj xpq, ref string xpr, ref string xps, ref TaskAwaiter<SytarexTypes> xpt, ref string xpu, ref TaskAwaiter<SytarexResults> xpv, ref string xpw, ref TaskAwaiter<SytarexCards> xpx, ref string xpy, ref TaskAwaiter<UserTagTypes> xpz, ref string xqa, ref TaskAwaiter<UserTags> xqb, ref string xqc, ref TaskAwaiter<Setting> xqd, ref Setting xqe, ref string xqf, ref TaskAwaiter<UserSettings> xqg, ref TaskAwaiter<PdfResult> xqh, ref PdfResult xqi, ref long xqj, ref string xqk, ref string xql, ref Exception xqm, ref Exception xqn, ref bzm xqo)
            {
                // The envelope matches the success reply in password source, serialization and
                // Send arguments. Only the Data value differs, so a client can tell the two apart
                // by their content but not by ID.
                f.Send(JsonConvert.SerializeObject((object)new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                    // The ID is rebuilt from xqo.wcr.Request exactly as on the success path. The
                    // client therefore receives "Response_" plus its request name whichever reply
                    // is sent.
                    RequestID = "Response_" + xqo.wcr.Request,
                    Data = "{}"
                }), "Response_" + xqo.wcr.Request);
                // Setting a to 388 after the send means the send runs first. An exception thrown
                // by Send or by serialization would leave a unchanged.
                a = 388;
            }
        }
    }
}
