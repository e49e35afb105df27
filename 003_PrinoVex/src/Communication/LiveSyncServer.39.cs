/*
 * Runs a NetMQ request/reply listener that receives JSON-encoded ClientServerRequest messages,
 * checks each one against the engine's communications password, and dispatches on the request name
 * to printing, cash-drawer, NFC shooter-state and repository read and write handlers. Each reply
 * is a ClientServerRequestResponse serialized to JSON; its RequestID is usually "Response_" plus
 * the request name, and its Data is either a status word or a nested JSON payload. The loop keeps
 * CurrentNfcModel and BoundCashierPC between requests, so a request such as HasCheckIn depends on
 * an earlier LoadShooterFromCard or RequestLiveSyncClientConnect. A Reset request disposes the
 * socket, shuts down the NetMQ context and starts a fresh listener on the thread pool.
 */
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;
using Camera.MAUI;
using Common.Logging;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using EASendMail;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Storage;
using Syncfusion.Pdf.Interactive;
using FilePickerFileType = Microsoft.Maui.Storage.FilePickerFileType;
using Log = Microsoft.Maui.Controls.Internals.Log;
using System.Net.NetworkInformation;
using System.Printing;
using System.Security.Cryptography;
using PrinoVex.Resources;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Pages;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Serves one request at a time until _KillThread is set, a Reset arrives, or an exception
        /// escapes a handler. Every received message gets exactly one reply frame before the next
        /// receive, as the response socket's strict receive-then-send alternation requires.
        /// Handlers that await the repository hold the loop until they finish, so no other client
        /// is served in the meantime.
        /// </summary>
        internal async Task StartListening()
        {
            // Set only by the Reset case. After the socket is disposed and NetMQ is cleaned up, it
            // decides whether a new listener is launched.
            bool Restart = false;
            // The "@" prefix makes the socket bind rather than connect, and "*" binds it on every
            // local interface. Constructing it here, inside the try, means a failed bind is caught
            // below and the finally still runs.
            try
            {
                // create response socket
                _ResponseSocket = new NetMQ.Sockets.ResponseSocket("@tcp://*:51380");
                // Cleared by Reset so the loop ends after that reply has been sent, rather than
                // leaving through a break from inside the switch.
                bool CanRun = true;
                // _KillThread is shared with code outside this loop. It is checked at least once a
                // second because the receive below times out after one second.
                while (CanRun && !_KillThread)
                {

                    // On timeout this returns false and requestText is null, which sends control
                    // to the else branch instead of blocking forever.
                    var Result = _ResponseSocket.TryReceiveFrameString(TimeSpan.FromSeconds(1), out var requestText);
                    // A frame arrived, so a reply must be sent on every path through this branch
                    // before the next receive.
                    if (Result)
                    {
                        // The outer envelope holds the request name, the authentication token and
                        // a Data string that individual cases deserialize again into their own
                        // model types.
                        ClientServerRequest? Request = Newtonsoft.Json.JsonConvert.DeserializeObject<Communication.Models.ClientServerRequest>(requestText);
                        // A JSON null literal deserializes to null, so this guards that case
                        // before any member of Request is read.
                        if (Request == null)
                        {
                            // Logged through the Microsoft.Extensions.Logging logger, not the
                            // console.
                            _Log.LogInformation("Request is NULL?");
                            // Echoes the raw text back in RequestID so the client can see what
                            // failed to parse; the reply still has to be sent to keep the socket's
                            // send/receive order.
                            _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                            {
                                RequestID = "Failed - unknown request structure: " + requestText,
                                Data = string.Empty
                            }));
                            // Skips the 100 ms pause at the bottom of the loop and goes straight
                            // back to receiving.
                            continue;
                        }
                        // string.CompareTo returns a non-zero value for any mismatch, including a
                        // null token (a non-null string compares greater than null), so a missing
                        // token is rejected here as well.
                        if (App.Engine.CommunicationsPassword.CompareTo(Request.AuthenticationToken) != 0)
                        {
                            // Unlike the other replies, this one is constructed with the client's
                            // own token rather than an empty string.
                            _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(Request.AuthenticationToken)
                            {
                                RequestID = "Response_wrong_token",
                                Data = "Request rejected; client is sending the wrong communications token."
                            }));
                            // A rejected request still counts as one receive and one send, so the
                            // socket stays in step for the next client.
                            continue;
                        }
                        // The request name is matched exactly and case-sensitively. Names with
                        // dots, such as "Calibers.ReadAll", are plain strings here, not paths.
                        switch (Request.Request)
                        {
                            // Replies before tearing down, so the client receives "Resetting"
                            // before the socket is disposed.
                            case "Reset":
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "ResponseReset",
                                    Data = "Resetting"
                                }), false);
                                // Restart and CanRun together make the loop exit after this
                                // iteration; the restart itself happens after the finally block.
                                Restart = true;
                                CanRun = false;
                                break;
                            // Data carries a second JSON object holding the file name, ZPL page
                            // setup, raw bytes and extension.
                            case "PrintPDFBytes":
                                // Newtonsoft deserializes a byte[] property from a base64 string,
                                // so RawBytes must arrive base64-encoded inside the nested JSON.
                                ClientServerRequest_PrintPDFBytes? PDFBytesRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientServerRequest_PrintPDFBytes>(Request.Data);
                                // A null nested payload is answered with "AllWrong" under the
                                // usual Response_ request ID.
                                if (PDFBytesRequest == null)
                                {
                                    _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                    {
                                        RequestID = "Response_" + Request.Request,
                                        Data = "AllWrong"
                                    }), false);
                                    return;
                                }
                                // The OK reply below is sent only after Print returns, so the
                                // client's wait includes the time spent printing.
                                Print(PDFBytesRequest.Filename, PDFBytesRequest.ZPLPageSetup, PDFBytesRequest.RawBytes, PDFBytesRequest.Extension);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // Data is a serialized ShooterDataModel read from an NFC card.
                            case "LoadShooterFromCard":
                                // Stays empty when the payload deserializes to null, so the client
                                // then receives an empty Data string.
                                string LoadResponse = string.Empty;
                                ShooterDataModel? model = Newtonsoft.Json.JsonConvert.DeserializeObject<ShooterDataModel>(Request.Data);

                                if (model != null)
                                {
                                    // Captured before the assignment, because after it the field
                                    // is never null on this path.
                                    bool IsCurrentNull = CurrentNfcModel is null;
                                    // The incoming card always replaces any current model.
                                    // "AlreadyLoaded" only reports that one was replaced: the
                                    // first card gives "Response:Loaded", and a second card
                                    // without a reset in between gives "Response:AlreadyLoaded"
                                    // yet becomes the current model.
                                    CurrentNfcModel = model;
                                    LoadResponse = IsCurrentNull ? "Response:Loaded" : "Response:AlreadyLoaded";
                                }

                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = LoadResponse
                                }), false);

                                break;
                            // Forwards the failure report to the engine; the reply text is the
                            // same check-in acknowledgement that CheckInShooterEarly uses.
                            case "RelayLivestreamFailure":
                                App.Engine.ReportFailure();

                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "Response:CheckedIn"
                                }), false);

                                break;
                            // Acknowledges with "Response:CheckedIn" without changing any state in
                            // this method.
                            case "CheckInShooterEarly":
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "Response:CheckedIn"
                                }), false);
                                break;
                            // Before replying, pushes an attendance request out through SendToApp,
                            // so that request is issued before the client hears "CheckedOut".
                            case "CheckOutShooterEarly":


                                // Data is built by serializing a plain string, so it holds a
                                // quoted JSON string rather than an object.
                                ClientServerRequest AttendanceDetailsRequest = new ClientServerRequest()
                                {
                                    Request = "WriteAttendanceDetails",
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject("we are checking out")
                                };
                                SendToApp(AttendanceDetailsRequest, "uid");

                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "Response:CheckedOut"
                                }), false);
                                break;
                            case "HasCheckIn":
                                // Uses the shooter held from the last LoadShooterFromCard or
                                // RequestLiveSyncClientConnect, which may be null if neither has
                                // run.
                                bool CheckedInSuccessfully = App.Engine.IsMemberCheckedIn(CurrentNfcModel);

                                // The boolean comes back as the text "Response:True" or
                                // "Response:False", not as a JSON boolean.
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = CheckedInSuccessfully ? "Response:True" : "Response:False"
                                }), false);

                                break;
                            // From here on, list requests serialize the repository result into
                            // Data, so the reply is JSON nested inside JSON and the client must
                            // deserialize Data a second time.
                            case "AllCaliberTypes":
                                // The await suspends the loop until the repository finishes; no
                                // other message is received meanwhile.
                                var caliberTypes = await App.Engine.Repository.AllCaliberTypes();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(caliberTypes)
                                }), false);
                                break;
                            // Same pattern as AllCaliberTypes: read all rows and return them as
                            // nested JSON.
                            case "AllWeaponTypes":
                                var weaponTypes = await App.Engine.Repository.AllWeaponTypes();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(weaponTypes)
                                }), false);
                                break;
                            // Same nested-JSON list reply, here for attendance status types.
                            case "AllAttendanceStatusTypes":
                                var statusTypes = await App.Engine.Repository.AllAttendanceStatusTypes();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(statusTypes)
                                }), false);
                                break;
                            // Same nested-JSON list reply, for member categories.
                            case "AllMemberCategories":
                                var memberCategories = await App.Engine.Repository.AllMemberCategories();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(memberCategories)
                                }), false);
                                break;
                            // Same nested-JSON list reply, for user roles.
                            case "AllUserRoles":
                                var roles = await App.Engine.Repository.AllUserRoles();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(roles)
                                }), false);
                                break;
                            // Same nested-JSON list reply, for canteen items.
                            case "AllCanteenItems":
                                var items = await App.Engine.Repository.AllCanteenItems();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(items)
                                }), false);
                                break;
                            // Reports the engine's flag as the plain text "Allowed" or "not yet
                            // Allowed", not as JSON.
                            case "AllowVerificationOfLSUpd":
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = App.Engine.LivestreamFailureReceivedViaUpd ? "Allowed" : "not yet Allowed"
                                }), false);
                                break;
                            // Opens the cash drawer before replying; the reply is a plain "OK"
                            // with no status from the drawer call.
                            case "OpenCloseDrawer":
                                OpenCashDrawer();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // Data is passed unchanged to ZPLTest as a raw string, not
                            // deserialized.
                            case "PrintBarCode":
                                ZPLTest(Request.Data);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // The request name carries a dotted method-style label, but it is
                            // matched as an ordinary string like the others.
                            case "SytarexTypes.AllSytarexTypesAsync":
                                var icctypes = await App.Engine.Repository.AllSytarexTypes();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(icctypes)
                                }), false);
                                break;
                            // Nested-JSON list reply for the results table.
                            case "SytarexResults.AllAsync":
                                var sytarexResults = await App.Engine.Repository.AllSytarexResults();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(sytarexResults)
                                }), false);
                                break;
                            // Nested-JSON list reply for the cards table.
                            case "SytarexCards.AllAsync":
                                var sytarexCards = await App.Engine.Repository.AllSytarexCards();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(sytarexCards)
                                }), false);
                                break;
                            // Nested-JSON list reply for user tag types.
                            case "UserTagTypes.AllTagTypesAsync":
                                var tagtypes = await App.Engine.Repository.AllUserTagTypes();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(tagtypes)
                                }), false);
                                break;
                            // Nested-JSON list reply for all user tags.
                            case "UserTags.AllTagsAsync":
                                var tags = await App.Engine.Repository.GetAllTags();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(tags)
                                }), false);
                                break;
                            // The parameters are wrapped three deep: the envelope's Data is a
                            // Setting, and that Setting's Value is itself JSON for a three-item
                            // tuple.
                            case "Settings.GetSetting":
                                Setting? setting = JsonConvert.DeserializeObject<Setting>(Request.Data);
                                // Newtonsoft reads a value tuple from an object with Item1, Item2
                                // and Item3 properties, so the client must send those property
                                // names inside Value.
                                var param = Newtonsoft.Json.JsonConvert.DeserializeObject<(SqLiteDb, string, string)>(setting.Value);
                                // The three tuple items are passed in order to the three-argument
                                // GetSetting overload.
                                var sett = await App.Engine.Repository.GetSetting(param.Item1, param.Item2, param.Item3);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(sett)
                                }), false);
                                break;
                            // Only UserId and SettingName of the incoming UserSettings are used
                            // for the lookup.
                            case "Settings.GetUserSetting":
                                UserSettings? usettings = JsonConvert.DeserializeObject<UserSettings>(Request.Data);
                                var us = await App.Engine.Repository.GetUserSetting(usettings.UserId, usettings.SettingName);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(us)
                                }), false);
                                break;
                            // Reads the shooter from App.Engine.CurrentNfcModel, the engine's
                            // property, not the unqualified CurrentNfcModel that other cases in
                            // this loop set.
                            case "iBANPDF":
                                ShooterDataModel? data = App.Engine.CurrentNfcModel;
                                // The PDF bytes are serialized with Newtonsoft, which writes a
                                // byte[] as a base64 string, so Data holds a quoted base64 JSON
                                // string.
                                byte[] result = App.Engine.GeneratePDF(data);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(result)
                                }), false);
                                break;
                            // Binds a cashier client to a member. It replaces the current shooter
                            // and records the client's MAC address for later requests.
                            case "RequestLiveSyncClientConnect":
                                RequestLiveSyncClientConnect? liveSync = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(Request.Data);

                                // The lookup result replaces CurrentNfcModel even when no member
                                // is found, so a miss clears any shooter loaded earlier.
                                CurrentNfcModel = await App.Engine.Repository.GetShooterDataModel(liveSync.UserID);

                                // Stored as sent; no format check is made here.
                                BoundCashierPC = liveSync.MACAddress;

                                // On a miss, Data is the plain word "Unknown" rather than JSON, so
                                // the client has to check for it before deserializing.
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = CurrentNfcModel != null ? Newtonsoft.Json.JsonConvert.SerializeObject(CurrentNfcModel) : "Unknown"
                                }), false);
                                break;
                            // The key is read from the incoming record before the write, and that
                            // value is what the reply echoes back.
                            case "WriteAttendance":
                                Attendance? att = Newtonsoft.Json.JsonConvert.DeserializeObject<Attendance>(Request.Data);
                                var key = att.AtKey;

                                await App.Engine.Repository.WriteAttendance(att);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(key)
                                }), false);
                                break;
                            // Add-or-update requests reply with the plain word "OK", unserialized,
                            // whatever the repository does.
                            case "WeaponCategory.AddUpdateWeaponCategory":
                                WeaponCategory? wc = Newtonsoft.Json.JsonConvert.DeserializeObject<WeaponCategory>(Request.Data);
                                await App.Engine.Repository.AddOrUpdateWeaponCategory(wc);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // Nested-JSON list reply for weapon categories.
                            case "WeaponCategory.ReadAll":
                                var wcr = await App.Engine.Repository.GetAllWeaponCategories();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(wcr)
                                }), false);
                                break;
                            // Same add-or-update pattern as weapon categories, with a plain "OK"
                            // reply.
                            case "Calibers.AddUpdateCaliber":
                                Caliber? caliber = Newtonsoft.Json.JsonConvert.DeserializeObject<Caliber>(Request.Data);
                                await App.Engine.Repository.AddOrUpdateCaliber(caliber);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // Nested-JSON list reply for calibers.
                            case "Calibers.ReadAll":
                                var cal = await App.Engine.Repository.GetAllCalibers();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(cal)
                                }), false);
                                break;
                            // Unlike the add-or-update cases, this one returns the repository's
                            // result serialized into Data.
                            case "SaveWeaponResponse":
                                SaveWeaponResponse? weaponResponse = JsonConvert.DeserializeObject<SaveWeaponResponse>(Request.Data);
                                var f = await App.Engine.Repository.SaveWeaponResponse(weaponResponse);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(f)
                                }), false);
                                break;
                            // Add-or-update with a plain "OK" reply.
                            case "AmmunitionCategories.AddUpdateAmmunitionCategory":
                                AmmunitionCategories? ammunitionCategory = Newtonsoft.Json.JsonConvert.DeserializeObject<AmmunitionCategories>(Request.Data);
                                await App.Engine.Repository.AddOrUpdateAmmunitionCategory(ammunitionCategory);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // Nested-JSON list reply for ammunition categories.
                            case "AmmunitionCategories.ReadAll":
                                var ammunitionCategories = await App.Engine.Repository.GetAllAmmunitionCategories();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(ammunitionCategories)
                                }), false);
                                break;
                            // Add-or-update with a plain "OK" reply.
                            case "Ammunition.AddUpdateAmmunition":
                                Ammunition? ammunition = Newtonsoft.Json.JsonConvert.DeserializeObject<Ammunition>(Request.Data);
                                await App.Engine.Repository.AddOrUpdateAmmunition(ammunition);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // Nested-JSON list reply for all ammunition.
                            case "Ammunition.AllAmmunition":
                                var ammo = await App.Engine.Repository.AllAmmunition();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(ammo)
                                }), false);
                                break;
                            // Add-or-update with a plain "OK" reply.
                            case "Target.AddUpdateTarget":
                                Target? target = Newtonsoft.Json.JsonConvert.DeserializeObject<Target>(Request.Data);
                                await App.Engine.Repository.AddUpdateTarget(target);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // Nested-JSON list reply for all targets.
                            case "Target.ReadAll":
                                var tar = await App.Engine.Repository.ReadAllTargets();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(tar)
                                }), false);
                                break;
                            // Ignores Data and returns the full club data list.
                            case "GetClubDatum":
                                List<ClubDatum> weaponsLog = await App.Engine.Repository.GetClubDatum();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(weaponsLog)
                                }), false);
                                break;
                            // Ignores Data and always returns the single HandoutTimeOut setting
                            // from the Options group, serialized as JSON.
                            case "GetClubData":
                                Setting? sett2 = await App.Engine.Repository.GetSetting("Options", "HandoutTimeOut");
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(sett2)
                                }), false);
                                break;
                            // Nested-JSON list reply for the whole sales history.
                            case "AllSalesDataHistory":
                                List<SalesDataHistory> history = await App.Engine.Repository.AllSalesDataHistory();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(history)
                                }), false);

                                break;
                            // Returns the repository's result serialized, so the client receives
                            // the stored record back rather than a status word.
                            case "AddOrUpdateSalesDataHistory":
                                var salesData = Newtonsoft.Json.JsonConvert.DeserializeObject<SalesDataHistory>(Request.Data);
                                var salesDataHistory = await App.Engine.Repository.AddOrUpdateSalesDataHistory(salesData);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(salesDataHistory)
                                }), false);

                                break;
                            // The attendance log cases that follow all take an AttendanceHistory
                            // in Data and reply with the repository's boolean serialized as JSON
                            // true or false.
                            case "UpdateAttendanceLogDrinks":
                                AttendanceHistory? ash = Newtonsoft.Json.JsonConvert.DeserializeObject<AttendanceHistory>(Request.Data);
                                bool a6 = await App.Engine.Repository.UpdateAttendanceLogDrinks(ash);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(a6)
                                }), false);
                                break;
                            // Same boolean reply pattern as the drinks update.
                            case "UpdateAttendanceLogFood":
                                AttendanceHistory? ash2 = Newtonsoft.Json.JsonConvert.DeserializeObject<AttendanceHistory>(Request.Data);
                                bool a7 = await App.Engine.Repository.UpdateAttendanceLogFood(ash2);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(a7)
                                }), false);
                                break;
                            // Replies "OK" without calling the repository; the per-shooter variant
                            // below does the deleting.
                            case "DeleteFood":
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // Boolean reply from the repository, serialized as JSON.
                            case "DeleteFoodForShooter":
                                AttendanceHistory? ash4 = Newtonsoft.Json.JsonConvert.DeserializeObject<AttendanceHistory>(Request.Data);
                                bool a8 = await App.Engine.Repository.DeleteFoodForShooter(ash4);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(a8)
                                }), false);
                                break;
                            // Replies "OK" without calling the repository, mirroring DeleteFood.
                            case "DeleteDrinks":
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = "OK"
                                }), false);
                                break;
                            // Boolean reply from the repository, serialized as JSON.
                            case "DeleteDrinksForShooter":
                                AttendanceHistory? ash3 = Newtonsoft.Json.JsonConvert.DeserializeObject<AttendanceHistory>(Request.Data);
                                bool a9 = await App.Engine.Repository.DeleteDrinksForShooter(ash3);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(a9)
                                }), false);
                                break;
                            // Boolean reply for the competition weapons update.
                            case "UpdateAttendanceLogWeaponsCompetition":
                                AttendanceHistory? ash5 = Newtonsoft.Json.JsonConvert.DeserializeObject<AttendanceHistory>(Request.Data);
                                bool a10 = await App.Engine.Repository.UpdateAttendanceLogWeaponsCompetition(ash5);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(a10)
                                }), false);
                                break;
                            // Boolean reply for the training weapons update.
                            case "UpdateAttendanceLogTrainingWeapons":
                                AttendanceHistory? ash6 = Newtonsoft.Json.JsonConvert.DeserializeObject<AttendanceHistory>(Request.Data);
                                bool a11 = await App.Engine.Repository.UpdateAttendanceLogTrainingWeapons(ash6);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(a11)
                                }), false);
                                break;
                            // Boolean reply for the combined competition-and-training weapon log
                            // update.
                            case "UpdateWeaponLogCompetitionAndTraining":
                                AttendanceHistory? ash7 = Newtonsoft.Json.JsonConvert.DeserializeObject<AttendanceHistory>(Request.Data);
                                bool a12 = await App.Engine.Repository.UpdateWeaponLogCompetitionAndTraining(ash7);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(a12)
                                }), false);
                                break;
                            // Only UserId of the incoming record is used; every other field in the
                            // payload is ignored.
                            case "ReadAttendanceById":
                                AttendanceHistory? ash8 = Newtonsoft.Json.JsonConvert.DeserializeObject<AttendanceHistory>(Request.Data);
                                AttendanceHistory ah = await App.Engine.Repository.ReadAttendanceById(ash8.UserId);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(ah)
                                }), false);
                                break;
                            // Ignores Data and returns the attendance rows of active members as
                            // nested JSON.
                            case "GetAttendanceLogOfActiveMembers":
                                List<AttendanceHistory> ahs = await App.Engine.Repository.GetAttendanceLogOfActiveMembers();
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(ahs)
                                }), false);
                                break;
                            // The wallet cases deserialize their model, pass it to the repository
                            // and return the serialized result.
                            case "Wallet.CreateWallet":
                                Wallet wallet = Newtonsoft.Json.JsonConvert.DeserializeObject<Wallet>(Request.Data);
                                var res = await App.Engine.Repository.CreateWallet(wallet);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(res)
                                }), false);
                                break;
                            // The repository result is returned serialized in Data.
                            case "Wallet.CreateWalletTransaction":
                                WalletTransactionHistory walletTransaction = Newtonsoft.Json.JsonConvert.DeserializeObject<WalletTransactionHistory>(Request.Data);
                                var res2 = await App.Engine.Repository.CreateWalletTransaction(walletTransaction);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(res2)
                                }), false);
                                break;
                            // The repository result is returned serialized in Data.
                            case "Wallet.IntroduceeRegister":
                                IntroduceeRegister register = Newtonsoft.Json.JsonConvert.DeserializeObject<IntroduceeRegister>(Request.Data);
                                var res3 = await App.Engine.Repository.IntroduceeRegister(register);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(res3)
                                }), false);
                                break;
                            // The update result is returned serialized in Data.
                            case "User.Update":
                                User user_row = Newtonsoft.Json.JsonConvert.DeserializeObject<User>(Request.Data);
                                var user_update_res = await App.Engine.Repository.UpdateUser(user_row);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(user_update_res)
                                }), false);
                                break;
                            // Takes no payload. The repository call is made without await, so the
                            // reply does not depend on its outcome.
                            case "User.UpdateAPasToAll":
                                App.Engine.Repository.UpdateAPasToAll();

                                // "OK" is serialized here, so the client receives a quoted JSON
                                // string, unlike the bare "OK" sent by the add-or-update cases.
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject("OK")
                                }), false);

                                break;
                            case "Introducees.AddOrUpdateIntroduceeAsync":
                                Introducee? introducee_row = Newtonsoft.Json.JsonConvert.DeserializeObject<Introducee>(Request.Data);
                                var introducee_save_res = await App.Engine.Repository.SaveIntroducee(introducee_row);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(introducee_save_res)
                                }), false);
                                break;
                            // Data is used directly as the order identifier string, without JSON
                            // deserialization.
                            case "RegisterPaymentTransaction":
                                var oderId = Request.Data;
                                App.Engine.RegisterPaymentTransaction(oderId);
                                // The reply is a serialized "OK", sent once
                                // RegisterPaymentTransaction returns.
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject("OK")
                                }), false);
                                break;
                            // Returns the repository's result serialized, like SaveWeaponResponse.
                            case "SaveWeaponHandoutHistoryResponse":
                                SaveWeaponHandoutHistoryResponse? saveWeaponHandoutHistoryResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(Request.Data);
                                var f2 = await App.Engine.Repository.SaveWeaponHandoutHistoryResponse(saveWeaponHandoutHistoryResponse);
                                _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                {
                                    RequestID = "Response_" + Request.Request,
                                    Data = Newtonsoft.Json.JsonConvert.SerializeObject(f2)
                                }), false);
                                break;
                            // Names with no matching case arrive here. "Set-Current-Shift" is
                            // checked by explicit comparison before they are treated as unknown.
                            default:
                                if (Request.Request == "Set-Current-Shift")
                                {
                                    // Runs the shift change before replying with a plain "OK".
                                    Set_Current_ShiftClub();
                                    _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                    {
                                        RequestID = "Response_" + Request.Request,
                                        Data = "OK"
                                    }), false);
                                }
                                else
                                {
                                    // The unknown name is echoed in RequestID so the client can
                                    // see which request was not recognised.
                                    _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                                    {
                                        RequestID = "Failed - unknown request structure: " + Request.Request,
                                        Data = "Failed"
                                    }), false);
                                    // Unknown requests go straight back to receiving, skipping the
                                    // 100 ms pause; recognised ones reach the break and then the
                                    // pause.
                                    continue;
                                }

                                break;
                        }
                    }
                    else
                    {
                        // After a timed-out receive requestText is null, so this continue resumes
                        // waiting at once without the pause.
                        string? message = requestText as string;
                        if (message is null) continue;
                        await Console.Out.WriteLineAsync(requestText);
                        break;
                    }
                    // Runs after each handled request, so the loop serves at most about ten
                    // requests a second on top of the handler time.
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                // Errors go to the console only. Restart is still false here, so the listener is
                // not relaunched after an exception.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

            }
            finally
            {
                // The null-conditional guards the case where the socket was never created.
                // Disposing releases the port so a restarted listener can bind it again.
                _ResponseSocket?.Dispose();
            }

            // Shuts down NetMQ's shared context after the socket is gone; running it before the
            // disposal could leave the socket's context in use.
            NetMQConfig.Cleanup();
            if (Restart)
                _ = Task.Run(StartListening);
        }
    }
}
