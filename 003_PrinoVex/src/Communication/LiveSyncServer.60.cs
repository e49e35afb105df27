/*
 * Dispatches one incoming sync request by its Request name and mirrors the change locally. Each
 * case takes its payload from Data, or asks App.Engine.Server for it using Value or local
 * settings. It then persists the result through App.Engine.Database or Database.Data, pushes a
 * matching notification onto App.Engine.MessageQueue, and answers through Send. Every answer is a
 * ClientServerRequestResponse built with App.Engine.CommunicationsPassword, with RequestID
 * "Response_" plus the request name, for example "Response_Caliber". Any exception is logged by
 * the single catch, and unless Send already ran in that case, the sender gets no answer.
 */
using PrinoVex.Common;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Dialogs;
using PrinoVex.Mail;
using PrinoVex.Printer;
using PrinoVex.Resources.Localization;
using Microsoft.Maui.Platform;
using Newtonsoft.Json;
using NewRelic.MAUI.Plugin;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Syncfusion.Drawing;
using Syncfusion.Maui.Popup;
using Message = PrinoVex.Database.Models.Message;

namespace PrinoVex.Communication
{
    /// <summary>
    /// The whole dispatch lives in getData; Send is called with the serialized response and the
    /// same "Response_" id, but its body is not part of this class portion.
    /// </summary>
    internal class LiveSyncServer
    {
        /// <summary>
        /// Handles exactly one request per call and awaits every database and server step in order,
        /// so a case finishes its save before it queues or answers, except where the case sends
        /// first.
        /// </summary>
        private async Task getData(ClientServerRequest clientServerRequest)
        {
            try
            {

                // A blank or whitespace-only Data skips the switch entirely, so no answer is sent
                // even for cases that read only Value or settings, such as SYTAREXType,
                // RemoveHandout or Login.
                if (!string.IsNullOrWhiteSpace(clientServerRequest.Data))
                {
                    // Reused by several cases either as the answer payload or as the serialized
                    // text handed to the message queue; cases that do not assign it answer with
                    // the literal "true".
                    string data = string.Empty;
                    switch (clientServerRequest.Request)
                    {
                        #region Users/Members
                        // Member and ClientUpdate run the same steps: save the member, let the
                        // message queue's UserUpdateAsync build a string, and return that string
                        // as the answer instead of "true".
                        case "Member":
                            var item = JsonConvert.DeserializeObject<ShooterDataModel>(clientServerRequest.Data);
                            var returnItem = await App.Engine.Database.SaveMember(item, true);
                             data = await App.Engine.MessageQueue.UserUpdateAsync(returnItem);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = data }), $"Response_{clientServerRequest.Request}");
                            break;
                        // Unlike "UserRoles" below, this case queues the saved role object itself,
                        // answers "true", and first hides Startup.FormService when one is set.
                        case "UserRole":
                            var role = await App.Engine.Database.SaveUserRole(JsonConvert.DeserializeObject<UserRoles>(clientServerRequest.Data), true);
                            App.Engine.MessageQueue.UserRoleUpdate(role);
                            data = "true";
                            if (Startup.FormService != null)
                            {
                                // The form is awaited closed before the answer goes out, so the
                                // sender only sees the response after the hide completes.
                                await Startup.FormService.HideAsync();
                            }
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = data }), $"Response_{clientServerRequest.Request}");
                            break;


                        #endregion

                        // Nothing is saved or queued for attendance status; the request is only
                        // acknowledged.
                        case "AttendanceStatus":
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        case "ClientUpdate":
                            var usr = await App.Engine.Database.SaveMember(JsonConvert.DeserializeObject<ShooterDataModel>(clientServerRequest.Data), true);
                            data = await App.Engine.MessageQueue.UserUpdateAsync(usr);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = data }), $"Response_{clientServerRequest.Request}");
                            break;
                        // The answer is sent before ReasonUpdate runs, so if queueing throws, the
                        // sender has already received "true" and the exception is only logged.
                        case "DownloadTraining":
                            var training = await App.Engine.Database.SaveReason(JsonConvert.DeserializeObject<AttendanceReason>(clientServerRequest.Data), true);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            App.Engine.MessageQueue.ReasonUpdate(training);
                            break;
                        // Attendance needs a second round trip: the saved record's Shooter is used
                        // to fetch the member from the server, and that member, not the
                        // attendance, is queued.
                        case "Attendance":

                            var attendance = await App.Engine.Database.SaveAttendance(JsonConvert.DeserializeObject<Attendance>(clientServerRequest.Data), true);
                            var shooter = await App.Engine.Server.GetMember(attendance.Shooter);
                            App.Engine.MessageQueue.AttendanceUpdate(shooter);
                            // The history entry is written from the same saved attendance object,
                            // after the queue notification and before the answer.
                            await App.Engine.Database.SaveAttendanceHistory(attendance, true);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        case "WeaponCategory":
                            var weaponCategory = await App.Engine.Database.SaveWeaponCategory(JsonConvert.DeserializeObject<WeaponCategory>(clientServerRequest.Data), true);
                            App.Engine.MessageQueue.WeaponCategoryUpdate(weaponCategory);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        case "Caliber":
                            var caliber = await App.Engine.Database.SaveCaliber(JsonConvert.DeserializeObject<Caliber>(clientServerRequest.Data), true);
                            App.Engine.MessageQueue.CaliberUpdate(caliber);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        // The saved weapon is passed on only as its IsHandout flag, and the answer
                        // is sent before that trigger, like DownloadTraining.
                        case "Weapon":
                            var weapon = await App.Engine.Database.SaveWeapon(JsonConvert.DeserializeObject<SaveWeaponResponse>(clientServerRequest.Data), true);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            App.Engine.MessageQueue.TriggerWeaponUpdate(weapon.IsHandout);
                            break;
                        case "AmmunitionCategory":
                            var ammunitionCategory = await App.Engine.Database.SaveAmmunitionCategory(JsonConvert.DeserializeObject<AmmunitionCategories>(clientServerRequest.Data), true);
                            App.Engine.MessageQueue.AmmunitionCategoryUpdate(ammunitionCategory);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        case "Ammunition":
                            var ammunition = await App.Engine.Database.SaveAmmunition(JsonConvert.DeserializeObject<Ammunition>(clientServerRequest.Data), true);
                            App.Engine.MessageQueue.TriggerAmmunitionUpdate(ammunition);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        case "Target":
                            var target = await App.Engine.Database.SaveTarget(JsonConvert.DeserializeObject<Target>(clientServerRequest.Data), true);
                            App.Engine.MessageQueue.TargetUpdate(target);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;

                        // Data carries a JSON array; the saved list is re-serialized one entry at
                        // a time, so three entries produce three queue messages and then one
                        // "true" answer.
                        case "WalletTransactionHistory":
                            var walletTransactionHistory = await App.Engine.Database.SaveWalletTransactionHistory(JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(clientServerRequest.Data), true);
                            // An empty returned list queues nothing but still answers; a null list
                            // would throw here and the catch would suppress the answer.
                            foreach (var walletTransaction in walletTransactionHistory)
                            {
                                var transaction = JsonConvert.SerializeObject(walletTransaction);
                                App.Engine.MessageQueue.WalletTransactionHistoryUpdate(transaction);
                            }
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        // The queue receives the saved record as JSON, while the sender still gets
                        // plain "true".
                        case "SalesDataHistory":
                            var salesDataHistory = await App.Engine.Database.SaveSalesDataHistory(JsonConvert.DeserializeObject<SalesDataHistory>(clientServerRequest.Data), true);
                            data = JsonConvert.SerializeObject(salesDataHistory);
                            App.Engine.MessageQueue.WalletTransactionHistorySalesUpdate(data);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        // History is only saved; no queue notification is raised for this request.
                        case "AttendanceHistory":
                            var attendanceHistory = await App.Engine.Database.SaveAttendanceHistory(JsonConvert.DeserializeObject<AttendanceHistory>(clientServerRequest.Data), true);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        // This and the next four cases share one shape: save, serialize the saved
                        // object once, and use that same string both for the queue and as the
                        // answer payload.
                        case "CaliberType":
                            var caliberTypes = await App.Engine.Database.SaveCaliberType(JsonConvert.DeserializeObject<CaliberTypes>(clientServerRequest.Data), true);
                            data = JsonConvert.SerializeObject(caliberTypes);
                            App.Engine.MessageQueue.CaliberTypeUpdate(data);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = data }), $"Response_{clientServerRequest.Request}");
                            break;
                        case "WeaponType":
                            var weaponTypes = await App.Engine.Database.SaveWeaponType(JsonConvert.DeserializeObject<WeaponTypes>(clientServerRequest.Data), true);
                            data = JsonConvert.SerializeObject(weaponTypes);
                            App.Engine.MessageQueue.WeaponTypeUpdate(data);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = data }), $"Response_{clientServerRequest.Request}");
                            break;
                        case "AttendanceStatusType":
                            var attendanceStatusType = await App.Engine.Database.SaveAttendanceStatusType(JsonConvert.DeserializeObject<AttendanceStatusType>(clientServerRequest.Data), true);
                            data = JsonConvert.SerializeObject(attendanceStatusType);
                            App.Engine.MessageQueue.AttendanceStatusTypeUpdate(data);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = data }), $"Response_{clientServerRequest.Request}");
                            break;
                        case "MemberCategory":
                            var memberCategory = await App.Engine.Database.SaveMemberCategory(JsonConvert.DeserializeObject<MemberCategories>(clientServerRequest.Data), true);
                            data = JsonConvert.SerializeObject(memberCategory);
                            App.Engine.MessageQueue.MemberCategoryUpdate(data);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = data }), $"Response_{clientServerRequest.Request}");
                            break;
                        // Same handling as "UserRole" for saving, but here the saved role is
                        // serialized and echoed back, and no form is hidden.
                        case "UserRoles":
                            var userRole = await App.Engine.Database.SaveUserRole(JsonConvert.DeserializeObject<UserRoles>(clientServerRequest.Data), true);
                            data = JsonConvert.SerializeObject(userRole);
                            App.Engine.MessageQueue.UserRolesUpdate(data);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = data }), $"Response_{clientServerRequest.Request}");
                            break;

                        // The item queued is the one fetched from the server by Value, while the
                        // item saved comes from Data; the two are not compared.
                        case "CanteenItems":
                            var canteenItem = JsonConvert.DeserializeObject<CanteenItems>(await App.Engine.Server.GetCanteenItem(clientServerRequest.Value));

                            var saveCanteenItem = await App.Engine.Database.SaveCanteenItem(JsonConvert.DeserializeObject<CanteenItems>(clientServerRequest.Data), true);
                            App.Engine.MessageQueue.CanteenItemsUpdate(canteenItem);
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        // C# chooses default only when no other label matches, so the cases
                        // written after it are still reached; unknown request names are
                        // acknowledged with "true" without any other work.
                        default:
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                        // Value identifies the handout for the server call; when the reply
                        // deserializes to null, the raw Value is queued instead of a response
                        // object.
                        case "RemoveHandout":
                            SaveWeaponHandoutHistoryResponse saveWeaponHandoutHistoryResponse = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(await App.Engine.Server.RemoveWeaponHandout(clientServerRequest.Value));
                            if (saveWeaponHandoutHistoryResponse is not null)
                            {
                                App.Engine.MessageQueue.RemoveHandout(saveWeaponHandoutHistoryResponse);
                            }
                            else
                            {
                                App.Engine.MessageQueue.RemoveHandout(clientServerRequest.Value);
                            }
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");

                            break;
                        case "SYTAREXType":
                            // Only the first configured SYTAREX entry is read, so Settings.Iccs must
                            // hold at least one item; with an empty list the index throws and the
                            // outer catch logs it, so no response is sent.
                            SytarexTypes? cardType = JsonConvert.DeserializeObject<SytarexTypes>(await App.Engine.Server.GetSYTAREXType(App.Engine.Settings.Iccs[0].SytarexTypeId));

                            if (cardType is not null)
                            {
                                // These SYTAREX records go through Database.Data rather than
                                // App.Engine.Database, with false as the last argument, and are
                                // not announced on the message queue.
                                await Database.Data.InsertSytarexType(cardType.Id, cardType.Name, cardType.Description, false);
                            }
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");

                            break;
                        case "SYTAREXResult":
                            // Like the SYTAREX type case, this depends on Settings.Iccs[0]; the result
                            // id comes from local settings, not from the request.
                            SytarexResults? results = JsonConvert.DeserializeObject<SytarexResults>(await App.Engine.Server.GetSYTAREXResultType(App.Engine.Settings.Iccs[0].SytarexResultId));
                            // A null deserialization skips the insert but the sender still
                            // receives "true".
                            if (results is not null)
                            {
                                await Database.Data.InsertSytarexResult(results.Id, results.Name, results.Description, false);
                            }
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");

                            break;
                        // Unlike the type and result cases, the card comes straight from Data and
                        // no server call is made.
                        case "SYTAREXCard":
                            SytarexCards? card = JsonConvert.DeserializeObject<SytarexCards>(clientServerRequest.Data);
                            if (card is not null)
                            {
                                await Database.Data.InsertSytarexCard(card.Id, card.Name, card.Description, card.SytarexCardTypeId, false);
                            }
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");

                            break;
                        // The request payload is not used; all user tag types are fetched from the
                        // server and stored again.
                        case "UserTagType":
                            var userTagType = JsonConvert.DeserializeObject<List<UserTagTypes>>(await App.Engine.Server.GetAllUserTagType());
                            if (userTagType is not null)
                            {
                                // Exactly one type is saved and announced individually; zero or
                                // several types take the bulk path, which announces a new empty
                                // UserTagTypes object instead of a specific entry.
                                if (userTagType.Count == 1)
                                {
                                    await App.Engine.Database.SaveUserTagType(userTagType[0], true);
                                    App.Engine.MessageQueue.TriggerUserTagTypeUpdate(userTagType[0]);
                                }
                                else
                                {
                                    bool aaa = await App.Engine.Database.SaveUserTagTypes(userTagType, true);
                                    App.Engine.MessageQueue.TriggerUserTagTypeUpdate(new UserTagTypes());
                                }
                            }

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");


                            break;
                        // Two versions of the tag are used: the server copy fetched by Value
                        // decides deleted/active state and is queued, while the copy from Data
                        // supplies Usr and Tag for the local table.
                        case "UserTag":
                            var userTag = JsonConvert.DeserializeObject<UserTags>(clientServerRequest.Data);
                            var userTagResponse = JsonConvert.DeserializeObject<UserTags>(await App.Engine.Server.GetUserTag(clientServerRequest.Value));

                            // The server copy is queued before any local change, so listeners hear
                            // of it even if a later step throws.
                            if (userTagResponse is not null)
                            {
                                App.Engine.MessageQueue.TriggerUserTagUpdate(userTagResponse);
                            }

                            if (userTagResponse is not null)
                            {
                                // Deleted tags are removed locally and the case jumps to the
                                // answer, so no broadcast to connected clients happens for a
                                // deletion.
                                if (userTagResponse.Deleted)
                                {
                                    await App.Engine.Database.DeleteUserTag(userTagResponse, false);
                                }
                                else
                                {
                                    // The local member is found through
                                    // User.Get(userTag.Usr).Member, which is dereferenced without
                                    // a null check; Data must therefore deserialize to a tag whose
                                    // Usr that lookup resolves, or the catch logs and no answer is
                                    // sent.
                                    if (userTagResponse.Active)
                                    {
                                        UserTags? exist = await App.Engine.Database.GetUserTag(User.Get(userTag.Usr).Member);
                                        if (exist is not null)
                                        {
                                            // Polls once per second until SaveTable accepts the
                                            // UserTags table name, and only then writes; the loop
                                            // has no timeout, so the request waits as long as
                                            // SaveTable keeps returning false.
                                            while (!App.Engine.Database.SaveTable(nameof(UserTags)))
                                            {
                                                await Task.Delay(1000);
                                            }
                                            await App.Engine.Database.UpdateUserTagAsync(User.Get(userTag.Usr).Member, userTag.Tag);
                                            // After each change to the user tag table, the
                                            // SytarexCards table entry is also removed from the
                                            // engine.
                                            App.Engine.RemoveTable(nameof(SytarexCards));
                                        }
                                        else
                                        {
                                            // The insert path uses the same wait before writing,
                                            // then fills Member from the User lookup because the
                                            // tag from Data is stored as is.
                                            while (!App.Engine.Database.SaveTable(nameof(UserTags)))
                                            {
                                                await Task.Delay(1000);
                                            }

                                            userTag.Member = User.Get(userTag.Usr).Member;
                                            await App.Engine.Database.InsertUserTagAsync(userTag);
                                            App.Engine.RemoveTable(nameof(SytarexCards));
                                        }
                                        // This runs after both branches, so a tag just inserted is
                                        // also passed through UpdateUserTagAsync with the same tag
                                        // value.
                                        await App.Engine.Database.UpdateUserTagAsync(User.Get(userTag.Usr).Member, userTag.Tag);
                                    }
                                    else
                                    {
                                        // An inactive tag is only disabled when a local entry
                                        // exists; without one, nothing changes locally, but the
                                        // broadcast below still runs.
                                        UserTags? exist = await App.Engine.Database.GetUserTag(User.Get(userTag.Usr).Member);

                                        if (exist is not null)
                                        {
                                            while (!App.Engine.Database.SaveTable(nameof(UserTags)))
                                            {
                                                await Task.Delay(1000);
                                            }
                                            await App.Engine.Database.DisableUserTag(User.Get(userTag.Usr).Member);
                                            App.Engine.RemoveTable(nameof(SytarexCards));
                                        }
                                    }

                                    // The broadcast string is the member number, then the tag,
                                    // then one SytarexCardID per stored user tag, all joined by '|'.
                                    // For member number 42, tag "A1" and two stored tags with card
                                    // ids 3 and 7 the result is "42|A1|3|7".
                                    string returnTag = $"{User.Get(userTag.Usr).Number}|{userTag.Tag}";

                                    // The card ids come from every stored user tag, not only this
                                    // member's, so the string grows with the size of the table.
                                    foreach (UserTags tag in await Database.Data.GetUserTags())
                                    {
                                        returnTag += $"|{tag.SytarexCardID}";
                                    }

                                    // Each connected client gets its own AttendanceRegisterRequest
                                    // built with its ClientID, sent one after another with each
                                    // send awaited.
                                    foreach (ClientConnection client in App.Engine.Server.ConnectedClients)
                                    {
                                        var request = new AttendanceRegisterRequest(returnTag, client.ClientID);
                                        await App.Engine.Server.SendData(request.Write(), client);
                                    }
                                }
                            }
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");

                            break;
                        // Every user tag linked to the deleted card id is disabled by passing a
                        // ShooterDataModel that carries only the tag's member as Id and Submitted
                        // set to true.
                        case "DeleteSytarexCard":
                            SytarexCards? deleteCard = JsonConvert.DeserializeObject<SytarexCards>(clientServerRequest.Data);
                            if (deleteCard is not null)
                            {
                                foreach (UserTags tag in await Database.Data.GetUserTags(deleteCard.Id))
                                {
                                    await Database.Data.DisableUserTag(new ShooterDataModel(false) { Id = tag.Member, Submitted = true });
                                }
                                App.Engine.MessageQueue.TriggerSYTAREXCardDelete(deleteCard);
                                // After the local disabling and the queue notification, a
                                // RequestCheckSettingsResponse with the card id, an empty string
                                // and 0 is sent through the server; a null card skips all of this
                                // but still answers.
                                await App.Engine.Server.SendRequest(new RequestCheckSettingsResponse(deleteCard.Id, string.Empty, 0, App.Engine.CommunicationsPassword));
                            }
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");

                            break;
                        case "Setting":
                            Setting? setting = JsonConvert.DeserializeObject<Setting>(clientServerRequest.Data);
                            // Only settings flagged Serverside raise an update; other settings and
                            // a null result are acknowledged without any action.
                            if (setting is not null && setting.Serverside)
                            {
                                App.Engine.MessageQueue.TriggerSettingUpdate();
                            }

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");

                            break;
                        case "UpdateUserSettings":
                            // Value must parse as an integer; otherwise int.Parse throws a
                            // FormatException, the catch logs it and no answer is sent.
                            UserSettings? userSettings = JsonConvert.DeserializeObject<UserSettings>(await App.Engine.Server.GetUserSettings(int.Parse(clientServerRequest.Value)));
                            if (userSettings is not null)
                            {
                                App.Engine.MessageQueue.UpdateUserSettings(userSettings);
                            }
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");

                            break;
                        case "Login":
                            // Value holds two entries here: the first is the optional login
                            // notification and the second the attendance history record.
                            LoginNotification? loginNotification = clientServerRequest.Value[0] is null ? null : JsonConvert.DeserializeObject<LoginNotification>(clientServerRequest.Value[0]);
                            AttendanceHistory loginAttendanceHistory = JsonConvert.DeserializeObject<AttendanceHistory>(clientServerRequest.Value[1]);

                            // The history record is deserialized in every case but saved only when
                            // a notification is present, and the notification is queued before the
                            // save.
                            if (loginNotification is not null)
                            {
                                App.Engine.MessageQueue.AttendanceUpdate(loginNotification);
                                await App.Engine.Database.SaveAttendanceHistory(loginAttendanceHistory, true);
                            }

                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientServerRequest.Request}", Data = "true" }), $"Response_{clientServerRequest.Request}");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging is the only recovery, with no retry and no error answer; cases that
                // called Send before the failing step have already answered "true".
                App.Engine.Log(ex);
            }
        }
    }
}
