/*
 * Handles one JSON request from a live-sync TCP client and answers it. The raw text becomes a
 * ClientServerRequest, and its Request name picks a branch. A branch reads or writes through
 * App.Engine.Database, packs the serialized result into a ClientServerRequestResponse built with
 * App.Engine.CommunicationsPassword, tags it "Response_" plus the request name, and hands it to
 * Send. Many lookup branches send nothing when their result serializes to an empty JSON list. The
 * two print branches build their reply on a background task, so the handler returns before that
 * reply goes out. Any exception thrown on the handler's own path is caught and logged with the
 * request text; nothing is sent back to the client in that case.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrinoVex.Resources.Localization;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Models.Receipt;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Runs the request text through the pipeline: guards, JSON parse, dispatch, reply. The
        /// resubmit and submitted parameters are not read anywhere in this body.
        /// </summary>
        private async Task ReceivedRequestData(string text, TcpClient tcp, bool resubmit = false, bool submitted = false)
        {
            try
            {
                // A null message ends handling at once, with no reply and no log entry.
                if (text == null) { return; }
                // The "disconnect" check ignores case, so "DISCONNECT" or "Disconnect" also end
                // handling quietly, as does an empty string.
                if (text.ToLower() == "disconnect" || text == "") { return; }
                // The flag works as a one-shot request: the first message after it is set runs a
                // full collection and clears it, so later messages skip the collection until it is
                // set again.
                if (Helpers.MemoryHelpers.ForceGarbageCollection) { GC.Collect(); Helpers.MemoryHelpers.ForceGarbageCollection = false; }

                // Malformed JSON throws here and goes to the catch block, so the client gets no
                // reply. Valid JSON whose Request name matches no case falls through to default
                // and is ignored.
                ClientServerRequest csRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientServerRequest>(text);
             
                // Holds the JSON payload of the current branch. The "[]" checks below compare
                // against it, so it must be set before them.
                string data = "";
                // Matching on the request name is exact and case-sensitive. "requestcalibers" does
                // not match "RequestCalibers" and lands in default.
                switch (csRequest.Request)
                {
                    case "SynchronizeLocalBackup":
                        {
                            // 1) Send file size + ID
                            var backupFile = System.IO.Path.Combine(PrinoVex.Core.Engine.GetBackupPath, System.IO.Path.GetFileName(csRequest.Data));
                            // Path.GetFileName keeps only the last segment of the client's value.
                            // For "a/b/backup.zip" only "backup.zip" is joined to the backup
                            // folder, so the client can only name files directly inside it.
                            // FileInfo.Length throws FileNotFoundException for a missing file,
                            // which the catch block logs without sending a reply.
                            var fileInfo = new System.IO.FileInfo(backupFile);

                            // The header goes out before any file bytes. Check1 carries the byte
                            // count and Check2 the name, so the client knows how many bytes of
                            // file content follow.
                            var connectResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + csRequest.Request,
                                Data = "Success",
                                Check1 = fileInfo.Length.ToString(),           // file size
                                Check2 = fileInfo.Name,   // optional: filename
                            };

                            // The header is handed to Send without awaiting it, and the file
                            // stream on the next line is awaited. The delete after that depends
                            // only on the awaited stream having finished.
                            Send(
                                JsonConvert.SerializeObject(connectResponse),
                                "Response_" + csRequest.Request
                            );

                            // 2) Stream file contents
                            await Send(backupFile);
                            // The backup file is removed once its contents are sent, so a second
                            // SynchronizeLocalBackup for the same name fails in FileInfo.Length.
                            Helpers.FileAccessHelper.DeleteFilePath(backupFile);

                            break;
                        }
                    // Checks the client's live-sync password and answers with either a failure
                    // text or "OK".
                    case "RequestLiveSyncClientConnect":

                        // Data holds a nested JSON object with the password, so the payload is
                        // parsed twice: once as the outer request, once here.
                        RequestLiveSyncClientConnect clientConnect = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(csRequest.Data);
                        // An empty password is refused even if the configured
                        // LiveSyncServerPassword is also empty. Example: configured "abc", sent ""
                        // → refused; sent "abd" → refused; sent "abc" → accepted.
                        if (clientConnect.Password == "" || clientConnect.Password != App.Engine.LiveSyncServerPassword)
                        {
                            var connectResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + csRequest.Request,
                                Data = NativeLocalization.LocalizationResources.Invalidpassword
                            };
                            // On a refused password the reply carries the localized
                            // invalid-password text, and the break skips the "OK" reply below.
                            Send(JsonConvert.SerializeObject(connectResponse), "Response_" + csRequest.Request); break;
                        }
                        else
                        { // Send a response back to the connected client...

                            // Reusing text as the reply body also changes what the catch block
                            // would log: an exception after this line records "OK" instead of the
                            // received message.
                            text = "OK";

                        }

                        // Only reached on an accepted password. With text set to "OK", Data here
                        // is always "OK".
                        var defaultResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + csRequest.Request,
                            Data = text
                        };
                        Send(JsonConvert.SerializeObject(defaultResponse), "Response_" + csRequest.Request);

                        break;
                    // Looks up a shooter by the license number in Data and returns the whole model
                    // as JSON.
                    case "RequestWeaponCupboard":
                        ShooterDataModel model = await App.Engine.Database.GetShooterByLicenseNumber(csRequest.Data);
                        // An unknown license number returns from the method with no reply, so the
                        // client gets no response for this request at all.
                        if (model == null) { return; }
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Limits attendances to roughly the last 100 days, counted back from the
                    // server's local clock at the moment of the request.
                    case "RequestAttendances":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetAttendances(DateTime.Now.AddDays(-100)));
                        // An empty list serializes to exactly "[]", and that skips the reply. A
                        // client asking for attendances gets silence rather than an empty response
                        // when there are none.
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Same 100-day window as RequestAttendances, but the list comes from the
                    // updated-attendances query.
                    case "RequestUpdatedAttendances":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetUpdatedAttendances(DateTime.Now.AddDays(-100)));
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Fetches a single attendance by its id.
                    case "RequestUpdatedAttendance":
                        // Guid.Parse throws FormatException for a Data value that is not a GUID;
                        // the catch block logs it and no reply is sent.
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetAttendance(Guid.Parse(csRequest.Data)));
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    case "RequestWeaponCategories":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetWeaponCategories());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    case "RequestCalibers":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetCalibers());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Saves a weapon from the JSON in Data and replies with the save outcome.
                    case "SaveWeapon":
                        // The flag is true only for the exact lowercase string "true"; "True", "1"
                        // or null all pass false.
                        SaveWeaponResponse saveWeaponResponse = await App.Engine.Database.SaveWeapon(Newtonsoft.Json.JsonConvert.DeserializeObject<WeaponDataModel>(csRequest.Data), csRequest.Data2 == "true");
                        var weaponResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + csRequest.Request,
                            Data = saveWeaponResponse.Type.ToString(),
                            Data2 = saveWeaponResponse.Message
                        };
                        // Data carries the outcome type as text and Data2 carries its message, so
                        // the client reads two fields instead of one JSON payload.
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(weaponResponse), "Response_" + csRequest.Request);
                        break;
                    case "RequestAmmunitionCategories":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetAllAmmunitionCategories());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Saves an ammunition stock item and replies with the serialized save result.
                    case "SaveAmmunition":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.SaveAmmunitionStockItem(Newtonsoft.Json.JsonConvert.DeserializeObject<AmmunitionDataModel>(csRequest.Data)));
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Looks up the wallet balance for the key sent in Data.
                    case "RequestWalletBalance":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetWalletBalance(csRequest.Data));
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Saves a target program from the JSON in Data and replies with the serialized
                    // result.
                    case "SaveNewTargetProgram":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.SaveTarget(Newtonsoft.Json.JsonConvert.DeserializeObject<TargetDataModel>(csRequest.Data)));
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Stores each history entry one at a time, waiting for each save before
                    // starting the next.
                    case "SaveWalletTransactionHistory":
                        foreach (var i in Newtonsoft.Json.JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(csRequest.Data))
                        {
                            await App.Engine.Database.SaveWalletTransactionHistory(i);
                        }
                        // The reply is fixed: once every save has completed the client receives
                        // {"result":"OK"}, whatever the save calls returned. A throwing save stops
                        // the loop, so entries earlier in the list stay saved and no reply is
                        // sent.
                        text = "OK";
                        // An anonymous object serializes to a JSON object, never to "[]", so the
                        // check on the next line does not stop this reply.
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(new { result = text });
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Saves a sales history record. The reply carries the serialized save result
                    // and is sent with no empty-list check.
                    case "SaveSalesDataHistory":
                        text = "OK";
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.SaveSalesDataHistory(Newtonsoft.Json.JsonConvert.DeserializeObject<SalesDataHistory>(csRequest.Data)));
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Saves an attendance history record locally and, only if that succeeds, also
                    // passes it to the REST client.
                    case "SaveAttendanceHistory":
                        AttendanceHistory attendanceHistory = Newtonsoft.Json.JsonConvert.DeserializeObject<AttendanceHistory>(csRequest.Data);
                        var ok=await App.Engine.Database.SaveAttendanceHistory(attendanceHistory);
                        
                        // PostAttendanceHistory is called without awaiting it, so the reply below
                        // does not wait for the REST call.
                        if(ok)
                            App.Engine.RestClient.PostAttendanceHistory(attendanceHistory);
                         // The local save result becomes the reply body, so the client receives
                         // the JSON literal true or false.
                         data = Newtonsoft.Json.JsonConvert.SerializeObject(ok);
                         response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    case "RequestCaliberTypes":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetCaliberTypes());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    case "RequestWeaponTypes":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetWeaponTypes());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    case "RequestAttendanceStatusTypes":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetAttendanceStatusTypes());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    case "RequestMemberCategories":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetMemberCategories());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    case "RequestUserRoles":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetUserRoles());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Saves a canteen item and replies with the serialized save result, with no
                    // empty-list check.
                    case "SaveCanteenItem":
                        // Hier is het geval dat er van buitenaf een canteen item wordt opgeslagen.
                        // Dit kan door deze applicatie worden opgeslagen.
                        text = "OK";

                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.SaveCanteenItem(Newtonsoft.Json.JsonConvert.DeserializeObject<CanteenItems>(csRequest.Data)));
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;

                    // Saves an introducee registration and replies with the serialized result of
                    // that save.
                    case "SaveIntroduceeRegistration":

                        var introduceeIntroData = await App.Engine.Database.SaveIntroduceeRegistration(Newtonsoft.Json.JsonConvert.DeserializeObject<IntroduceeRegister>(csRequest.Data));
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(introduceeIntroData);
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Saves a weapon handout record, replies, then saves the same record a second
                    // time with the extra argument true.
                    case "SaveWeaponHandoutHistory":

                        SaveWeaponHandoutHistoryResponse saveWeaponHandoutHistoryResponse = await App.Engine.Database.SaveWeaponsHandoutHistory(Newtonsoft.Json.JsonConvert.DeserializeObject<WeaponsHandoutHistory>(csRequest.Data));
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(saveWeaponHandoutHistoryResponse);
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        // The record is parsed again from the original Data rather than reused
                        // from the first call, so the second save works on a fresh object built
                        // from the client's JSON.
                        WeaponsHandoutHistory wea = Newtonsoft.Json.JsonConvert.DeserializeObject<WeaponsHandoutHistory> (csRequest.Data);
                        await App.Engine.Database.SaveWeaponsHandoutHistory(wea, true);
                        break;

                    // Returns the latest transaction timestamp so the client can compare it with
                    // its own.
                    case "GetLatestTransactionTime":
                        // This lookup is called without await, and its return value is serialized
                        // as it stands.
                        var timestamp = App.Engine.Database.GetLatestTransactionTimestamp();
                        var resp = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + csRequest.Request,
                            Data = Newtonsoft.Json.JsonConvert.SerializeObject(timestamp)
                        };
                        Send(JsonConvert.SerializeObject(resp),
                             "Response_" + csRequest.Request);

                        break;

                    // Starts a server-side sync with the argument true. No reply is sent for this
                    // request.
                    case "RequestAllCloudData":
                        await App.Engine.Database.SyncServerSideDataFromClient(true);
                        break;
                    // Same sync as RequestAllCloudData but with the method's default argument.
                    // Again no reply is sent.
                    case "RequestAllCloudData2":
                        await App.Engine.Database.SyncServerSideDataFromClient();
                        break;
                    // Wraps the wallet the client sent in a WeaponsCupboardShooterDataModel and
                    // sends it straight back, with no database call in between.
                    case "RequestMyData":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(new WeaponsCupboardShooterDataModel { Wallet = Newtonsoft.Json.JsonConvert.DeserializeObject<Wallet>(csRequest.Data) });
                        // A serialized object begins with "{", so this comparison with "[]" never
                        // matches here.
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;

                    // Lists the Sytarex types, with no reply if the list is empty.
                    case "GetSytarexTypes":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetSytarexTypes());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;

                    // Saves Sytarex results and always replies with the serialized save result.
                    case "SaveSytarexResults":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.SaveSytarexResults(Newtonsoft.Json.JsonConvert.DeserializeObject<SytarexResults>(csRequest.Data)));
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;

                    // Unlike most list lookups, the cards are sent even when the list is empty, so
                    // the client receives "[]".
                    case "GetSytarexCards":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetSytarexCards());
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;

                    // Lists the user tag types, with no reply if the list is empty.
                    case "GetUserTagTypes":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetUserTagTypes());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;

                    case "GetUserTags":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetUserTags());
                        if (data == "[]") { break; }
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;


                    // Returns a setting value as a string, with "0" standing in for a missing
                    // setting.
                    case "RequestSetting":


                        // Data holds the setting's key.
                        Setting setting = await App.Engine.Database.GetSetting(csRequest.Data);

                        // When Data2 repeats the key, any stored value other than "1" is sent as
                        // "0". Example: a stored "2" with Data2 equal to Data sends "0"; the same
                        // request without Data2 sends "2".
                        if (setting != null)
                        {
                            // Er stuurt nu, met name voor de IsUsingIntroduceeForm setting, een request mee met Data2.
                            // Is data2 wel deze setting dan moet hij de default hebben omdat het niet in het OptioneCom wordt geladen.
                            if (csRequest.Data2 == csRequest.Data && setting.SettingValue != "1")
                            {
                                data = "0";
                            }
                            else
                            {
                                data = setting.SettingValue;
                            }
                        }
                        else
                        {
                            // A key that is not found also answers "0", so the client cannot tell
                            // an unknown key from a stored "0".
                            data = "0";
                        }

                        // The string is serialized again inside Data. The value 1 therefore
                        // travels as "\"1\"", and the client must decode one more layer of JSON.
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Returns the user settings for the key in Data, optionally tagged with a
                    // device id taken from Data2.
                    case "RequestUserSettings":
                        UserSettings userSettings = await App.Engine.Database.GetUserSetting(csRequest.Data);

                        if (userSettings != null)
                        {
                            DeviceSettingsParams param = new DeviceSettingsParams
                            {
                                UserSetting = userSettings
                            };

                            // "-1" means no device. Any other value must be an integer: "7" sets
                            // DeviceID to 7, while "abc" or null makes int.Parse throw into the
                            // catch block.
                            if (csRequest.Data2 != "-1")
                            {
                                param.DeviceID = int.Parse(csRequest.Data2);
                            }

                            data = Newtonsoft.Json.JsonConvert.SerializeObject(param);
                        }
                        else
                        {
                            // A missing user setting answers "0" instead of a settings object.
                            data = "0";
                        }

                        // As with RequestSetting, the payload is serialized again. The client gets
                        // the settings JSON as a quoted string, or "\"0\"".
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = Newtonsoft.Json.JsonConvert.SerializeObject(data) };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        break;
                    // Builds raw receipt commands on a background task and replies with the id
                    // they return.
                    case "PrintOrder":
                        // The task is handed to Forget instead of being awaited, so
                        // ReceivedRequestData returns before the receipt exists. Exceptions inside
                        // the lambda never reach this method's catch block.
                        Task.Run(async () => 
                        {
                            var pdfResult = Newtonsoft.Json.JsonConvert.DeserializeObject<PdfResult>(csRequest.Data);

                            // Amount goes through Convert.ToInt64, so a non-numeric amount throws
                            // inside the background task.
                            string id = App.Engine.Database.PdfService.GenerateRawReceiptCommands(Convert.ToInt64(pdfResult.Amount), pdfResult.InvoiceNumber, pdfResult.OrderDate);
                            data = Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = id });
                            Send(data, "Response_" + csRequest.Request);

                        }).Forget();
                        break;
                    // Builds a full receipt from the PdfResult fees on a background task and
                    // replies with the result of CreateBong.
                    case "PrintOrder2":
                        Task.Run(async () =>
                        {
                        
                         
                            var pdfResult = Newtonsoft.Json.JsonConvert.DeserializeObject<PdfResult>(csRequest.Data);
                            // The receipt labels come from a localizer chosen by the database's
                            // LocalizationID, so each printed label follows the configured
                            // language.
                            var localizer = App.Engine.PaymentLocalizer.FromDbLanguageId(App.Engine.Database.LocalizationID);

                           
                            // ID and ReceiptNumber both come from the clock formatted as
                            // "yyMMddhhmmss", a 12-digit number. The hour is in 12-hour form, so a
                            // morning and an afternoon time with the same digits produce the same
                            // ID.
                            BongData data = new BongData()
                            {
                                ID = Convert.ToUInt64(DateTime.Now.ToString("yyMMddhhmmss")),
                                SourceLocation = "BRIVEVIO DAGLIGEREGEL",
                                ReceiptOfString = localizer.GetString("BONFOR"),
                                ReceiptNumberString = localizer.GetString("BONNUMMER"),
                                ReceiptNumber = (Convert.ToUInt64(pdfResult.Amount)+Convert.ToUInt64(DateTime.Now.ToString("yyMMddhhmmss"))).ToString(),
                                PlusSignString = localizer.GetString("PLUS"),
                                MinusSignString = localizer.GetString("MIN"),
                                AmountString = localizer.GetString("AANTAL"),
                                ArticleNumberString = localizer.GetString("ARTIKELNUMMER"),
                                ArticleDescriptionString = localizer.GetString("OMSCHRIJVING"),
                                AmountInEuroString = localizer.GetString("PRICE"),
                                TotalInEuroString = localizer.GetString("TOTAAL"),
                                UserNameString = localizer.GetString("GEBRUIKERSNAAM"),
                            };
                            // UserName takes the invoice number, which prints in the user-name
                            // slot under the GEBRUIKERSNAAM label.
                            data.UserName = pdfResult.InvoiceNumber;
                            // Running total in cents across the fee lines added below. It becomes
                            // data.Total as a string.
                            long tot = 0;

                            List<BongDataDetail> details = new List<BongDataDetail>();

                           
                            // Each fee line needs its year field to be something other than "-1"
                            // and to parse as a number above zero. Because && stops early, "-1"
                            // never reaches Convert.ToInt64, while "0" is parsed and skipped.
                            if (pdfResult.OriginalYear != "-1" && Convert.ToInt64(pdfResult.OriginalYear) > 0)
                            {
                                details.Add(new BongDataDetail
                                {
                                    Amount = 1,
                                    ArticleDescription = localizer.GetString("ORIGINELE") + " " + pdfResult.OriginalYear + "",

                                    AmountInCents = Convert.ToUInt64(pdfResult.OriginalAmount),
                                });
                                // Worked example: OriginalYear "-1" skips this line. MemberYear
                                // "2" with MemberAmount "12000" and MedicalYear "3" with
                                // MedicalAmount "3500" add two lines, so Total becomes "15500".
                                tot += Convert.ToInt64(pdfResult.OriginalAmount);
                            }

                            // The membership line's description is only the localized label, with
                            // no year appended, unlike the original and medical lines.
                            if (pdfResult.MemberYear != "-1" && Convert.ToInt64(pdfResult.MemberYear) > 0)
                            {
                                details.Add(new BongDataDetail
                                {
                                    Amount = 1,
                                    ArticleDescription = localizer.GetString("LIDMAATSCHAP"),
                                    AmountInCents = Convert.ToUInt64(pdfResult.MemberAmount),
                                });
                                tot += Convert.ToInt64(pdfResult.MemberAmount);


                            }
                            // Adds the medical line when its year field is a number above zero,
                            // appending that year to the localized label.
                            if (pdfResult.MedicalYear != "-1" && Convert.ToInt64(pdfResult.MedicalYear) > 0)
                            {
                                details.Add(new BongDataDetail
                                {
                                    Amount = 1,
                                    ArticleDescription = localizer.GetString("MEDISCHE") + " " + pdfResult.MedicalYear + "",
                                    AmountInCents = Convert.ToUInt64(pdfResult.MedicalAmount),
                                });
                                tot += Convert.ToInt64(pdfResult.MedicalAmount);
                            }


                            // The total is set only after all three checks, so it matches the sum
                            // of the detail lines attached on the next line.
                            data.Total = tot.ToString();
                            data.Details = details;
                            // CreateBong is awaited inside the background task, and its result t
                            // becomes the reply Data as it stands.
                            var t = await App.Engine.Database.PdfService.CreateBong(data);

                             // The reply is sent from the background task, possibly after the
                             // handler has started on later messages.
                             var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = t };
                            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);
                        }).Forget();
                        break;

                    // Sends the alert list without an empty check, so the client receives "[]"
                    // when there are no alerts.
                    case "GetAlerts":
                        data = Newtonsoft.Json.JsonConvert.SerializeObject(await App.Engine.Database.GetAlerts());
                        response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + csRequest.Request, Data = data };
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response), "Response_" + csRequest.Request);

                        break;
                    // Unknown or misspelled request names end here with no reply and no log entry.
                    default: break; // We ignore this message as it was not parsed correctly or is not supported.
                }

            }
            catch (Exception e)
            { App.Engine.SaveError(e, $"LiveSyncServer.ReceivedRequestData({text})", csRequest: text); }
        }

        
    }
}
