/*
 * Pulls a list of changed-record markers from a remote peer over a TCP session, keeps the markers
 * whose records are newer on the remote side, then fetches each kept record by id and writes it
 * into the local database according to its record type. The class derives from SyncClient, and the
 * connection, the Send and Receive calls, the db handle, the logger and the admin-bypass settings
 * all come from that base. Every request in the session is a Send followed by a Receive, so
 * replies are paired with requests only by their order. Progress runs from 0 to 100 twice, once
 * while comparing and once while syncing, and then is set to 100 at the end. Errors go to the
 * onError callback, and onSyncSuccess fires only if every stage finishes.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Carries no state of its own. Every member it uses without a receiver, such as Connect, Send,
    /// Receive, db, _Log, _RemoteIP, AdminBypass, RemoteUserIds, ProcessRequest and
    /// ProcessGatewayNotification, comes from the SyncClient base, so the session and the database
    /// handle are shared with that class.
    /// </summary>
    class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Runs the whole delta sync in four stages: handshake, comparison, per-record sync and
        /// finalization. The callbacks onLog, onError and progress are invoked without null checks,
        /// so callers must pass non-null delegates. Only onSyncSuccess is tested for null. The
        /// method reports failures through onError instead of throwing.
        /// </summary>
        public async Task StartSyncingDifference(Action<string> onLog, Action<string> onError, Action<int> progress, Action onSyncSuccess)
        {
            // Any exception raised inside this block is reported to onError by message only, and
            // the sync then ends without reaching stage four. Sources include Connect, Send and
            // Receive, the explicit "Invalid response" throws, and awaited database calls.
            try
            {
                // ========================================================================
                // STAGE 1: CONNECT AND HANDSHAKE
                // ========================================================================
                Connect();
                // Asks the remote side for its list of changed record ids. The Receive on the next
                // line must read the reply to this exact request, because later exchanges on the
                // same connection rely on that request and reply order.
                Send(Net.Send(TCPHeaders.RequestChangedIds), true);
                ResponseMsg memberChangedDatesResponseMsg = Receive();
                // Logs the raw reply payload together with the remote address at information level
                // before any checks run, so error replies are logged too.
                _Log.LogInformation("({ip}): {data}", _RemoteIP, memberChangedDatesResponseMsg.response.Data);
                // An error reply ends the sync at this point. Its message is passed to onError,
                // and the method returns before the confirmation below is sent. No exception is
                // raised, so the catch block is not involved.
                if (memberChangedDatesResponseMsg.response.ResponseType1 == ResponseTypes.Error){
                    onError(memberChangedDatesResponseMsg.response.Message);
                    return;
                }
                // Confirms receipt of the changed-id list. The confirmation is sent only after the
                // reply has passed the error check, and before any record requests go out.
                Net.SendConfirm(this, TCPHeaders.None);
                // The as cast yields null when Data is anything other than a
                // List<MemberChangedDateResponse>, for example a different collection type. The
                // null check that follows turns that case into an onError report and an early
                // return.
                List<MemberChangedDateResponse> memberChangedDates = memberChangedDatesResponseMsg.response.Data as List<MemberChangedDateResponse>;
                if (memberChangedDates == null){
                    onError("Failed to parse response member changed dates to List<MemberChangedDate>");
                    return;
                }
                // ========================================================================
                // STAGE 2: Compare with this database
                // ========================================================================
                int number = 0;
                // Collects the markers that will be synced in stage three. Its order follows the
                // remote list, so records are fetched in the order the remote side sent them.
                List<MemberChangedDateResponse> changedMemberIds = new List<MemberChangedDateResponse>();
                foreach (MemberChangedDateResponse changedDates in memberChangedDates)
                {
                    //Admin bypass
                    if(changedDates.RecordType == RecordTypes.Person && AdminBypass && (RemoteUserIds == null || !RemoteUserIds.Contains(changedDates.RecordId))){
                        // The continue skips the IsNewerRecord call, so a bypassed Person marker
                        // is queued even if the local copy is as new or newer.
                        changedMemberIds.Add(changedDates);
                        continue;
                    }
                    number++;
                    // Integer arithmetic truncates the percentage. With 3 markers, the first gives
                    // 1*100/3 = 33, the second 66 and the third 100. An empty list never enters
                    // the loop, so there is no division by zero.
                    var progressPercentage = number * 100 / memberChangedDates.Count;
                    progress(progressPercentage);
                    // Compares each marker with the local database one at a time, awaiting each
                    // check in turn. Only the NewerOnRemote state queues the marker. Any other
                    // state drops it from the sync.
                    IsNewerRecordResponse isNewer = await db.IsNewerRecord(changedDates);
                    if (isNewer.State == IsNewerRecordState.NewerOnRemote) changedMemberIds.Add(changedDates);
                }
                // ========================================================================
                // STAGE 3: Sync different members
                // ========================================================================
                StringBuilder outputBuilder = new StringBuilder();
                var id = 0;
                // For each queued marker, fetches the record from the remote side and writes it
                // locally. A thrown exception stops the loop and every remaining marker. An
                // onError report alone lets the loop go on, except in the two branches that
                // return.
                foreach (MemberChangedDateResponse changedMember in changedMemberIds)
                {
                    id++;
                    // The percentage is computed in double and then truncated by the cast. For
                    // example, the 2nd of 3 markers gives 66.67, reported as 66, and the last
                    // always gives 100.
                    var progressPercentage = (int)(id * 100.0 / changedMemberIds.Count);
                    progress(progressPercentage);

                    TCPHeaders header = TCPHeaders.None;
                    // The marker's record id is used as the lookup key in every branch below.
                    // Branches that talk to the connection directly send it as a string.
                    var ids = changedMember.RecordId;
                    QueryTypes queryType = changedMember.QueryType;
                    string data;
                    string contentType;

                    switch (changedMember.RecordType)
                    {
                        case RecordTypes.AttendanceHistory:
                            {
                                AttendanceHistory attendanceHistory;

                                // This branch runs three request and reply exchanges in a fixed
                                // order: the history record, then its Attendance by AttendanceId,
                                // then its AttendanceStatusType. Each reply must carry the
                                // RequestById header, the Text response type and the expected
                                // record type, or the exchange throws and ends the whole sync.
                                Send(Net.Send(TCPHeaders.RequestById, ids.ToString(), RecordTypes.AttendanceHistory), true);
                                ResponseMsg msg = Receive();
                                if (msg.response.Header != TCPHeaders.RequestById) throw new Exception($"Invalid response {TCPHeaders.RequestById}");
                                if (msg.response.ResponseType1 != ResponseTypes.Text) throw new Exception($"Invalid response {ResponseTypes.Text}");
                                if (msg.response.RecordType != RecordTypes.AttendanceHistory) throw new Exception($"Invalid response {RecordTypes.AttendanceHistory}");
                                // A payload that is not an AttendanceHistory leaves this null. The
                                // next line then throws while reading AttendanceId, and the outer
                                // catch reports that exception.
                                attendanceHistory = msg.response.Data as AttendanceHistory;

                                Send(Net.Send(TCPHeaders.RequestById, attendanceHistory.AttendanceId.ToString(), RecordTypes.Attendance), true);
                                msg = Receive();
                                if (msg.response.Header != TCPHeaders.RequestById) throw new Exception($"Invalid response {TCPHeaders.RequestById}");
                                if (msg.response.ResponseType1 != ResponseTypes.Text) throw new Exception($"Invalid response {ResponseTypes.Text}");
                                if (msg.response.RecordType != RecordTypes.Attendance) throw new Exception($"Invalid response {RecordTypes.Attendance}");
                                var attendance = msg.response.Data as Attendance;

                                Send(Net.Send(TCPHeaders.RequestById, attendanceHistory.AttendanceStatusType.ToString(), RecordTypes.AttendanceStatusType), true);
                                msg = Receive();
                                if (msg.response.Header != TCPHeaders.RequestById) throw new Exception($"Invalid response {TCPHeaders.RequestById}");
                                if (msg.response.ResponseType1 != ResponseTypes.Text) throw new Exception($"Invalid response {ResponseTypes.Text}");
                                if (msg.response.RecordType != RecordTypes.AttendanceStatusType) throw new Exception($"Invalid response {RecordTypes.AttendanceStatusType}");
                                var attendanceStatusType = msg.response.Data as AttendanceStatusType;

                                // The marker's query type selects the local write: Create adds the
                                // record, Delete removes it and Save updates it. A failed write is
                                // reported through the returned Exception and does not throw. Any
                                // other query type is reported as invalid and the loop moves on.
                                if (queryType == QueryTypes.Create){
                                    var historyResult = await db.AddAttendanceHistory(attendanceHistory, true);
                                    if (historyResult.Exception != null) onError(historyResult.Exception.Message);
                                }
                                else if (queryType == QueryTypes.Delete){
                                    var deledeResult = await db.DeleteAttendanceHistory(attendanceHistory, true);
                                    if (deledeResult.Exception != null) onError(deledeResult.Exception.Message);
                                }
                                else if (queryType == QueryTypes.Save){
                                    var saveResult = await db.SaveAttendanceHistory(attendanceHistory, true);
                                    if (saveResult.Exception != null) onError(saveResult.Exception.Message);
                                }
                                else onError($"Invalid query type: {queryType}");
                                break;
                            }
                        case RecordTypes.Attendance:
                            {
                                // Most record types follow this pattern. ProcessRequest fetches
                                // the record by id, and the three independent checks each report
                                // to onError. A null result fails the type pattern as well, so it
                                // produces two messages for the same entry. The local write uses
                                // Add whatever the query type, and it runs only when the pattern
                                // matches, which also binds the typed variable.
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single attendance: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data attendance");
                                if (result.data is Attendance attendance == false) onError($"Invalid data type Attendance for ({id}) {changedMember.RecordType}");
                                else await db.AddAttendance(attendance);
                                break;
                            }
                        case RecordTypes.Caliber:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single caliber: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data caliber");
                                if (result.data is Caliber caliber == false) onError($"Invalid data type Caliber for ({id}) {changedMember.RecordType}");
                                else await db.AddCaliber(caliber);
                                break;
                            }
                        case RecordTypes.CaliberTypes:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single caliber type: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data caliber type");
                                if (result.data is CaliberTypes caliberTypes == false) onError($"Invalid data type CaliberTypes for ({id}) {changedMember.RecordType}");
                                else await db.AddCaliberType(caliberTypes);
                                break;
                            }
                        case RecordTypes.AmmunitionCategories:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single ammunition category: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data ammunition category");
                                if (result.data is AmmunitionCategories ammunitionCategories == false) onError($"Invalid data type AmmunitionCategories for ({id}) {changedMember.RecordType}");
                                else await db.AddAmmunitionCategory(ammunitionCategories);
                                break;
                            }
                        case RecordTypes.Ammunition:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single ammunition: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data ammunition");
                                if (result.data is Ammunition ammunition == false) onError($"Invalid data type Ammunition for ({id}) {changedMember.RecordType}");
                                else await db.AddAmmunition(ammunition);
                                break;
                            }
                        case RecordTypes.WalletTransactionHistory:
                            {
                                // The wallet history request is always made with QueryTypes.Sync,
                                // whatever the marker's query type. The returned header, data and
                                // content type are copied into the loop's locals.
                                GatewayResponse response = await ProcessGatewayNotification(this, changedMember.RecordType, QueryTypes.Sync);

                                header = response.header;
                                data = response.data;
                                contentType = response.contentType;

                                // Deserializes only when the content type marks a list. A single
                                // WalletTransactionHistory content type passes the switch below
                                // without a report but leaves this null, so it ends at the null
                                // check further down.
                                List<WalletTransactionHistory>? walletTransactionHistoryResponse = contentType == RecordTypes.ListOfWalletTransactionHistory ? Newtonsoft.Json.JsonConvert.DeserializeObject<List<PrinoVex.Database.Models.WalletTransactionHistory>>(data) : null;
                                switch (contentType)
                                {
                                    case RecordTypes.WalletTransactionHistory:
                                    case RecordTypes.ListOfWalletTransactionHistory:
                                        break;
                                    case RecordTypes.Empty:
                                        // Both messages are in Dutch, like the other user-facing
                                        // text in the gateway branches. Net.GetMethodName receives
                                        // a lambda and supplies a method name for the message. The
                                        // lambda passes the marker's query type, not Sync.
                                        onError($"Ongeldige reactie bij de Stand history in functie {Net.GetMethodName(() => ProcessGatewayNotification(this, changedMember.RecordType, changedMember.QueryType))}");
                                        break;
                                    default:
                                        onError($"Gedetecteerd ongeldig data type {(string.IsNullOrEmpty(contentType) ? "Onbekend" : contentType)} in de changelog RecordType Wallet History");
                                        break;
                                }
                                // A null list reports the raw response data and returns from the
                                // whole method. The remaining markers, the final 100 percent
                                // update and onSyncSuccess are all skipped, and because nothing is
                                // thrown, the catch block does not run.
                                if (walletTransactionHistoryResponse == null)
                                {
                                    onError(data);
                                    return;
                                }

                                // Imports the whole transaction list in a single bulk call, and no
                                // per-item result is checked here.
                                await db.ExecuteImportBulkAccountsStand(walletTransactionHistoryResponse);
                                break;
                            }
                        case RecordTypes.SalesDataHistory:
                            {
                                // Uses the same direct exchange as the attendance history branch,
                                // with a single request. A reply with the wrong header, response
                                // type or record type throws and ends the sync.
                                Send(Net.Send(TCPHeaders.RequestById, ids.ToString(), RecordTypes.SalesDataHistory), true);
                                ResponseMsg msg = Receive();
                                if (msg.response.Header != TCPHeaders.RequestById) throw new Exception($"Invalid response {TCPHeaders.RequestById}");
                                if (msg.response.ResponseType1 != ResponseTypes.Text) throw new Exception($"Invalid response {ResponseTypes.Text}");
                                if (msg.response.RecordType != RecordTypes.SalesDataHistory) throw new Exception($"Invalid response {RecordTypes.SalesDataHistory}");
                                var history = msg.response.Data as SalesDataHistory;

                                // Dispatches on query type as in the attendance history branch.
                                // These sale-history calls take only the record, with no second
                                // argument.
                                if (queryType == QueryTypes.Create){
                                    var createResult = await db.AddSaleHistory(history);
                                    if(createResult.Exception != null) onError(createResult.Exception.Message);
                                }
                                else if (queryType == QueryTypes.Delete){
                                    var deleteResult = await db.DeleteSaleHistory(history);
                                    if(deleteResult.Exception != null) onError(deleteResult.Exception.Message);
                                }
                                else if (queryType == QueryTypes.Save){
                                    var saveResult = await db.SaveSaleHistory(history);
                                    if(saveResult.Exception != null) onError(saveResult.Exception.Message);
                                }
                                else onError($"Invalid query type: {queryType}");
                                break;
                            }
                        case RecordTypes.AttendanceStatusType:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single attendance status: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get attendance status");
                                if (result.data is AttendanceStatusType attendanceStatusType == false) onError($"Invalid data type AttendanceStatusType for ({id}) {changedMember.RecordType}");
                                else await db.AddAttendanceStatusType(attendanceStatusType);
                                break;
                            }
                        case RecordTypes.MemberCategories:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single member category: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data member category");
                                if (result.data is MemberCategories memberCategories == false) onError($"Invalid data type MemberCategories for ({id}) {changedMember.RecordType}");
                                else await db.AddMemberCategory(memberCategories);
                                break;
                            }
                        case RecordTypes.Targets:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single target: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data target");
                                if (result.data is Target target == false) onError($"Invalid data type Target for ({id}) {changedMember.RecordType}");
                                else await db.AddTarget(target);
                                break;
                            }
                        case RecordTypes.UserRoles:
                            {
                                // Unlike the wallet branch, this request passes the marker's own
                                // query type to the gateway.
                                GatewayResponse response = await ProcessGatewayNotification(this, changedMember.RecordType, changedMember.QueryType);

                                header = response.header;
                                data = response.data;
                                contentType = response.contentType;

                                // Deserializes when the content type marks a list of user roles or
                                // a single role. Any other content leaves it null.
                                List<UserRoles>? rolesResponse = contentType == RecordTypes.ListOfUserRoles ? Newtonsoft.Json.JsonConvert.DeserializeObject<List<PrinoVex.Database.Models.UserRoles>>(data)
                                    : contentType == RecordTypes.UserRoles ? new List<UserRoles> { Newtonsoft.Json.JsonConvert.DeserializeObject<PrinoVex.Database.Models.UserRoles>(data) } : null;
                                switch (contentType)
                                {
                                    case RecordTypes.UserRoles:
                                    case RecordTypes.ListOfUserRoles:
                                        break;
                                    case RecordTypes.Empty:
                                        // An Empty content type reports the raw data as the error
                                        // text. Because rolesResponse stays null for this content
                                        // type, the null check below also reports and ends the
                                        // sync.
                                        onError(data);
                                        break;
                                    default:
                                        onError($"Ongeldig data type {(string.IsNullOrEmpty(contentType) ? "Onbekend" : contentType)} in changedId UserRoles");
                                        break;
                                }

                                // Like the wallet branch, this return ends the whole sync without
                                // an exception, so remaining markers, the final progress update
                                // and onSyncSuccess are skipped.
                                if (rolesResponse == null)
                                {
                                    onError($"Invalid data type UserRoles for ({id}) {changedMember.RecordType}");
                                    return;
                                }

                                // A single role arrives as a one-element list, so the same loop
                                // stores both shapes, awaiting each AddUserRole in turn.
                                foreach (UserRoles userRoles in rolesResponse)
                                    await db.AddUserRole(userRoles);
                                break;
                            }
                        case RecordTypes.WeaponCategories:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single weapon category: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data weapon category");
                                if (result.data is WeaponCategory weaponCategory == false) onError($"Invalid data type WeaponCategory for ({id}) {changedMember.RecordType}");
                                else await db.AddWeaponCategory(weaponCategory);
                                break;
                            }
                        case RecordTypes.WeaponType:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single weapon type: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get weapon type");
                                if (result.data is WeaponTypes weaponType == false) onError($"Invalid data type WeaponType for ({id}) {changedMember.RecordType}");
                                else await db.AddWeaponType(weaponType);
                                break;
                            }
                        case RecordTypes.UserTagTypes:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single user tag type: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get user tag type");
                                if (result.data is UserTagTypes utagType == false) onError($"Invalid data type UserTagTypes for ({id}) {changedMember.RecordType}");
                                else await db.AddUserTagType(utagType);
                                break;
                            }
                        case RecordTypes.UserTags:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single user tag: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get user tag");
                                if (result.data is UserTags utag == false) onError($"Invalid data type UserTags for ({id}) {changedMember.RecordType}");
                                else await db.AddUserTag(utag);
                                break;
                            }
                        case RecordTypes.Weapons:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single weapon: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get weapon");
                                if (result.data is Weapons weapon == false) onError($"Invalid data type Weapon for ({id}) {changedMember.RecordType}");
                                else {
                                    // This is the only ProcessRequest branch that inspects the
                                    // result of the local write. A returned Exception is passed to
                                    // onError.
                                    SaveWeaponResponse responseWeapon = await db.AddWeapon(weapon);
                                    if(responseWeapon.Exception != null) onError(responseWeapon.Exception.Message);
                                }
                                break;
                            }
                        case RecordTypes.CanteenItems:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single canteenitem: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get canteenitem");
                                if (result.data is CanteenItems canteenItems == false) onError($"Invalid data type CanteenItems for ({id}) {changedMember.RecordType}");
                                else await db.AddCanteenItem(canteenItems);
                                break;
                            }
                        case RecordTypes.WeaponHandoutHistory:
                            {
                                Send(Net.Send(TCPHeaders.RequestById, ids.ToString(), RecordTypes.WeaponHandoutHistory), true);
                                ResponseMsg msg = Receive();
                                if (msg.response.Header != TCPHeaders.RequestById) throw new Exception($"Invalid response {TCPHeaders.RequestById}");
                                if (msg.response.ResponseType1 != ResponseTypes.Text) throw new Exception($"Invalid response {ResponseTypes.Text}");
                                if (msg.response.RecordType != RecordTypes.WeaponHandoutHistory) throw new Exception($"Invalid response {RecordTypes.WeaponHandoutHistory}");
                                var history = msg.response.Data as WeaponsHandoutHistory;

                                if (queryType == QueryTypes.Create){
                                    SaveWeaponHandoutHistoryResponse deleteResult;
                                    // For Create, a history entry flagged IsReverted is stored
                                    // through the revert call instead of the add call, and both
                                    // return the same response type.
                                    if (history.IsReverted) deleteResult = await db.RevertWeaponHandoutHistory(history, false);
                                    else deleteResult = await db.AddWeaponHandoutHistory(history, false);
                                    if (deleteResult.Exception != null) onError(deleteResult.Exception.Message);
                                }
                                else if (queryType == QueryTypes.Delete){
                                    // A null history, produced when the payload is not a
                                    // WeaponsHandoutHistory, is passed to the database call
                                    // unchanged, because this branch does not dereference it
                                    // first.
                                    var deleteResult = await db.DeleteWeaponHandoutHistory(history);
                                    if (deleteResult.Exception != null) onError(deleteResult.Exception.Message);
                                }
                                else if (queryType == QueryTypes.Save){
                                    var saveResult = await db.SaveWeaponHandoutHistory(history);
                                    if (saveResult.Exception != null) onError(saveResult.Exception.Message);
                                }
                                else onError($"Invalid query type: {queryType}");
                                break;
                            }
                        case RecordTypes.IntroduceeRegister:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single introducee register: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data introducee register");
                                if (result.data is IntroduceeRegister introduceeRegister == false) onError($"Invalid data type IntroduceeRegister for ({id}) {changedMember.RecordType}");
                                else await db.AddIntroduceeRegister(introduceeRegister);
                                break;
                            }
                        case RecordTypes.SytarexTypes:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single sytarex type: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get sytarex type");
                                if (result.data is SytarexTypes sytarexType == false) onError($"Invalid data type SytarexType for ({id}) {changedMember.RecordType}");
                                else await db.AddSytarexType(sytarexType);
                                break;
                            }
                        case RecordTypes.SytarexCards:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single sytarex card: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get sytarex card");
                                if (result.data is SytarexCards sytarexCard == false) onError($"Invalid data type SytarexCard for ({id}) {changedMember.RecordType}");
                                else await db.AddSytarexCard(sytarexCard);
                                break;
                            }
                        case RecordTypes.SytarexResults:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single sytarex result: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get sytarex result");
                                if (result.data is SytarexResults sytarexResult == false) onError($"Invalid data type SytarexResult for ({id}) {changedMember.RecordType}");
                                else await db.AddSytarexResult(sytarexResult);
                                break;
                            }
                        case RecordTypes.Setting:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting setting setting: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get setting setting");
                                if (result.data is Setting setting == false) onError($"Invalid data type Setting for ({id}) {changedMember.RecordType}");
                                else await db.AddSetting(setting);
                                break;
                            }
                        case RecordTypes.UserSettings:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single user setting: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get user setting");
                                if (result.data is UserSettings userSetting == false) onError($"Invalid data type UserSettings for ({id}) {changedMember.RecordType}");
                                else await db.AddUserSetting(userSetting);
                                break;
                            }
                        case RecordTypes.CalibersOrders:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single weapon order: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get data weapon order");
                                // The CalibersOrders marker is expected to carry a WeaponOrder.
                                // The order, like the two stock branches below, is written with a
                                // Save call rather than an Add call.
                                if (result.data is WeaponOrder weaponOrder == false) onError($"Invalid data type WeaponOrder for ({id}) {changedMember.RecordType}");
                                else await db.SaveWeaponOrder(weaponOrder);
                                break;
                            }
                        case RecordTypes.AmmunitionStock:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting single ammunition stock: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get ammunition stock");
                                if (result.data is AmmunitionStock ammoStock == false) onError($"Invalid data type AmunnitionStock for ({id}) {changedMember.RecordType}");
                                else await db.SaveAmmunitionStock(ammoStock);
                                break;
                            }
                        case RecordTypes.WeaponStock:
                            {
                                var result = await ProcessRequest(this, new ProcessRequestModel(TCPHeaders.RequestById, ids, queryType, null, changedMember.RecordType));
                                if (result.ex != null) onError($"An error occurred while getting weapon stock: {result.ex.Message}");
                                if (result.data == null) onError($"Unable to get weapon stock");
                                if (result.data is WeaponStock builtStock == false) onError($"Invalid data type WeaponStock for ({id}) {changedMember.RecordType}");
                                else await db.SaveWeaponStock(builtStock);
                                break;
                            }
                        default:
                            {
                                // An unrecognised record type is reported, and the loop continues
                                // with the next marker.
                                onError($"Unknown type {changedMember.RecordType}");
                            }
                            break;
                    }

                    onLog($"{outputBuilder.ToString()}");
                }

                // ========================================================================
                // STAGE 4: FINALIZATION
                // ========================================================================

                float outDistanceProgress = 100f;
                // Stage four is reached only when every marker was processed without a return or
                // an uncaught exception. Convert.ToInt32(100f) gives 100, so the final report is
                // always exactly 100.
                progress(
                    Convert.ToInt32(outDistanceProgress)
                );

                // Success is signalled only after the final progress update, and only when the
                // caller supplied a callback.
                if (onSyncSuccess != null) onSyncSuccess();
            }
            catch (Exception err) { onError(err.Message); }
        }
    }
}
