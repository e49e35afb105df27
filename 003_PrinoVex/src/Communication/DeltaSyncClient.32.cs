/*
 * Takes one received sync message as raw JSON text, records it as a SyncInfo row, reads its action
 * name and runs the handling for that action inside a single switch. Most branches parse the text
 * into a typed response, take the entity in its Content and write it through DbHelper.Instance,
 * logging only when the save reports success. Delete branches read just an Id from the message,
 * load the stored row, apply that type's mark method and save the row back. Batch branches save
 * list items one at a time and stop at the first failed save. The member-changed and pass-all-data
 * branches also use the class's shared connection state: NamedPipeClientStream is passed along and
 * can be replaced, while dbClient, IsDbClientInitialized and clientDone are read and updated
 * around the key returned by Get48CharKey.
 */
using System;
using System.Collections.Generic;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.View;
using PrinoVex.Classes.SideMenu;
using PrinoVex.Helper;
using PrinoVex.Database;
using PrinoVex.Communication.Models.Request;
using PrinoVex.Communication.Models.Response;
using PrinoVex.Communication.Models.Response.EntityResponse;
using PrinoVex.Helper.AttendanceHelpers;
using PrinoVex.Resources.Strings;
using PrinoVex.Classes.MainMenu;
using PrinoVex.Extended;
using System.Timers;
using Microsoft.Maui.Controls.Shapes;
using System.Diagnostics;
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Entry point for one message. As an async void method it returns control to its caller at
        /// the first await, so the caller cannot await the rest of the work. Nothing in this method
        /// stops another call from starting before this one has finished its database writes, and
        /// shared members such as NamedPipeClientStream, dbClient, IsDbClientInitialized and
        /// clientDone are read and written across those awaits.
        /// </summary>
        public async void HandleSync(string receivedText)
        {
            var sizeInBytes = NetworkHelper.GetMessageSize(receivedText);

            // The raw text is stored as a SyncInfo row before any parsing. Every message that gets
            // this far is recorded this way, including ones the guard below rejects and ones whose
            // action matches no case in the switch.
            SyncInfo dsi = new SyncInfo(receivedText);
            DbHelper.Instance.Insert(dsi);

            // SyncMock is used only to read the action name; each branch parses the same text
            // again into its own model. A null mock, a null action or an empty action (Length <= 0
            // only holds for length zero) writes the raw text to the debug output and ends the
            // call, leaving only the SyncInfo row behind.
            var request = SyncMock.FromJson(receivedText);
            if (request == null || request.action == null || request.action.Length <= 0)
            {
                Debug.WriteLine("DeltaSyncClient handler: Don't understand your data or your syncMock is null. DeltaSyncClient will not process the message. " + receivedText);
                return;
            }
            // HandleSyncInfo runs for every message that passes the guard, before the switch, so
            // it also sees actions that no case handles. It also runs ahead of the pass-all-data
            // branch, which can end the method with an early return.
            HandleSyncInfo(request.action, receivedText);

            // Actions are matched as exact, case-sensitive strings. Labels stacked on one body
            // share that body, and an action with no label leaves the switch with no further work.
            // A branch that breaks before its save leaves stored data unchanged for that message.
            switch (request.action)
            {
                #region Side Sync actions
                case "Request_MemberWasChanged":
                    var json_Request_MemberWasChanged = JsonToClassHelper.TryParse<Request_MemberWasChanged>(receivedText);
                    // The request's own Sender and its own NamedPipeClientStream property are
                    // handed to HandleMemberChangedRequest; the class-level NamedPipeClientStream
                    // is not used in this branch.
                    await HandleMemberChangedRequest(json_Request_MemberWasChanged.Sender, json_Request_MemberWasChanged.NamedPipeClientStream);
                    break;
                case "Response_MemberWasChanged":
                    // The response holds one MemberChangedDateResponse per member entry. A null
                    // Content is swapped for an empty list, so the loop then runs zero times and
                    // nothing is sent or requested.
                    var json_Response_MemberWasChanged = JsonToClassHelper.TryParse<Response_MemberWasChanged>(receivedText);
                    // Update the registrations
                    List<MemberChangedDateResponse> clients = json_Response_MemberWasChanged.Content ?? new();

                    foreach (MemberChangedDateResponse clientRegistration in clients)
                    {
                        // IsNewerRecord is asked about this one entry and answers with three
                        // flags; a null answer skips the entry. The checks run in a fixed order:
                        // the send case, then the equal case, and anything left falls through to
                        // RequestData. Example: IsServerNewer true with IsItemNewer false sends
                        // the stored member; IsServerNewer false, IsItemNewer true and AreEqual
                        // false reaches RequestData.
                        IsNewerRecordResponse newer = await DbHelper.Instance.IsNewerRecord<MemberChangedDateResponse>(clientRegistration);
                        if (newer == null)
                        {
                            continue;
                        }
                        // Only this exact combination of flags takes the send path. It loads the
                        // member with GetItemAsync by the entry's Id, sends it through
                        // SendWithNewSideChannel on the current NamedPipeClientStream and
                        // continues with the next entry without requesting anything.
                        if (newer.IsServerNewer == true && newer.IsItemNewer == false)
                        {
                            MemberCore memberDb = await DbHelper.Instance.GetItemAsync<MemberCore>(clientRegistration.Id);
                            // A member whose GuId is still Guid.Empty gets a new one before it is
                            // sent. The new value is set on the loaded object; this method itself
                            // does not save that object.
                            if (memberDb.GuId == Guid.Empty)
                                memberDb.SetNewGuId();
                            memberDb.BinaryDataAsStream = null; // Because the string is used or res path for defalt image, and not a byte[]
                            SendWithNewSideChannel(memberDb, NamedPipeClientStream);
                            continue;
                        }
                        // Equal records need no work in either direction, so neither a send nor a
                        // request happens for them.
                        if (newer.AreEqual == true)
                        {
                            continue;
                        }
                        // RequestData returns a stream that replaces the class-level
                        // NamedPipeClientStream. Later entries in this loop, and later messages,
                        // use whatever stream the previous request returned.
                        NamedPipeClientStream = RequestData<MemberChangedDateResponse>(clientRegistration, NamedPipeClientStream);
                    }
                    break;
                #endregion Side Sync actions
                #region Response_MultipleEntities
                case "Response_MultipleEntities":
                    var json_Response_MultipleEntities = JsonToClassHelper.TryParse<ResponseMultipleEntities>(receivedText);
                    // The whole multi-entity payload and the current NamedPipeClientStream go to
                    // StoreResponseMultipleEntities, and this method awaits it before the call
                    // finishes.
                    await StoreResponseMultipleEntities(json_Response_MultipleEntities, NamedPipeClientStream);
                    break;
                #endregion Response_MultipleEntities
                #region Response_PassAllData
                case "Response_PassAllData":
                case "Response_GetWeaponHandoutHistory":
                    // Both actions are parsed into the same ResponsePassAllData model and stored
                    // by the same code below.
                    var json_Response_PassAllData = JsonToClassHelper.TryParse<ResponsePassAllData>(receivedText);
                    // action holds the payload's own Action text only when it is exactly
                    // Response_GetWeaponHandoutHistory; in every other case, including a null
                    // parse result, it is null. Example: a message switched here as
                    // Response_PassAllData yields null, and that null is what
                    // StoreResponseEntities receives.
                    string? action = json_Response_PassAllData is { Action: "Response_GetWeaponHandoutHistory" } ? json_Response_PassAllData.Action : null;


                    // This is sometimes null, e.g. if the 48 char key isn't exact.
                    SetRandomCharacters(json_Response_PassAllData);
                    // The result is not allowed to be null.
                    string? key = Get48CharKey();
                    // SetRandomCharacters receives the payload before Get48CharKey is called. When
                    // no key comes back the branch stops: nothing is stored, no database client is
                    // created and clientDone is not changed.
                    if (key == null)
                    {
                        break;
                    }

                    // The null-forgiving operator has no runtime effect; it only tells the
                    // nullable analysis that key is non-null after the check above.
                    key = key!;
                    // A new DatabaseClient is set up only while IsDbClientInitialized is false.
                    // When the flag is already true this whole block is skipped and the existing
                    // dbClient is reused for storing.
                    if (!IsDbClientInitialized)
                    {
                        // Maybe get another ip/port, if we have multiple connections to several servers.
                        (string iP, string port) = GetClient();

                        // The new client replaces whatever dbClient held before, using the address
                        // pair that GetClient returns.
                        dbClient = new DatabaseClient(iP, port);

                        // The key from Get48CharKey is what the client is initialized with, so it
                        // must be resolved before this point.
                        await dbClient.InitializeAsync(key);

                        // The flag is copied from HasInitializedClient right after initialization,
                        // so it reflects only this latest attempt.
                        IsDbClientInitialized = dbClient.HasInitializedClient;

                        // ru is built from the key and SharedHelper.ApiVersion on every pass
                        // through this block, but it is only passed to the client in the branch
                        // where initialization did not succeed.
                        string version = SharedHelper.ApiVersion;
                        RegisterUser ru = new(key, version);
                        // When HasInitializedClient reported false, the client gets the
                        // RegisterUser data, the payload is stored through this same dbClient, the
                        // key goes into clientDone and the method returns. IsDbClientInitialized
                        // stays false, so the next pass-all-data message builds yet another
                        // DatabaseClient.
                        if (!IsDbClientInitialized)
                        {
                            // We connected an additional database and need to sync this database

                            dbClient.RegisterUser(ru);

                            // The object assigned to r is built from the four TextSyncer values
                            // and disposed when the awaited store completes or throws; r keeps
                            // referring to the disposed instance afterwards. If
                            // StoreResponseEntities throws, the key is not added to clientDone.
                            using (r = new(TextSyncerCheckBoxOutstanding, TextSyncerCheckBoxEntity, TextSyncerAction, TextSyncerSummary))
                                await StoreResponseEntities(json_Response_PassAllData, action, dbClient);

                            clientDone.Add(key);
                            // return and break end the call the same way here, because no code
                            // follows the switch.
                            return;
                        }
                    }

                    // Normal situtation

                    using (r = new(TextSyncerCheckBoxOutstanding, TextSyncerCheckBoxEntity, TextSyncerAction, TextSyncerSummary))
                        await StoreResponseEntities(json_Response_PassAllData, action, dbClient);

                    // Reached when the client was initialized before this message or became
                    // initialized just above. The key is added only after StoreResponseEntities
                    // has finished on the normal path, just as on the path above.
                    clientDone.Add(key);
                    break;
                #endregion Response_PassAllData
                #region Member
                case "Response_MemberInsertCommon":
                case "Response_MemberInsertUser":
                case "Response_MemberUpdateUser":

                    // All three member actions carry the saved member in Content. The ?. access
                    // turns a null parse result into a null member, and a null member ends the
                    // branch before any write.
                    var json_Response_Member = JsonToClassHelper.TryParse<Response_ResponseMemberInsert>(receivedText);
                    MemberCore? registeredMember = json_Response_Member?.Content;
                    if (registeredMember == null)
                    {
                        break;
                    }
                    // SaveItemAsync writes the member through DbHelper; when IsSuccessful is false
                    // the branch ends without logging, so only successful saves produce the log
                    // line with Fullname and MemberNumber.
                    var memberResult = await DbHelper.Instance.SaveItemAsync(registeredMember);
                    if (!memberResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Member {registeredMember.Fullname} met nummer {registeredMember.MemberNumber} is succesvol opgeslagen");
                    break;
                // For members, the pre-delete action is handled exactly like the delete action, so
                // both mark the stored row deleted. For most other entity types below, the
                // pre-delete action is an empty case.
                case "Response_MemberPreDeleteUser":
                case "Response_MemberDeleteUser":
                    // The text is parsed straight into a MemberCore and only its Id is used. The
                    // row that gets marked and saved is the one loaded through DbHelper, so other
                    // fields in the message do not overwrite stored values.
                    var json_Response_MemberDelete = JsonToClassHelper.TryParse<MemberCore>(receivedText);
                    int iDUserDelete = json_Response_MemberDelete.Id;
                    // A member that does not exist locally is skipped without saving anything.
                    MemberCore dbMemberDelete = await DbHelper.Instance.GetItemAsync<MemberCore>(iDUserDelete);
                    if (dbMemberDelete == null)
                    {
                        break;
                    }
                    // The row is updated, not removed: MarkMemberAsDeleted changes the loaded
                    // object and SaveItemAsync writes it back, so the member stays in storage in
                    // whatever state that method sets.
                    dbMemberDelete.MarkMemberAsDeleted();

                    var memberDelteResult = await DbHelper.Instance.SaveItemAsync(dbMemberDelete);
                    if (!memberDelteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Member {dbMemberDelete.Fullname} met nummer {dbMemberDelete.MemberNumber} is succesvol verwijderd");
                    break;
                #endregion Member
                #region Attendance
                case "Response_RequestAttendanceReport":
                    // This branch uses JsonToClassHelper.Parse where the others use TryParse.
                    // GetItems pulls the Attendance items out of the report, and they are saved in
                    // list order; the break inside the loop leaves only the loop. Example: with
                    // five items and a failed save on the third, items one and two are saved and
                    // logged, the third is not logged and items four and five are never attempted.
                    var json_Response_AttendanceReport = JsonToClassHelper.Parse<ResponseAttendanceReport>(receivedText);
                    var attendanceItems = GetItems<ResponseAttendanceReport, Attendance>(json_Response_AttendanceReport);
                    foreach (var item in attendanceItems)
                    {
                        var atendanceResult = await DbHelper.Instance.SaveItemAsync(item);
                        if (!atendanceResult.IsSuccessful)
                        {
                            break;
                        }
                        App.Logger.Log($"Attendance met id {item.Id} is succesvol opgeslagen");
                    }
                    break;
                #endregion Attendance
                #region Caliber
                case "Response_CaliberInsertUser":
                case "Response_CaliberUpdateUser":
                    // Insert and update share one body: the Caliber in Content is saved as
                    // received and logged by Name after a successful save. A null parse result or
                    // a null Content ends the branch before any write.
                    var json_Response_Caliber = JsonToClassHelper.TryParse<Response_ResponseCaliberSave>(receivedText);
                    Caliber? caliber = json_Response_Caliber?.Content;
                    if (caliber == null)
                    {
                        break;
                    }
                    var caliberResult = await DbHelper.Instance.SaveItemAsync(caliber);
                    if (!caliberResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Caliber met naam {caliber.Name} is succesvol opgeslagen");
                    break;
                // The pre-delete action is accepted but changes nothing in storage; only the
                // delete action marks the caliber.
                case "Response_CaliberPreDeleteUser":
                    break;
                case "Response_CaliberDeleteUser":
                    // The delete branches from here on share the same steps: parse the text only
                    // to read the Id, load the stored row with GetItemAsync, apply that type's own
                    // mark method, write the row back with SaveItemAsync and log only when the
                    // save succeeds.
                    var json_Response_CaliberDelete = JsonToClassHelper.TryParse<Caliber>(receivedText);
                    int iDCaliberDelete = json_Response_CaliberDelete.Id;
                    Caliber dbCaliberDelete = await DbHelper.Instance.GetItemAsync<Caliber>(iDCaliberDelete);
                    // As with members, the caliber row is updated rather than removed; the mark
                    // method changes the loaded object and the save below persists it.
                    dbCaliberDelete.MarkCaliberAsDeleted();

                    var caliberDeleteResult = await DbHelper.Instance.SaveItemAsync(dbCaliberDelete);
                    if (!caliberDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Caliber {dbCaliberDelete.Name} met id {dbCaliberDelete.Id} is succesvol verwijderd");
                    break;
                #endregion Caliber
                #region CaliberType
                case "Response_CaliberTypeInsertUser":
                case "Response_CaliberTypeUpdateUser":

                    // Same save-then-log pattern as Caliber, applied to the CaliberTypes entity in
                    // Content.
                    var json_Response_CaliberType = JsonToClassHelper.TryParse<Response_ResponseCaliberTypeSave>(receivedText);
                    CaliberTypes? caliberType = json_Response_CaliberType?.Content;
                    if (caliberType == null)
                    {
                        break;
                    }
                    var attendanceTypeResult = await DbHelper.Instance.SaveItemAsync(caliberType);
                    if (!attendanceTypeResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"CaliberType met naam {caliberType.Name} is succesvol opgeslagen");
                    break;
                case "Response_CaliberTypePreDeleteUser":
                    break;
                // The caliber type row is loaded by the Id read from the message, marked by
                // MarkCaliberTypeAsDeleted and written back.
                case "Response_CaliberTypeDeleteUser":
                    var json_Response_CaliberTypeDelete = JsonToClassHelper.TryParse<CaliberTypes>(receivedText);
                    int idCaliberTypeDelete = json_Response_CaliberTypeDelete.Id;
                    CaliberTypes dbCaliberTypeDelete = await DbHelper.Instance.GetItemAsync<CaliberTypes>(idCaliberTypeDelete);
                    dbCaliberTypeDelete.MarkCaliberTypeAsDeleted();

                    var caliberTypeDeleteResult = await DbHelper.Instance.SaveItemAsync(dbCaliberTypeDelete);
                    if (!caliberTypeDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"CaliberType {dbCaliberTypeDelete.Name} met id {idCaliberTypeDelete} is succesvol verwijderd");
                    break;
                #endregion CaliberType
                #region AmmunitionCategory
                case "Response_AmmunitionCategoryInsertUser":
                case "Response_AmmunitionCategoryUpdateUser":
                    // Same save-then-log pattern for the AmmunitionCategories entity carried in
                    // Content.
                    var json_Response_AmmunitionCategory = JsonToClassHelper.TryParse<Response_ResponseAmmunitionCategorySave>(receivedText);
                    AmmunitionCategories? ammunitionCategory = json_Response_AmmunitionCategory?.Content;
                    if (ammunitionCategory == null)
                    {
                        break;
                    }
                    var ammunitionCategoryResult = await DbHelper.Instance.SaveItemAsync(ammunitionCategory);
                    if (!ammunitionCategoryResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"AmmunitionCategory met naam {ammunitionCategory.Name} is succesvol opgeslagen");
                    break;
                case "Response_AmmunitionCategoryPreDeleteUser":
                    break;
                case "Response_AmmunitionCategoryDeleteUser":
                    // Only the Id of the parsed AmmunitionCategories is used; the stored row is
                    // loaded, marked and saved back.
                    var json_Response_AmmunitionCategoryDelete = JsonToClassHelper.TryParse<AmmunitionCategories>(receivedText);
                    int idAmmunitionCategoryDelete = json_Response_AmmunitionCategoryDelete.Id;
                    AmmunitionCategories dbAmmunitionCategoryDelete = await DbHelper.Instance.GetItemAsync<AmmunitionCategories>(idAmmunitionCategoryDelete);
                    dbAmmunitionCategoryDelete.MarkAmmunitionCategoryAsDeleted();

                    var ammunitionCategoryDeleteResult = await DbHelper.Instance.SaveItemAsync(dbAmmunitionCategoryDelete);
                    if (!ammunitionCategoryDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"AmmunitionCategory {dbAmmunitionCategoryDelete.Name} met id {idAmmunitionCategoryDelete} is succesvol verwijderd");
                    break;
                #endregion AmmunitionCategory
                #region Ammunition
                case "Response_AmmunitionInsertUser":
                case "Response_AmmunitionUpdateUser":
                case "Response_AmmunitionAddUser":
                    // Three actions, including the add action, share this body and save the
                    // Ammunition carried in Content.
                    var json_Response_Ammunition = JsonToClassHelper.TryParse<Response_ResponseAmmunitionSave>(receivedText);
                    Database.Models.Ammunition? ammunition = json_Response_Ammunition?.Content;
                    if (ammunition == null)
                    {
                        break;
                    }
                    // If OldCount = Count it will not save!!!
                    ammunition.OldCount = ammunition.Count - 1;
                    // OldCount is set to one below Count before the save, so the received OldCount
                    // is discarded whatever it was. Example: a received Count of 12 sets OldCount
                    // to 11, which makes the two values differ when SaveItemAsync runs.
                    var ammunitionResult = await DbHelper.Instance.SaveItemAsync(ammunition);
                    if (!ammunitionResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Ammunition met naam {ammunition.Name} is succesvol opgeslagen");
                    break;
                case "Response_AmmunitionPreDeleteUser":
                    break;
                case "Response_AmmunitionDeleteUser":
                    // The ammunition delete loads the stored row by Id and marks it with
                    // MarkAmmunitionAsDeleted; the OldCount adjustment above is not applied on
                    // this path.
                    var json_Response_AmmunitionDelete = JsonToClassHelper.TryParse<Database.Models.Ammunition>(receivedText);
                    int idAmmunitionDelete = json_Response_AmmunitionDelete.Id;
                    Database.Models.Ammunition dbAmmunitionDelete = await DbHelper.Instance.GetItemAsync<Database.Models.Ammunition>(idAmmunitionDelete);
                    dbAmmunitionDelete.MarkAmmunitionAsDeleted();

                    var ammunitionDeleteResult = await DbHelper.Instance.SaveItemAsync(dbAmmunitionDelete);
                    if (!ammunitionDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Ammunition {dbAmmunitionDelete.Name} met id {idAmmunitionDelete} is succesvol verwijderd");
                    break;
                #endregion Ammunition
                #region Response_WalletTransactionHistory
                case "Response_WalletTransactionHistory":
                    // GetItems returns the WalletTransactionHistory list from the response. Items
                    // are saved in order, and the first failed save ends the loop while earlier
                    // rows stay saved.
                    var json_Response_WalletTransactionHistory = JsonToClassHelper.TryParse<Response_WalletTransactionHistory>(receivedText);
                    var walletTransactions = GetItems<Response_WalletTransactionHistory, WalletTransactionHistory>(json_Response_WalletTransactionHistory);
                    foreach (var item in walletTransactions)
                    {
                        var walletTransactionResult = await DbHelper.Instance.SaveItemAsync(item);
                        if (!walletTransactionResult.IsSuccessful)
                        {
                            break;
                        }
                        App.Logger.Log($"WalletTransaction met id {item.Id} is succesvol opgeslagen");
                    }
                    break;
                #endregion Response_WalletTransactionHistory
                #region Response_SellingTrainingHistory
                case "Response_SellingTrainingHistory":
                    // The items taken from this response are AttendanceHistory rows, saved in
                    // order with the same stop-at-first-failure loop, and they are logged with the
                    // same text as attendance report items.
                    var json_Response_SellingTrainingHistory = JsonToClassHelper.TryParse<Response_SellingTrainingHistory>(receivedText);
                    var atendanceHistories = GetItems<Response_SellingTrainingHistory, AttendanceHistory>(json_Response_SellingTrainingHistory);
                    foreach (var item in atendanceHistories)
                    {
                        var atendanceHistoryResult = await DbHelper.Instance.SaveItemAsync(item);
                        if (!atendanceHistoryResult.IsSuccessful)
                        {
                            break;
                        }
                        App.Logger.Log($"Attendance met id {item.Id} is succesvol opgeslagen");
                    }
                    break;
                #endregion Response_SellingTrainingHistory
                #region Response_GetSalesData
                case "Response_GetSalesData":
                    // GetItems returns SalesDataHistory rows; they are saved one by one and the
                    // loop ends at the first failed save.
                    var json_Response_GetSalesData = JsonToClassHelper.TryParse<Response_GetSalesData>(receivedText);
                    var salesDataHistories = GetItems<Response_GetSalesData, SalesDataHistory>(json_Response_GetSalesData);
                    foreach (var item in salesDataHistories)
                    {
                        var salesDataHistoryResult = await DbHelper.Instance.SaveItemAsync(item);
                        if (!salesDataHistoryResult.IsSuccessful)
                        {
                            break;
                        }
                        App.Logger.Log($"SalesDataHistory met id {item.Id} is succesvol opgeslagen");
                    }
                    break;
                #endregion Response_GetSalesData
                #region AttendanceStatusType
                case "Response_AttendanceStatusTypeAddUser":
                case "Response_AttendanceStatusTypeUpdateUser":
                    // Attendance status types are handled for the add and update actions only;
                    // this switch has no pre-delete or delete case for them.
                    var json_Response_AttendanceStatusType = JsonToClassHelper.TryParse<Response_ResponseAttendanceStatusTypeSave>(receivedText);
                    AttendanceStatusType? attendanceStatusType = json_Response_AttendanceStatusType?.Content;
                    if (attendanceStatusType == null)
                    {
                        break;
                    }
                    var atendanceStatusTypeResult = await DbHelper.Instance.SaveItemAsync(attendanceStatusType);
                    if (!atendanceStatusTypeResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"AttendanceStatusType met naam {attendanceStatusType.Name} is succesvol opgeslagen");
                    break;
                #endregion AttendanceStatusType
                #region MemberCategory
                case "Response_MemberCategoryInsertUser":
                case "Response_MemberCategoryUpdateUser":
                    // Same save-then-log pattern for the MemberCategories entity carried in
                    // Content.
                    var json_Response_MemberCategory = JsonToClassHelper.TryParse<Response_ResponseMemberCategorySave>(receivedText);
                    MemberCategories? memberCategory = json_Response_MemberCategory?.Content;
                    if (memberCategory == null)
                    {
                        break;
                    }
                    var memberCategoryResult = await DbHelper.Instance.SaveItemAsync(memberCategory);
                    if (!memberCategoryResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"MemberCategory met naam {memberCategory.Name} is succesvol opgeslagen");
                    break;
                // The member category pre-delete action changes nothing; only the delete action
                // below marks the row.
                case "Response_MemberCategoryPreDeleteUser":
                    break;
                case "Response_MemberCategoryDeleteUser":
                    // The member category row is loaded by the Id read from the message, marked by
                    // MarkMemberCategoryAsDeleted and saved back.
                    var json_Response_MemberCategoryDelete = JsonToClassHelper.TryParse<MemberCategories>(receivedText);
                    int idMemberCategoryDelete = json_Response_MemberCategoryDelete.Id;
                    MemberCategories dbMemberCategoryDelete = await DbHelper.Instance.GetItemAsync<MemberCategories>(idMemberCategoryDelete);
                    dbMemberCategoryDelete.MarkMemberCategoryAsDeleted();

                    var memberCategoryDeleteResult = await DbHelper.Instance.SaveItemAsync(dbMemberCategoryDelete);
                    if (!memberCategoryDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"MemberCategory {dbMemberCategoryDelete.Name} met id {idMemberCategoryDelete} is succesvol verwijderd");
                    break;
                #endregion MemberCategory
                #region Target
                case "Response_TargetInsertUser":
                case "Response_TargetUpdateUser":
                    // Same save-then-log pattern for the Target entity carried in Content.
                    var json_Response_Target = JsonToClassHelper.TryParse<Response_ResponseTargetSave>(receivedText);
                    Target? target = json_Response_Target?.Content;
                    if (target == null)
                    {
                        break;
                    }
                    var targetResult = await DbHelper.Instance.SaveItemAsync(target);
                    if (!targetResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Target met naam {target.Name} is succesvol opgeslagen");
                    break;
                case "Response_TargetPreDeleteUser":

                    break;
                case "Response_TargetDeleteUser":
                    // The target row is loaded by Id, marked by MarkTargetAsDeleted and written
                    // back through SaveItemAsync.
                    var json_Response_TargetDelete = JsonToClassHelper.TryParse<Target>(receivedText);
                    int idTargetDelete = json_Response_TargetDelete.Id;
                    Target dbTargetDelete = await DbHelper.Instance.GetItemAsync<Target>(idTargetDelete);
                    dbTargetDelete.MarkTargetAsDeleted();

                    var targetDeleteResult = await DbHelper.Instance.SaveItemAsync(dbTargetDelete);
                    if (!targetDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Target {dbTargetDelete.Name} met id {idTargetDelete} is succesvol verwijderd");
                    break;
                #endregion Target
                #region UserRole
                case "Response_UserRoleInsertUser":
                case "Response_UserRoleUpdateUser":
                    // Same save-then-log pattern for the UserRoles entity carried in Content.
                    var json_Response_UserRole = JsonToClassHelper.TryParse<Response_ResponseUserRoleSave>(receivedText);
                    UserRoles? userRole = json_Response_UserRole?.Content;
                    if (userRole == null)
                    {
                        break;
                    }
                    var userRoleResult = await DbHelper.Instance.SaveItemAsync(userRole);
                    if (!userRoleResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"UserRole met naam {userRole.Name} is succesvol opgeslagen");
                    break;
                case "Response_UserRolePreDeleteUser":
                    break;
                case "Response_UserRoleDeleteUser":
                    // The user role row is loaded by Id, marked by MarkUserRoleAsDeleted and
                    // written back through SaveItemAsync.
                    var json_Response_UserRoleDelete = JsonToClassHelper.TryParse<UserRoles>(receivedText);
                    int idUserRoleDelete = json_Response_UserRoleDelete.Id;
                    UserRoles dbUserRoleDelete = await DbHelper.Instance.GetItemAsync<UserRoles>(idUserRoleDelete);
                    dbUserRoleDelete.MarkUserRoleAsDeleted();

                    var userRoleDeleteResult = await DbHelper.Instance.SaveItemAsync(dbUserRoleDelete);
                    if (!userRoleDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"UserRole {dbUserRoleDelete.Name} met id {idUserRoleDelete} is succesvol verwijderd");
                    break;
                #endregion UserRole
                #region WeaponCategory
                case "Response_WeaponCategoryInsertUser":
                case "Response_WeaponCategoryUpdateUser":
                    // Same save-then-log pattern for the WeaponCategory entity carried in Content.
                    var json_Response_WeaponCategory = JsonToClassHelper.TryParse<Response_ResponseWeaponCategorySave>(receivedText);
                    WeaponCategory? weaponCategory = json_Response_WeaponCategory?.Content;
                    if (weaponCategory == null)
                    {
                        break;
                    }
                    var weaponCategoryResult = await DbHelper.Instance.SaveItemAsync(weaponCategory);
                    if (!weaponCategoryResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"WeaponCategory met naam {weaponCategory.Name} is succesvol opgeslagen");
                    break;
                case "Response_WeaponCategoryPreDeleteUser":

                    break;
                case "Response_WeaponCategoryDeleteUser":
                    // The weapon category row is loaded by Id, marked by
                    // MarkWeaponCategoryAsDeleted and written back.
                    var json_Response_WeaponCategoryDelete = JsonToClassHelper.TryParse<WeaponCategory>(receivedText);
                    int idWeaponCategoryDelete = json_Response_WeaponCategoryDelete.Id;
                    WeaponCategory dbWeaponCategoryDelete = await DbHelper.Instance.GetItemAsync<WeaponCategory>(idWeaponCategoryDelete);
                    dbWeaponCategoryDelete.MarkWeaponCategoryAsDeleted();

                    var weaponCategoryDeleteResult = await DbHelper.Instance.SaveItemAsync(dbWeaponCategoryDelete);
                    if (!weaponCategoryDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"WeaponCategory {dbWeaponCategoryDelete.Name} met id {idWeaponCategoryDelete} is succesvol verwijderd");
                    break;
                #endregion WeaponCategory
                #region WeaponType
                case "Response_WeaponTypeInsertUser":
                case "Response_WeaponTypeUpdateUser":
                    // Same save-then-log pattern for the WeaponTypes entity carried in Content.
                    var json_Response_WeaponType = JsonToClassHelper.TryParse<Response_ResponseWeaponTypeSave>(receivedText);
                    WeaponTypes? weaponType = json_Response_WeaponType?.Content;
                    if (weaponType == null)
                    {
                        break;
                    }
                    var weaponTypeResult = await DbHelper.Instance.SaveItemAsync(weaponType);
                    if (!weaponTypeResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"WeaponType met naam {weaponType.Name} is succesvol opgeslagen");
                    break;
                case "Response_WeaponTypePreDeleteUser":

                    break;
                case "Response_WeaponTypeDeleteUser":
                    // The weapon type row is loaded by Id, marked by MarkWeaponTypeAsDeleted and
                    // written back.
                    var json_Response_WeaponTypeDelete = JsonToClassHelper.TryParse<WeaponTypes>(receivedText);
                    int idWeaponTypeDelete = json_Response_WeaponTypeDelete.Id;
                    WeaponTypes dbWeaponTypeDelete = await DbHelper.Instance.GetItemAsync<WeaponTypes>(idWeaponTypeDelete);
                    dbWeaponTypeDelete.MarkWeaponTypeAsDeleted();

                    var weaponTypeDeleteResult = await DbHelper.Instance.SaveItemAsync(dbWeaponTypeDelete);
                    if (!weaponTypeDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"WeaponType {dbWeaponTypeDelete.Name} met id {idWeaponTypeDelete} is succesvol verwijderd");
                    break;
                #endregion WeaponType
                #region UserTagType
                // User tag types use a create action where most other types use insert; both
                // labels lead to the same save-then-log body.
                case "Response_UserTagTypeCreateUser":
                case "Response_UserTagTypeUpdateUser":
                    var json_Response_UserTagType = JsonToClassHelper.TryParse<Response_UserTagTypeDataSave>(receivedText);
                    UserTagTypes? userTagType = json_Response_UserTagType?.Content;
                    if (userTagType == null)
                    {
                        break;
                    }
                    var userTagTypeResult = await DbHelper.Instance.SaveItemAsync(userTagType);
                    if (!userTagTypeResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"UserTagType met naam {userTagType.Name} is succesvol opgeslagen");
                    break;
                case "Response_UserTagTypePreDeleteUser":
                    break;
                case "Response_UserTagTypeDeleteUser":
                    // The user tag type row is loaded by Id, marked by MarkUserTagTypeAsDeleted
                    // and written back.
                    var json_Response_UserTagTypeDelete = JsonToClassHelper.TryParse<UserTagTypes>(receivedText);
                    int idUserTagTypeDelete = json_Response_UserTagTypeDelete.Id;
                    UserTagTypes dbUserTagTypeDelete = await DbHelper.Instance.GetItemAsync<UserTagTypes>(idUserTagTypeDelete);
                    dbUserTagTypeDelete.MarkUserTagTypeAsDeleted();

                    var userTagTypeDeleteResult = await DbHelper.Instance.SaveItemAsync(dbUserTagTypeDelete);
                    if (!userTagTypeDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"UserTagType {dbUserTagTypeDelete.Name} met id {idUserTagTypeDelete} is succesvol verwijderd");
                    break;
                #endregion UserTagType
                #region UserTag
                case "Response_UserTagAssignUser":
                    // Assigning a tag saves the UserTags entity from Content and logs its
                    // DisplayName rather than a Name.
                    var json_Response_UserTag = JsonToClassHelper.TryParse<Response_UserTagData>(receivedText);
                    UserTags? userTag = json_Response_UserTag?.Content;
                    if (userTag == null)
                    {
                        break;
                    }
                    var userTagResult = await DbHelper.Instance.SaveItemAsync(userTag);
                    if (!userTagResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"UserTag met naam {userTag.DisplayName} is succesvol opgeslagen");
                    break;
                case "Response_UserTagUnAssignUser":
                    // Unassigning is handled as a delete: the stored UserTags row is loaded by Id,
                    // marked by MarkUserTagAsDeleted and saved back.
                    var json_Response_UserTagDelete = JsonToClassHelper.TryParse<UserTags>(receivedText);
                    int idUserTagDelete = json_Response_UserTagDelete.Id;
                    UserTags dbUserTagDelete = await DbHelper.Instance.GetItemAsync<UserTags>(idUserTagDelete);
                    dbUserTagDelete.MarkUserTagAsDeleted();

                    var userTagDeleteResult = await DbHelper.Instance.SaveItemAsync(dbUserTagDelete);
                    if (!userTagDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"UserTag {dbUserTagDelete.DisplayName} met id {idUserTagDelete} is succesvol verwijderd");
                    break;
                #endregion UserTag
                #region Weapon
                case "Response_WeaponInsertUser":
                case "Response_WeaponUpdateUser":
                    // Weapons are saved from Content like the other types, but the log line names
                    // the weapon only by its Id.
                    var json_Response_Weapon = JsonToClassHelper.TryParse<Response_ResponseWeaponSave>(receivedText);
                    Weapons? weapon = json_Response_Weapon?.Content;
                    if (weapon == null)
                    {
                        break;
                    }
                    var weaponResult = await DbHelper.Instance.SaveItemAsync(weapon);
                    if (!weaponResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Weapon met id {weapon.Id} is succesvol opgeslagen");
                    break;
                case "Response_WeaponPreDeleteUser":
                    // Unlike the empty pre-delete cases above, a weapon pre-delete changes the
                    // stored row: it loads the weapon by Id, applies MarkWeaponAsWeaponHandout and
                    // saves it, logging only after a successful save.
                    var json_Response_WeaponPreDelete = JsonToClassHelper.TryParse<Weapons>(receivedText);
                    int idWeaponPreDelete = json_Response_WeaponPreDelete.Id;
                    Weapons dbWeaponPreDelete = await DbHelper.Instance.GetItemAsync<Weapons>(idWeaponPreDelete);
                    dbWeaponPreDelete.MarkWeaponAsWeaponHandout();

                    var weaponPreDeleteResult = await DbHelper.Instance.SaveItemAsync(dbWeaponPreDelete);
                    if (!weaponPreDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Weapon {dbWeaponPreDelete.Id} is gereserveerd");
                    break;
                case "Response_WeaponDeleteUser":
                    // The weapon delete follows the shared delete steps with MarkWeaponAsDeleted
                    // and logs the Id alone.
                    var json_Response_WeaponDelete = JsonToClassHelper.TryParse<Weapons>(receivedText);
                    int idWeaponDelete = json_Response_WeaponDelete.Id;
                    Weapons dbWeaponDelete = await DbHelper.Instance.GetItemAsync<Weapons>(idWeaponDelete);
                    dbWeaponDelete.MarkWeaponAsDeleted();

                    var weaponDeleteResult = await DbHelper.Instance.SaveItemAsync(dbWeaponDelete);
                    if (!weaponDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Weapon {dbWeaponDelete.Id} is verwijderd");
                    break;
                #endregion Weapon
                #region Canteen
                case "Response_CanteenCreateUser":
                case "Response_CanteenUpdateUser":
                    // Same save-then-log pattern for the CanteenItems entity carried in Content.
                    var json_Response_Canteen = JsonToClassHelper.TryParse<Response_ResponseCanteenSave>(receivedText);
                    CanteenItems? canteen = json_Response_Canteen?.Content;
                    if (canteen == null)
                    {
                        break;
                    }
                    var canteenResult = await DbHelper.Instance.SaveItemAsync(canteen);
                    if (!canteenResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Canteen met naam {canteen.Name} is succesvol opgeslagen");
                    break;
                case "Response_CanteenPreDeleteUser":

                    break;
                case "Response_CanteenDeleteUser":
                    // The canteen row is loaded by Id, marked by MarkCanteenAsDeleted and written
                    // back.
                    var json_Response_CanteenDelete = JsonToClassHelper.TryParse<CanteenItems>(receivedText);
                    int idCanteenDelete = json_Response_CanteenDelete.Id;
                    CanteenItems dbCanteenDelete = await DbHelper.Instance.GetItemAsync<CanteenItems>(idCanteenDelete);
                    dbCanteenDelete.MarkCanteenAsDeleted();

                    var canteenDeleteResult = await DbHelper.Instance.SaveItemAsync(dbCanteenDelete);
                    if (!canteenDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Canteen {dbCanteenDelete.Name} met id {idCanteenDelete} is succesvol verwijderd");
                    break;
                #endregion Canteen
                #region IntroduceeRegister
                case "Response_IntroduceeRegisterUser":
                    var json_Response_Introducee = JsonToClassHelper.TryParse<Response_IntroduceeRegister>(receivedText);
                    // The introducee response is iterated directly through Content without
                    // GetItems. Items are saved in order, and the first failed save ends the loop
                    // while earlier items stay saved.
                    foreach (var item in json_Response_Introducee.Content)
                    {
                        var introduceeRegisterResult = await DbHelper.Instance.SaveItemAsync(item);
                        if (!introduceeRegisterResult.IsSuccessful)
                        {
                            break;
                        }
                        App.Logger.Log($"IntroduceeRegister met id {item.Id} is succesvol opgeslagen");
                    }
                    break;
                #endregion IntroduceeRegister
                #region SytarexType
                case "Response_SytarexTypeInsertUser":
                case "Response_SytarexTypeUpdateUser":
                    // Same save-then-log pattern for the SytarexTypes entity carried in Content.
                    var json_Response_SytarexType = JsonToClassHelper.TryParse<Response_ResponseSytarexTypeSave>(receivedText);
                    SytarexTypes? sytarexType = json_Response_SytarexType?.Content;
                    if (sytarexType == null)
                    {
                        break;
                    }
                    var sytarexTypeResult = await DbHelper.Instance.SaveItemAsync(sytarexType);
                    if (!sytarexTypeResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"SytarexType met naam {sytarexType.Name} is succesvol opgeslagen");
                    break;
                case "Response_SytarexTypePreDeleteUser":

                    break;
                case "Response_SytarexTypeDeleteUser":
                    // The stored SytarexTypes row is loaded by Id, marked by
                    // MarkSytarexTypeAsDeleted and written back.
                    var json_Response_SytarexTypeDelete = JsonToClassHelper.TryParse<SytarexTypes>(receivedText);
                    int idSytarexTypeDelete = json_Response_SytarexTypeDelete.Id;
                    SytarexTypes dbSytarexTypeDelete = await DbHelper.Instance.GetItemAsync<SytarexTypes>(idSytarexTypeDelete);
                    dbSytarexTypeDelete.MarkSytarexTypeAsDeleted();

                    var sytarexTypeDeleteResult = await DbHelper.Instance.SaveItemAsync(dbSytarexTypeDelete);
                    if (!sytarexTypeDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"SytarexType {dbSytarexTypeDelete.Name} met id {idSytarexTypeDelete} is succesvol verwijderd");
                    break;
                #endregion SytarexType
                #region SytarexCard
                case "Response_SytarexCardInsertUser":
                case "Response_SytarexCardUpdateUser":
                    // Same save-then-log pattern for the SytarexCards entity carried in Content.
                    var json_Response_SytarexCard = JsonToClassHelper.TryParse<Response_ResponseSytarexCardSave>(receivedText);
                    SytarexCards? sytarexCard = json_Response_SytarexCard?.Content;
                    if (sytarexCard == null)
                    {
                        break;
                    }
                    var sytarexCardResult = await DbHelper.Instance.SaveItemAsync(sytarexCard);
                    if (!sytarexCardResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"SytarexCard met naam {sytarexCard.Name} is succesvol opgeslagen");
                    break;
                case "Response_SytarexCardPreDeleteUser":

                    break;
                case "Response_SytarexCardDeleteUser":
                    // The stored SytarexCards row is loaded by Id, marked by
                    // MarkSytarexCardAsDeleted and written back.
                    var json_Response_SytarexCardDelete = JsonToClassHelper.TryParse<SytarexCards>(receivedText);
                    int idSytarexCardDelete = json_Response_SytarexCardDelete.Id;
                    SytarexCards dbSytarexCardDelete = await DbHelper.Instance.GetItemAsync<SytarexCards>(idSytarexCardDelete);
                    dbSytarexCardDelete.MarkSytarexCardAsDeleted();

                    var sytarexCardDeleteResult = await DbHelper.Instance.SaveItemAsync(dbSytarexCardDelete);
                    if (!sytarexCardDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"SytarexCard {dbSytarexCardDelete.Name} met id {idSytarexCardDelete} is succesvol verwijderd");
                    break;
                #endregion SytarexCard
                #region SytarexResult
                case "Response_SytarexResultInsertUser":
                case "Response_SytarexResultUpdateUser":
                    // Results are handled for insert and update only, with no pre-delete or delete
                    // case, and the success log shows the result's Status.
                    var json_Response_SytarexResult = JsonToClassHelper.TryParse<Response_ResponseSytarexResultSave>(receivedText);
                    SytarexResults? sytarexResult = json_Response_SytarexResult?.Content;
                    if (sytarexResult == null)
                    {
                        break;
                    }
                    var sytarexResultResult = await DbHelper.Instance.SaveItemAsync(sytarexResult);
                    if (!sytarexResultResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"SytarexResult met naam {sytarexResult.Status} is succesvol opgeslagen");
                    break;
                #endregion SytarexResult
                #region Setting
                case "Response_SettingUpdateUser":
                    // Settings are not written with SaveItemAsync: SetSystemSettingAsync receives
                    // only Name and Value, so the received Id appears only in the log line and no
                    // other field of the setting is passed on.
                    var json_Response_Setting = JsonToClassHelper.TryParse<Response_ResponseSettingSave>(receivedText);
                    Setting? setting = json_Response_Setting?.Content;
                    if (setting == null)
                    {
                        break;
                    }
                    var settingResult = await DbHelper.Instance.SetSystemSettingAsync(setting.Name, setting.Value);
                    if (!settingResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"Setting met id {setting.Id} is succesvol opgeslagen");
                    break;
                #endregion Setting
                #region WeaponsHandoutHistory
                case "Response_WeaponsHandoutHistoryInsertUser":
                case "Response_WeaponsHandoutHistoryUpdateUser":
                case "Response_SaveWeaponWithImageBase64StringAddHistory":
                    // Three actions, including the one that saves a weapon with an image, share
                    // this body and store the WeaponsHandoutHistory entity from Content.
                    var json_Response_WeaponHandoutHistory = JsonToClassHelper.TryParse<Response_SaveWeaponHandoutHistoryResponse>(receivedText);
                    WeaponsHandoutHistory? weaponHandoutHistory = json_Response_WeaponHandoutHistory?.Content;
                    if (weaponHandoutHistory == null)
                    {
                        break;
                    }
                    var weaponHandoutHistoryResult = await DbHelper.Instance.SaveItemAsync(weaponHandoutHistory);
                    if (!weaponHandoutHistoryResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"WeaponHandoutHistory met id {weaponHandoutHistory.Id} is succesvol opgeslagen");
                    break;
                case "Response_WeaponsHandoutHistoryDeleteUser":
                    // The handout history row is loaded by the Id read from the message, marked by
                    // MarkWeaponsHandoutHistoryAsDeleted and written back; the same id is used in
                    // the log line.
                    var json_Response_WeaponHandoutHistoryDelete = JsonToClassHelper.TryParse<WeaponsHandoutHistory>(receivedText);
                    int id = json_Response_WeaponHandoutHistoryDelete.Id;
                    WeaponsHandoutHistory dbWeaponHandoutHistoryDelete = await DbHelper.Instance.GetItemAsync<WeaponsHandoutHistory>(id);
                    dbWeaponHandoutHistoryDelete.MarkWeaponsHandoutHistoryAsDeleted();

                    var weaponHandoutHistoryDeleteResult = await DbHelper.Instance.SaveItemAsync(dbWeaponHandoutHistoryDelete);
                    if (!weaponHandoutHistoryDeleteResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"WeaponHandoutHistory met id {id} is succesvol verwijderd");
                    break;
                #endregion WeaponsHandoutHistory
                #region UserSetting
                case "Response_UserSettingUpdateUser":
                    // User settings are handled for the update action only and are saved whole
                    // through SaveItemAsync, unlike system settings, which go through
                    // SetSystemSettingAsync.
                    var json_Response_UserSetting = JsonToClassHelper.TryParse<Response_ResponseUserSettingSave>(receivedText);
                    UserSettings? userSetting = json_Response_UserSetting?.Content;
                    if (userSetting == null)
                    {
                        break;
                    }
                    var userSettingResult = await DbHelper.Instance.SaveItemAsync(userSetting);
                    if (!userSettingResult.IsSuccessful)
                    {
                        break;
                    }
                    App.Logger.Log($"UserSetting met id {userSetting.Id} is succesvol opgeslagen");
                    break;
                    #endregion UserSetting
            }
        }
    }
}
