/*
 * Handles LiveSync client requests for the server. Each handler takes a ClientServerRequest whose
 * Data is JSON and deserializes it with Newtonsoft.Json into a model. It then reads or writes
 * through App.Engine.Database and answers the same peer with SendJson and a ServerCommands code.
 * Request_LUC_Connect runs the challenge-response login and sets Client.IsAuth, and the
 * attendance, weapon, ammunition, sales and data handlers return early unless that flag is set, so
 * a client must connect successfully before any of them act. Each handler catches and logs its own
 * exceptions, so a failed request does not escape the handler.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Utilities;
using LiteNetLib;
using LiteNetLib.Utils;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Authenticates a LiveSync client in stages: parse the request, require a registered
        /// member number, require a device name, then derive an identity from the device name. If
        /// Client.NeedsChallenge reports that the user id and identity need a challenge, the device
        /// response must validate and the pair is bound to the client. Otherwise the response is
        /// rechecked only when the challenge changed since the last check, and the stored user id
        /// and identity are then verified. Only after all steps pass are IsAuth set and
        /// Server_LUC_VALID sent.
        /// </summary>
        private async Task Request_LUC_Connect(ClientServerRequest Request, ConnectedClient Client) {
            string message = string.Empty;
            try
            {
                // Malformed JSON throws and ends in the catch block. A null result comes from
                // input such as the JSON literal null and ends the request without a reply.
                RequestLiveSyncClientConnect? requestInfo = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(Request.Data);

                if(requestInfo == null) {
                    message = "Request contains invalid JSON!";
                    return;
                }

                // Membership is looked up by MemberNumber. The record found here supplies FullName
                // for the success reply.
                ShooterDataModel? dbuser = await App.Engine.Database.GetShooterByANumber(requestInfo.MemberNumber);
                if(dbuser == null) {
                    message = "You are not registered in this database!";
                    return;
                }

                // This check runs after the database lookup, so an unregistered member is rejected
                // for that reason even when the device name is also empty.
                if(requestInfo.DeviceName == string.Empty) {
                    message = "Device name is empty!";
                    return;
                }

                // The timestamp is used only in the re-authentication branch, where it becomes
                // Client.LastCheck.
                DateTime now = DateTime.Now;
                // The identity is computed from the device name on every connect, so the same user
                // on a different device yields a different identity for NeedsChallenge and
                // ValidateUserId to compare.
                string newIdentity = GetIdentity(requestInfo.DeviceName);
                bool isvalid;
                if(Client.NeedsChallenge(requestInfo.UserId, newIdentity)) {
                    // Responses are judged against a 30 second challenge window. The same window
                    // is used again in the re-authentication branch below.
                    if(!Client.ValidateResponse(requestInfo.DeviceResponse, ChallengeWindow: TimeSpan.FromSeconds(30))) {
                        message = "Login failed. Invalid response.";
                        // A fresh challenge is issued on each failure and sent with
                        // Client.LastCheck, so the client's next connect must answer the new
                        // value.
                        Client.RegenerateChallenge();
                        SendJson(Client.Peer, ServerCommands.Server_LUC_CHALLENGE, new { challenge = Client.Challenge.CurrentChallenge, now = Client.LastCheck });
                        return;
                    }
                    // The user id and identity are bound only after a valid response. Later
                    // connects compare against these stored values.
                    Client.UserId = requestInfo.UserId;
                    Client.Identity = newIdentity;
                    isvalid = true;
                } else {
                    // A challenge updated after the last check forces a new response. For example,
                    // LastCheck 10:00:00 and LastChallengeUpdate 10:00:05 gives true.
                    var challengetime = Client.Challenge.LastChallengeUpdate > Client.LastCheck;
                    if(challengetime) {
                        _Log.LogDebug($"Challenge Changed! reauth is required!");
                        // LastCheck is moved forward before validating. A failed response
                        // therefore reports this new time as now, and the next connect is not
                        // forced through this branch again unless the challenge changes once more.
                        Client.LastCheck = now;

                        if(!Client.ValidateResponse(requestInfo.DeviceResponse, ChallengeWindow: TimeSpan.FromSeconds(30))) {
                            message = "Login failed. Invalid response.";
                            Client.RegenerateChallenge();
                            SendJson(Client.Peer, ServerCommands.Server_LUC_CHALLENGE, new { challenge = Client.Challenge.CurrentChallenge, now = Client.LastCheck });
                            return;
                        }
                    }

                    // This runs on the non-challenge path, including after a successful
                    // re-authentication. A mismatch sends the reason from validfail in a
                    // Server_LUC_INVALID reply.
                    isvalid = Client.ValidateUserId(requestInfo.UserId, newIdentity, out string validfail);
                    if(!isvalid) {
                        message = $"{validfail}";
                        SendJson(Client.Peer, ServerCommands.Server_LUC_INVALID, new { message = message });
                        return;
                    }
                }

                if(isvalid) {
                    message = "Success";
                    // TryAuth is cleared and IsAuth is set together. IsAuth is the flag every data
                    // handler below checks before acting.
                    Client.TryAuth = false;
                    Client.IsAuth = true;
                    SendJson(Client.Peer, ServerCommands.Server_LUC_VALID, new { register = false, username = dbuser.FullName, deviceName = requestInfo.DeviceName, isValid = true, message = message });
                } else {
                    message = "Failed client ids do not match.";
                    SendJson(Client.Peer, ServerCommands.Server_LUC_INVALID, new { register = false, username = string.Empty, deviceName = string.Empty, isValid = false, message = message });
                    return;
                }

                // The log line includes the current challenge value of this client.
                _Log.LogInformation($"User has connected using a valid username. {Client.Challenge.CurrentChallenge}");
            } catch(Exception ex) {
                // The exception text is kept in message and logged. No reply is sent from this
                // path.
                message = ex.Message;
                _Log.LogError(ex, "Error while processing Request_LUC_Connect: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Ends a client session with the same request model and membership check as
        /// Request_LUC_Connect. A client still in an authentication attempt has TryAuth cleared.
        /// Otherwise an authenticated client has IsAuth cleared, which blocks the data handlers
        /// again. Server_LUC_DISCONNECT is sent in either case.
        /// </summary>
        private async Task Request_LUC_Disconnect(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                RequestLiveSyncClientConnect? requestInfo = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data);

                if(requestInfo == null) {
                    message = "Request contains invalid JSON!";
                    return;
                }

                ShooterDataModel? dbuser = await App.Engine.Database.GetShooterByANumber(requestInfo.MemberNumber);
                if(dbuser == null) {
                    message = "You are not registered in this database!";
                    return;
                }

                // TryAuth is tested first, so when both flags are set only TryAuth is cleared and
                // IsAuth stays true. When neither flag is set, the reply carries an empty message.
                if(client.TryAuth) {
                    client.TryAuth = false;
                    message = $"{client.DeviceName} has disconnected.";
                } else if(client.IsAuth) {
                    client.IsAuth = false;
                    message = $"{client.DeviceName} has logged out.";
                }
                SendJson(client.Peer, ServerCommands.Server_LUC_DISCONNECT, new { message });
                // The log names the member found by MemberNumber, not the DeviceName used in the
                // reply.
                _Log.LogInformation($"User {dbuser.FullName} disconnected from the system.");
                return;
            } catch(Exception ex) {
                _Log.LogError(ex, "Error while processing request_LUC_Disconnect: {message}", ex.Message);
            }
        }

        private async Task Request_TEST_CONNECTION(ClientServerRequest request, ConnectedClient client) {

        }

        /// <summary>
        /// Records an attendance entry. The member must exist by MemberGuid before anything is
        /// saved, and the names are refreshed from the record found by MemberId. A reply is sent
        /// whether or not the save happened, with saved telling the client which case occurred.
        /// </summary>
        private async Task Request_Create_Attendance(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                // A client that has not completed Request_LUC_Connect gets no reply, and nothing
                // is read or written.
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                Attendance? attendance = JsonConvert.DeserializeObject<Attendance>(request.Data);
                if(attendance == null) {
                    message = "Request attendance is empty!";
                    return;
                }

                bool saved = false;

                // Existence is checked by GUID, while the names come from a second lookup by
                // numeric MemberId. If that second lookup finds nothing, the names from the
                // request are kept.
                if(await App.Engine.Database.GetShooterByGuid(attendance.MemberGuid) != null) {
                    // Update additional info
                    ShooterDataModel? sooter = await App.Engine.Database.FindShooterById(attendance.MemberId);
                    if(sooter != null) {
                        attendance.MemberFirstname = sooter.FirstName;
                        attendance.MemberLastname = sooter.LastName;
                    }

                    StayDuration? rstatus = await App.Engine.Database.SaveAttendance(attendance, true);
                    // saved is true only when SaveAttendance returns StayDuration.Save. A null or
                    // any other value gives false.
                    saved = rstatus == StayDuration.Save;
                }

                Guid userid = attendance.MemberGuid;
                int status = attendance.AttendanceStatus;
                // The greeting depends on Check_In: true gives "Welkom" and false gives "Tot
                // ziens". The attendance object in the reply includes any names filled in above.
                SendJson(client.Peer, ServerCommands.Server_Create_Attendance, new { data = attendance, saved = saved, status = status, message = attendance.Check_In ? "Welkom" : "Tot ziens" });

            }
            catch(Exception ex)
            {
                _Log.LogError(ex, "Error while processing Request_Create_Attendance: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Returns the attendance list together with the status list taken from
        /// GetAttendanceStatusType(StayDuration.Indefinitely). When that lookup returns null,
        /// AttendanceStatus keeps the default set by the AttendanceAndStatus constructor.
        /// </summary>
        private async Task Request_Get_Attendance_Data(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                AttendanceAndStatus mdl = new AttendanceAndStatus();
                mdl.Attendance = await App.Engine.Database.GetAttendance();

                AttendanceStatusType? types = await App.Engine.Database.GetAttendanceStatusType(StayDuration.Indefinitely);
                if(types != null)
                    mdl.AttendanceStatus = types.AttendanceStatus;

                SendJson(client.Peer, ServerCommands.Server_Get_Attendance_Data, new { data = mdl });

            }
            catch(Exception ex)
            {
                _Log.LogError(ex, "Error while processing Request_Get_Attendance_Data: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Inserts or updates a shooter from the request JSON through SaveShooter. The reply
        /// carries success = true and the StayDuration result from the database.
        /// </summary>
        private async Task Request_Create_UserUpdate(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                ShooterDataModel? shooter = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);

                // Insert / Update User
                StayDuration? status = await App.Engine.Database.SaveShooter(shooter, true);

                SendJson(client.Peer, ServerCommands.Server_Create_UserUpdate, new { success = true, response = status });
            } catch(Exception ex) {
                _Log.LogError(ex, "Error while processing Request_Create_UserUpdate: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Builds a full snapshot for the client: the MongoDB address and port from MongoDbConfig,
        /// every database collection, the PDF forms from the engine and the server time. The
        /// queries are awaited one after another, so an exception in any of them aborts the whole
        /// snapshot, and only a log entry is written.
        /// </summary>
        private async Task Request_Get_Data_Update(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try  {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                LiveSyncDataModel mdl = new LiveSyncDataModel();
                mdl.LocalIP = MongoDbConfig.GetMongoDbIpAddress();
                mdl.LocalPort = MongoDbConfig.GetMongoDbPort();
                mdl.Shooters = await App.Engine.Database.GetShooters();
                mdl.WeaponCategories = await App.Engine.Database.GetWeaponCategories();
                mdl.Attendances = await App.Engine.Database.GetAttendance();
                mdl.Calibers = await App.Engine.Database.GetCalibers();
                mdl.SaveWeapons = await App.Engine.Database.GetSaveWeaponRegistry();
                mdl.SaveWeaponTransactions = await App.Engine.Database.GetSaveWeaponHandoutHistory();
                mdl.AmmunitionCategories = await App.Engine.Database.GetAmmunitionCategories();
                mdl.Ammunitions = await App.Engine.Database.GetAmmunitions();
                mdl.Targets = await App.Engine.Database.GetTargets();
                mdl.SalesDataRecords = await App.Engine.Database.GetSalesDataHistory();
                mdl.AttendanceRecords = await App.Engine.Database.GetAttendanceHistory();
                mdl.CanteenItems = await App.Engine.Database.GetCanteenItems();
                mdl.CaliberTypes = await App.Engine.Database.GetCaliberTypes();
                mdl.WeaponTypes = await App.Engine.Database.GetWeaponTypes();
                mdl.AttendanceStatusTypes = await App.Engine.Database.GetAttendanceStatusTypes();
                mdl.MemberCategories = await App.Engine.Database.GetMemberCategories();
                mdl.UserRoles = await App.Engine.Database.GetUserRoles();
                mdl.Wallets = await App.Engine.Database.GetWallets();
                mdl.WalletTransactions = await App.Engine.Database.GetWalletTransactionHistory();
                mdl.IntroducingMembers = await App.Engine.Database.GetIntroducees();
                mdl.SytarexTypes = await App.Engine.Database.GetSytarexTypes();
                mdl.SytarexResults = await App.Engine.Database.GetSytarexResults();
                mdl.SytarexCards = await App.Engine.Database.GetSytarexCards();
                mdl.UserTagTypes = await App.Engine.Database.GetUserTagTypes();
                mdl.UserTags = await App.Engine.Database.GetUserTags();
                mdl.Settings = await App.Engine.Database.GetSettings(false);
                mdl.UserSetting = await App.Engine.Database.GetUserSettings();
                mdl.PdfForms = await App.Engine.FetchPDFForms();
                // The time is local server time from DateTime.Now, not UTC.
                mdl.ServerTime = DateTime.Now;

                SendJson(client.Peer, ServerCommands.Server_Get_Data_Update, new { data = mdl });
            } catch(Exception ex) {
                _Log.LogError(ex, "Error while processing Request_Get_Data_Update: {message}", ex.Message);
            }
        }

        private void Request_Ping(ClientServerRequest request, ConnectedClient client) {
        }

        /// <summary>
        /// Changes three fields of an existing attendance record, found by AttendanceId, and saves
        /// it. The request field Incidential is copied into Incidental. The success reply is sent
        /// even when no record matches the id, and in that case nothing is saved.
        /// </summary>
        private async Task Request_Update_AttendanceData(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                var mdl = JsonConvert.DeserializeObject<UpdateAttendanceDataModel>(request.Data);

                if(mdl == null) {
                    message = "Request attendance is empty!";
                    return;
                }

                Attendance? found_att = await App.Engine.Database.GetAttendanceById(mdl.AttendanceId);
                if(found_att != null) {
                    found_att.Incidental = mdl.Incidential;
                    found_att.AttendanceStatus = mdl.AttendanceStatus;
                    found_att.MaterialCategory = mdl.MaterialCategory;
                    await App.Engine.Database.SaveAttendance(found_att, true);
                }

                SendJson(client.Peer, ServerCommands.Server_Update_AttendanceData, new { success = true, message = message });
            }
            catch(Exception ex)
            {
                _Log.LogError(ex, "Error while processing Request_Update_AttendanceData: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Saves the weapon from the request, then fills CategoryName, CategoryNumber and the
        /// Caliber name from their lookups so the data echoed back can be displayed. The category
        /// and caliber lookups run after SaveWeaponRegistry, on the same iData instance.
        /// </summary>
        private async Task Request_Create_Weapon(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                SaveWeapon? iData = JsonConvert.DeserializeObject<SaveWeapon>(request.Data);
                if(iData == null) {
                    message = "Request is empty!";
                    return;
                }

                // res.Response from the registry save is what the reply reports as saved.
                var res = await App.Engine.Database.SaveWeaponRegistry(iData, true);

                WeaponCategory? weaponcategory = await App.Engine.Database.GetWeaponCategoryById(iData.WeaponCategoryId);
                if(weaponcategory != null) {
                    iData.CategoryName = weaponcategory.Name;
                    iData.CategoryNumber = weaponcategory.Number;
                }

                Caliber? caliber = await App.Engine.Database.GetCaliberById(iData.CaliberId);
                // An unknown CaliberId leaves Caliber as it arrived in the request.
                if(caliber != null)
                    iData.Caliber = caliber.Name;

                SendJson(client.Peer, ServerCommands.Server_Create_Weapon, new { success = true, saved = res.Response, data = iData });
            }
            catch(Exception ex)
            {
                _Log.LogError(ex, "Error while processing Request_Create_Weapon: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Follows the same save-then-fill flow as Request_Create_Weapon with the same
        /// SaveWeaponRegistry call. The two differ only in the Server_Update_Weapon command code of
        /// the reply.
        /// </summary>
        private async Task Request_Update_Weapon(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                SaveWeapon? iData = JsonConvert.DeserializeObject<SaveWeapon>(request.Data);
                if(iData == null) {
                    message = "Request is empty!";
                    return;
                }

                var res = await App.Engine.Database.SaveWeaponRegistry(iData, true);

                WeaponCategory? weaponcategory = await App.Engine.Database.GetWeaponCategoryById(iData.WeaponCategoryId);
                if(weaponcategory != null) {
                    iData.CategoryName = weaponcategory.Name;
                    iData.CategoryNumber = weaponcategory.Number;
                }

                Caliber? caliber = await App.Engine.Database.GetCaliberById(iData.CaliberId);
                if(caliber != null)
                    iData.Caliber = caliber.Name;

                SendJson(client.Peer, ServerCommands.Server_Update_Weapon, new { success = true, saved = res.Response, data = iData });
            }
            catch(Exception ex)
            {
                _Log.LogError(ex, "Error while processing Request_Update_Weapon: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Saves the ammunition from the request and echoes it back with the save result in saved.
        /// </summary>
        private async Task Request_Create_Ammunition(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                var mdl = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                if(mdl == null) {
                    message = "Request is empty!";
                    return;
                }

                var res = await App.Engine.Database.SaveAmmunition(mdl, true);

                SendJson(client.Peer, ServerCommands.Server_Create_Ammunition, new { success = true, saved = res, data = mdl });
            }
            catch(Exception ex)
            {
                _Log.LogError(ex, "Error while processing Request_Create_Ammunition: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Uses the same SaveAmmunition call as Request_Create_Ammunition. The only difference is
        /// the Server_Update_Ammunition reply code.
        /// </summary>
        private async Task Request_Update_Ammunition(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                Ammunition? iData = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                if(iData == null) {
                    message = "Request is empty!";
                    return;
                }

                var res = await App.Engine.Database.SaveAmmunition(iData, true);

                SendJson(client.Peer, ServerCommands.Server_Update_Ammunition, new { success = true, saved = res, data = iData });
            }
            catch(Exception ex)
            {
                _Log.LogError(ex, "Error while processing Request_Update_Ammunition: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Stores a weapon handout record. Unlike the other save calls, SaveWeaponHandoutHistory
        /// takes no flag argument, and the reply reports res.Response next to the submitted record.
        /// </summary>
        private async Task Request_Create_Weapon_Transaction(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                SaveWeaponHandoutHistory? iData = JsonConvert.DeserializeObject<SaveWeaponHandoutHistory>(request.Data);
                if(iData == null) {
                    message = "Request is empty!";
                    return;
                }

                SaveWeaponHandoutHistoryResponse res = await App.Engine.Database.SaveWeaponHandoutHistory(iData);

                SendJson(client.Peer, ServerCommands.Server_Create_Weapon_Transaction, new { success = true, response = res.Response, data = iData });
            }
            catch(Exception ex)
            {
                _Log.LogError(ex, "Error while processing Request_Create_Weapon_Transaction: {message}", ex.Message);
            }
        }

        /// <summary>
        /// Stores a sales history record through SaveSalesDataHistory and replies with the result
        /// and the submitted record.
        /// </summary>
        private async Task Request_Create_Sales_Data_History(ClientServerRequest request, ConnectedClient client) {
            string message = string.Empty;
            try
            {
                if(!client.IsAuth) { message = "Not Authenticated!"; return; }

                SalesDataHistory? iData = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data);
                if(iData == null) {
                    message = "Request is empty!";
                    return;
                }

                var res = await App.Engine.Database.SaveSalesDataHistory(iData, true);

                SendJson(client.Peer, ServerCommands.Server_Create_Sales_Data_History, new { success = true, response = res, data = iData });
            }
            catch(Exception ex)
            {
                _Log.LogError(ex, "Error while processing Request_Create_Sales_Data_History: {message}", ex.Message);
            }
        }
    }
}
