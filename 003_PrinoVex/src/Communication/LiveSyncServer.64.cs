/*
 * Handles one request frame from a sync client. It turns the bytes into a ClientServerRequest,
 * checks the frame's hash against the shared communications password, then picks a branch by the
 * Request string to do database, printing or sync work. Most branches only set the local response,
 * and the block at the end wraps that value and sends it back under "Response_" plus the request
 * name. Branches that reply on their own leave response null or are excluded from that block, so
 * no request gets two replies. Writes that change a record are passed on to other nodes through
 * SendChangeDataToOtherNodes. Any exception ends the request with a log entry and no further
 * reply.
 */
using EASendMail;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Pdf;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// The method is async void, so the caller cannot await it or see its failures. The whole
        /// body therefore sits in one try block, and an exception thrown after any await reaches
        /// the catch at the end instead of leaving the method. The only output of this method is
        /// the frames sent through ClientConnectedSendData and the calls to
        /// SendChangeDataToOtherNodes.
        /// </summary>
        private async void ClientConnected(byte[] receivedData)
        {
            // Parsing every nested payload happens inside this try as well. A malformed JSON
            // payload throws, skips any reply that was still to come and ends in the final catch.
            try
            {
                // The raw bytes become text through the GetString extension, and a null result is
                // replaced by an empty string so DeserializeObject always gets a string argument.
                // The nested Data field stays encoded at this point and each branch decodes it
                // again with its own model type.
                ClientServerRequest? request = JsonConvert.DeserializeObject<ClientServerRequest>(receivedData.GetString() ?? string.Empty);
                // A payload that deserializes to null is logged and dropped. No frame is sent
                // back, so the client waiting for "Response_..." gets nothing.
                if (request == null)
                {
                    _loggingService.Queue("Error request is null on ClientConnected", LogType.Error);
                }
                else if (request.RequestHash != request.MakeHashByPassword(App.Engine.CommunicationsPassword))
                {
                    // The check compares the RequestHash sent by the client with the hash the
                    // request object computes from this node's CommunicationsPassword. Both sides
                    // must hold the same password, or every request stops here; it is logged as an
                    // error and not answered.
                    _loggingService.Queue("Error request authentication failed on ClientConnected", LogType.Error);
                }
                else
                {
                    // Holds the branch result for the shared reply at the bottom. It stays null
                    // for branches that answer themselves, branches that only log, and lookups
                    // that found nothing, and a null value means the bottom block sends nothing.
                    object? response = null;

                    // Request names are exact, case-sensitive string comparisons tried in order. A
                    // name that matches no branch leaves response null, so an unknown request gets
                    // no reply and no log entry.
                    if (request.Request == "RequestShooterData")
                    {
                        // The connect payload carries the pincode, the user GUID, the pass token
                        // and the connection GUID. All four go unchanged to the database access
                        // check together with the constants 1 and 0.
                        var requestData = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data.GetString());
                        // GetShooterIfAllowedAccess returns a shooter or null. In this plain
                        // variant a null result leaves response null, so a refused or unknown
                        // shooter gets no reply at all, unlike the FFB variant below, which always
                        // answers.
                        ShooterDataModel? shooter = await _databaseService.GetShooterIfAllowedAccess(1, requestData.Pincode, requestData.UserGuid, 0, requestData.UserPassToken, requestData.ConnectionGuid);

                        // The bottom block sends this only when a shooter was found.
                        response = shooter;
                    }
                    else if (request.Request == "RequestShooterDataFFB")
                    {
                        // Uses the same payload and the same access check as RequestShooterData.
                        // This variant also requires HasValidFfbLicense on the returned shooter
                        // before the shooter is returned.
                        var requestData = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data.GetString());
                        ShooterDataModel? shooter = await _databaseService.GetShooterIfAllowedAccess(1, requestData.Pincode, requestData.UserGuid, 0, requestData.UserPassToken, requestData.ConnectionGuid);

                        if (shooter != null)
                        {
                            // A shooter without valid FFB papers gets an explicit reply with Data
                            // null, so the client can tell a refusal from a lost frame. response
                            // stays null, which keeps the bottom block from sending a second
                            // frame.
                            if (!shooter.HasValidFfbLicense)
                            {
                                // The Dutch text records the missing FFB papers, and the account's
                                // RowGuid fills the placeholder.
                                _loggingService.Queue(string.Format("Doelschietersinformatie opvragen mislukt: Het gevraagde account `{0}` heeft geen geldige FFB papieren ingevoerd.\n", shooter?.RowGuid), LogType.Success);

                                // The reply envelope is built with the communications password and
                                // RequestID "Response_RequestShooterDataFFB" and carries no data.
                                // The same string is passed again as the send tag, as every reply
                                // in this method does.
                                ClientConnectedSendData(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Data = null
                                }, "Response_" + request.Request);
                            }
                            else
                            {
                                // Only a licensed shooter reaches response; the bottom block sends
                                // it wrapped in the standard envelope.
                                response = shooter;
                            }
                        }
                        else
                        {
                            // shooter is null on this path, so string.Format writes an empty value
                            // into the account placeholder of the log text.
                            _loggingService.Queue(string.Format("Doelschietersinformatie opvragen mislukt bij account `{0}`.\n", shooter?.RowGuid), LogType.Success);

                            // As in the unlicensed case, an empty-data reply is sent directly
                            // here, so every RequestShooterDataFFB frame that gets this far
                            // receives an answer.
                            ClientConnectedSendData(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = null
                            }, "Response_" + request.Request);
                        }

                    }
                    else if (request.Request == "UpdateGunCageDisplayShoppingBasket")
                    {
                        // The gun cage basket query is called without await and returns its value
                        // directly. The payload is decoded with the GetDeserializedObject
                        // extension; the null-forgiving operator only silences the compiler, so a
                        // null decode still reaches the query as null.
                        response = _databaseService.pr_GunCage_GetDisplayShoppingBasket(request.Data.GetString().GetDeserializedObject<pr_GunCage_GetDisplayShoppingBasket_Input>()!);
                    }
                    else if (request.Request == "UpdateGunCageTemplateShoppingBasket")
                    {
                        // Same pattern as the display basket above, using the template basket
                        // input model.
                        response = _databaseService.pr_GunCage_GetTemplateShoppingBasket(request.Data.GetString().GetDeserializedObject<pr_GunCage_GetTemplateShoppingBasket_Input>()!);
                    }
                    else if (request.Request == "UpdatedAttendanceData")
                    {
                        // If Data decodes to null, no case runs and nothing is returned. Each case
                        // below decodes request.Data a second time with its own generic model, so
                        // the same text is parsed once for the type tag and once for the record.
                        if (request.Data.GetString() != null)
                        {
                            // This first pass reads only the ObjectType tag; the record fields in
                            // the same JSON are ignored here and picked up by the case's own
                            // decode.
                            var recordType = JsonConvert.DeserializeObject<RequestLiveSyncObjectType>(request.Data.GetString());

                            // The integer tag is cast straight to AppDataType. A value with no
                            // matching case leaves the switch with no write, no broadcast and no
                            // reply. Cases here send their own replies, and the bottom block
                            // always skips UpdatedAttendanceData.
                            switch ((AppDataType)recordType.ObjectType)
                            {
                                // Every update case keeps one order: decode RequestLiveSyncData,
                                // upsert with this node's DeviceId, log on a hub processor, reply
                                // to the sender, then forward if the write changed something. The
                                // reply goes out before the forward, so an exception in
                                // SendChangeDataToOtherNodes can no longer withhold it.
                                case AppDataType.Ammunition:
                                    {
                                        // item.item is the record and item.updatedByUserGuid the
                                        // acting user. Both come from the client payload as sent
                                        // and are passed to the store without checks.
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<Ammunition>>(request.Data.GetString());
                                        // The result carries a Status string and the stored
                                        // Object. The checks below look only for "updated" or
                                        // "inserted"; any other status is still replied to the
                                        // sender.
                                        var result = await _databaseService.UpdateOrInsertAmmunition(item.item, item.updatedByUserGuid, App.Engine.DeviceId);

                                        // LastChangeDate is formatted as eight digits, year then
                                        // month then day. The message is built before the status
                                        // is known, so it reads as a success whatever Status turns
                                        // out to be.
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        // Only a node with IsHubProcessor set writes this line.
                                        // Every node still writes the record, replies to the
                                        // sender and forwards the change.
                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        // The bare result is sent here, not wrapped in
                                        // ClientServerRequestResponse as the bottom block would
                                        // do. The bottom block excludes UpdatedAttendanceData, so
                                        // no second frame follows, and clients must read this
                                        // reply as a bare result.
                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        // Any other Status means the store kept its existing row,
                                        // so nothing is sent to other nodes and the change stays
                                        // local to the sender and this node.
                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            // The stored AmmunitionType must be an index below the
                                            // AmmunitionTypes member count. For example, with four
                                            // members the values 0 to 3 are forwarded and 4 or -1
                                            // are not. The check reads result.Object, the stored
                                            // record, not the incoming item.
                                            if (result.Object.AmmunitionType >= 0 && result.Object.AmmunitionType < ((AmmunitionTypes[])Enum.GetValues(typeof(AmmunitionTypes))).Length)
                                            {
                                                // Forwards the original request.Data unchanged,
                                                // keyed by the item's RowGuid and LastChangeDate, so
                                                // other nodes decode the same payload this node
                                                // received. The third argument is
                                                // OwnerRights.AccessControlV1_HubProcessor cast to
                                                // AmmunitionTypes and passed on as it is.
                                                SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.Ammunition,
                                                (AmmunitionTypes)OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                            }
                                        }
                                        // Each case has its own braces so the locals item, result
                                        // and message can be declared again in every case.
                                        break;
                                    }

                                // Ammunition categories follow the same order as ammunition, and
                                // the forward gate tests CategoryToggle against the
                                // AmmunitionCategoryType member count.
                                case AppDataType.AmmunitionCategories:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<AmmunitionCategories>>(request.Data.GetString());
                                        // The category is written before the range test below, so
                                        // a record that fails that test is still stored here and
                                        // still replied to the sender.
                                        var result = await _databaseService.UpdateOrInsertAmmunitionCategory(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }


                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            // Example: with two AmmunitionCategoryType members, a
                                            // stored CategoryToggle of 0 or 1 is forwarded and 2
                                            // is not.
                                            if (result.Object.CategoryToggle >= 0 && result.Object.CategoryToggle < ((AmmunitionCategoryType[])Enum.GetValues(typeof(AmmunitionCategoryType))).Length)
                                            {
                                                SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.AmmunitionCategories,
                                                (AmmunitionCategoryType)OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                            }
                                        }
                                        break;
                                    }

                                // Attendance records are forwarded on any changing write, without
                                // the range test used for ammunition.
                                case AppDataType.Attendance:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<Attendance>>(request.Data.GetString());
                                        // The acting user and this node's DeviceId travel with the
                                        // record into the store, as in every upsert case.
                                        var result = await _databaseService.UpdateOrInsertAttendance(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                            AppDataType.Attendance,
                                            OwnerRights.AccessControlV1_HubProcessor,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);
                                        }
                                        break;
                                    }

                                // Calibers are forwarded with the fixed value CaliberTypes.Handgun
                                // as the third argument, whatever the record contains.
                                case AppDataType.Caliber:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<Caliber>>(request.Data.GetString());
                                        // The caliber upsert returns the same Status and Object
                                        // shape as the other upserts, which is all this case
                                        // reads.
                                        var result = await _databaseService.UpdateOrInsertCaliber(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                            AppDataType.Caliber,
                                            CaliberTypes.Handgun,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);
                                        }
                                        break;
                                    }

                                // The name CaliberTypes serves here both as the payload model and
                                // as the source of Handgun in the forward below.
                                case AppDataType.CaliberTypes:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<CaliberTypes>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertCaliberType(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                            AppDataType.CaliberTypes,
                                            CaliberTypes.Handgun,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);
                                        }
                                        break;
                                    }

                                // Weapon categories are forwarded only when the stored CaliberType
                                // falls inside the CaliberTypes member count, the same index test
                                // used for ammunition.
                                case AppDataType.WeaponCategory:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<WeaponCategory>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertWeaponCategory(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            // Example: with three CaliberTypes members, a stored
                                            // CaliberType of 0, 1 or 2 is forwarded and 3 is not;
                                            // the write and the reply happen either way.
                                            if (result.Object.CaliberType >= 0 && result.Object.CaliberType < ((CaliberTypes[])Enum.GetValues(typeof(CaliberTypes))).Length)
                                            {
                                                SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.WeaponCategory,
                                                (CaliberTypes)OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                            }
                                        }

                                        break;
                                    }

                                // SaveWeaponPackage bundles a weapon, its caliber, scan data and
                                // the relation's address and contact fields into one frame, and
                                // SaveWeapon stores them in one call.
                                case AppDataType.SaveWeaponPackage:
                                    {
                                        var item = JsonConvert.DeserializeObject<
                                            RequestLiveSyncData<SaveWeaponPackage>>(request.Data.GetString());

                                        // Every argument comes from the package itself, including
                                        // UpdatedByUserGuid and DeviceId, rather than from the
                                        // envelope's updatedByUserGuid or this node's DeviceId.
                                        var result = await _databaseService.SaveWeapon(
                                            item.item.Weapon,
                                            item.item.Caliber,
                                            item.item.UpdatedByUserGuid,
                                            item.item.InitializationType,
                                            item.item.BarcodeScanType,
                                            item.item.BarcodeScanContents,
                                            item.item.Country,
                                            item.item.CountryCode,
                                            item.item.CurrentAddress,
                                            item.item.CurrentCity,
                                            item.item.CurrentPostalCode,
                                            item.item.RelationEmail,
                                            item.item.RelationFirstName,
                                            item.item.RelationInfix,
                                            item.item.RelationLastName,
                                            item.item.RelationNumber,
                                            item.item.RelationPhone,
                                            item.item.RelationNotes,
                                            item.item.ShooterGuid,
                                            item.item.DeviceId);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            // Don't write logging here about the request succeeding,
                                            // because this is a summarized extension to be able to reduce traffic
                                            // and at the same time boost cross-tablet speed.
                                        }
                                        else
                                        {
                                            // Only failures are logged, naming the caliber's
                                            // RowGuid; any Status other than "updated" or
                                            // "inserted" counts as a failure.
                                            _loggingService.Queue($"Add shooter weapon / caliber failed: {item.item.Caliber.RowGuid}.", LogType.Error);
                                        }

                                        // This case replies with the result but never calls
                                        // SendChangeDataToOtherNodes, unlike the other update
                                        // cases.
                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);
                                        break;
                                    }

                                // Weapon types are forwarded with the fixed value
                                // WeaponTypes.Handgun, with no range test.
                                case AppDataType.WeaponTypes:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<WeaponTypes>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertWeaponType(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                            AppDataType.WeaponTypes,
                                            WeaponTypes.Handgun,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);
                                        }

                                        break;
                                    }

                                // Attendance status types are forwarded with
                                // AttendanceStatusTypes.Normal as the third argument.
                                case AppDataType.AttendanceStatusType:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<AttendanceStatusType>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertAttendanceStatusType(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                            AppDataType.AttendanceStatusType,
                                            AttendanceStatusTypes.Normal,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);
                                        }

                                        break;
                                    }

                                // Member categories pass the record's own MemberType as the third
                                // argument, the only update case whose value comes from the
                                // incoming item.
                                case AppDataType.MemberCategories:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<MemberCategories>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertMemberCategory(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                            AppDataType.MemberCategories,
                                            item.item.MemberType,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);
                                        }

                                        break;
                                    }

                                // User roles are forwarded with UserRoleAccess7.Administrator.
                                case AppDataType.UserRoles:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<UserRoles>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertUserRole(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                            AppDataType.UserRoles,
                                            UserRoleAccess7.Administrator,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);
                                        }

                                        break;
                                    }

                                // Targets are forwarded with TargetTypes.Default, the same value
                                // DeleteTarget passes for removals.
                                case AppDataType.Target:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<Target>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertTarget(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                            AppDataType.Target,
                                            TargetTypes.Default,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);
                                        }

                                        break;
                                    }

                                // ================================================================================================
                                //                              DELETIONS SECTION
                                // ================================================================================================
                                case AppDataType.DeleteWalletTransactionHistoryPackage:
                                    {
                                        // A delete package names its rows by wallet GUID, sequence
                                        // number, device id and action time. These are joined with
                                        // pipes after the tag "del-wallet-history" into one key
                                        // string for the delete call.
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<WalletTransactionHistory>>(request.Data.GetString());
                                        // Example: wallet g, sequence 12, device d1 and time t
                                        // give "del-wallet-history|g|12|d1|t". ActionTime is
                                        // turned into text with its default ToString.
                                        string message = "del-wallet-history|" + item.item.WalletGuid + "|" +
                                        item.item.ActionSequenceNumber + "|" +
                                        item.item.ActionDeviceId + "|" + item.item.ActionTime;

                                        // The call is not awaited and its result is not used;
                                        // false is passed as the second argument. Deletion cases
                                        // set no response, so the sender gets no reply.
                                        _databaseService.DeleteDataWalletTransactionHistories(message, false, item.updatedByUserGuid, App.Engine.DeviceId);

                                        // After the delete call, every history row still returned
                                        // for the wallet is announced to other nodes as a Remove.
                                        // Each broadcast is keyed by that row's RowGuid and
                                        // LastChangeDate but carries the whole original payload.
                                        foreach (var key in await _databaseService.GetWalletTransactionHistories(item.item.WalletGuid))
                                        {
                                            // On a hub processor the log line repeats once per row
                                            // the loop visits.
                                            if (App.Engine.IsHubProcessor)
                                            {
                                                _loggingService.Queue($"del-wallet-history: {message}", LogType.Success);
                                            }

                                            SendChangeDataToOtherNodes(AtomicOperations.Remove,
                                                AppDataType.WalletTransactionHistories,
                                                OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                key.RowGuid,
                                                key.LastChangeDate,
                                                request.Data);
                                        }

                                        // A final Remove for the package record's own RowGuid
                                        // follows the per-row ones, so it goes out even when the
                                        // loop found no rows.
                                        SendChangeDataToOtherNodes(AtomicOperations.Remove,
                                            AppDataType.WalletTransactionHistories,
                                            OwnerRights.AccessControlV1_HubProcessor,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);

                                        break;
                                    }

                                // Sales history packages follow the wallet pattern, keyed by
                                // TransactionGuid under the "del-sales-package" tag.
                                case AppDataType.SalesDataHistoryPackage:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<SalesDataHistory>>(request.Data.GetString());
                                        string message =
                                            "del-sales-package|" + item.item.TransactionGuid + "|" +
                                            item.item.ActionSequenceNumber + "|" +
                                            item.item.ActionDeviceId + "|" + item.item.ActionTime;

                                        _databaseService.DeleteDataSalesDataHistories(message, false, item.updatedByUserGuid, App.Engine.DeviceId);

                                        // One Remove broadcast goes out for each sales history row
                                        // still returned for the transaction after the delete
                                        // call.
                                        foreach (var key in await _databaseService.GetSalesDataHistories(item.item.TransactionGuid))
                                        {
                                            if (App.Engine.IsHubProcessor)
                                            {
                                                // This case logs the raw key string itself, without
                                                // the prefix the wallet case adds.
                                                _loggingService.Queue(message, LogType.Success);
                                            }

                                            SendChangeDataToOtherNodes(AtomicOperations.Remove,
                                                AppDataType.SalesDataHistories,
                                                OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                key.RowGuid,
                                                key.LastChangeDate,
                                                request.Data);
                                        }

                                        SendChangeDataToOtherNodes(AtomicOperations.Remove,
                                            AppDataType.SalesDataHistories,
                                            OwnerRights.AccessControlV1_HubProcessor,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);

                                        break;
                                    }

                                // Attendance history packages use the same pattern with
                                // AttendanceGuid under the "del-ag-package" tag.
                                case AppDataType.AttendanceHistoryPackage:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<AttendanceHistory>>(request.Data.GetString());
                                        string message =
                                            "del-ag-package|" + item.item.AttendanceGuid + "|" +
                                            item.item.ActionSequenceNumber + "|" +
                                            item.item.ActionDeviceId + "|" + item.item.ActionTime;

                                        _databaseService.DeleteDataAttendanceHistories(message, false, item.updatedByUserGuid, App.Engine.DeviceId);

                                        // The fetch runs after the delete call, with the same
                                        // per-row Remove broadcasts as the wallet case.
                                        foreach (var key in await _databaseService.GetAttendanceHistories(item.item.AttendanceGuid))
                                        {
                                            if (App.Engine.IsHubProcessor)
                                            {
                                                _loggingService.Queue(message, LogType.Success);
                                            }

                                            SendChangeDataToOtherNodes(AtomicOperations.Remove,
                                                AppDataType.AttendanceHistories,
                                                OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                key.RowGuid,
                                                key.LastChangeDate,
                                                request.Data);
                                        }

                                        SendChangeDataToOtherNodes(AtomicOperations.Remove,
                                            AppDataType.AttendanceHistories,
                                            OwnerRights.AccessControlV1_HubProcessor,
                                            item.updatedByUserGuid,
                                            item.item.RowGuid,
                                            item.item.LastChangeDate,
                                            request.Data);

                                        break;
                                    }

                                // Canteen items are upserted normally and forwarded with
                                // UserRoleAccessCanteen.Barman as the third argument.
                                case AppDataType.CanteenItems:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<CanteenItems>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertCanteenItems(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.CanteenItems,
                                                UserRoleAccessCanteen.Barman,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }

                                        break;
                                    }

                                // Wallet records are forwarded with
                                // OwnerRights.AccessControlV1_HubProcessor. Balance changes take
                                // the separate ApplyStripeBalanceUpdate request.
                                case AppDataType.Wallet:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<Wallet>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertWallet(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.Wallet,
                                                OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }

                                        break;
                                    }

                                // ================================================================================================
                                //                              INTRODUCTION SECTION
                                // ================================================================================================
                                case AppDataType.IntroduceeRegister:
                                    {
                                        // Introducee registrations follow the standard order:
                                        // write, log on a hub, reply, and forward on change.
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<IntroduceeRegister>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertIntroduceeRegister(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.IntroduceeRegister,
                                                OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }

                                        break;
                                    }

                                // ================================================================================================
                                //                              WEAPONS HANDOUTS SECTION
                                // ================================================================================================
                                case AppDataType.SaveWeaponHandoutHistory:
                                    {
                                        // The handout payload supplies the shooter, the scanned
                                        // barcode and the action type. The store gets only those,
                                        // the acting user and this node's DeviceId, not the whole
                                        // record.
                                        var item = JsonConvert.DeserializeObject<
                                            RequestLiveSyncData<SaveWeaponHandoutHistory>>(request.Data.GetString());
                                        var result = await _databaseService.SaveWeaponHandoutHistory(
                                            item.item.ShooterGuid,
                                            item.item.BarcodeScanContents,
                                            item.item.ActionType,
                                            item.updatedByUserGuid,
                                            App.Engine.DeviceId);
                                        // The log text uses the incoming item's RowGuid and
                                        // LastChangeDate, not those of the stored result.
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            // Forwarded under SaveWeaponHandoutHistory with
                                            // request.Data, so receiving nodes get the same
                                            // handout payload this node received.
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.SaveWeaponHandoutHistory,
                                                OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }

                                        break;
                                    }

                                // Sytarex types are forwarded with
                                // UserRoleAccessSytarex.OperationalManager, the value
                                // SetInitialLivestreamSettings also passes for cards.
                                case AppDataType.SytarexTypes:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<SytarexTypes>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertSytarexType(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.SytarexTypes,
                                                UserRoleAccessSytarex.OperationalManager,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }
                                        break;
                                    }

                                // Sytarex results follow the standard upsert order with the
                                // hub-processor owner value.
                                case AppDataType.SytarexResults:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<SytarexResults>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertSytarexResult(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.SytarexResults,
                                                OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }
                                        break;
                                    }

                                // Sytarex cards sent through this path are forwarded with
                                // OwnerRights.AccessControlV1_HubProcessor.
                                // SetInitialLivestreamSettings forwards cards with
                                // UserRoleAccessSytarex.OperationalManager instead.
                                case AppDataType.SytarexCards:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<SytarexCards>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertSytarexCard(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {

                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.SytarexCards,
                                                OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }
                                        break;
                                    }

                                // User tag types are forwarded with
                                // UserRoleAccessUserAccounts.ChangePassword as the third argument.
                                case AppDataType.UserTagTypes:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<UserTagTypes>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertUserTagType(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.UserTagTypes,
                                                UserRoleAccessUserAccounts.ChangePassword,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }
                                        break;
                                    }

                                // User tags follow the standard upsert order with the
                                // hub-processor owner value.
                                case AppDataType.UserTags:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<UserTags>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertUserTag(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.UserTags,
                                                OwnerRights.AccessControlV1_HubProcessor,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }
                                        break;
                                    }

                                // Setting records are forwarded with SettingAccessType.Manager.
                                case AppDataType.Setting:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<Setting>>(request.Data.GetString());
                                        var result = await _databaseService.UpdateOrInsertSetting(item.item, item.updatedByUserGuid, App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                        item.item.RowGuid + " ( change date: " +
                                        item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.Setting,
                                                SettingAccessType.Manager,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }
                                        break;
                                    }

                                // User settings are written through SetUserSettingsPackage rather
                                // than a generic upsert, and are forwarded as AppDataType.Setting.
                                case AppDataType.UserSettingsPackage:
                                    {
                                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<UserSettings>>(request.Data.GetString());
                                        // Guid.Parse throws on a missing or malformed
                                        // updatedByUserGuid, which ends the request in the outer
                                        // catch with no reply. A valid value is used both as the
                                        // owner GUID and, as the original text, as the acting
                                        // user.
                                        Guid? ownerGuid = Guid.Parse(item.updatedByUserGuid);
                                        // The setting GUID, account GUID, the package's DeviceId
                                        // and the value come from the package. App.Engine.DeviceId
                                        // is passed as a separate last argument.
                                        var result = await _databaseService.SetUserSettingsPackage(
                                            ownerGuid,
                                            item.item.SettingGuid,
                                            item.item.AccountGuid,
                                            item.item.DeviceId,
                                            item.item.Value,
                                            item.updatedByUserGuid,
                                            App.Engine.DeviceId);
                                        string message = "Succesfully updated / added: " +
                                            item.item.RowGuid + " ( change date: " +
                                            item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                                        if (App.Engine.IsHubProcessor)
                                        {
                                            _loggingService.Queue(message, LogType.Success);
                                        }

                                        response = result;
                                        ClientConnectedSendData(response, "Response_" + request.Request);

                                        if (result.Status == "updated" || result.Status == "inserted")
                                        {
                                            // Forwarded as AppDataType.Setting with
                                            // SettingAccessType.Manager, the same as plain Setting
                                            // records, carrying the original request.Data.
                                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                                AppDataType.Setting,
                                                SettingAccessType.Manager,
                                                item.updatedByUserGuid,
                                                item.item.RowGuid,
                                                item.item.LastChangeDate,
                                                request.Data);
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                    else if (request.Request == "GetShooterDataByIDCard")
                    {
                        // The card lookup reads only CardId from the payload.
                        var recordType = JsonConvert.DeserializeObject<ClientServerRequest_GetShooterInfo>(request.Data.GetString());
                        // A null shooter leaves response null, so no reply is sent. The log line
                        // below is still written, with an empty placeholder.
                        var shooter = await _databaseService.GetShooterByIDCard(recordType.CardId);

                        response = shooter;
                        _loggingService.Queue(string.Format("Korte doelschietersinformatie geopend: `{0}`.\n", shooter?.RowGuid), LogType.Success);
                    }
                    else if (request.Request == "GetShooterDataByPincode")
                    {
                        var recordType = JsonConvert.DeserializeObject<ClientServerRequest_GetShooterInfo>(request.Data.GetString());
                        // Same as the card lookup, keyed by PinCode.
                        var shooter = await _databaseService.GetShooterByPincode(recordType.PinCode);

                        response = shooter;
                        _loggingService.Queue(string.Format("Korte doelschietersinformatie geopend: `{0}`.\n", shooter?.RowGuid), LogType.Success);
                    }
                    else if (request.Request == "StoreNoShowShooterEntry")
                    {
                        // UserGuid both selects the shooter and is passed as the acting user for
                        // the no-show entry.
                        var recordType = JsonConvert.DeserializeObject<ClientServerRequest_StoreNoShowShooterEntry>(request.Data.GetString());
                        var shooter = await _databaseService.GetShooterById(recordType.UserGuid);

                        // The payload's Message is passed together with the fixed text "No message
                        // given.". The stored Attendance is kept in dbAttendance, and the reply is
                        // the shooter.
                        Attendance? dbAttendance = await _databaseService.StoreNoShowShooterEntry(shooter, recordType.Message, "No message given.", recordType.UserGuid, App.Engine.DeviceId);

                        response = shooter;
                        _loggingService.Queue(string.Format("Verwijdering doelschietersinformatie succesvol: `{0}` door `{1}`.\n", shooter?.RowGuid, shooter.FirstName + " " + shooter.LastName), LogType.Success);
                    }
                    else if (request.Request == "GetCaliberTypeDetails")
                    {
                        // The three detail lookups below share RequestLiveSyncSampleRequest and
                        // read only its RowGuid. A missing row gives null, and then no reply.
                        var recordType = JsonConvert.DeserializeObject<RequestLiveSyncSampleRequest>(request.Data.GetString());
                        var CaliberType = await _databaseService.GetCaliberTypeById(recordType.RowGuid);

                        response = CaliberType;
                    }
                    else if (request.Request == "GetWeaponCategoryDetails")
                    {
                        var recordType = JsonConvert.DeserializeObject<RequestLiveSyncSampleRequest>(request.Data.GetString());
                        var WeaponCategory = await _databaseService.GetWeaponCategoryById(recordType.RowGuid);

                        response = WeaponCategory;
                    }
                    else if (request.Request == "GetCaliberDetails")
                    {
                        var recordType = JsonConvert.DeserializeObject<RequestLiveSyncSampleRequest>(request.Data.GetString());
                        var Caliber = await _databaseService.GetCaliberById(recordType.RowGuid);

                        response = Caliber;
                    }
                    else if (request.Request == "SaveWeapon")
                    {
                        // The direct SaveWeapon request carries the same fields as the package
                        // form, flat. It is answered through the bottom block and is not forwarded
                        // to other nodes.
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_SaveWeapon>(request.Data.GetString());

                        var result = await _databaseService.SaveWeapon(item.Weapon, item.Caliber, item.UpdatedByUserGuid, item.InitializationType, item.BarcodeScanType, item.BarcodeScanContents, item.Country, item.CountryCode, item.CurrentAddress, item.CurrentCity, item.CurrentPostalCode, item.RelationEmail, item.RelationFirstName, item.RelationInfix, item.RelationLastName, item.RelationNumber, item.RelationPhone, item.RelationNotes, item.ShooterGuid, item.DeviceId);

                        // Unlike the package path, success is logged here as well as failure.
                        if (result.Status == "updated" || result.Status == "inserted")
                        {
                            _loggingService.Queue($"Add shooter weapon / caliber succesfull: {item.Caliber.RowGuid}.", LogType.Success);
                        }
                        else
                        {
                            _loggingService.Queue($"Add shooter weapon / caliber failed: {item.Caliber.RowGuid}.", LogType.Error);
                        }

                        response = result;
                        _loggingService.Queue(string.Format("Wapengebruiksrecht succesvol toegevoegd: `{0}` door `{1}`.\n", result.Object.Admitee.RowGuid, result.Object.Admitee.FirstName + " " + result.Object.Admitee.LastName), LogType.Success);
                    }
                    else if (request.Request == "GetAllAmmunitionCategories")
                    {
                        // CategoryOption is passed on unchanged to filter the category list.
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_CategoryOption>(request.Data.GetString());
                        var result = await _databaseService.GetAllAmmunitionCategories(item.CategoryOption);

                        response = result;
                    }
                    else if (request.Request == "GetAmmunitionDetails")
                    {
                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<AmmunitionRequest>>(request.Data.GetString());
                        // The named arguments forceAll and onlyReturnNonDeletedRows are both set
                        // to true for this lookup.
                        Ammunition? Ammo = await _databaseService.GetAmmunitionById(item.item.ID, forceAll: true, onlyReturnNonDeletedRows: true);

                        response = Ammo;
                    }

                    else if (request.Request == "GetWeaponTypeDetails")
                    {
                        // The referent models for weapon types, status types, member categories
                        // and user roles each wrap just an ID inside RequestLiveSyncData.
                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<WeaponTypeGuidReferent>>(request.Data.GetString());
                        var WeaponType = await _databaseService.GetWeaponTypeById(item.item.ID);

                        response = WeaponType;
                    }

                    else if (request.Request == "GetAttendanceStatusTypeDetails")
                    {
                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<AttendanceStatusTypeGuidReferent>>(request.Data.GetString());
                        var result = await _databaseService.GetAttendanceStatusTypeById(item.item.ID);

                        response = result;
                    }

                    else if (request.Request == "GetMemberCategoryDetails")
                    {
                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<MemberCategoryGuidReferent>>(request.Data.GetString());
                        MemberCategories? MemberCategory = await _databaseService.GetMemberCategoryById(item.item.ID);

                        response = MemberCategory;
                    }
                    else if (request.Request == "GetUserRoleDetails")
                    {
                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<UserRoleGuidReferent>>(request.Data.GetString());
                        UserRoles? UserRole = await _databaseService.GetUserRoleById(item.item.ID);

                        response = UserRole;
                    }
                    else if (request.Request == "ApproveDBMigration")
                    {
                        // Migration approval only writes a log entry. No response is set, so the
                        // client gets no reply.
                        _loggingService.Queue(
                            $"DBMigration: Approved, unnecessary. No action required.",
                            LogType.Success);

                    }
                    else if (request.Request == "GetTargetDetails")
                    {
                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<TargetGuidReferent>>(request.Data.GetString());
                        // The target lookup also passes the acting user GUID and two true flags.
                        Target? MemberCategory = await _databaseService.GetTargetById(item.item.ID, item.updatedByUserGuid, true, true);

                        response = MemberCategory;
                    }
                    else if (request.Request == "DeleteTarget")
                    {
                        // DeleteTarget receives the full target record; only RowGuid and
                        // LastChangeDate build the key.
                        var item = JsonConvert.DeserializeObject<RequestLiveSyncData<Target>>(request.Data.GetString());
                        // The key has the form "del-target|" plus RowGuid and LastChangeDate, the
                        // date in its default text form.
                        string deleteMessage = "del-target|" + item.item.RowGuid + "|" + item.item.LastChangeDate;

                        // Not awaited. response stays null, so the sender gets no reply.
                        _databaseService.DeleteDataTargets(deleteMessage, false, item.updatedByUserGuid, App.Engine.DeviceId);

                        if (App.Engine.IsHubProcessor)
                        {
                            _loggingService.Queue($"Target removal sucessfull {item.item.RowGuid}.", LogType.Success);
                        }

                        // The Remove is forwarded with TargetTypes.Default, the same third
                        // argument as target upserts.
                        SendChangeDataToOtherNodes(AtomicOperations.Remove,
                            AppDataType.Target,
                            TargetTypes.Default,
                            item.updatedByUserGuid,
                            item.item.RowGuid,
                            item.item.LastChangeDate,
                            request.Data);

                    }
                    else if (request.Request == "GetMemberTypeList")
                    {
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_GetMemberType>(request.Data.GetString());
                        var result = await _databaseService.GetMemberTypeList(item.OnlyActive, item.MemberAdvanceToggle, item.Type, item.Descriptive, item.Description, item.OnlyActive);

                        response = result;
                    }
                    else if (request.Request == "GetAllMemberCategories")
                    {
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_MemberCategories>(request.Data.GetString());
                        // MemberType and OnlyActive narrow the returned category list.
                        var result = await _databaseService.GetAllMemberCategories(item.MemberType, item.OnlyActive);

                        response = result;
                    }
                    else if (request.Request == "GetAllCaliberTypes")
                    {
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_GetAllCaliberTypes>(request.Data.GetString());
                        var result = await _databaseService.GetAllCaliberTypes(item.OnlyActive);

                        response = result;
                    }
                    else if (request.Request == "GetCalibersForWeaponCategory")
                    {
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_GetCalibersForWeaponCategory>(request.Data.GetString());
                        // CaliberType and WeaponCategoryType narrow the caliber list, and
                        // OnlyActive limits it further.
                        var result = await _databaseService.GetCalibersForWeaponCategory(item.CaliberType, item.WeaponCategoryType, item.OnlyActive);

                        response = result;
                    }
                    else if (request.Request == "CreateLoginSession")
                    {
                        // The pass token and the optional user GUID go to CreateLoginSessionOnly
                        // with this node's DeviceId. A null userGuid passes null for the user.
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_CreateLoginSession>(request.Data.GetString());
                        Guid? guidUser = null;

                        if (item.userGuid != null) guidUser = item.userGuid;

                        var result = await _databaseService.CreateLoginSessionOnly(item.passToken, guidUser, App.Engine.DeviceId);

                        response = result;
                    }
                    else if (request.Request == "EndLoginSession")
                    {
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_EndLoginSession>(request.Data.GetString());
                        // EndLoginSession receives the connectionGuid from the payload, and its
                        // result goes back through the bottom block.
                        var result = await _databaseService.EndLoginSession(item.connectionGuid);

                        response = result;
                    }
                    else if (request.Request == "SimpleTestRequestSingle")
                    {
                        // The test request takes an optional session GUID; null passes null on to
                        // the store.
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_SimpleTestRequestSingle>(request.Data.GetString());
                        Guid? guidSession = null;

                        if (item.sessionGuid != null) guidSession = item.sessionGuid;

                        var result = await _databaseService.SimpleTestRequestSingle(guidSession);

                        response = result;
                    }
                    else if (request.Request == "SimpleTestRequestMulti")
                    {
                        // The multi test decodes the same payload model as the single test but
                        // passes nothing from it to the store.
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_SimpleTestRequestSingle>(request.Data.GetString());

                        var result = await _databaseService.SimpleTestRequestMulti();

                        response = result;
                    }
                    else if (request.Request == "GetRfidReaderAttribute")
                    {
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_RfidReaderAttribute>(request.Data.GetString());
                        // deviceId and readerType select the attribute. A null result gives no
                        // reply.
                        string result = await _databaseService.GetRfidReaderAttributeType(item.deviceId, item.readerType);

                        response = result;
                    }
                    else if (request.Request == "GetRfidReaderSetting")
                    {
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_RfidReaderAttribute>(request.Data.GetString());
                        // GetRfidReaderSetting is called without await and returns the string
                        // directly; null means no reply.
                        string? result = _databaseService.GetRfidReaderSetting(item.deviceId, item.readerType);

                        response = result;
                    }
                    else if (request.Request == "GetUserSetting")
                    {
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_GetUserSetting>(request.Data.GetString());
                        // GetUserSetting is keyed by user, setting name and device id. The
                        // workweek export below reads its options with the same call.
                        var result = await _databaseService.GetUserSetting(item.user, item.setting, item.deviceId);

                        response = result;
                    }
                    
                    else if (request.Request == "SetInitialLivestreamSettings")
                    {
                        // Applies three groups from one payload: per-account settings, Sytarex
                        // cards and one shared setting. Any group may be missing. No response is
                        // set, so the only outputs are the writes, the forwards and a log line.
                        var item2 = JsonConvert.DeserializeObject<ClientServerRequest_SetInitialLivestreamSettings>(request.Data.GetString());
                        // Turns true as soon as any group writes something; it only chooses the
                        // final log text.
                        bool areAnyRecordChanged = false;

                        if (item2 != null && item2.Shooter != null)
                        {
                            // Settings are written one at a time, each awaited before the next. An
                            // exception midway leaves the earlier ones stored and ends the request
                            // in the outer catch.
                            foreach (var setting in item2.Shooter)
                            {
                                // UpdateByUserGuid serves as both owner and acting user. The
                                // setting's own DeviceId and this node's DeviceId are separate
                                // arguments.
                                var result = await _databaseService.SetUserSettingsPackage(
                                    item2.UpdateByUserGuid,
                                    setting.SettingGuid,
                                    setting.AccountGuid,
                                    setting.DeviceId,
                                    setting.Value,
                                    item2.UpdateByUserGuid,
                                    App.Engine.DeviceId);

                                if (result.Status == "inserted" || result.Status == "updated")
                                {
                                    areAnyRecordChanged = true;

                                    // Each changed setting is forwarded with its own serialized
                                    // object as the payload instead of the whole request, and with
                                    // its AccountGuid as the acting user. Each broadcast therefore
                                    // carries one setting.
                                    SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                        AppDataType.Setting,
                                        SettingAccessType.Manager,
                                        setting.AccountGuid.ToString(),
                                        setting.RowGuid,
                                        setting.LastChangeDate,
                                        setting.GetSerializedObject());
                                }
                            }
                        }

                        if (item2 != null && item2.SytarexCard != null)
                        {
                            foreach (var card in item2.SytarexCard)
                            {
                                // Cards are written with the literal device id "mobile-app"
                                // instead of App.Engine.DeviceId.
                                var result = await _databaseService.UpdateOrInsertSytarexCard(
                                    card,
                                    item2.UpdateByUserGuid.ToString(),
                                    "mobile-app");

                                if (result.Status == "inserted" || result.Status == "updated")
                                {
                                    areAnyRecordChanged = true;

                                    // The forward takes RowGuid, LastChangeDate and payload from
                                    // the stored result.Object, so other nodes receive each card
                                    // as this node saved it.
                                    SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                        AppDataType.SytarexCards,
                                        UserRoleAccessSytarex.OperationalManager,
                                        item2.UpdateByUserGuid.ToString(),
                                        result.Object.RowGuid,
                                        result.Object.LastChangeDate,
                                        result.Object.GetSerializedObject());
                                }
                            }
                        }

                        // The shared setting is applied only when every link of the chain is
                        // non-null and this node's DeviceId is not already in
                        // UserRfidReaderSyncTotalCount.
                        if (item2 != null && item2.Settings != null && item2.Settings.Settings != null && !item2.Settings.Settings.UserRfidReaderSyncTotalCount.Contains(App.Engine.DeviceId))
                        {
                            // A new Setting is built from the payload's values, with RowGuid taken
                            // from SettingGuid; fields not copied keep their defaults. The write
                            // uses the payload's own updater and device, and its result is neither
                            // checked nor forwarded.
                            await _databaseService.UpdateOrInsertSetting(
                                new Setting()
                                {
                                    RowGuid = item2.Settings.Settings.SettingGuid,
                                    BooleanValue = item2.Settings.Settings.BooleanValue,
                                    BooleanValue1 = item2.Settings.Settings.BooleanValue1,
                                    BooleanValue2 = item2.Settings.Settings.BooleanValue2,
                                    BooleanValue3 = item2.Settings.Settings.BooleanValue3,
                                    FloatValue = item2.Settings.Settings.FloatValue,
                                    FloatValue1 = item2.Settings.Settings.FloatValue1,
                                    FloatValue2 = item2.Settings.Settings.FloatValue2,
                                    FloatValue3 = item2.Settings.Settings.FloatValue3,
                                    IntValue = item2.Settings.Settings.IntValue,
                                    IntValue1 = item2.Settings.Settings.IntValue1,
                                    IntValue2 = item2.Settings.Settings.IntValue2,
                                    IntValue3 = item2.Settings.Settings.IntValue3,
                                    StringValue = item2.Settings.Settings.StringValue,
                                    StringValue1 = item2.Settings.Settings.StringValue1,
                                    StringValue2 = item2.Settings.Settings.StringValue2,
                                    StringValue3 = item2.Settings.Settings.StringValue3
                                },
                                item2.Settings.UpdateByUserGuid.ToString(),
                                item2.Settings.UpdateByDeviceId);

                            // Set without checking the write status, so any applied shared setting
                            // counts as a change.
                            areAnyRecordChanged = true;
                        }

                        // Both outcomes are logged at Success level; only the text differs.
                        if (areAnyRecordChanged)
                        {
                            _loggingService.Queue($"Synchronize all doors JSON: Updated database records, livestream settings.", LogType.Success);
                        }
                        else
                        {
                            _loggingService.Queue($"Synchronize all doors JSON: No database record changed, livestream settings.", LogType.Success);
                        }
                    }
                    else if (request.Request == "SendRfidDoorAccessUpdate")
                    {
                        // All door access fields go to SendRfidDoorAccessUpdate with this node's
                        // DeviceId. A payload that decodes to null skips the call and replies
                        // false.
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_SendRfidDoorAccessUpdate>(request.Data.GetString());
                        bool result = false;

                        if (item != null)
                        {
                            result = await _databaseService.SendRfidDoorAccessUpdate(item.logDate, item.sytarexCardGuid, item.isAllowed, item.sensorNumbers, item.creditId, item.creditAmount, item.message, item.rfidReaderGuid, item.sendToAll, App.Engine.DeviceId);
                        }

                        // A boxed bool is never null, so the bottom block always replies here,
                        // true or false.
                        response = result;
                    }
                    else if (request.Request == "ApplyStripeBalanceUpdate")
                    {
                        // result, wallet and outputBalance start as false, null and 0, and keep
                        // these values when the payload decodes to null.
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_ApplyStripeBalanceUpdate>(request.Data.GetString());
                        bool result = false;
                        Wallet wallet = null;
                        decimal outputBalance = 0;

                        // The tuple returned by ApplyWalletBalanceUpdate is split into the success
                        // flag, the wallet and a balance; the balance is sent back as
                        // oldWalletBalance.
                        if (item != null)
                        {
                            (result, wallet, outputBalance) = await _databaseService.ApplyWalletBalanceUpdate(item.balanceChange, item.paymentId, item.paymentMessage, item.userGuid, item.actionType);
                        }

                        var walletTransactionHistories = await _databaseService.GetWalletTransactionHistories(item.userGuid, false); // force all records: if this info is sent over, then we basically confirm we have received a balance update.
                        // The reply bundles the flag, the wallet, the balance and the wallet's
                        // transaction history, so the client can refresh its statement from one
                        // frame.
                        var sendingData = new ClientServerRequest_ApplyStripeBalanceUpdate_Response()
                        {
                            updateResult = result,
                            wallet = wallet,
                            oldWalletBalance = outputBalance,
                            shooterWalletStatementAdditions = walletTransactionHistories
                        };

                        // Sent directly. response stays null, so the bottom block adds nothing.
                        ClientConnectedSendData(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                // Deze sjabloon en createdData methode biedt ruimte om een antwoord terug te geven.
                                RequestID = "Response_" + request.Request, // Kies het commando dat je als response wil markeren, 'Response_' plakker.
                                Data = sendingData
                            }, "Response_" + request.Request);
                    }
                    else if (request.Request == "ApplyAmmunitionBalanceUpdate")
                    {
                        // Ammunition balance changes reuse the
                        // ClientServerRequest_ApplyStripeBalanceUpdate payload, reading
                        // ammunitionGuid, balanceChange, paymentId and paymentMessage. The middle
                        // tuple element is discarded.
                        var item = JsonConvert.DeserializeObject<ClientServerRequest_ApplyStripeBalanceUpdate>(request.Data.GetString());
                        bool result = false;
                        decimal outputBalance = 0;

                        if (item != null)
                        {
                            (result, _, outputBalance) = await _databaseService.ApplyAmmunitionBalanceUpdate(item.ammunitionGuid, item.balanceChange, item.paymentId, item.paymentMessage);
                        }

                        // Only the flag goes back through the bottom block; outputBalance is not
                        // included.
                        response = result;
                    }
                    else if (request.Request == "GetLicenseInformation")
                    {
                        // RetrieveLicenseInformation is awaited, and its LicenseResponse becomes
                        // the data of a direct reply.
                        LicenseResponse result = await RetrieveLicenseInformation();

                        ClientConnectedSendData(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                // Deze sjabloon en createdData methode biedt ruimte om een antwoord terug te geven.
                                RequestID = "Response_" + request.Request, // Kies het commando dat je als response wil markeren, 'Response_' plakker.
                                Data = result
                            }, "Response_" + request.Request);
                    }
                    else if (request.Request == "RequestPdfLargeDocumentParts")
                    {
                        // Stays null when the payload decodes to null; the reply then carries null
                        // data.
                        PdfResult dataPdfOutput = null;
                        var result = JsonConvert.DeserializeObject<ClientServerRequest_RequestPdfDocGenLarge>(request.Data.GetString());

                        if (result != null)
                        {
                            // A fresh GUID in each file name keeps separate print jobs from
                            // writing to the same path.
                            string fileName = $"{Guid.NewGuid()}_Yonder.pdf";
                            // Files go to an "output" folder under the process's current working
                            // directory, created on first use. CreateDirectory also creates any
                            // missing parent folders.
                            string folderName = Path.Combine(
                                Directory.GetCurrentDirectory(),
                                "output"
                            );

                            if (!System.IO.Directory.Exists(folderName))
                            {
                                System.IO.Directory.CreateDirectory(folderName);
                            }

                            string fullName = Path.Combine(folderName, fileName);

                            // PrintDocument renders the whole PdfDocument into that file and
                            // returns its PdfResult.
                            dataPdfOutput = await _printingService.PrintDocument(result.PdfDocument, fullName);
                        }

                        ClientConnectedSendData(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                // Deze sjabloon en createdData methode biedt ruimte om een antwoord terug te geven.
                                RequestID = "Response_" + request.Request, // Kies het commando dat je als response wil markeren, 'Response_' plakker.
                                Data = dataPdfOutput
                            }, "Response_" + request.Request);

                        // Completion is logged at Warning level whether or not a PDF was produced.
                        _loggingService.Queue("PDF bon generatie voltooid", LogType.Warning);
                    }
                    else if (request.Request == "RequestPdfDocGenLarge")
                    {

                        // Collects one PdfResult for each page that rendered.
                        var dataPdfOutput = new ArrayList();
                        var result = JsonConvert.DeserializeObject<ClientServerRequest_RequestPdfDocGenLarge>(request.Data.GetString());

                        if (result != null)
                        {
                            // ParseHtmlTemplate splits the document into pages, and each page is
                            // printed to its own file.
                            var pages = _printingService.ParseHtmlTemplate(result.PdfDocument);

                            for (int c = 0; c < pages.Count; c++)
                            {
                                string fileName = $"{Guid.NewGuid()}_Yonder.pdf";
                                string folderName = Path.Combine(
                                    Directory.GetCurrentDirectory(),
                                    "output"
                                );

                                if (!System.IO.Directory.Exists(folderName))
                                {
                                    System.IO.Directory.CreateDirectory(folderName);
                                }

                                string fullName = Path.Combine(folderName, fileName);
                                // Pages are awaited in order, so the list keeps page order.
                                PdfResult cResult = await _printingService.PrintDocument(pages[c], fullName);

                                // Pages that return null are dropped. With three pages and one
                                // null result, the reply holds two entries and gives no sign of
                                // which page is missing.
                                if (cResult != null)
                                {
                                    dataPdfOutput.Add(cResult);
                                }
                            }
                        }

                        ClientConnectedSendData(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                // Deze sjabloon en createdData methode biedt ruimte om een antwoord terug te geven.
                                RequestID = "Response_" + request.Request, // Kies het commando dat je als response wil markeren, 'Response_' plakker.
                                Data = dataPdfOutput
                            }, "Response_" + request.Request);

                        _loggingService.Queue("PDF bon generatie voltooid", LogType.Warning);
                    }
                    else if (request.Request == "RequestPdfWorkWeekLarge")
                    {
                        // Prints the pages to temporary files, moves them into a new export
                        // folder, adds summary PDFs and optional CSV files, then removes leftover
                        // temporary files. The reply lists the per-page results.
                        var dataPdfOutput = new ArrayList();
                        var phaseOneExportResult = JsonConvert.DeserializeObject<ClientServerRequest_PhaseOneExport>(request.Data.GetString());

                        if (phaseOneExportResult != null)
                        {
                            // One ImagePrinter handles every step of this export, so the font
                            // setting made next stays on the same instance for each later call.
                            ImagePrinter printer = new ImagePrinter();
                            // Reads the font adjustment from the user's "setPdfDocGenFontSize"
                            // setting for the requesting device; missing ids become empty strings.
                            var tuningSettings = await _databaseService.GetUserSetting(
                                phaseOneExportResult?.userGuid ?? "",
                                "setPdfDocGenFontSize",
                                phaseOneExportResult?.deviceUniqueId ?? "");
                            // When no setting or no value is stored, "-2" is used.
                            string tuningSettingsString = tuningSettings?.Value ?? "-2";

                            if (tuningSettingsString != null)
                            {
                                // int.Parse throws on a stored value that is not a whole number,
                                // ending the request in the outer catch with no reply. For
                                // example, "3" sets 3 and "-2" sets -2.
                                printer.FontGrowthDifferential = int.Parse(tuningSettingsString);

                                _loggingService.Queue("PDF bon generatie jaarweek export gestart... font size = " + printer.FontGrowthDifferential, LogType.Warning);
                            }

                            // Transactions are collected for the requested action date, or for the
                            // current time when none is given.
                            var pages = printer.GetTransactions(phaseOneExportResult?.actionDateTime ?? DateTime.Now);

                            // A transaction page can expand into several sub-pages, and each is
                            // printed to its own temporary file in the output folder.
                            foreach (ClientServerRequest_RequestPdfWorkweekLarge page in pages)
                            {
                                var pages2 = printer.ParseHtmlTemplate(page);

                                foreach (var page3 in pages2)
                                {
                                    string fileName = $"{Guid.NewGuid()}_Yonder.pdf";
                                    string folderName = Path.Combine(
                                        Directory.GetCurrentDirectory(),
                                        "output"
                                    );

                                    if (!System.IO.Directory.Exists(folderName))
                                    {
                                        System.IO.Directory.CreateDirectory(folderName);
                                    }

                                    string fullName = Path.Combine(folderName, fileName);
                                    PdfResult result = await printer.PrintDocument(page3, fullName);

                                    if (result != null)
                                    {
                                        // Each temporary PDF path is logged as it is produced.
                                        _loggingService.Queue("PDF JAARWEEK bon generatie voltooid voor: " + fullName, LogType.Warning);
                                        
                                        dataPdfOutput.Add(result);
                                    }
                                }
                            }

                            // The export folder name is "export-jaarweek-", then the year,
                            // two-digit month and two-digit day of actionDateTime joined by
                            // underscores, then two underscores and a version 7 GUID. Repeated
                            // exports for the same date therefore get separate folders.
                            var hashGuid = Guid.CreateVersion7().ToString();
                            var directoryName = $"export-jaarweek-{phaseOneExportResult.actionDateTime.Year}_{phaseOneExportResult.actionDateTime.ToString("MM")}_{phaseOneExportResult.actionDateTime.ToString("dd")}__{hashGuid}";
                            // FindOrCreateDirectory returns the path used as the destination for
                            // every export file below.
                            string outputDir = ApplicationDataStorage.FindOrCreateDirectory(directoryName);

                            _loggingService.Queue("PDF bon generatie jaarweek export geschreven naar: " + outputDir, LogType.Warning);

                            // Each temporary PDF is moved into the export folder under its own
                            // file name. A failed move is logged and the loop continues with the
                            // next file.
                            foreach (PdfResult result in dataPdfOutput)
                            {
                                string cFileName = Path.GetFileName(result.FullPath);
                                string cFullPath = Path.Combine(outputDir, cFileName);

                                // Console output traces the source and destination of each file,
                                // next to the log service.
                                Console.WriteLine("Tijdelijke bestand opslag: " + result.FullPath);
                                Console.WriteLine("Verplaats naar definitieve locatie: " + cFullPath);

                                try
                                {
                                    File.Move(result.FullPath, cFullPath);
                                    Console.WriteLine($"File moved successfully from {result.FullPath} to {cFullPath}");
                                }
                                catch (Exception ex)
                                {
                                    _loggingService.Queue("PDF generatie jaarweek export mislukt!", LogType.Error);
                                }
                            }

                            // The summary PDF gets its own GUID name directly inside the export
                            // folder.
                            string fileNameWorkweek = $"{Guid.NewGuid()}_Yonder.pdf";
                            string fullNameWorkweek = Path.Combine(outputDir, fileNameWorkweek);
                            // GetTransactionsWorkweekLarge receives the summary path, the date,
                            // the requesting device and this node's DeviceId.
                            var workweekLarge = await printer.GetTransactionsWorkweekLarge(fullNameWorkweek, phaseOneExportResult.actionDateTime, phaseOneExportResult.deviceUniqueId, App.Engine.DeviceId);
                            // The options start with no border margin and all flags off. Each is
                            // replaced only when the matching user setting exists and has a value.
                            string bonBorderMargin = null;
                            bool createPdfA3Version = false;
                            bool includeRawCsvData = false;
                            bool includeFormattedCsvData = false;
                            bool includeSalesFromStandards = false;

                            if (phaseOneExportResult != null)
                            {
                                // Five settings are read for the requesting user and device. A
                                // null ValueAsBoolean leaves the default false in place.
                                bonBorderMargin = (await _databaseService.GetUserSetting(phaseOneExportResult.userGuid, "setBonPrintBorderMargin", phaseOneExportResult.deviceUniqueId))?.Value;
                                bool? deducted_createPdfA3Version = (await _databaseService.GetUserSetting(phaseOneExportResult.userGuid, "setBalanceReportExportPdfA3Output", phaseOneExportResult.deviceUniqueId))?.ValueAsBoolean;
                                bool? deducted_includeRawCsvData = (await _databaseService.GetUserSetting(phaseOneExportResult.userGuid, "setBalanceReportExportIncludeCsvData", phaseOneExportResult.deviceUniqueId))?.ValueAsBoolean;
                                bool? deducted_includeFormattedCsvData = (await _databaseService.GetUserSetting(phaseOneExportResult.userGuid, "setBalanceReportExportIncludeFormattedCsvData", phaseOneExportResult.deviceUniqueId))?.ValueAsBoolean;
                                bool? deducted_includeSalesFromStandards = (await _databaseService.GetUserSetting(phaseOneExportResult.userGuid, "setBalanceReportExportIncludeSalesFromStandards", phaseOneExportResult.deviceUniqueId))?.ValueAsBoolean;

                                // Example: setBalanceReportExportPdfA3Output stored as true turns
                                // on A3 output; a missing setting keeps it off.
                                if (deducted_createPdfA3Version != null) createPdfA3Version = (bool)deducted_createPdfA3Version;
                                if (deducted_includeRawCsvData != null) includeRawCsvData = (bool)deducted_includeRawCsvData;
                                if (deducted_includeFormattedCsvData != null) includeFormattedCsvData = (bool)deducted_includeFormattedCsvData;
                                if (deducted_includeSalesFromStandards != null) includeSalesFromStandards = (bool)deducted_includeSalesFromStandards;
                            }

                            // The summary data becomes template models using the border margin,
                            // which may still be null.
                            var templateModels = printer.ParseHtmlTemplateWorkweekLarge(workweekLarge, bonBorderMargin);

                            // The CSV files are written into the export folder. The raw export
                            // uses the date, this node's DeviceId and the communications password,
                            // and the formatted export also the user GUID.
                            if (includeRawCsvData) CsvExporter.AppendRecords(phaseOneExportResult?.actionDateTime ?? DateTime.Now, App.Engine.DeviceId, App.Engine.CommunicationsPassword, outputDir);
                            if (includeFormattedCsvData) CsvExporter_FormattedByUser.AppendRecords(phaseOneExportResult?.actionDateTime ?? DateTime.Now, App.Engine.DeviceId, App.Engine.CommunicationsPassword, outputDir, phaseOneExportResult?.userGuid);

                            // A4 files are generated from the template models.
                            // negativeBalancesHandling defaults to true when absent.
                            printer.GeneratePdfLargeA4Files(
                                templateModels,
                                outputDir,
                                phaseOneExportResult?.actionDateTime ?? DateTime.Now,
                                phaseOneExportResult?.negativeBalancesHandling ?? true);
                            
                            // When A3 is on and includeSalesFromStandards is also set, an extra A3
                            // document is built first from GetTransactionsWorkweekLarge_A3. The
                            // totals A3 named "A3-Totaaloverzicht-Jaarweek" is generated whenever
                            // A3 is on.
                            if (createPdfA3Version)
                            {
                                if (includeSalesFromStandards)
                                {
                                    // Passes the same summary file path built for the A4 summary.
                                    var workweekLargeA3 = await printer.GetTransactionsWorkweekLarge_A3(
                                    Path.Combine(outputDir, fileNameWorkweek),
                                    phaseOneExportResult.actionDateTime,
                                    phaseOneExportResult.deviceUniqueId,
                                    App.Engine.DeviceId,
                                    phaseOneExportResult?.negativeBalancesHandling ?? true,
                                    includeSalesFromStandards);
                                    printer.GeneratePdfLargeA3File(workweekLargeA3, outputDir);
                                }
                                printer.GeneratePdfLargeA3File(workweekLarge, outputDir, "A3-Totaaloverzicht-Jaarweek");
                            }

                            // Deletes the temporary paths recorded in dataPdfOutput. File.Delete
                            // does not throw for a path that no longer exists, so files that were
                            // moved are unaffected and only files whose move failed are removed;
                            // other errors are logged.
                            foreach (PdfResult result in dataPdfOutput)
                            {
                                try
                                {
                                    File.Delete(result.FullPath);
                                }
                                catch (Exception ex)
                                {
                                    _loggingService.Queue("PDF generatie jaarweek export mislukt!", LogType.Error);
                                }
                            }

                            _loggingService.Queue("PDF bon generatie jaarweek export opgeleverd.", LogType.Warning);
                        }

                        // The reply carries the PdfResult list. Each entry keeps the FullPath set
                        // at print time, which is the temporary location.
                        ClientConnectedSendData(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                // Deze sjabloon en createdData methode biedt ruimte om een antwoord terug te geven.
                                RequestID = "Response_" + request.Request, // Kies het commando dat je als response wil markeren, 'Response_' plakker.
                                Data = request.Request == null ? null : dataPdfOutput
                            }, "Response_" + request.Request);

                        // Logged at Warning level even when the payload decoded to null and
                        // nothing was exported.
                        _loggingService.Queue("PDF bon generatie voltooid", LogType.Warning);
                    }
                    else if (request.Request == "ValidateConnection")
                    {
                        // Answers with this node's DeviceId alone, so the client can confirm which
                        // node it reached.
                        var dataSelf = new ClientServerRequest_ValidateConnection_Response()
                        {
                            DeviceId = App.Engine.DeviceId
                        };

                        ClientConnectedSendData(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                // Deze sjabloon en createdData methode biedt ruimte om een antwoord terug te geven.
                                RequestID = "Response_" + request.Request, // Kies het commando dat je als response wil markeren, 'Response_' plakker.
                                Data = dataSelf
                            }, "Response_" + request.Request);
                    }
                    else if (request.Request == "EmailAdd")
                    {
                        // Email records follow the upsert order used inside UpdatedAttendanceData:
                        // write, log on a hub, reply with the bare result, forward on change.
                        // updatedByUserGuid is turned into text with ToString.
                        var item = JsonConvert.DeserializeObject<
                            RequestLiveSyncData<Email>>(request.Data.GetString());
                        var result = await _databaseService.UpdateOrInsertEmail(item.item,
                            item.updatedByUserGuid.ToString(), App.Engine.DeviceId);

                        string message = "Succesfully updated / added: " +
                            item.item.RowGuid + " ( change date: " +
                            item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                        if (App.Engine.IsHubProcessor)
                        {
                            _loggingService.Queue(message, LogType.Success);
                        }

                        response = result;
                        // A bare reply. The bottom block excludes EmailAdd, so no second frame
                        // follows.
                        ClientConnectedSendData(response, "Response_" + request.Request);

                        if (result.Status == "updated" || result.Status == "inserted")
                        {
                            // Forwarded as AppDataType.Email with the original request.Data.
                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                AppDataType.Email,
                                OwnerRights.AccessControlV1_HubProcessor,
                                item.updatedByUserGuid.ToString(),
                                item.item.RowGuid,
                                item.item.LastChangeDate,
                                request.Data);
                        }
                    }
                    else if (request.Request == "EmailSendHistory")
                    {
                        // Send-history records go through the same order, with their own upsert.
                        var item = JsonConvert.DeserializeObject<
                            RequestLiveSyncData<EmailHistory>>(request.Data.GetString());
                        var result = await _databaseService.UpdateOrInsertEmailHistory(item.item,
                            item.updatedByUserGuid.ToString(), App.Engine.DeviceId);

                        string message = "Succesfully updated / added: " +
                            item.item.RowGuid + " ( change date: " +
                            item.item.LastChangeDate.ToString("yyyyMMdd") + ")";

                        if (App.Engine.IsHubProcessor)
                        {
                            _loggingService.Queue(message, LogType.Success);
                        }

                        response = result;
                        ClientConnectedSendData(response, "Response_" + request.Request);

                        if (result.Status == "updated" || result.Status == "inserted")
                        {
                            // Forwarded under AppDataType.Email, with the same third argument as
                            // EmailAdd.
                            SendChangeDataToOtherNodes(AtomicOperations.UpdateOrInsert,
                                AppDataType.Email,
                                OwnerRights.AccessControlV1_HubProcessor,
                                item.updatedByUserGuid.ToString(),
                                item.item.RowGuid,
                                item.item.LastChangeDate,
                                request.Data);
                        }
                    }
                    else if (request.Request == "EmailGetList")
                    {
                        // For email lists the RequestLiveSyncData item is a bare Guid, passed with
                        // the acting user and this node's DeviceId.
                        var requestData = JsonConvert.DeserializeObject<RequestLiveSyncData<Guid>>(
                            request.Data.GetString());
                        var result = await _databaseService.EmailGetList(requestData.item, requestData.updatedByUserGuid,
                            App.Engine.DeviceId);

                        response = result;
                    }
                    else if (request.Request == "EmailSendListHistory")
                    {
                        var requestData = JsonConvert.DeserializeObject<RequestLiveSyncData<Guid>>(
                            request.Data.GetString());
                        // Same shape as EmailGetList, returning the send history through the
                        // bottom block.
                        var result = await _databaseService.EmailSendListHistory(requestData.item, requestData.updatedByUserGuid,
                            App.Engine.DeviceId);

                        response = result;
                    }

                    // Shared reply for branches that only set response: the value is wrapped in an
                    // envelope built with the communications password and tagged "Response_" plus
                    // the request name. The three excluded names have already sent bare replies. A
                    // null response, such as a lookup with no match, sends nothing.
                    if (response != null && request.Request != "UpdatedAttendanceData" && request.Request != "EmailAdd" && request.Request != "EmailSendHistory")
                    {
                        ClientConnectedSendData(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = response
                            }, "Response_" + request.Request);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a JSON error, a parse failure or a database fault, goes
                // to the framework logger and the request gets no further reply. Replies or
                // forwards already sent by the same request are not undone.
                _logger.LogError(e, "Error on ClientConnected");
            }
        }
    }
}
