/*
 * Handles TCP requests from live-sync clients. Each received packet is decoded as UTF-8 JSON into
 * a ClientServerRequest and routed by its Request name to database, master-data, export, print or
 * message-queue work on App.Engine. Most branches reply through Send with a
 * ClientServerRequestResponse whose RequestID is "Response_" plus the request name, so clients can
 * match answers to what they asked. Any exception thrown by a branch is caught once at the end and
 * turned into an error response built from the same received bytes. A separate handler drops a
 * client from Clients when its connection closes.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.ViewModels.Controls;
using Newtonsoft.Json;
using Attendance = PrinoVex.Database.Models.Attendance;

#nullable enable

namespace PrinoVex.Communication
{
    partial class LiveSyncServer
    {
        /// <summary>
        /// Disconnect handler: the event source is the AsyncTcpClient that closed, and it is the
        /// key removed from Clients. A source of any other type makes the cast throw.
        /// </summary>
        private void OnServerDisconnected(object? source, EventArgs e)
        {
            Clients.TryRemove((AsyncTcpClient)source!);
        }

        /// <summary>
        /// Entry point for every packet. It is async void because it is an event handler. The
        /// caller therefore never awaits it, and each packet's branch can still be running when the
        /// next packet arrives. Everything that can fail inside the try ends in the shared catch,
        /// so each request gets at most one normal reply, or an error reply when a branch throws
        /// before replying.
        /// </summary>
        private async void OnServerReceive(object? sender, AsyncTcpClient.ReceivedPacketEventArgs e)
        {
            string clientIP = e.Client.Socket.Client.RemoteEndPoint!.ToString()!;
            int clientPort = int.Parse(clientIP.Split(':')[1]);
            clientIP = clientIP.Split(':')[0];
            try
            {

                var bytes = e.ReceivedBytes;
                // Once shutdown is requested, packets are dropped with no reply. The check is
                // repeated after deserialization because the flag can change while a packet is
                // being decoded.
                if (_ApplicationShutdownRequested) return;
                // Decodes the whole packet as one JSON document, so each packet must hold exactly
                // one complete request. Malformed JSON makes DeserializeObject throw, and the
                // catch then sends the generic Response_Error.
                string json = new UTF8Encoding(true).GetString(bytes, 0, bytes.Length);
                // Request.Data is itself a JSON string. Each branch deserializes it again into its
                // own type, so payloads are nested JSON inside the outer request.
                var request = JsonConvert.DeserializeObject<ClientServerRequest>(json);
                if (request is not null)
                {
                    if (_ApplicationShutdownRequested) return;
                    switch (request.Request)
                    {
                        // Identify is accepted but does nothing and sends no reply.
                        case "Identify":
                            {
                                break;
                            }

                        // Heartbeat answer: stamps the current time on the live-sync client whose
                        // IP matches the sender. First() throws when no client has that IP, which
                        // produces an error response named Response_ClientAliveResponse.
                        case "ClientAliveResponse":
                            {
                                _LiveSyncHost.LiveSyncClients.Where(a => a.IPAddress == clientIP).First().LastResponseReceived = DateTime.Now;
                                break;
                            }


                        case "GetShooterData":
                            {
                                // Data holds a JSON string literal, so a payload of "\"ABC\""
                                // yields the plain key ABC. The same key is echoed back in the
                                // reply.
                                var data = JsonConvert.DeserializeObject<string>(request.Data);
                                var shooter = await App.Engine.DatabaseControl.GetShooterData(data!);
                                // This reply is a ResponseShooterData rather than the usual
                                // ClientServerRequestResponse, and it carries the loaded shooter
                                // plus its IsDefault flag.
                                Send(JsonConvert.SerializeObject(new ResponseShooterData { IsDefault = shooter.IsDefault, Shooter = shooter, Data = data! }), $"Response_{request.Request}");
                                break;
                            }
                        // Import and update share the save path. Only an update goes on to fan the
                        // change out to the other live-sync clients.
                        case "ImportShooterData":
                        case "UpdateShooterData":
                            {
                                var data = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                                // The second argument true is passed to SaveShooterData for both
                                // request kinds. The reply is sent before the message queue is
                                // told about the change.
                                var result = await App.Engine.DatabaseControl.SaveShooterData(data!, true);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = result }), $"Response_{request.Request}");
                                App.Engine.MessageQueue.ShooterUpdated(data!);
                                // Only UpdateShooterData triggers resynchronisation of the other
                                // clients. An import changes the data silently for them.
                                if (request.Request == "UpdateShooterData")
                                {
                                    // Every known live-sync client except the sender, matched by
                                    // IP, is told to reconnect for live sync. Each message is sent
                                    // to that client directly rather than with a response tag.
                                    foreach (var client in _LiveSyncHost.LiveSyncClients.Where(o => o.IPAddress != clientIP))
                                    {
                                        // Each client's Code comes from the sensor Wi-Fi list
                                        // entry with the same client IP, or an empty string when
                                        // none matches. Host and ResolvedIP are the host's last
                                        // known values, so they are the same for every client.
                                        Send(JsonConvert.SerializeObject(new ClientServerRequest { Request = "RequestLiveSync", Data = JsonConvert.SerializeObject(new RequestLiveSyncClientConnect { Host = _LiveSyncHost.LastKnownClientIPHost, Code = App.Engine.SensorObject.GetWifiList().FirstOrDefault(o => o.ClientIPAddress == client.IPAddress)?.Code ?? "", ResolvedIP = _LiveSyncHost.LastKnownClientIP }) }), client);
                                    }
                                }
                                break;

                            }

                        case "CheckIfLockerOpenByRFID":
                            {
                                // The RFID tag arrives as a JSON string. A JSON null payload fails
                                // the following null check and becomes an error response.
                                var rfidTag = JsonConvert.DeserializeObject<string>(request.Data);
                                ArgumentNullException.ThrowIfNull(rfidTag);

                                // The tag is upper-cased before lookup, so "ab12" and "AB12" find
                                // the same door.
                                var door = await App.Engine.DatabaseControl.AcquireLockerControlDoorFromSytarexRfidTagStringAsync(rfidTag.ToUpper());

                                // The attending RFID number is read before the door result is
                                // checked, using door.ShooterSID. It is therefore included in all
                                // three possible answers.
                                string AttendingRFIDNumber = App.Engine.DatabaseControl.GetShooterRFIDforToday(door.ShooterSID);
                                if (door.LockerSID == -3) // -3 found in AcquireLockerControlDoorFromSytarexRfidTagStringAsync as "no rfid found"
                                {
                                    // The three locker answers are anonymous objects with a result
                                    // code and a Data string assembled by hand as JSON. They carry
                                    // no communications password, unlike the other responses.
                                    Send(JsonConvert.SerializeObject(new { result = "RFID_UNKNOWN_TO_SYSTEM", Data = $"{{ \"AttendingRFIDNumber\": \"{AttendingRFIDNumber}\" }}" }), $"Response_{request.Request}");
                                    break;
                                }

                                // Only a door with DoorLocked equal to 0 and Initials other than
                                // "*" counts as open. For example, DoorLocked 0 with Initials "*"
                                // falls through and is reported as LOCKER_CLOSED.
                                if (door.DoorLocked == 0 && door.Initials != "*")
                                {
                                    Send(JsonConvert.SerializeObject(new { result = "LOCKER_OPEN", Data = $"{{ \"AttendingRFIDNumber\": \"{AttendingRFIDNumber}\" }}" }), $"Response_{request.Request}");
                                    break;
                                }

                                Send(JsonConvert.SerializeObject(new { result = "LOCKER_CLOSED", Data = $"{{ \"AttendingRFIDNumber\": \"{AttendingRFIDNumber}\" }}" }), $"Response_{request.Request}");
                                break;
                            }



                        case "SyncMasterData":
                            {
                                // The payload names the master-data table to fetch. A null payload
                                // or a missing Table name throws here, before any lookup is made.
                                var data = JsonConvert.DeserializeObject<MasterData>(request.Data);
                                // Starts as an empty MasterData, but every case below replaces it
                                // and the default case throws. An empty result is therefore never
                                // what gets sent.
                                var result = new MasterData();
                                ArgumentNullException.ThrowIfNull(data, $"Data for {request.Request} not serialized as json");
                                ArgumentNullException.ThrowIfNull(data.Table, $"Data for {request.Request}: table to get not specified");

                                // Each case loads one table by name through GetMasterData, rejects
                                // a null list, and returns the list serialized as a JSON string
                                // inside MasterData.List, echoing the table name.
                                switch (data.Table)
                                {
                                    case "CaliberCategory":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<CaliberTypes>("CaliberCategory");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list) };
                                            break;
                                        }
                                    case "WeaponCategories":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<WeaponTypes>("WeaponCategories");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list) };
                                            break;
                                        }
                                    case "SytarexCardTypes":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<SytarexTypes>("SytarexCardTypes");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list) };
                                            break;
                                        }
                                    case "SytarexCards":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<SytarexCards>("SytarexCards");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            // Cards are projected to a fixed set of columns, so
                                            // only these fields leave the server. Any other
                                            // SytarexCards property stays on the host.
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list.Select(x => new { x.SID, x.ShooterSID, x.SytarexDataAccess, x.NummerDerKim, x.CanteenAccess, x.HotelAccess, x.SytarexCardChecksum, x.IsLocked, x.IsLost, x.LockerAccount, x.LockerAccountPin, x.LockerAccountStartDate, x.LockerAccountSuspended })) };
                                            break;
                                        }
                                    case "UserTagTypes":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<UserTagTypes>("UserTagTypes");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list) };
                                            break;
                                        }
                                    case "UserTags":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<UserTags>("UserTags");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            // User tags are projected to an explicit field list in
                                            // the same way. A property added to UserTags is not
                                            // synced until it is added here.
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list.Select(x => new { x.SID, x.ShooterSID, x.TagValue, x.SytarexDataAccess, x.SytarexIsLocked, x.SytarexIsLost, x.SytarexDateSytarex, x.SytarexExpirationDate, x.SytarexCardChecksum, x.LockerAccount, x.LockerAccountPin, x.LockerAccountCode, x.LockerAccountStartDate, x.LockerAccountSuspended, x.LockerAccountSuspendReason, x.CanteenAccountCode, x.HotelAccountCode, x.UserTagType, x.SA_Total_Trained, x.SA_Total_Trained_By_SA_Member })) };
                                            break;
                                        }
                                    case "CanteenItems":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<CanteenItems>("CanteenItems");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            // Only canteen items with Active greater than 0 are
                                            // sent, so inactive items disappear from clients after
                                            // a sync.
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list.Where(x => x.Active > 0)) };
                                            break;
                                        }
                                    case "Caliber":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<Caliber>("Caliber");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list) };
                                            break;
                                        }
                                    case "MemberCategories":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<MemberCategories>("MemberCategories");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list) };
                                            break;
                                        }
                                    case "AttendanceStatusType":
                                        {
                                            // This table is the only one looked up with a second
                                            // name, "AttendanceStatusTypes", next to the key
                                            // "CaliberCategory"-style singular name.
                                            var list = await App.Engine.MasterData.GetMasterData<AttendanceStatusType>("AttendanceStatusType", "AttendanceStatusTypes");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list) };
                                            break;
                                        }
                                    case "AmmunitionCategories":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<AmmunitionCategories>("AmmunitionCategories");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list) };
                                            break;
                                        }
                                    case "UserRoles":
                                        {
                                            var list = await App.Engine.MasterData.GetMasterData<UserRoles>("UserRoles");
                                            ArgumentNullException.ThrowIfNull(list, $"Data for {request.Request}: table {data.Table} not found");
                                            result = new MasterData { Table = data.Table, List = JsonConvert.SerializeObject(list) };
                                            break;
                                        }

                                    // An unknown table name throws. The shared catch then sends an
                                    // error whose RequestID is Response_SyncMasterData.
                                    default: throw new ArgumentOutOfRangeException(nameof(data.Table), $"Data for {request.Request}: unknown table to select: {data.Table}");
                                }

                                // The MasterData object is sent as-is, without the
                                // ClientServerRequestResponse wrapper used by most other branches.
                                Send(JsonConvert.SerializeObject(result), $"Response_{request.Request}");
                                break;
                            }

                        case "SaveTarget":
                            {
                                var data = JsonConvert.DeserializeObject<Target>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "Target not serialized as json");
                                Debug.Assert(data != null);
                                // The target is written to the database first, then announced on
                                // the message queue, and only then acknowledged to the client. A
                                // database failure therefore skips both the announcement and the
                                // normal reply.
                                var result = await App.Engine.DatabaseControl.InsertOrUpdateTargetAsync(data);
                                App.Engine.MessageQueue.TargetUpdated(data);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveTarget", Data = result }), "Response_SaveTarget");
                                break;
                            }
                        case "GetWalletTransactionHistory":
                            {
                                var data = JsonConvert.DeserializeObject<WalletTransactionHistory>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "WalletTransactionHistory not serialized as json");
                                // Colons are stripped from the card value before the lookup. For
                                // example "04:A1:B2" becomes "04A1B2".
                                var response = await App.Engine.DatabaseControl.GetWalletTransactionHistoryAsync(data!.UserCard.Replace(":", ""));

                                // Each history entry is serialized on its own, so the reply's Data
                                // is a list of JSON strings rather than a list of objects.
                                List<string> result = [];
                                foreach (WalletTransactionHistory history in response)
                                {
                                    result.Add(JsonConvert.SerializeObject(history));
                                }
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_GetWalletTransactionHistory", Data = result }), "Response_GetWalletTransactionHistory");
                                break;
                            }

                        case "AddSalesData":
                            {
                                var data = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "SalesData not serialized as json");
                                var response = await App.Engine.DatabaseControl.AddSalesDataAsync(data!);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_AddSalesData", Data = response }), "Response_AddSalesData");
                                break;
                            }

                        case "SaveShootAttendance":
                            {
                                // A JSON null payload and a blank or whitespace-only RFID both
                                // throw ArgumentException. Either way the client gets an error
                                // response.
                                string rfid = JsonConvert.DeserializeObject<string>(request.Data) ?? throw new ArgumentException("No RFID number received");
                                if (string.IsNullOrEmpty(rfid.Trim())) throw new ArgumentException("No RFID number received");
                                // The shooting range comes from the calendar-session configuration
                                // of the current DataSession.
                                var sessionConfig = App.Engine.CalendarSessions[App.Engine.DataSession];
                                // A check-in from a bare RFID always records today's date without
                                // a time, Present status, Valid 1, CheckInCategory 0 and
                                // ShooterSID 0. It also leaves the proof empty, so only the RFID
                                // ties it to a shooter.
                                var attendance = new Attendance() { RfidAttendanceNr = rfid, AttendanceDate = DateTime.Now.Date, Status = AttendanceStatusType.PresentStatusHeader, Valid = 1, CheckInCategory = 0, AttendanceProof = "", ShooterSID = 0, ShootingRange = sessionConfig.SessionClubhouse };
                                var result = await App.Engine.DatabaseControl.SaveAttendance(attendance, App.Engine.DataSession);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveShootAttendance", Data = result }), "Response_SaveShootAttendance");
                                break;
                            }
                        case "SaveShooterAttendance":
                            {
                                var data = JsonConvert.DeserializeObject<AttendanceHistory>(request.Data);
                                var sessionConfig = App.Engine.CalendarSessions[App.Engine.DataSession];
                                ArgumentNullException.ThrowIfNull(data, "AttendanceHistory not serialized as json");
                                Debug.Assert(data != null);
                                // Whatever range the client sent is overwritten with the session's
                                // clubhouse before saving.
                                data.ShootingRange = sessionConfig.SessionClubhouse;
                                // The save result is turned into a string through interpolation,
                                // so the reply's Data is text rather than the original result
                                // type.
                                var result = $@"{await App.Engine.DatabaseControl.SaveAttendance(new Database.Models.Attendance(data), App.Engine.DataSession)}";
                                App.Engine.MessageQueue.AttendanceFromClientHistory(data);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveShooterAttendance", Data = result }), "Response_SaveShooterAttendance");
                                break;
                            }
                        case "SaveOneTimeCard":
                            {
                                var data = JsonConvert.DeserializeObject<string>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "string userTag not serialized as json");
                                Debug.Assert(data != null);
                                // A one-time card is stored with 0 and the configured
                                // OneTimeCardValue. Listeners are then notified with the card
                                // number stripped of colons.
                                var result = await App.Engine.DatabaseControl.SetWalletValueAsync(data, 0, App.Engine.Settings.OneTimeCardValue);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveOneTimeCard", Data = result }), "Response_SaveOneTimeCard");
                                App.Engine.MessageQueue.ShooterUpdated(new ShooterDataModel { UserSytarexNumber = data.Replace(":", "") });
                                break;
                            }
                        case "SaveOneTimeNfcCard":
                            {
                                var data = JsonConvert.DeserializeObject<string>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "string userTag not serialized as json");
                                Debug.Assert(data != null);
                                // The NFC variant passes 0 for both values and raises
                                // WalletUpdated instead of ShooterUpdated, again with colons
                                // removed from the tag.
                                var result = await App.Engine.DatabaseControl.SetWalletValueAsync(data, 0, 0);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveOneTimeNfcCard", Data = result }), "Response_SaveOneTimeNfcCard");
                                App.Engine.MessageQueue.WalletUpdated(new Wallet { UserTagValue = data.Replace(":", "") });
                                break;
                            }

                        case "SaveWeapon":
                            {
                                var data = JsonConvert.DeserializeObject<WeaponTypes>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "Weapon not serialized as json");
                                Debug.Assert(data != null);
                                // The database receives a new WeaponTypes built from the payload,
                                // while the message queue gets the deserialized instance itself.
                                var response = await App.Engine.DatabaseControl.SaveWeaponAsync(new WeaponTypes(data));
                                App.Engine.MessageQueue.WeaponUpdated(data);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveWeapon", Data = response }), "Response_SaveWeapon");
                                break;
                            }

                        case "SaveWeaponHandoutHistory":
                            {
                                var data = JsonConvert.DeserializeObject<SaveWeaponHandoutHistory>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "SaveWeaponHandoutHistory not serialized as json");
                                Debug.Assert(data != null);
                                // Both the history record and its Source are passed on. Only the
                                // history record is published to the queue.
                                var response = await App.Engine.DatabaseControl.AddWeaponHandoutHistoryAsync(data.WeaponHandoutHistory, data.Source);
                                App.Engine.MessageQueue.SaveWeaponHandoutHistory(data.WeaponHandoutHistory);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveWeaponHandoutHistory", Data = response }), "Response_SaveWeaponHandoutHistory");
                                break;
                            }


                        case "FindSytarexCardUsedAsLocker":
                            {
                                var sytarexNummerDerKim = JsonConvert.DeserializeObject<string>(request.Data);
                                ArgumentNullException.ThrowIfNull(sytarexNummerDerKim, "sytarexNummerDerKim not serialized as json");
                                // This lookup is synchronous. Its result is serialized into a JSON
                                // string that then sits inside the response's Data.
                                var result = App.Engine.DatabaseControl.FindSytarexCardUsedAsLocker(sytarexNummerDerKim);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_FindSytarexCardUsedAsLocker", Data = JsonConvert.SerializeObject(result) }), "Response_FindSytarexCardUsedAsLocker");
                                break;
                            }

                        case "SetAmmunitionHandOutData":
                            {
                                var data = JsonConvert.DeserializeObject<ShooterDataAmmoUpdate>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "data not serialized as json");
                                Debug.Assert(data != null);
                                // The clubhouse here comes from App.Engine.SessionConfig, not from
                                // the CalendarSessions lookup used by the attendance branches.
                                var result = App.Engine.DatabaseControl.SetAmmunitionHandOutData(data, App.Engine.SessionConfig.SessionClubhouse);
                                App.Engine.MessageQueue.AmmoHandedOut(data);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SetAmmunitionHandOutData", Data = result }), "Response_SetAmmunitionHandOutData");
                                break;
                            }
                        case "SetSytarexHandOutData":
                            {
                                var data = JsonConvert.DeserializeObject<ShooterDataAmmoUpdate>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "data not serialized as json");
                                Debug.Assert(data != null);
                                // The reply is sent whatever the result. Listeners hear about the
                                // change only when the result is ActionResult.Saved.
                                var result = App.Engine.DatabaseControl.SetSytarexHandOutData(data);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SetSytarexHandOutData", Data = result }), "Response_SetSytarexHandOutData");

                                if (result == ActionResult.Saved)
                                {
                                    // The notification carries only NummerDerKim, so listeners
                                    // must find the shooter by that value.
                                    App.Engine.MessageQueue.ShooterUpdated(new ShooterDataModel { NummerDerKim = data.NummerDerKim });
                                }
                                break;
                            }

                         
                        case "SetRfidTagToSytarexCard":
                            {
                                var data = JsonConvert.DeserializeObject<SytarexUserTagRelation4Handout>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "data not serialized as json");
                                // As with the hand-out branch, the client always gets the result.
                                // The message queue is told only on Saved.
                                var result = App.Engine.DatabaseControl.SetRfidTagToSytarexCard(data);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SetRfidTagToSytarexCard", Data = result }), "Response_SetRfidTagToSytarexCard");

                                if (result == ActionResult.Saved)
                                {
                                    // IsLocker takes the card's DataAccess, or 0 when the payload
                                    // has no SytarexCard.
                                    App.Engine.MessageQueue.ShooterUpdated(new ShooterDataModel { SerieGuid = data.SytarexCardGuid, IsLocker = data.SytarexCard?.DataAccess ?? 0 });
                                }
                                break;
                            }


                        case "SytarexCountDataHistory":
                            {
                                var data = JsonConvert.DeserializeObject<SytarexCountDataHistory>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "SytarexCountDataHistory not serialized as json");
                                Debug.Assert(data != null);
                                // The count record is stamped with this server's own
                                // ShootingRange, replacing any range sent by the client.
                                data.ShootingRange = App.Engine.ShootingRange;
                                var result = App.Engine.DatabaseControl.AddSytarexCountData(data);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SytarexCountDataHistory", Data = result }), "Response_SytarexCountDataHistory");
                                break;
                            }
                        case "HubRequestDataImport":
                            {
                                // Hub imports carry a Type name and one serialized DataRow. Two
                                // spellings are accepted for each supported type, with or without
                                // the "DataExport." prefix.
                                var data = JsonConvert.DeserializeObject<HubRequestDataImport>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "HubRequestDataImport not serialized as json");
                                Debug.Assert(data != null);
                                if (data!.Type == "DataExport.ShooterDataModel" || data.Type == "ShooterDataModel")
                                {
                                    // Shooter rows have their own try, so a bad row answers false
                                    // instead of going through the shared error path.
                                    try
                                    {
                                        var sd = new ShooterDataModel(data.DataRow);
                                        if (!string.IsNullOrEmpty(sd.ExportQueueSyncStatus))
                                        {
                                            var arr = sd.ExportQueueSyncStatus.Split('!');
                                            // Entries separated by '!' are reordered by the number
                                            // before ':', largest first, with numbers at or below
                                            // 100000000 counted as 100000000. For example
                                            // "5:a!300000000:c!200000000:b" becomes
                                            // "300000000:c!200000000:b!5:a". An entry without a
                                            // numeric prefix makes long.Parse throw, which the
                                            // catch below turns into a false reply.
                                            sd.ExportQueueSyncStatus = string.Join('!', arr.OrderByDescending(x => long.Parse(x.Split(':')[0]) > 100000000 ? long.Parse(x.Split(':')[0]) : 100000000));
                                        }
                                        // The false argument is passed to UpdateShooterData here,
                                        // while SaveDataModel lets the client choose it. Listeners
                                        // are notified only when Result is true.
                                        var result = await App.Engine.DatabaseControl.UpdateShooterData(sd, false);
                                        if (result.Result)
                                            App.Engine.MessageQueue.ShooterUpdated(sd);
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_HubRequestDataImport", Data = result.Result }), "Response_HubRequestDataImport");
                                    }
                                    catch (Exception)
                                    {
                                        // Any failure in the shooter import is reported as Data
                                        // false under the normal response ID, not as an error
                                        // response.
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_HubRequestDataImport", Data = false }), "Response_HubRequestDataImport");
                                    }

                                    break;
                                }
                                if (data!.Type == "DataExport.WeaponTypes" || data!.Type == "WeaponTypes")
                                {
                                    try
                                    {
                                        // DataSessionRunningApplication is cleared while the
                                        // imported weapon is saved, and the finally block always
                                        // restores the saved value, even when the save fails.
                                        var applicationGuid = App.Engine.DataSessionRunningApplication;
                                        App.Engine.DataSessionRunningApplication = "";
                                        try
                                        {
                                            var weapon = JsonConvert.DeserializeObject<WeaponTypes>(data.DataRow);
                                            ArgumentNullException.ThrowIfNull(weapon, "No weapondate to update");
                                            Debug.Assert(weapon != null);
                                            // validChange is passed as false for hub imports,
                                            // unlike the plain SaveWeapon branch.
                                            await App.Engine.DatabaseControl.SaveWeaponAsync(weapon, validChange: false);
                                            App.Engine.MessageQueue.WeaponUpdated(weapon);
                                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_HubRequestDataImport", Data = true }), "Response_HubRequestDataImport");
                                        }
                                        catch
                                        {
                                            // A bad or unsaveable weapon row answers false. The
                                            // finally block below still restores the
                                            // running-application value.
                                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_HubRequestDataImport", Data = false }), "Response_HubRequestDataImport");
                                        }
                                        finally
                                        {
                                            App.Engine.DataSessionRunningApplication = applicationGuid;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Covers failures in reading or writing
                                        // DataSessionRunningApplication itself, again answering
                                        // false.
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_HubRequestDataImport", Data = false }), "Response_HubRequestDataImport");
                                    }
                                    break;
                                }
                                // Any other Type ends the handler with no reply at all, so the hub
                                // gets no answer for unsupported row types.
                                return;
                            }
                        case "PrintShooterDataLabel":
                            {
                                var data = JsonConvert.DeserializeObject<PdfExportModel>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "PdfExportModel not serialized as json");
                                Debug.Assert(data != null);
                                // The shared export reference is replaced with this request's
                                // model before the print package points at the checkout-label
                                // reference.
                                App.Engine.Export.ReplaceReference(data);
                                // Each print job gets a fresh temp file from
                                // WebserviceController.GetTempFile as its output path.
                                data.PdfModule = new PdfPrintPackage { DataReference = App.Engine.Export.CheckoutLabelReference, FilePath = WebserviceController.GetTempFile() };
                                var printLabel = new PdfLabelViewModel(data, true);
                                // The acknowledgement with null Data is sent before printing
                                // starts, so the client does not wait for the printer. If printing
                                // then throws, the catch sends a second, error response.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_PrintShooterDataLabel", Data = null }), "Response_PrintShooterDataLabel");
                                // Landscape is chosen only when the model carries LabelParameters.
                                // The QR card branch below always prints portrait.
                                printLabel.IsLabelLandscape = data.LabelParameters != null;
                                await printLabel.OnPrintAsync();
                                break;
                            }
                        case "PrintShooterQRCard":
                            {
                                var data = JsonConvert.DeserializeObject<PdfExportModel>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "PdfExportModel not serialized as json");
                                Debug.Assert(data != null);
                                App.Engine.Export.ReplaceReference(data);
                                // Same flow as label printing, but the package points at the
                                // member-card reference and the view model is built with false.
                                data.PdfModule = new PdfPrintPackage { DataReference = App.Engine.Export.MemberCardReference, FilePath = WebserviceController.GetTempFile() };
                                var printLabel = new PdfLabelViewModel(data, false);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_PrintShooterQRCard", Data = null }), "Response_PrintShooterQRCard");
                                printLabel.IsLabelLandscape = false;
                                await printLabel.OnPrintAsync();

                                break;
                            }
                        case "SaveSytarexCard":
                            {
                                var data = JsonConvert.DeserializeObject<SytarexCards>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "SytarexCards not serialized as json");
                                Debug.Assert(data != null);
                                // The card is saved, then announced on the message queue, then
                                // acknowledged. A save failure stops before both.
                                var result = await App.Engine.DatabaseControl.SaveSytarexCardAsync(data);
                                App.Engine.MessageQueue.SytarexCardUpdated(data);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveSytarexCard", Data = result }), "Response_SaveSytarexCard");
                                break;
                            }

                        case "SaveSytarexRawCardData":
                            {
                                var data = JsonConvert.DeserializeObject<SytarexRawData>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "SytarexRawData not serialized as json");
                                Debug.Assert(data != null);
                                // Raw card data follows the same save, publish, reply order as
                                // SaveSytarexCard.
                                var response = await App.Engine.DatabaseControl.SaveRawSytarexCardDataAsync(data);
                                App.Engine.MessageQueue.SytarexCardRawDataUpdated(data);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveSytarexRawCardData", Data = response }), "Response_SaveSytarexRawCardData");
                                break;
                            }
                        case "SaveUserTags":
                            {
                                var data = JsonConvert.DeserializeObject<UserTags>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "UserTags not serialized as json");
                                Debug.Assert(data != null);
                                var response = await App.Engine.DatabaseControl.SaveUserTagsAsync(data);
                                // Listeners get a shooter model holding only the tag value as
                                // UserSytarexNumber, so they must find the shooter by that number.
                                App.Engine.MessageQueue.ShooterUpdated(new ShooterDataModel { UserSytarexNumber = data.TagValue });

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveUserTags", Data = response }), "Response_SaveUserTags");
                                break;
                            }

                        case "SaveDataModel":
                            {
                                // A combined save. The shooter update is required, and the weapon,
                                // hand-out, wallet, ammunition, card and transaction parts are
                                // each optional and processed only when present.
                                var data = JsonConvert.DeserializeObject<SaveDataModelToDatabase>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "SaveDataModelToDatabase not serialized as json");
                                Debug.Assert(data != null);
                                // OverwriteShooterDataModel from the client decides the second
                                // argument of UpdateShooterData. Listeners are notified only when
                                // the update succeeds.
                                var result = await App.Engine.DatabaseControl.UpdateShooterData(data.ShooterDataModel, data.OverwriteShooterDataModel);
                                if (result.Result) App.Engine.MessageQueue.ShooterUpdated(data.ShooterDataModel);

                                // The client is answered with the shooter result alone, before the
                                // optional parts run. Their outcomes are never reported, and if
                                // one throws, the catch sends an error response after this success
                                // reply.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveDataModel", Data = result.Result }), "Response_SaveDataModel");
                                if (data.WeaponData != null)
                                {
                                    // Each optional part is saved on its own and published only on
                                    // its own success. A failed part does not undo the shooter
                                    // update.
                                    var response = await App.Engine.DatabaseControl.SaveWeaponAsync(data.WeaponData);
                                    if (response.Result) App.Engine.MessageQueue.WeaponUpdated(data.WeaponData);
                                }
                                if (data.WeaponHandOutData != null)
                                {
                                    var response = await App.Engine.DatabaseControl.AddWeaponHandoutHistoryAsync(data.WeaponHandOutData);
                                    // The hand-out result is compared with the text "True", so
                                    // success here is signalled by a string value.
                                    if (response.Result == "True") App.Engine.MessageQueue.SaveWeaponHandoutHistory(data.WeaponHandOutData);
                                }
                                if (data.WalletData != null)
                                {
                                    // A wallet top-up is recorded with UserTagType 0, the current
                                    // EuroBalance as the balance before, the client's Payment as
                                    // the deposit, and a fixed remark.
                                    var history = new WalletUpdateHistory { UserTagType = 0, UserCard = data.WalletData.UserTagValue, BalanceBefore = data.WalletData.EuroBalance, Deposit = data.Payment, Remark = "Topup by creating new shooter" };
                                    // useTransaction is false for this wallet write, which keeps
                                    // it separate from any transaction handling inside
                                    // SetWalletValueAsync.
                                    var response = await App.Engine.DatabaseControl.SetWalletValueAsync(history, useTransaction: false);
                                    if (response == ActionResult.Saved) App.Engine.MessageQueue.ShooterUpdated(data.ShooterDataModel);
                                }
                                if (data.AmmunitionHandOutData != null)
                                {
                                    // Ammunition hand-out uses the clubhouse from SessionConfig,
                                    // as in the SetAmmunitionHandOutData branch.
                                    var response = App.Engine.DatabaseControl.SetAmmunitionHandOutData(data.AmmunitionHandOutData, App.Engine.SessionConfig.SessionClubhouse);
                                    if (response.Result) App.Engine.MessageQueue.AmmoHandedOut(data.AmmunitionHandOutData);
                                }
                                if (data.SytarexHandOutData != null)
                                {
                                    var response = App.Engine.DatabaseControl.SetSytarexHandOutData(data.SytarexHandOutData);
                                    if (response.Result) App.Engine.MessageQueue.ShooterUpdated(data.ShooterDataModel);
                                }
                                if (data.WalletTransactionHistory != null)
                                {
                                    var response = await App.Engine.DatabaseControl.AddWalletTransactionHistoryAsync(data.WalletTransactionHistory);
                                    if (response.Result) App.Engine.MessageQueue.AddWalletTransactionHistory(data.WalletTransactionHistory);
                                }
                                break;
                            }

                        case "ExportMasterData":
                            {

                                var data = JsonConvert.DeserializeObject<ExportDataModel>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "ExportDataModel not serialized as json");
                                Debug.Assert(data != null);
                                // TargetPath is resolved against the archive root and normalised.
                                // A rooted TargetPath makes Path.Combine return it unchanged, and
                                // "..\" parts are collapsed by GetFullPath.
                                var archiveRoot = System.IO.Path.GetFullPath(App.Engine.ArchiveRootPath);
                                data.TargetPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(archiveRoot, data.TargetPath));
                                var relativeTarget = System.IO.Path.GetRelativePath(archiveRoot, data.TargetPath);
                                // The target is accepted only when its path relative to the
                                // archive root neither is rooted nor starts with "..". For example
                                // "../other" resolves to a relative path beginning "..", so
                                // UnauthorizedAccessException is thrown and becomes an error
                                // response. A different drive yields a rooted relative path and is
                                // refused too.
                                if (System.IO.Path.IsPathRooted(relativeTarget) || relativeTarget == ".." || relativeTarget.StartsWith(".." + System.IO.Path.DirectorySeparatorChar) || relativeTarget.StartsWith(".." + System.IO.Path.AltDirectorySeparatorChar))
                                    throw new UnauthorizedAccessException($"Data for {request.Request}: target path must be inside the archive folder");
                                // The export runs to completion before the reply, so Data true
                                // means the sync finished without throwing.
                                await App.Engine.Export.FullSyncAsync(false, data, true);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_ExportMasterData", Data = true }), "Response_ExportMasterData");
                                break;
                            }

                        case "SaveSetting":
                            {
                                var data = JsonConvert.DeserializeObject<Setting>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "Setting not serialized as json");
                                Debug.Assert(data != null);
                                var response = await App.Engine.DatabaseControl.SaveSetting(data);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveSetting", Data = response }), "Response_SaveSetting");
                                break;
                            }


                        case "GetNewItems":
                            {
                                var data = JsonConvert.DeserializeObject<GetNewItems>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "GetNewItems not serialized as json");
                                Debug.Assert(data != null);
                                // Fetches the rows of the named table added after LastKnownDate.
                                // Only the first non-null row that yields a non-empty result
                                // matters.
                                var response = await App.Engine.DatabaseControl.GetNewItems(data.Tablename, data.LastKnownDate);
                                string[] result = [];
                                foreach (var item in response.Rows)
                                {
                                    if (item == null) continue;
                                    // Every string has newlines turned into spaces and carriage
                                    // returns, tabs and form feeds removed. Tab is the separator
                                    // of the joined reply, so an entry such as "a\tb" is sent as
                                    // "ab" and cannot split into two.
                                    result = response!.GetStrings().Select(o => o.Replace("\n", " ").Replace("\r", "").Replace("\t", "").Replace("\f", "").Trim()).ToArray();
                                    if (result != null && result.Length > 0) break;
                                }

                                // With no rows, or only null rows, the result stays empty and Data
                                // is an empty string.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_GetNewItems", Data = string.Join("\t", result ?? []) }), "Response_GetNewItems");
                                break;
                            }

                        case "GetUserSettings":
                            {
                                var data = JsonConvert.DeserializeObject<string>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "GetUserSettings not serialized as json");
                                Debug.Assert(data != null);
                                var response = await App.Engine.DatabaseControl.GetUserSettings(data);
                                // The settings object is serialized into a JSON string that then
                                // sits inside the response's Data.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_GetUserSettings", Data = JsonConvert.SerializeObject(response) }), "Response_GetUserSettings");
                                break;
                            }

                        case "SaveUserSetting":
                            {
                                var data = JsonConvert.DeserializeObject<UserSettings>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "UserSettings not serialized as json");
                                Debug.Assert(data != null);
                                var response = await App.Engine.DatabaseControl.SaveUserSetting(data);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_SaveUserSetting", Data = response }), "Response_SaveUserSetting");
                                break;
                            }

                        case "CompleteWelcomeScreenConnectionSetup":
                            {
                                var data = JsonConvert.DeserializeObject<Setting>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "Setting not serialized as json");
                                // This stores the payload with SaveSetting just as the SaveSetting
                                // branch does. Only the response ID differs.
                                var response = await App.Engine.DatabaseControl.SaveSetting(data);

                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_CompleteWelcomeScreenConnectionSetup", Data = response }), "Response_CompleteWelcomeScreenConnectionSetup");
                                break;
                            }
                        case "GetAttendsOrHandoutData":
                            {
                                var data = JsonConvert.DeserializeObject<ShooterDataReport>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "ShooterDataReport not serialized as json");
                                var result = await App.Engine.DatabaseControl.GetAttendsOrHandoutData(data);

                                // Each report row becomes its own JSON string, so Data is a list
                                // of JSON strings.
                                List<string> resultData = [];
                                foreach (ShooterAttendsData report in result)
                                {

                                    // Field names are renamed for the client, and null text fields
                                    // such as Reason, Messages and the membership fields are sent
                                    // as empty strings.
                                    resultData.Add(JsonConvert.SerializeObject(new
                                    {
                                        Gotdressed = report.GotDressed,
                                        Familyname = report.SD_FamilyName,
                                        Firstname = report.SD_FirstName,
                                        Infix = report.SD_Infix,
                                        Ind = report.SD_Ind,
                                        Isnotpaying = report.IsNotPaying,
                                        Name = report.SD_Name,
                                        QualifiedMembership = report.QualifiedMembership ?? "",
                                        QualifiedMembershipGroup = report.QualifiedMembershipGroup ?? "",
                                        Rfidattend = report.AL_RfidAttendanceNr,
                                        Sid = report.SD_SID,
                                        Typedata = report.TypeData,
                                        Reason = report.ReasonText ?? "",
                                        SafetyReminder = report.AL_SafetyReminder ?? "",
                                        Messages = report.Messages ?? ""
                                    }));
                                }
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_GetAttendsOrHandoutData", Data = resultData }), "Response_GetAttendsOrHandoutData");
                                break;
                            }


                        case "UpdateUserSettingsInExistingDatabase":
                            {  // will intentionally update data that already exists in the database
                                var data = JsonConvert.DeserializeObject<UserSettings>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "UserSettings not serialized as json");
                                Debug.Assert(data != null);
                                // The true flag is what distinguishes this from SaveUserSetting.
                                // Note the reply ID is Response_UpdateUserSettings, which does not
                                // follow the request name.
                                var response = await App.Engine.DatabaseControl.SaveUserSetting(data, true);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_UpdateUserSettings", Data = response }), "Response_UpdateUserSettings");
                                break;
                            }
                        case "CheckIfShooterIsRegistered":
                            {
                                var data = JsonConvert.DeserializeObject<string>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "CheckIfShooterIsRegistered data not serialized as json");
                                Debug.Assert(data != null);
                                var response = App.Engine.DatabaseControl.CheckIfShooterIsRegistered(data);
                                // This reply uses ClientServerRequestResponseLines, built without
                                // the communications password argument, and the lookup is
                                // synchronous.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponseLines { RequestID = "Response_CheckIfShooterIsRegistered", Data = response }), "Response_CheckIfShooterIsRegistered");
                                break;
                            }
                        case "CheckIfLockerIsAvailable":
                            {
                                var data = JsonConvert.DeserializeObject<string>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "CheckIfLockerIsAvailable data not serialized as json");
                                Debug.Assert(data != null);
                                // The locker check is synchronous, and its result goes back as
                                // Data unchanged.
                                var response = App.Engine.DatabaseControl.CheckIfLockerIsAvailable(data);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_CheckIfLockerIsAvailable", Data = response }), "Response_CheckIfLockerIsAvailable");
                                break;
                            }
                        case "CheckWalletByCard":
                            {
                                var data = JsonConvert.DeserializeObject<string>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "CheckWalletByCard data not serialized as json");
                                Debug.Assert(data != null);
                                var response = await App.Engine.DatabaseControl.GetWalletValueAsync(data);
                                // The wallet value is serialized to a JSON string inside Data,
                                // unlike the save branches, which return their result directly.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_CheckWalletByCard", Data = JsonConvert.SerializeObject(response) }), "Response_CheckWalletByCard");
                                break;
                            }
                        case "AddCaliber":
                            {
                                var data = JsonConvert.DeserializeObject<Caliber>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "Caliber not serialized as json");
                                Debug.Assert(data != null);
                                var response = await App.Engine.DatabaseControl.AddCaliberAsync(data);
                                // The caliber is published to the message queue even before the
                                // reply, without checking the save result. Adding ammunition below
                                // publishes nothing.
                                App.Engine.MessageQueue.AddCaliber(data);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_AddCaliber", Data = response }), "Response_AddCaliber");
                                break;
                            }
                        case "AddAmmunition":
                            {
                                var data = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                                ArgumentNullException.ThrowIfNull(data, "Ammunition not serialized as json");
                                Debug.Assert(data != null);
                                var response = await App.Engine.DatabaseControl.AddAmmunitionAsync(data);
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_AddAmmunition", Data = response }), "Response_AddAmmunition");
                                break;
                            }
                        case "DeletePreviousHitMessage":
                            {
                                // Clearing PlayerHitsShooter removes the last hit message held by
                                // the message queue. The reply is always true.
                                App.Engine.MessageQueue.PlayerHitsShooter = null;
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = true }), $"Response_{request.Request}");
                                break;
                            }
                        case "GetSurroundingsBackgroundImage":
                            {
                                // In the archive session the fixed name surround000.png is sent.
                                // Otherwise the archive folder prefix is cut from the background
                                // image path, so "<ArchiveFolder>/img/bg.png" is sent as
                                // "/img/bg.png".
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_GetSurroundingsBackgroundImage", Data = App.Engine.DataSession == ApplicationDataSession.Archive ? "surround000.png" : App.Engine.BackgroundImageFile.Replace(App.ArchiveFolder!, "") }), "Response_GetSurroundingsBackgroundImage");
                                break;
                            }

                        case "KeepActivityAlive":
                            {
                                // Tells the message queue that there is activity, then always
                                // answers true.
                                App.Engine.MessageQueue.KeepActivityAlive();
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = true }), $"Response_{request.Request}");
                                break;
                            }

                        // An unknown request name throws, so the client still gets an error
                        // response naming its request.
                        default: throw new ArgumentOutOfRangeException(nameof(request), $"Unknown function name received: {request.Request}");
                    }
                }
                else
                {
                    // Reached when the JSON decodes to null, for example the literal null. This
                    // only logs to the console and never replies.
                    Console.WriteLine(
                    $"Unknown command received from {clientIP}: " + json
                    );
                }
            }
            catch (Exception ex)
            {
                // The console message is written first, so the failure is logged even if building
                // or sending the error response fails too.
                Console.WriteLine($"Onbekende fout bij ontvangen van verzoek via socket van {clientIP} met als foutmelding: {ex.Message}");

                // The bytes are decoded again here because the request variable from the try is
                // out of scope, and decoding may have been the step that failed.
                var bytes = e.ReceivedBytes;
                string json = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                ClientServerRequest? request = null;
                try
                {
                    // Malformed JSON is ignored at this point, leaving request null so that the
                    // generic error response is used.
                    request = JsonConvert.DeserializeObject<ClientServerRequest>(json);
                }
                catch (JsonException)
                {
                }
                if (request is not null)
                {
                    // When the request name is known, the RequestID echoes it so the client can
                    // match the failure to its call, while the tag passed to Send stays
                    // Response_Error. Data holds the full exception text, source and client IP and
                    // port, and ErrorText holds the message and stack trace.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestErrorResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + request.Request, Data = $"ERROR - {ex.Message} - detailed: {ex}- source: {ex.Source} - ClientIP: {clientIP}/{clientPort}", ErrorText = $"{ex.Message} ::: {ex.StackTrace}" }), "Response_Error");
                }
                else
                {
                    // Without a readable request, both the RequestID and the tag are
                    // Response_Error, and Data leaves out the detailed exception text.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestErrorResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_Error", Data = $"ERROR - {ex.Message} - source: {ex.Source} - ClientIP: {clientIP}/{clientPort}", ErrorText = $"{ex.Message} ::: {ex.StackTrace}" }), "Response_Error");
                }
            }
        }
    }
}
