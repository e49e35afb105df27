/*
 * Handles one JSON request string that a live-sync client sent to this server, and routes it by
 * its communication type. A PDF export request rebuilds a PDF from an archived query and measures
 * the file. It then passes the file name and a chunk count to the file-transfer routine, and never
 * sends a response object. Every other request builds a response tagged with the request name, may
 * apply the payload to the local database, and then sends that response back. Insert/update
 * confirmations pass the record through each model's ProcessIncomingChanges, while data-table
 * cache stores deserialize the model and call InsertUpdate on it directly; both paths reset the
 * shared RowCountCache entry of the table they touched and may move App.Engine's last-modified and
 * last-id markers. Any exception is logged and shown to the operator, so nothing escapes the async
 * void handler.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Views;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using static PrinoVex.Communication.CommunicationCommands;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// Shaped like an event handler that receives the raw request text. Because it is async void,
    /// it returns to its caller at the first await, and the caller cannot observe when it finishes
    /// or whether it failed. That is why the whole body sits inside one try/catch, and the catch
    /// block is the only place where failures surface.
    /// </summary>
    private async void ProcessServerRequest(object? c, string? req)
    {
        // Everything runs inside this try: the envelope parse, the payload parse, PDF generation,
        // every database write and the final Send. A failure in any step therefore ends in the
        // logbook line and status message below. Without the try, the exception would leave an
        // async void method, where no caller can catch it.
        try
        {
            // A null request string ends processing at once, with no response sent and nothing
            // logged.
            if (req == null) return;

            // The outer envelope carries the request name and a Data string. Data holds a second,
            // request-specific JSON document that is parsed again further down. Malformed JSON
            // here throws, and the catch block handles it.
            var request = JsonConvert.DeserializeObject<ClientServerRequest>(req);
            // A missing envelope or a missing request name also returns silently. Because the
            // response is built only further down, such a message gets no reply at all.
            if (request == null || request.Request == null) return;

            // The request name is mapped to a handshake type once. That single value drives both
            // the PDF test below and the switch in the else branch, so the two paths cannot
            // disagree about the type.
            var commType = GetCommsType(request.Request);
            // PDF export is handled apart from every other type. It never builds or sends the
            // response object created in the else branch. Its only reply to the client is the
            // file-transfer call.
            if (commType == CommunicationObjectHandshakeType.LiveSyncClientRequestPdfExport)
            {
                // A null Data value is turned into an empty string before parsing, rather than
                // being passed to the deserializer as null. If no archive comes out, the branch
                // ends without a PDF, a status message or any reply.
                var pdfArchive = JsonConvert.DeserializeObject<PdfArchive>(request.Data ?? string.Empty);
                if (pdfArchive != null)
                {
                    // The archive supplies the stored query request, its sort order, the result
                    // set and the device name, so the PDF is rebuilt on the server from what the
                    // client sent. The returned FilePath is opened next; if it does not name a
                    // readable file, OpenRead throws and the catch block reports the failure.
                    var pdfResult = await GlobalUtilities.Pdf.CreatePdfFromStoredQueryRequest(pdfArchive.Request, pdfArchive.Sort, pdfArchive.Results, deviceName: pdfArchive.DeviceName);

                    // Declared outside the using block so the size is still available after the
                    // file handle has been closed.
                    long length;
                    // The file is opened only to read its size. The using block closes it before
                    // any transfer starts, so this method holds no handle on the file while
                    // ClientServerRequestFile works with it.
                    using (var file = File.OpenRead(pdfResult.FilePath))
                    {
                        // The byte length is the only thing taken from the open file; nothing is
                        // read from its contents here.
                        length = file.Length;
                    }

                    // The chunk count is based on 500000-byte pieces: the float quotient plus one,
                    // truncated to an int. A 1,200,000-byte file gives 2.4 + 1 = 3.4, which
                    // truncates to 3 chunks. A 300,000-byte file gives 0.6 + 1 = 1.6, so 1 chunk.
                    // A zero-length file still gives 0 + 1 = 1 chunk.
                    int chunks = (int)(((float)length / 500000) + 1);
                    // Only the bare file name, without its directory, is passed on to the transfer
                    // call. Any caller that needs the file must therefore resolve it against the
                    // location where the PDF utility writes its output.
                    string? name = Path.GetFileName(pdfResult.FilePath);

                    // Both a positive chunk count and a non-null file name are required before the
                    // client is told that a file can be fetched.
                    if (chunks > 0 && name != null)
                    {
                        // The Dutch status text tells the operator that the PDF document is being
                        // fetched from the server. It is shown just before the transfer request is
                        // issued, under the web server synchronisation page title used for every
                        // message in this method.
                        StatusMessage.Show("Pdf document ophalen van server...", MessageStatus.Information, pageTitle: "Webserver synchronisatie");
                        // Hands the chunk count and the file name to the file-transfer routine.
                        // This is the only reply that the PDF branch ever produces.
                        ClientServerRequestFile(chunks, name);
                    }
                    else
                    {
                        // The Dutch error text says that no shooters matched the given criteria
                        // and that no PDF document was created. No reply goes to the client on
                        // this path; only the operator sees the message.
                        StatusMessage.Show("Geen shooters gevonden op basis van opgegeven criteria. Er is geen pdf document aangemaakt.", MessageStatus.Error, pageTitle: "Webserver synchronisatie");
                    }
                }
            }
            else
            {
                // The response is created with the engine's communications password before any
                // payload is processed. It is the same object that is sent at the end, whatever
                // the switch below did or skipped.
                Models.ClientServerRequestResponse r = new Models.ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                // to prevent from receivers to get data they are not allowed to
                r.RequestID = "Response_" + request.Request;
                

        // Only two handshake types do work here. Any other type falls straight through to Send, so
        // the client still receives the bare response tagged with its request name.
        switch (commType)
                {
                    // Insert/update confirmation. The payload names a table, a status object type
                    // and the record data. Each record is applied through the model's
                    // incoming-change logic, not saved directly.
                    case CommunicationObjectHandshakeType.LiveSyncClientRequestInsertUpdateConfirmation:
                        // request.Data is parsed straight into the confirmation object. A null
                        // result skips all table work, but the response below is still sent.
                        var liveSyncClientInsertUpdate = JsonConvert.DeserializeObject<LiveSyncClientInsertUpdate>(request.Data);
                        if (liveSyncClientInsertUpdate != null)
                        {
                            // Without a status object no table work is done at all, not even the
                            // settings-properties synchronisation. The response is still sent.
                            if (liveSyncClientInsertUpdate.StatusObject != null)
                            {
                                // Any table name that begins with SettingProperties goes to the
                                // settings-properties synchronisation instead of the per-model
                                // switch, whatever the status object says. The device's connection
                                // number is saved against that table first, before the
                                // synchronisation runs.
                                if (liveSyncClientInsertUpdate.TableName != null && liveSyncClientInsertUpdate.TableName.StartsWith(nameof(ResourceTableName.SettingProperties)))
                                {
                                    // Setting property table properties are received automatically from server 

                                    App.Engine.SaveConnectionInProgressNumber(liveSyncClientInsertUpdate.DeviceID, liveSyncClientInsertUpdate.ConnectionNumber, liveSyncClientInsertUpdate.TableName);
                                    // deleteItems is true when the table name also ends with
                                    // SettingProperties. The plain name "SettingProperties" both
                                    // starts and ends with it, so it gives true. A longer name
                                    // such as "SettingPropertiesA" starts with it but ends
                                    // differently, so it gives false.
                                    bool deleteItems = liveSyncClientInsertUpdate.TableName.EndsWith(nameof(ResourceTableName.SettingProperties));
                                    // Whether a message is shown is decided from deleteItems. The
                                    // same flag therefore steers both deletion and user feedback
                                    // in the synchronisation call below.
                                    bool showMessage = SettingProperties.AvailabilityCheckShowMessage(deleteItems);

                                    // bridge which links all tables mapping setings properties by name
                                    await SettingProperties.SynchronizeDatabaseTableWithSettingProperties(true, showMessage, deleteItems);
                                }
                                else
                                {
                                    // The status object is a type-name string compared against
                                    // nameof of each model class, so renaming a model class
                                    // changes the string it matches. An unmatched name does
                                    // nothing and still gets the response. The cache-store switch
                                    // below covers the same tables by table name, so a new table
                                    // needs a case in both switches.
                                    switch (liveSyncClientInsertUpdate.StatusObject)
                                    {
                                        // Shooter records are the only ones in this switch that
                                        // also move the engine's last-modified timestamp.
                                        case nameof(ShooterDataModel):
                                            // Every case in this switch builds a fresh model
                                            // instance and gives it the raw Data string through
                                            // Assign before processing. No model state from
                                            // earlier requests is reused.
                                            ShooterDataModel shooterDataModel = new ();
                                            shooterDataModel.Assign(liveSyncClientInsertUpdate.Data);

                                            // localChanges: false marks the change as coming from
                                            // another device. The result reports whether the data
                                            // table or the user-interaction table changed, and
                                            // cached state is touched only in that case.
                                            var shooterDataModelReceiveResult = await shooterDataModel.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            // Either flag is enough. If neither reports a change,
                                            // the last-modified marker and the row-count cache
                                            // keep their current values.
                                            if (shooterDataModelReceiveResult.DataTableChanged || shooterDataModelReceiveResult.UserInteractionDataTableChanged)
                                            {
                                                // ChangeStamp is read from the instance after
                                                // ProcessIncomingChanges has run on it.
                                                DateTime changeStamp = shooterDataModel.ChangeStamp;

                                                // Keeps the marker at the latest stamp seen. With a
                                                // stored 10:00, an incoming 09:30 changes nothing,
                                                // while an incoming 10:15 moves it to 10:15. An
                                                // older record therefore never moves the marker
                                                // back.
                                                if (changeStamp > App.Engine.ShooterDataModelLastModified)
                                                {
                                                    App.Engine.ShooterDataModelLastModified = changeStamp;
                                                }
                                                // The table's entry is overwritten with -1 after any
                                                // reported change, replacing the row count that was
                                                // cached before the incoming record was applied.
                                                DmCommon.RowCountCache[ResourceTableName.ShooterDataModel] = -1;
                                            }
                                            break;

                                        // Attendance records move a last-id marker instead of a
                                        // timestamp.
                                        case nameof(Attendance):
                                            Attendance attendance = new ();
                                            // The payload is handed to the new instance before
                                            // processing; its ID is consulted only after
                                            // processing reports a change.
                                            attendance.Assign(liveSyncClientInsertUpdate.Data);

                                            var attendanceReceiveResult = await attendance.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (attendanceReceiveResult.DataTableChanged || attendanceReceiveResult.UserInteractionDataTableChanged)
                                            {
                                                Guid id = attendance.ID;

                                                // The two Guids are compared with Guid's own
                                                // ordering, and the marker only moves to a greater
                                                // ID. An equal or lower ID leaves the marker as it
                                                // was.
                                                if (id > App.Engine.AttendanceModelLastId)
                                                {
                                                    App.Engine.AttendanceModelLastId = id;
                                                }
                                                // Reset on any reported change, whether or not the
                                                // last-id marker moved.
                                                DmCommon.RowCountCache[ResourceTableName.Attendance] = -1;
                                            }
                                            break;

                                        // Weapon categories, like most of the cases that follow,
                                        // only reset their own row-count entry and move no engine
                                        // marker.
                                        case nameof(WeaponCategory):
                                            WeaponCategory weaponCategory = new();
                                            weaponCategory.Assign(liveSyncClientInsertUpdate.Data);
                                            // Every case passes the same three arguments, so
                                            // incoming records of every type are processed under
                                            // identical options.
                                            var weaponReceiveCategoryResult = await weaponCategory.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (weaponReceiveCategoryResult.DataTableChanged || weaponReceiveCategoryResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.WeaponCategory] = -1;
                                            }
                                            break;

                                        // Calibers reset the Caliber entry only; CaliberTypes has
                                        // its own case and its own entry further down.
                                        case nameof(Caliber):
                                            Caliber caliber = new();
                                            caliber.Assign(liveSyncClientInsertUpdate.Data);
                                            var caliberResult = await caliber.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (caliberResult.DataTableChanged || caliberResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.Caliber] = -1;
                                            }
                                            break;

                                        // A SaveWeaponResponse record is counted under the Armory
                                        // cache key, not under its own type name. The cache-store
                                        // branch maps the Armory table name back to this same
                                        // type.
                                        case nameof(SaveWeaponResponse):
                                            SaveWeaponResponse weaponResponse = new ();
                                            weaponResponse.Assign(liveSyncClientInsertUpdate.Data);
                                            var weaponReceiveResult = await weaponResponse.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (weaponReceiveResult.DataTableChanged || weaponReceiveResult.UserInteractionDataTableChanged)
                                            {
                                                // Armory is the key reset here, matching the table
                                                // name the cache-store switch uses for this type.
                                                DmCommon.RowCountCache[ResourceTableName.Armory] = -1;
                                            }
                                            break;

                                        // Ammunition categories and ammunition are separate cases
                                        // with separate cache entries; a change to one does not
                                        // reset the other.
                                        case nameof(AmmunitionCategories):
                                            AmmunitionCategories ammunitionCategory = new();
                                            ammunitionCategory.Assign(liveSyncClientInsertUpdate.Data);
                                            var ammunitionCategoryResult = await ammunitionCategory.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (ammunitionCategoryResult.DataTableChanged || ammunitionCategoryResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.AmmunitionCategories] = -1;
                                            }
                                        break;

                                        case nameof(Ammunition):
                                            Ammunition ammunition = new();
                                            ammunition.Assign(liveSyncClientInsertUpdate.Data);
                                            var ammunitionResult = await ammunition.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (ammunitionResult.DataTableChanged || ammunitionResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.Ammunition] = -1;
                                            }
                                            break;

                                        // Target records follow the plain pattern: assign,
                                        // process, and reset the Target entry on change.
                                        case nameof(Target):
                                            Target target = new();
                                            target.Assign(liveSyncClientInsertUpdate.Data);
                                            var targetResult = await target.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (targetResult.DataTableChanged || targetResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.Target] = -1;
                                            }
                                            break;

                                        // Wallet transaction history is the only type sent as a
                                        // JSON array rather than a single record. It is parsed
                                        // here with the JSON library instead of through Assign.
                                        case nameof(WalletTransactionHistory):
                                            // A null Data value is skipped before parsing, and an
                                            // empty array gives no iterations, so neither one
                                            // changes anything.
                                            if (liveSyncClientInsertUpdate.Data != null)
                                            {
                                                List<WalletTransactionHistory>? items = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(liveSyncClientInsertUpdate.Data);
                                                if (items != null)
                                                {
                                                    // Items are processed one at a time in array order,
                                                    // each awaited before the next begins. If one throws
                                                    // part-way, the earlier items stay applied, the
                                                    // later ones are skipped, and control jumps to the
                                                    // catch block.
                                                    foreach (var item in items)
                                                    {
                                                        var walletTransactionHistoryResult = await item.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                                        if (walletTransactionHistoryResult.DataTableChanged || walletTransactionHistoryResult.UserInteractionDataTableChanged)
                                                        {
                                                            // Reset whenever any single item reports a change.
                                                            // Repeating the reset for later items has the same
                                                            // effect as doing it once.
                                                            DmCommon.RowCountCache[ResourceTableName.WalletTransactionHistory] = -1;
                                                        }
                                                    }
                                                }
                                            }
                                            break;

                                        // Sales history only resets its own entry; no engine
                                        // marker follows it.
                                        case nameof(SalesDataHistory):
                                            SalesDataHistory salesDataHistory = new();
                                            salesDataHistory.Assign(liveSyncClientInsertUpdate.Data);
                                            var salesDataHistoryResult = await salesDataHistory.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (salesDataHistoryResult.DataTableChanged || salesDataHistoryResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.SalesDataHistory] = -1;
                                            }
                                            break;

                                        // Attendance history moves its own last-id marker,
                                        // separate from the Attendance marker above.
                                        case nameof(AttendanceHistory):
                                            AttendanceHistory attendanceHistory = new();
                                            attendanceHistory.Assign(liveSyncClientInsertUpdate.Data);
                                            var attendanceHistoryResult = await attendanceHistory.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (attendanceHistoryResult.DataTableChanged || attendanceHistoryResult.UserInteractionDataTableChanged)
                                            {
                                                // The marker is assigned directly from this record,
                                                // without the greater-than check used for
                                                // Attendance. It therefore always follows the most
                                                // recently changed record, even when that record's
                                                // ID orders lower than the current marker.
                                                App.Engine.AttendanceHistoryModelLastId = attendanceHistory.ID;
                                                DmCommon.RowCountCache[ResourceTableName.AttendanceHistory] = -1;
                                            }
                                            break;

                                        // Caliber types, weapon types and attendance status types
                                        // each reset only their own entry.
                                        case nameof(CaliberTypes):
                                            CaliberTypes caliberTypes = new();
                                            caliberTypes.Assign(liveSyncClientInsertUpdate.Data);
                                            var caliberTypesResult = await caliberTypes.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (caliberTypesResult.DataTableChanged || caliberTypesResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.CaliberTypes] = -1;
                                            }
                                            break;

                                        case nameof(WeaponTypes):
                                            WeaponTypes weaponTypes = new();
                                            weaponTypes.Assign(liveSyncClientInsertUpdate.Data);
                                            var weaponTypesResult = await weaponTypes.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (weaponTypesResult.DataTableChanged || weaponTypesResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.WeaponTypes] = -1;
                                            }
                                            break;

                                        case nameof(AttendanceStatusType):
                                            AttendanceStatusType attendanceStatusType = new();
                                            attendanceStatusType.Assign(liveSyncClientInsertUpdate.Data);
                                            var attendanceStatusTypeResult = await attendanceStatusType.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (attendanceStatusTypeResult.DataTableChanged || attendanceStatusTypeResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.AttendanceStatusType] = -1;
                                            }
                                            break;

                                        // Member categories are the one lookup model that also
                                        // notifies the engine's message queue.
                                        case nameof(MemberCategories):
                                            MemberCategories memberCategories = new();
                                            memberCategories.Assign(liveSyncClientInsertUpdate.Data);
                                            var memberCategoriesResult = await memberCategories.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (memberCategoriesResult.DataTableChanged || memberCategoriesResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.MemberCategories] = -1;
                                                // The queue receives the processed instance. In this
                                                // branch it is notified after the cache reset, while
                                                // the cache-store branch notifies it before.
                                                App.Engine.MessageQueue.MemberCategoryUpdated(memberCategories);
                                            }
                                            break;

                                        // User roles, canteen items, wallets and the introducee
                                        // register each follow the plain pattern with their own
                                        // cache key.
                                        case nameof(UserRoles):
                                            UserRoles userRoles = new();
                                            userRoles.Assign(liveSyncClientInsertUpdate.Data);
                                            var userRolesResult = await userRoles.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (userRolesResult.DataTableChanged || userRolesResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.UserRoles] = -1;
                                            }
                                            break;

                                        case nameof(CanteenItems):
                                            CanteenItems canteenItems = new();
                                            canteenItems.Assign(liveSyncClientInsertUpdate.Data);
                                            var canteenItemsResult = await canteenItems.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (canteenItemsResult.DataTableChanged || canteenItemsResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.CanteenItems] = -1;
                                            }
                                            break;

                                        case nameof(Wallet):
                                            Wallet wallet = new();
                                            wallet.Assign(liveSyncClientInsertUpdate.Data);
                                            var walletResult = await wallet.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (walletResult.DataTableChanged || walletResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.Wallet] = -1;
                                            }
                                            break;

                                        case nameof(IntroduceeRegister):
                                            IntroduceeRegister introduceeRegister = new();
                                            introduceeRegister.Assign(liveSyncClientInsertUpdate.Data);
                                            var introduceeRegisterResult = await introduceeRegister.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (introduceeRegisterResult.DataTableChanged || introduceeRegisterResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.IntroduceeRegister] = -1;
                                            }
                                            break;

                                        // Weapon handout history uses its own type name as the
                                        // cache key, unlike SaveWeaponResponse, which maps to
                                        // Armory.
                                        case nameof(SaveWeaponHandoutHistoryResponse):
                                            SaveWeaponHandoutHistoryResponse saveWeaponHandoutHistoryResponse = new();
                                            saveWeaponHandoutHistoryResponse.Assign(liveSyncClientInsertUpdate.Data);
                                            var saveWeaponHandoutHistoryResponseResult = await saveWeaponHandoutHistoryResponse.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (saveWeaponHandoutHistoryResponseResult.DataTableChanged || saveWeaponHandoutHistoryResponseResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.SaveWeaponHandoutHistoryResponse] = -1;
                                            }
                                            break;

                                        // SytarexTypes, SytarexResults and SytarexCards are three
                                        // separate cases, and each resets only its own entry.
                                        case nameof(SytarexTypes):
                                            SytarexTypes sytarexType = new();
                                            sytarexType.Assign(liveSyncClientInsertUpdate.Data);
                                            var sytarexTypeResult = await sytarexType.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (sytarexTypeResult.DataTableChanged || sytarexTypeResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.SytarexTypes] = -1;
                                            }
                                            break;

                                        case nameof(SytarexResults):
                                            SytarexResults sytarexResult = new();
                                            sytarexResult.Assign(liveSyncClientInsertUpdate.Data);
                                            var sytarexResultResult = await sytarexResult.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (sytarexResultResult.DataTableChanged || sytarexResultResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.SytarexResults] = -1;
                                            }
                                            break;

                                        case nameof(SytarexCards):
                                            SytarexCards sytarexCard = new();
                                            sytarexCard.Assign(liveSyncClientInsertUpdate.Data);
                                            var sytarexCardResult = await sytarexCard.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (sytarexCardResult.DataTableChanged || sytarexCardResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.SytarexCards] = -1;
                                            }
                                            break;

                                        // User tag types and user tags are handled independently;
                                        // a change to tag types does not reset the user tags
                                        // entry.
                                        case nameof(UserTagTypes):
                                            UserTagTypes userTagTypes = new();
                                            userTagTypes.Assign(liveSyncClientInsertUpdate.Data);
                                            var userTagTypesResult = await userTagTypes.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (userTagTypesResult.DataTableChanged || userTagTypesResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.UserTagTypes] = -1;
                                            }
                                            break;

                                        case nameof(UserTags):
                                            UserTags userTags = new();
                                            userTags.Assign(liveSyncClientInsertUpdate.Data);
                                            var userTagsResult = await userTags.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (userTagsResult.DataTableChanged || userTagsResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.UserTags] = -1;
                                            }
                                            break;

                                        // A Setting record that arrives as a status object is
                                        // processed like the lookup tables. No in-memory settings
                                        // object is updated in this branch.
                                        case nameof(Setting):
                                            Setting setting = new();
                                            setting.Assign(liveSyncClientInsertUpdate.Data);
                                            var settingResult = await setting.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (settingResult.DataTableChanged || settingResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.Setting] = -1;
                                            }
                                            break;

                                        // User settings reset only the UserSettings entry. Like
                                        // Setting, they update no engine state here.
                                        case nameof(UserSettings):
                                            UserSettings userSettings = new();
                                            userSettings.Assign(liveSyncClientInsertUpdate.Data);
                                            var userSettingsResult = await userSettings.ProcessIncomingChanges(localChanges: false, null, showMessageOnSynchronizationCompleted: true);
                                            if (userSettingsResult.DataTableChanged || userSettingsResult.UserInteractionDataTableChanged)
                                            {
                                                DmCommon.RowCountCache[ResourceTableName.UserSettings] = -1;
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        // Ends the confirmation case after all the nested checks, whether or not
                        // any record was processed. Control then reaches Send.
                        break;
                    // Cache store. The payload names a data table and carries its serialized
                    // record, which is saved directly with InsertUpdate instead of going through
                    // ProcessIncomingChanges.
                    case CommunicationObjectHandshakeType.LiveSyncClientRequestDataTableCacheStore:
                        // Parsed straight from request.Data. A null model or a null DataTable does
                        // no work, but the response is still sent.
                        var cacheStoreModel = JsonConvert.DeserializeObject<CacheToServerStore>(request.Data);
                        if (cacheStoreModel != null)
                        {
                            if (cacheStoreModel.DataTable != null)
                            {
                                // The same SettingProperties prefix rule as in the confirmation
                                // case is checked here before the switch. Any table name that
                                // begins with SettingProperties, including the exact name, is
                                // therefore handled by this branch.
                                if (cacheStoreModel.DataTable.StartsWith(nameof(ResourceTableName.SettingProperties)))
                                {
                                    // Setting property table properties are received automatically from server 

                                    App.Engine.SaveConnectionInProgressNumber(cacheStoreModel.DeviceID, cacheStoreModel.ConnectionNumber, cacheStoreModel.DataTable);
                                    // The same ends-with test as above: "SettingProperties" gives
                                    // true, while a longer name that ends in something else gives
                                    // false.
                                    bool deleteItems = cacheStoreModel.DataTable.EndsWith(nameof(ResourceTableName.SettingProperties));
                                    bool showMessage = SettingProperties.AvailabilityCheckShowMessage(deleteItems);

                                    // bridge which links all tables with settings properties by name
                                    await SettingProperties.SynchronizeDatabaseTableWithSettingProperties(true, showMessage, deleteItems);
                                }
                                else
                                {
                                    // Here the table name, not a type name, selects the case,
                                    // matched against nameof of ResourceTableName members. Each
                                    // case then chooses which model type Data is deserialized
                                    // into.
                                    switch (cacheStoreModel.DataTable)
                                    {
                                        case nameof(ResourceTableName.Setting):
                                            // Data is deserialized as the whole model, so the
                                            // sending side must serialize the record in this
                                            // model's JSON shape.
                                            var setting = JsonConvert.DeserializeObject<Setting>(cacheStoreModel.Data);
                                            if (setting != null)
                                            {
                                                // Every case passes whereClauseOnly: false and
                                                // applySynchronizationTimestamp: false, so all
                                                // tables are written under the same options. A
                                                // result without Succeeded leaves the cache and the
                                                // logbook untouched and shows no message.
                                                var settingResult = await setting.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (settingResult.Succeeded)
                                                {
                                                    // The cache reset and the logbook line happen only
                                                    // after a successful save, and in that order.
                                                    DmCommon.RowCountCache[ResourceTableName.Setting] = -1;
                                                    // One logbook line per successful save, filed under
                                                    // no filter tab and tagged with this class's name.
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized Setting table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        // Properties are saved through the SettingProperties model
                                        // itself.
                                        case nameof(ResourceTableName.SettingProperties):
                                            var property = JsonConvert.DeserializeObject<SettingProperties>(cacheStoreModel.Data);
                                            if (property != null)
                                            {
                                                var propertyResult = await property.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (propertyResult.Succeeded)
                                                {
                                                    // After the property row is saved, the engine's
                                                    // in-memory Setting object is updated from it as
                                                    // well. No row-count entry is reset for this table.
                                                    App.Engine.Setting.UpdateUsingSettingProperty(property);
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized SettingProperties table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        case nameof(ResourceTableName.ShooterDataModel):
                                            // Shooter records are the only cache-store records
                                            // that move the last-modified timestamp.
                                            var shooterDataModel = JsonConvert.DeserializeObject<ShooterDataModel>(cacheStoreModel.Data);
                                            if (shooterDataModel != null)
                                            {
                                                // The stamp is read before InsertUpdate runs, so the
                                                // comparison below uses the value exactly as
                                                // received.
                                                DateTime changeStamp = shooterDataModel.ChangeStamp;
                                                var shootersDataModelResult = await shooterDataModel.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (shootersDataModelResult.Succeeded)
                                                {
                                                    // Same forward-only rule as in the confirmation
                                                    // case: a stamp equal to or older than the stored
                                                    // marker leaves the marker unchanged.
                                                    if (changeStamp > App.Engine.ShooterDataModelLastModified)
                                                    {
                                                        App.Engine.ShooterDataModelLastModified = changeStamp;
                                                    }
                                                    DmCommon.RowCountCache[ResourceTableName.ShooterDataModel] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized ShooterDataModel table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        case nameof(ResourceTableName.Attendance):
                                            // Attendance records move the last-id marker only
                                            // after a successful save.
                                            var attendance = JsonConvert.DeserializeObject<Attendance>(cacheStoreModel.Data);
                                            if (attendance != null)
                                            {
                                                var attendanceResult = await attendance.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (attendanceResult.Succeeded)
                                                {
                                                    // The ID is read after the save and moves the marker
                                                    // forward only, under Guid ordering.
                                                    Guid id = attendance.ID;
                                                    if (id > App.Engine.AttendanceModelLastId)
                                                    {
                                                        App.Engine.AttendanceModelLastId = id;
                                                    }
                                                    DmCommon.RowCountCache[ResourceTableName.Attendance] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized Attendance table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        // Weapon categories only reset their entry and log a line.
                                        case nameof(ResourceTableName.WeaponCategory):
                                            var weaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(cacheStoreModel.Data);
                                            if (weaponCategory != null)
                                            {
                                              var weaponCategoryResult = await weaponCategory.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                              if (weaponCategoryResult.Succeeded)
                                              {
                                                DmCommon.RowCountCache[ResourceTableName.WeaponCategory] = -1;
                                                await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized WeaponCategory table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                              }
                                            }
                                            break;

                                        // Calibers reset the Caliber entry only.
                                        case nameof(ResourceTableName.Caliber):
                                            var caliber = JsonConvert.DeserializeObject<Caliber>(cacheStoreModel.Data);
                                            if (caliber != null)
                                            {
                                                var caliberResult = await caliber.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (caliberResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.Caliber] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized Caliber table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                        break;

                                        // The Armory table is stored through the
                                        // SaveWeaponResponse model, matching the mapping used in
                                        // the confirmation case.
                                        case nameof(ResourceTableName.Armory):
                                            var armory = JsonConvert.DeserializeObject<SaveWeaponResponse>(cacheStoreModel.Data);
                                            if (armory != null)
                                            {
                                              var armoryResult = await armory.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                              if (armoryResult.Succeeded)
                                              {
                                                DmCommon.RowCountCache[ResourceTableName.Armory] = -1;
                                                await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized Armory table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                              }
                                            }
                                            break;

                                        // Ammunition categories and ammunition keep separate
                                        // entries here too.
                                        case nameof(ResourceTableName.AmmunitionCategories):
                                            var ammunitionCategories = JsonConvert.DeserializeObject<AmmunitionCategories>(cacheStoreModel.Data);
                                            if (ammunitionCategories != null)
                                            {
                                                var ammunitionCategoriesResult = await ammunitionCategories.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (ammunitionCategoriesResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.AmmunitionCategories] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized AmmunitionCategories table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        case nameof(ResourceTableName.Ammunition):
                                            var ammunition = JsonConvert.DeserializeObject<Ammunition>(cacheStoreModel.Data);
                                            if (ammunition != null)
                                            {
                                              var ammunitionResult = await ammunition.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                              if (ammunitionResult.Succeeded)
                                              {
                                                DmCommon.RowCountCache[ResourceTableName.Ammunition] = -1;
                                                await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized Ammunition table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                              }   
                                            }
                                            break;

                                        // Targets follow the plain save-reset-log pattern.
                                        case nameof(ResourceTableName.Target):
                                            var target = JsonConvert.DeserializeObject<Target>(cacheStoreModel.Data);
                                            if (target != null)
                                            {
                                                var targetResult = await target.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (targetResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.Target] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized Target table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        // As in the confirmation case, wallet transactions arrive
                                        // as a JSON array; a null or empty list saves nothing.
                                        case nameof(ResourceTableName.WalletTransactionHistory):
                                            var transactions = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(cacheStoreModel.Data);
                                            if (transactions != null)
                                            {
                                                foreach (var transaction in transactions)
                                                {
                                                    // Each transaction is saved separately. A failed
                                                    // save skips its log line but does not stop the
                                                    // loop, so later transactions are still attempted;
                                                    // only an exception stops it.
                                                    var walletTransactionHistoryResult = await transaction.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                    if (walletTransactionHistoryResult.Succeeded)
                                                    {
                                                        DmCommon.RowCountCache[ResourceTableName.WalletTransactionHistory] = -1;
                                                        // One logbook line per saved transaction, so a list
                                                        // of 5 successful saves writes 5 identical lines.
                                                        await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized WalletTransactionHistory table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                    }
                                                }
                                            }
                                            break;

                                        // Sales history resets only its own entry; the log line
                                        // spells the table name with a lower-case first letter.
                                        case nameof(ResourceTableName.SalesDataHistory):
                                            var salesDataHistory = JsonConvert.DeserializeObject<SalesDataHistory>(cacheStoreModel.Data);
                                            if (salesDataHistory != null)
                                            {
                                                var salesDataHistoryResult = await salesDataHistory.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (salesDataHistoryResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.SalesDataHistory] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized salesDataHistory table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                        break;

                                        // Attendance history moves its marker only when the save
                                        // succeeds.
                                        case nameof(ResourceTableName.AttendanceHistory):
                                            var attendanceHistory = JsonConvert.DeserializeObject<AttendanceHistory>(cacheStoreModel.Data);
                                            if (attendanceHistory != null)
                                            {
                                                var attendanceHistoryResult = await attendanceHistory.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (attendanceHistoryResult.Succeeded)
                                                {
                                                    // Assigned directly on success, with no ordering
                                                    // check, as in the confirmation case.
                                                    App.Engine.AttendanceHistoryModelLastId = attendanceHistory.ID;
                                                    DmCommon.RowCountCache[ResourceTableName.AttendanceHistory] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized AttendanceHistory table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        // Caliber types, weapon types and attendance status types
                                        // each save, reset and log independently.
                                        case nameof(ResourceTableName.CaliberTypes):
                                            var caliberTypes = JsonConvert.DeserializeObject<CaliberTypes>(cacheStoreModel.Data);
                                            if (caliberTypes != null)
                                            {
                                                var caliberTypesResult = await caliberTypes.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (caliberTypesResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.CaliberTypes] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized CaliberTypes table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        case nameof(ResourceTableName.WeaponTypes):
                                            var weaponTypes = JsonConvert.DeserializeObject<WeaponTypes>(cacheStoreModel.Data);
                                            if (weaponTypes != null)
                                            {
                                                var weaponTypesResult = await weaponTypes.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (weaponTypesResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.WeaponTypes] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized WeaponTypes table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));   
                                                }
                                            }
                                        break;

                                        case nameof(ResourceTableName.AttendanceStatusType):
                                            var attendanceStatusTypes = JsonConvert.DeserializeObject<AttendanceStatusType>(cacheStoreModel.Data);
                                            if (attendanceStatusTypes != null)
                                            {
                                                var attendanceStatusTypesResult = await attendanceStatusTypes.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (attendanceStatusTypesResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.AttendanceStatusType] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized AttendanceStatusType table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        // Member categories again notify the message queue,
                                        // passing the saved instance.
                                        case nameof(ResourceTableName.MemberCategories):
                                            var memberCategories = JsonConvert.DeserializeObject<MemberCategories>(cacheStoreModel.Data);
                                            if (memberCategories != null)
                                            {
                                                var memberCategoriesResult = await memberCategories.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (memberCategoriesResult.Succeeded)
                                                {
                                                    // Here the queue is notified before the cache reset,
                                                    // the reverse of the order in the confirmation case.
                                                    App.Engine.MessageQueue.MemberCategoryUpdated(memberCategories);
                                                    DmCommon.RowCountCache[ResourceTableName.MemberCategories] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized MemberCategories table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        // User roles, canteen items, wallets and the introducee
                                        // register follow the plain pattern.
                                        case nameof(ResourceTableName.UserRoles):
                                            var userRoles = JsonConvert.DeserializeObject<UserRoles>(cacheStoreModel.Data);
                                            if (userRoles != null)
                                            {
                                                var userRolesResult = await userRoles.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (userRolesResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.UserRoles] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized UserRoles table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        case nameof(ResourceTableName.CanteenItems):
                                            var canteenItems = JsonConvert.DeserializeObject<CanteenItems>(cacheStoreModel.Data);
                                            if (canteenItems != null)
                                            {
                                                var canteenItemsResult = await canteenItems.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (canteenItemsResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.CanteenItems] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized CanteenItems table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        case nameof(ResourceTableName.Wallet):
                                            var wallet = JsonConvert.DeserializeObject<Wallet>(cacheStoreModel.Data);
                                            if (wallet != null)
                                            {
                                                var walletResult = await wallet.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (walletResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.Wallet] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized Wallet table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        case nameof(ResourceTableName.IntroduceeRegister):
                                            var introduceeRegister = JsonConvert.DeserializeObject<IntroduceeRegister>(cacheStoreModel.Data);
                                            if (introduceeRegister != null)
                                            {
                                                var introduceeRegisterResult = await introduceeRegister.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (introduceeRegisterResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.IntroduceeRegister] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized IntroduceeRegister table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        // Weapon handout history is saved through
                                        // SaveWeaponHandoutHistoryResponse, the same type that the
                                        // table key names.
                                        case nameof(ResourceTableName.SaveWeaponHandoutHistoryResponse):
                                            var returnWeaponHandoutHistory = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(cacheStoreModel.Data);
                                            if (returnWeaponHandoutHistory != null)
                                            {
                                                var returnWeaponHandoutHistoryResult = await returnWeaponHandoutHistory.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (returnWeaponHandoutHistoryResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.SaveWeaponHandoutHistoryResponse] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized SaveWeaponHandoutHistoryResponse table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        // The three Sytarex tables are separate cases; each logs
                                        // under its own lower-case-initial name.
                                        case nameof(ResourceTableName.SytarexTypes):
                                            var sytarexType = JsonConvert.DeserializeObject<SytarexTypes>(cacheStoreModel.Data);
                                            if (sytarexType != null)
                                            {
                                              var sytarexTypeResult = await sytarexType.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                              if (sytarexTypeResult.Succeeded)
                                              {
                                                DmCommon.RowCountCache[ResourceTableName.SytarexTypes] = -1;
                                                await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized sytarexTypes table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                              }
                                            }
                                            break;

                                        case nameof(ResourceTableName.SytarexResults):
                                            var sytarexResult = JsonConvert.DeserializeObject<SytarexResults>(cacheStoreModel.Data);
                                            if (sytarexResult != null)
                                            {
                                              var sytarexResultResult = await sytarexResult.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                              if (sytarexResultResult.Succeeded)
                                              {
                                                DmCommon.RowCountCache[ResourceTableName.SytarexResults] = -1;
                                                await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized sytarexResult table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                              }
                                            }
                                            break;

                                        case nameof(ResourceTableName.SytarexCards):
                                            var sytarexCard = JsonConvert.DeserializeObject<SytarexCards>(cacheStoreModel.Data);
                                            if (sytarexCard != null)
                                            {
                                              var sytarexCardResult = await sytarexCard.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                              if (sytarexCardResult.Succeeded)
                                              {
                                                DmCommon.RowCountCache[ResourceTableName.SytarexCards] = -1;
                                                await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized sytarexCard table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                              }
                                            }
                                            break;

                                        // User tag types and user tags are saved and logged
                                        // independently.
                                        case nameof(ResourceTableName.UserTagTypes):
                                            var userTagTypes = JsonConvert.DeserializeObject<UserTagTypes>(cacheStoreModel.Data);
                                            if (userTagTypes != null)
                                            {
                                                var userTagTypesResult = await userTagTypes.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (userTagTypesResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.UserTagTypes] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized UserTagTypes table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        case nameof(ResourceTableName.UserTags):
                                            var userTags = JsonConvert.DeserializeObject<UserTags>(cacheStoreModel.Data);
                                            if (userTags != null)
                                            {
                                                var userTagsResult = await userTags.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (userTagsResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.UserTags] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized UserTags table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;

                                        // User settings are the last table; the Setting table is
                                        // handled by the first case of this switch.
                                        case nameof(ResourceTableName.UserSettings):
                                            var userSettings = JsonConvert.DeserializeObject<UserSettings>(cacheStoreModel.Data);
                                            if (userSettings != null)
                                            {
                                                var userSettingsResult = await userSettings.InsertUpdate(whereClauseOnly: false, applySynchronizationTimestamp: false);
                                                if (userSettingsResult.Succeeded)
                                                {
                                                    DmCommon.RowCountCache[ResourceTableName.UserSettings] = -1;
                                                    await GlobalUtilities.Log.AddLogbookLine("Successfully synchronized UserSettings table on server from server", ResourceTableName.LogbookFilterTab.None, nameof(LiveSyncServer));
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        // Ends the cache-store case. Every path through it, including an unmatched
                        // table name, reaches Send below.
                        break;
                }
                // The response is serialized and sent with its RequestID, "Response_" plus the
                // request name, as the second argument. This runs only if nothing above threw, and
                // never for a PDF export.
                Send(JsonConvert.SerializeObject(r), r.RequestID);
            }
        }
        catch (Exception ex)
        {
            // The whole exception is formatted by Common.ReportExceptionMessage and written under
            // the Error filter tab. No response is sent after a failure, so the client receives
            // nothing for this request.
            await GlobalUtilities.Log.AddLogbookLine(Common.ReportExceptionMessage(ex), tab: ResourceTableName.LogbookFilterTab.Error, nameof(LiveSyncServer));
            // The Dutch text tells the operator that the server process could not correctly handle
            // what a client asked for, and asks for a diagnostic report to be generated and sent
            // by email. The method ends here, and any records saved before the failure stay saved.
            StatusMessage.Show("Het serverproces kon niet correct verwerken wat er door clients werd verzocht! Kleine kans op een defect. Genereer een zgn. 'talk to developer' rapport en stuur dit via de email naar trainingsresultatenverwerking.", MessageStatus.Error, pageTitle: "Webserver synchronisatie");
        }
    }
}
