/*
 * Handles one request from a live-sync client. It reads ASCII text from the client's TCP stream
 * until a </PACKAGE> terminator, unwraps the JSON request between the tags and dispatches on its
 * Request name. Most cases save an incoming entity to the database, relay it once per entity key
 * through the message queue, and answer with a ClientServerRequestResponse whose RequestID is
 * "Response_" plus the request name. Other cases build a receipt, a spreadsheet or label PDF,
 * network diagnostics or a full data refresh. The shared finished collection is read and written
 * throughout: it drops repeated request names, suppresses repeated relays and records each
 * response id that the send helper wrote.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Dao;
using PrinoVex.Database.Models;
using PrinoVex.Config;
using PrinoVex.Models;
using Makaretu.Dns;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace PrinoVex.Communication {
	internal partial class LiveSyncServer {
		/// <summary>
		/// Runs once per accepted connection as async void, so nothing can be awaited or caught by
		/// the caller; every failure path is logged by the nested try blocks instead. info supplies
		/// the device name and ID used in logs, and the first character of DeviceMac, which decides
		/// the reply header. Every reply is written on the same stream the request was read from.
		/// </summary>
		private async void ProcessRequest(TcpClient client, RequestLiveSyncClientConnect info, TcpListener server) {
            try {
				NetworkStream stream = null;
				bool dirty = false;
				while(stream == null) {
					stream = client.GetStream();
				}

				var clientip = info.DeviceName;
				// The first character of the client's DeviceMac is captured once here and later
				// picks the byte header that send puts in front of every reply.
				var clientchar = info.DeviceMac[0];
				// The buffer is sized to the socket's receive buffer, so one Read returns at most
				// that many bytes; a longer package arrives over several passes of the loop below
				// and is joined into text.
				byte[] buffer = new byte[client.ReceiveBufferSize];
				string text = "";
				try {
					// Reading polls DataAvailable instead of blocking on Read, so the Connected
					// check below runs between polls and can end the wait when the client goes
					// away before the terminator arrives.
					while(!text.EndsWith("</PACKAGE>")) {
						if(stream != null && stream.DataAvailable) {
							int bytes = stream.Read(buffer, 0, buffer.Length);
							// ASCII decoding turns every byte above 127 into '?', so only 7-bit
							// payloads survive the trip intact.
							string sent = Encoding.ASCII.GetString(buffer, 0, bytes);
							// dirty becomes true whenever a chunk does not itself end with the
							// terminator, which covers both a package split across several reads
							// and extra text arriving ahead of the final terminator.
							if(!sent.EndsWith("</PACKAGE>")) dirty = true;
							text = text + sent;
						}
						// A dropped connection ends the method silently apart from the log line;
						// no reply is attempted and the socket is closed.
						if(client != null && !client.Connected) {
							GVLogger.Log("ProcessRequest", "Client no longer connected when reading " + info.DeviceName);
							client.Close();
							return;
						}
					}
				}
				catch(Exception r) {
					// Any read failure is logged with the request ID and the full exception text,
					// and then the connection is closed without a reply.
					string err = r.ToString() + r.Message + " >> " + r.StackTrace;
					GVLogger.Log("ProcessRequest", "Unable to ready request: " + info.ID + " StreamDataAvail " + stream.DataAvailable + " Message " + err);
					client.Close();
					return;
				}
				// Only the log uses this split: each non-blank piece between terminators is listed
				// on its own line, so a split or multi-package read can be inspected afterwards,
				// while the parsing below still uses the whole text.
				if(dirty) {
					string ids = "";
					var array = text.Split("</PACKAGE>");
					foreach(var test in array) {
						if(test != null && test.Trim() != "") ids = ids + "\r\n" + test;
					}
					GVLogger.Log("ProcessRequest", "Found a dirty tcp stream that we cleared: \r\n" + ids);
				}
				// Everything up to the last terminator is kept and every opening tag is removed;
				// for example "<PACKAGE>{"Request":"CanteenHash"}</PACKAGE>" becomes
				// {"Request":"CanteenHash"}.
				var message = text.Substring(0, text.LastIndexOf("</PACKAGE>"));
                message = message.Replace("<PACKAGE>", "");
                // Json.NET returns null for empty or literal null input, which is handled next;
                // malformed JSON throws and is logged by the outermost catch with only its
                // message.
                var request = JsonConvert.DeserializeObject<ClientServerRequest>(message);
                if(request == null) {
                    // The log shows the raw receive buffer as well as the unwrapped message, so
                    // the bytes of the last read can be compared with what was handed to the
                    // parser.
                    GVLogger.Log("ProcessRequest", "Unable to parse server request for " + info.DeviceName + " data " + Encoding.ASCII.GetString(buffer));
                    GVLogger.Log("ProcessRequest", "Request data: " + message);
                    return;
                }

				// A request whose name is already in finished is dropped with no reply and no log
				// line. Because finished also receives response ids and entity keys, any request
				// name that matches an earlier entry is skipped the same way.
				if(finished.Contains(request.Request)) return;
				// The version, platform and, on Android, the upper-cased device model of this host
				// are written onto the parsed request, replacing whatever the client sent in those
				// fields.
				request.Version = Versioning.GetVersion();
				request.Platform = DeviceInfo.Platform;
				if(DeviceInfo.Platform == DevicePlatform.Android) request.Device = DeviceInfo.Model.ToUpper();
				// TestNetwork2 records its own name before it is handled, so this one is answered
				// but every later TestNetwork2 on any connection stops at the check above.
				if(request.Request == "TestNetwork2") finished.Add(request.Request);
				// send serialises a reply to ASCII, adds the optional header and writes it to the
				// request's stream. It records id in finished only after a successful write, and
				// returns true on success or false after logging a failure.
				var send = async (string data, string id) => {
					try {
						var resdata = new List<byte>(Encoding.ASCII.GetBytes(data));
						// When the client's first DeviceMac character is anything other than a
						// line feed (10), three bytes go in front of the payload; because each
						// Insert goes to index 0, the final order is the character, 0, 0, then the
						// data. A client character 'A' and a payload "{..." therefore produce 65,
						// 0, 0, '{', and so on. The cast keeps only the low byte of the character.
						if(clientchar != 10) {
							resdata.Insert(0, 0);
							resdata.Insert(0, 0);
							resdata.Insert(0, (byte)clientchar);
						}
						data = Encoding.ASCII.GetString(resdata.ToArray());
						var sock = stream;
						// The reply goes out on the same NetworkStream the request came in on, so
						// the client reads its answer on its own connection.
						await sock.WriteAsync(resdata.ToArray(), 0, resdata.ToArray().Length);
						finished.Add(id);
						return true;
					}
					catch {
						GVLogger.Log("ProcessRequest", "Failed to send response over " + id + ", is the client connected: " + client.Connected);
					}
					return false;
				};
                try {
					// Each command is logged under two tags, a general incoming one and one per
					// request name, together with the current size of finished and the length of
					// the raw text.
					GVLogger.Log("ProcessRequest", new[] { "IncomingTCP", "IncomingTCP-" + request.Request }, "Received command " + request.Request + " from client " + info.DeviceName + " target searched: " + info.SearchTarget + " queue current: " + finished.Count + " length: " + text.Length);
					switch(request.Request) {
						// AppInformation answers with this host's app version, OS details and
						// hardware details. If reading any DeviceInfo value throws, the error is
						// logged, the fields set so far are kept and the reply is still sent.
						case "AppInformation":
							{
								var resMd = new AppInformation();
								try {
									resMd.AppVersion = AppInfo.VersionString;
									resMd.OperatingSystemInformation = DeviceInfo.Version.ToString() + ", " + DeviceInfo.Platform + ", " + DeviceInfo.Manufacturer + "; " + DeviceInfo.Model;
									resMd.HardwareInformation = DeviceInfo.Idiom + ", " + DeviceInfo.Manufacturer + ", " + DeviceInfo.Name;
								} catch(Exception q) {
									GVLogger.LogError("AppInformation", q, $"to client {info.DeviceName}", true);
								}
								var data = JsonConvert.SerializeObject(resMd);
								var res = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = data
								};
								var resstr = JsonConvert.SerializeObject(res);
								send(resstr, "Response_" + request.Request);
								GVLogger.Log("ProcessRequest", new[] { "IncomingTCP", "IncomingTCP-" + request.Request }, "Sent command " + request.Request + " to " + info.ID);
							}
							break;
						// Each Update case below follows the same shape: deserialize Data into the
						// model, log and send no reply if that gives null, save it, relay it once,
						// then echo Data back under "Response_" plus the name.
						case "UpdateShooterData":
							{
								var db = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update shooter data request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								// The save runs before the duplicate check, so a repeated update
								// is still written to the database even when its relay is
								// suppressed.
								var res = await App.Engine.Database.SaveShooterData(db);
								// The relay key joins the entity ID with the request name; a
								// ShooterDataID g sent as UpdateShooterData becomes g +
								// "UpdateShooterData". Because finished is shared across
								// connections, each entity is pushed to the message queue only
								// once, however many clients send it.
								if(!finished.Contains(db.ShooterDataID + request.Request)) {
									finished.Add(db.ShooterDataID + request.Request);
									App.Engine.MessageQueue.ShooterDataUpdated(db);
								}
								send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								}), "Response_" + request.Request);
							}
							break;
						case "UpdateAttendance":
							{
								// Attendance keys use AttendanceID converted to text; otherwise
								// the save, relay and echo follow the same pattern as shooter
								// data.
								var db = JsonConvert.DeserializeObject<Attendance>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update attendance request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveAttendance(db);
								if(!finished.Contains(db.AttendanceID.ToString() + request.Request)) {
									finished.Add(db.AttendanceID.ToString() + request.Request);
									App.Engine.MessageQueue.AttendanceUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateWeaponCategory":
							{
								var db = JsonConvert.DeserializeObject<WeaponCategory>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update weapon category request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								// The second argument true is passed to every save of this kind of
								// lookup data, such as weapon categories, calibers, targets and
								// settings; its meaning lies in the database layer.
								var res = await App.Engine.Database.SaveWeaponCategory(db, true);
								if(!finished.Contains(db.ID + request.Request)) {
									finished.Add(db.ID + request.Request);
									App.Engine.MessageQueue.WeaponCategoryUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateCaliber":
							{
								var db = JsonConvert.DeserializeObject<Caliber>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update caliber request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveCaliber(db, true);
								if(!finished.Contains(db.ID + request.Request)) {
									finished.Add(db.ID + request.Request);
									App.Engine.MessageQueue.CaliberUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateWeapon": {
								// Unlike most cases, UpdateWeapon relays res.Weapon from the save
								// result rather than the incoming object, and the reply carries
								// the serialized save result instead of an echo of Data.
								var db = JsonConvert.DeserializeObject<Weapon>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update weapon request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveWeapon(db);
								if(!finished.Contains(db.ID + request.Request)) {
									finished.Add(db.ID + request.Request);
									App.Engine.MessageQueue.WeaponUpdated(res.Weapon);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = JsonConvert.SerializeObject(res)
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateAmmunitionCategory":
							{
								var db = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update AmmunitionCategories request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveAmmunitionCategories(db, true);
								if(!finished.Contains(db.ID + request.Request)) {
									finished.Add(db.ID + request.Request);
									App.Engine.MessageQueue.AmmunitionCategoryUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateAmmunition": {
								var db = JsonConvert.DeserializeObject<Ammunition>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update Ammunition request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								// The ammunition relay also uses the save result res, while the
								// reply still echoes the incoming Data.
								var res = await App.Engine.Database.SaveAmmunition(db);
								if(!finished.Contains(db.ID + request.Request)) {
									finished.Add(db.ID + request.Request);
									App.Engine.MessageQueue.AmmunitionUpdated(res);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateTarget":
							{
								var db = JsonConvert.DeserializeObject<Target>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update Target request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveTarget(db, true);
								if(!finished.Contains(db.ID + request.Request)) {
									finished.Add(db.ID + request.Request);
									App.Engine.MessageQueue.TargetUpdated(db);
								}

								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateWalletHistory":
							{
								// Wallet history arrives as a list. Each entry is saved and
								// relayed on its own under WalletInstance plus the name, so
								// entries sharing one wallet instance relay only the first.
								var db = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update wallet transaction history request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								foreach(var s in db) {
									var res = await App.Engine.Database.SaveShooterWallet(s, true);
									if(!finished.Contains(s.WalletInstance + request.Request)) {
										finished.Add(s.WalletInstance + request.Request);
										App.Engine.MessageQueue.WalletUpdated(s);
									}
								}
								// An empty list is still saved through (nothing to save) but gets
								// no reply at all. Otherwise the reply data is only the WalletID
								// of the first entry as text, not an echo.
								if(db.FirstOrDefault() != null) {
									var send2 = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
										RequestID = "Response_" + request.Request,
										Data = db.FirstOrDefault().WalletID.ToString()
									};
									send(JsonConvert.SerializeObject(send2), "Response_" + request.Request);
								}
							}
							break;
						case "UpdateSalesHistory":
							{
								var db = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update sales history request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveSales(db, true);
								if(!finished.Contains(db.SalesID + request.Request)) {
									finished.Add(db.SalesID + request.Request);
									App.Engine.MessageQueue.SalesUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateAttendanceHistory":
							{
								// Attendance history has the same model flow as UpdateAttendance
								// and relays through AttendanceUpdated as well.
								var db = JsonConvert.DeserializeObject<AttendanceHistory>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update attendance history request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveAttendanceHistory(db, true);
								// The relay key adds the status type ID to the attendance ID, so
								// one attendance relays once for each status it passes through;
								// for example IDs 7 and 2 give "72UpdateAttendanceHistory".
								if(!finished.Contains(db.AttendanceID + db.AttendanceStatusTypeID.ToString() + request.Request)) {
									finished.Add(db.AttendanceID + db.AttendanceStatusTypeID.ToString() + request.Request);
									App.Engine.MessageQueue.AttendanceUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateCaliberType":
							{
								var db = JsonConvert.DeserializeObject<CaliberTypes>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update caliber type request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveCaliberType(db, true);
								// Caliber types, weapon types, attendance status types, member
								// categories and user roles are keyed by their ...Instance
								// property rather than an ID.
								if(!finished.Contains(db.CaliberTypeInstance + request.Request)) {
									finished.Add(db.CaliberTypeInstance + request.Request);
									App.Engine.MessageQueue.CaliberTypeUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateWeaponType": {
								var db = JsonConvert.DeserializeObject<WeaponTypes>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update weapon type request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveWeaponType(db, true);
								if(!finished.Contains(db.WeaponTypeInstance + request.Request)) {
									finished.Add(db.WeaponTypeInstance + request.Request);
									App.Engine.MessageQueue.WeaponTypeUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateAttendanceStatusType":
							{
								var db = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update attendance status type request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveAttendanceStatusType(db, true);
								if(!finished.Contains(db.AttendanceStatusTypeInstance + request.Request)) {
									finished.Add(db.AttendanceStatusTypeInstance + request.Request);
									App.Engine.MessageQueue.AttendanceStatusTypeUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateMemberCategories":
							{
								var db = JsonConvert.DeserializeObject<MemberCategories>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update member category request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveMemberCategory(db, true);
								if(!finished.Contains(db.MemberCategoryInstance + request.Request)) {
									finished.Add(db.MemberCategoryInstance + request.Request);
									App.Engine.MessageQueue.MemberCategoryUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateUserRoles":
							{
								var db = JsonConvert.DeserializeObject<UserRoles>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update UserRoles request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveUserRole(db, true);
								if(!finished.Contains(db.UserRoleInstance + request.Request)) {
									finished.Add(db.UserRoleInstance + request.Request);
									App.Engine.MessageQueue.UserRolesUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateCanteenItem":
							{
								// A canteen item is saved and relayed like the others, but the
								// reply reports the whole canteen list instead of echoing the
								// item.
								var db = JsonConvert.DeserializeObject<CanteenItems>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update canteen item request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveCanteenItems(db);
								if(!finished.Contains(db.CanteenInstance + request.Request)) {
									finished.Add(db.CanteenInstance + request.Request);
									App.Engine.MessageQueue.CanteenItemsUpdated(db);
								}
								// The reply is the Active flag of every non-deleted item in
								// App.CanteenList, in list order; three live items with only the
								// middle one inactive give [true,false,true]. The client can only
								// match flags to items by position.
								var ser = new List<bool>();
								foreach(var l in App.CanteenList.Where(this2 => !this2.Deleted)) {
									ser.Add(l.Active);
								}
								var tsc = JsonConvert.SerializeObject(ser);
								send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = tsc
								}), "Response_" + request.Request);
							}
							break;
						case "UpdateWallet":
							{
								var db = JsonConvert.DeserializeObject<Wallet>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update wallet request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveWallet(db);
								if(!finished.Contains(db.WalletInstance + request.Request)) {
									finished.Add(db.WalletInstance + request.Request);
									App.Engine.MessageQueue.WalletUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateIntroducee":
							{
								var db = JsonConvert.DeserializeObject<IntroduceeRegister>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update introducee request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveIntroduceeRegister(db);
								if(!finished.Contains(db.IntroduceeInstance + request.Request)) {
									finished.Add(db.IntroduceeInstance + request.Request);
									App.Engine.MessageQueue.IntroduceeUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateWeaponHandout":
							{
								// The payload is a SaveWeaponHandoutHistoryResponse wrapper; only
								// its Handout is saved, keyed and relayed, and the reply carries
								// the serialized save result.
								var db = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update weaponhandout request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveWeaponHandoutHistory(db.Handout);
								if(!finished.Contains(db.Handout.WeaponHandoutInstance + request.Request)) {
									finished.Add(db.Handout.WeaponHandoutInstance + request.Request);
									App.Engine.MessageQueue.HandoutUpdated(db.Handout);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = JsonConvert.SerializeObject(res)
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateSytarexType":
							{
								// The Sytarex type, result and card cases pass a "from client"
								// label with the device name on to the message queue along with
								// the model.
								var db = JsonConvert.DeserializeObject<SytarexTypes>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update sytarex type request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveSYTAREXTypes(db);
								if(!finished.Contains(db.SYTAREXTypeInstance + request.Request)) {
									finished.Add(db.SYTAREXTypeInstance + request.Request);
									App.Engine.MessageQueue.SytarexTypeUpdated(db, $"from client {info.DeviceName}");
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateSytarexResult":
							{
								var db = JsonConvert.DeserializeObject<SytarexResults>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update sytarex result request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveSYTAREXResult(db);
								if(!finished.Contains(db.SytarexResultInstance + request.Request)) {
									finished.Add(db.SytarexResultInstance + request.Request);
									App.Engine.MessageQueue.SytarexResultUpdated(db, $"from client {info.DeviceName}");
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateSytarexCard":
							{
								var db = JsonConvert.DeserializeObject<SytarexCards>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update sytarex card request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveSYTAREXCards(db);
								if(!finished.Contains(db.SYTAREXCardInstance + request.Request)) {
									finished.Add(db.SYTAREXCardInstance + request.Request);
									App.Engine.MessageQueue.SytarexCardUpdated(db, $"from client {info.DeviceName}");
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateUserTagType":
							{
								var db = JsonConvert.DeserializeObject<UserTagTypes>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update user tag type request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveUserTagType(db, true);
								if(!finished.Contains(db.UserTagTypeInstance + request.Request)) {
									finished.Add(db.UserTagTypeInstance + request.Request);
									App.Engine.MessageQueue.UserTagTypeUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateUserTag":
							{
								var db = JsonConvert.DeserializeObject<UserTags>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update user tag request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								// With no AccessPin the assignment is first put through the prompt
								// path; with a pin it goes through the resolve path using that
								// pin. Both return a challenge whose Response or VerificationTag
								// decides what happens next.
								var challenge = string.IsNullOrWhiteSpace(request.AccessPin)
									? await PromptRemoteUserTagAssignmentAsync(db, $"from client {info.DeviceName}")
									: await ResolveRemoteUserTagAssignmentAsync(db, request.AccessPin, $"from client {info.DeviceName}");
								// A non-null challenge Response means the assignment is not
								// complete yet. The client gets its own data back, the challenge
								// in AdditionalData and RequestValidation set to false.
								if(challenge.Response != null) {
									var challengeData = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
										RequestID = "Response_" + request.Request,
										Data = request.Data,
										AdditionalData = JsonConvert.SerializeObject(challenge.Response),
										RequestValidation = false
									});
									send(challengeData, "Response_" + request.Request);
									// Returning here skips the save and the relay, so a tag is
									// only stored once a later request passes the challenge.
									return;
								}
								var res = await App.Engine.Database.SaveUserTag(db);
								if(!finished.Contains(db.UserTagInstance + request.Request)) {
									finished.Add(db.UserTagInstance + request.Request);
									// The relay and the completion notice both carry the
									// challenge's VerificationTag, tying them to the challenge
									// that allowed the assignment.
									App.Engine.MessageQueue.UserTagUpdated(db, $"from client {info.DeviceName}", challenge.VerificationTag);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
								// The completion notice is raised after the reply has been handed
								// to send and is not skipped by the duplicate guard, so it fires
								// on every accepted assignment.
								App.Engine.MessageQueue.NotifyUserTagAssignmentCompleted(challenge.VerificationTag, db, $"from client {info.DeviceName}");
							}
							break;
						case "UpdateSetting":
							{
								var db = JsonConvert.DeserializeObject<Setting>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update setting request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}
								var res = await App.Engine.Database.SaveSetting(db, true);
								if(!finished.Contains(db.SettingInstance + request.Request)) {
									finished.Add(db.SettingInstance + request.Request);
									App.Engine.MessageQueue.SettingUpdated(db);
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "UpdateUserSetting":
							{
								var db = JsonConvert.DeserializeObject<UserSettings>(request.Data);
								if(db == null) {
									GVLogger.Log("ProcessRequest", "received update user setting request for " + info.DeviceName + " but data was not in expected format, input:\r\n" + request.Data);
									break;
								}

								// The save result is not kept here; only the relay and the
								// in-memory list update depend on the incoming object.
								await App.Engine.Database.SaveUserSetting(db);
								// User settings are keyed by instance and setting joined with an
								// underscore, for example instance 5 and setting "Theme" give
								// "5_ThemeUpdateUserSetting", so several settings of one instance
								// relay separately.
								if(!finished.Contains($"{db.UserSettingInstance}_{db.Setting}{request.Request}")) {
									finished.Add($"{db.UserSettingInstance}_{db.Setting}{request.Request}");
									App.Engine.MessageQueue.UserSettingUpdated(db);
								}
								// App.UserSettings is kept in step with the database: an existing
								// entry with the same instance and setting pair is replaced in
								// place, otherwise the setting is appended.
								var usind = App.UserSettings.FindIndex(u => u.UserSettingInstance == db.UserSettingInstance && u.Setting == db.Setting);
								if(usind == -1) {
									App.UserSettings.Add(db);
								} else {
									App.UserSettings[usind] = db;
								}
								var data = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = request.Data
								});
								send(data, "Response_" + request.Request);
							}
							break;
						case "GenerateReceipt":
							{
								// Data holds a single number, the wallet receipt to look up, given
								// as JSON such as 1234.
								var db = JsonConvert.DeserializeObject<long>(request.Data);
								// baseGreetings stays null except while the shared greeting text
								// is temporarily changed, so the catch block knows whether it
								// still has to restore it.
								string baseGreetings = null;
								try {
									var rec = await App.Engine.Database.GetWalletReceipt(db);
									var regno = Configuration.GetRegistrationNumber();
									var clubname = Configuration.GetClubName();
									var ipAddress = "";
									var adapters = NetworkInterface.GetAllNetworkInterfaces();
									int port;

									// The host address given to the barcode URL and to the barcode
									// reader comes from the first adapter that is up, is not
									// loopback or tunnel, and yields a matching IPv4 address.
									foreach(var adapter in adapters) {
										if(adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback || adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel || adapter.OperationalStatus != OperationalStatus.Up) continue;
										var properties = adapter.GetIPProperties();
										bool tenOne = false;

										// An adapter counts as being on the 10.1. network if any
										// of its IPv4 addresses starts with "10.1."; one such
										// address is enough and the scan stops.
										foreach(var t in properties.UnicastAddresses) {
											if(t.Address.AddressFamily != AddressFamily.InterNetwork) continue;
											if(t.Address.ToString().StartsWith("10.1.")) {
												tenOne = true;
												break;
											}
										}

										// On a 10.1. adapter the first IPv4 address that the
										// engine lists in FoundIP1010 and that does not start with
										// 127 is chosen.
										if(tenOne) {
											foreach(var ip in properties.UnicastAddresses) {
												if(ip.Address.AddressFamily != AddressFamily.InterNetwork) continue;
												if(!App.Engine.FoundIP1010.Contains(ip.Address.ToString())) continue;
												if(ip.Address.ToString().StartsWith("127")) continue;
												ipAddress = ip.Address.ToString();
												break;
											}
										} else {
											// On any other adapter the same rules apply and 10.1.
											// addresses are skipped as well.
											foreach(var ip in properties.UnicastAddresses) {
												if(ip.Address.AddressFamily != AddressFamily.InterNetwork) continue;
												if(!App.Engine.FoundIP1010.Contains(ip.Address.ToString())) continue;
												if(ip.Address.ToString().StartsWith("127")) continue;
												if(ip.Address.ToString().StartsWith("10.1.")) continue;
												ipAddress = ip.Address.ToString();
												break;
											}
										}
										// The adapter loop stops at the first adapter that
										// produced an address, so adapter order decides between
										// several candidates.
										if(!string.IsNullOrWhiteSpace(ipAddress)) break;
									}
									// If no adapter qualifies, the loopback address is used, and
									// the QR link and the barcode reader connection both point at
									// this machine.
									if(string.IsNullOrWhiteSpace(ipAddress)) ipAddress = "127.0.0.1";
									int.TryParse(Configuration.GetInstance("ManagementApp", "UsageServerServicePort", "8910").ToString(), out port);
									var hostAddress = ipAddress + ":" + port;

									// The link encodes the receipt's tag and shooter numbers as
									// path segments, so tag 123 and shooter 45 end in
									// /GenerateFineMatchBarcode/123/45.
									var baconUrl = "http://" + hostAddress + "/GenerateFineMatchBarcode/" + rec.TagNumber + "/" + rec.ShooterNumber;
									// The link is URL-encoded and passed to a QR generation
									// service with a GET request; the response body is used as the
									// QR code text, or an empty string when no response object
									// comes back.
									var response = await Engine.Common.WebClient.HttpClientRequestServer("GET", "http://qrservice.example/QRGenerator.aspx?url=" + WebUtility.UrlEncode(baconUrl));
									var qrcode = response == null ? "" : await response.Content.ReadAsStringAsync();

									// The receipt's Address field is overwritten with the club
									// name, registration number and QR code text, each on its own
									// line, so the printed receipt carries them instead of a
									// stored address.
									rec.Address = clubname + ".\r\nRegistreringsnummer: " + regno + ".\r\nQR-kode\r\n" + qrcode + ".\r\nI BRIVEVIO NV-Borsen Appen kan man se kvitterings 'kortet'.";

									// App.PrintDocumentSetting is shared, so its greeting is
									// changed only for this one PDF and put back right after
									// generation.
									var ds = App.PrintDocumentSetting;
									baseGreetings = ds.GreetingsMessage;
									ds.GreetingsMessage = baseGreetings + ".\r\nQR-kode: " + qrcode + ".\r\nI BRIVEVIO NV-Borsen Appen kan man se kvitterings 'kortet'.";

									var printout = await App.Engine.Database.sharedPDFMethods.GenerateFineReceipt(rec, ds);
									// Restoring and then clearing baseGreetings marks the shared
									// setting as clean; an exception after this point does not
									// write the greeting again.
									ds.GreetingsMessage = baseGreetings;
									baseGreetings = null;

									// On success the PDF bytes go back to the client and the
									// receipt is also pushed to the message queue, labelled with
									// the requesting device.
									if(printout.Success) {
										var pdfres = new PdfResult() { FileInBytes = printout.FileInBytes };
										var pdfjson = JsonConvert.SerializeObject(pdfres);
										send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
											RequestID = "Response_" + request.Request,
											Data = pdfjson
										}), "Response_" + request.Request);

										App.Engine.MessageQueue.CashCollectGenerateReceipt(pdfres, $"from client {info.DeviceName}");

										// The barcode reader port comes from configuration,
										// default 7341, and is reached on the same address chosen
										// for the QR link.
										int.TryParse(Configuration.GetInstance("ManagementApp", "BarcodeReaderSocketPort", "7341").ToString(), out int barcodePort);
										try {
											var client2 = new TcpClient(ipAddress, barcodePort);
											var stream2 = client2.GetStream();
											// The reader gets the tag and shooter numbers in
											// bracketed fields, tag 123 and shooter 45 giving
											// "<F123><C45>". A connect or write failure is only
											// logged, because the client already has its receipt.
											await stream2.WriteAsync(Encoding.ASCII.GetBytes("<F" + rec.TagNumber + "><C" + rec.ShooterNumber + ">"));
										} catch(Exception ex) {
											GVLogger.LogError("ProcessRequest", ex, $"Failed trying to reach barcode reader on {ipAddress}:{barcodePort}", true);
										}
									} else {
										// When generation reports failure, its own message is
										// shown to cash-collect users if there is one, otherwise a
										// fixed Danish retry text.
										var retryMessage = string.IsNullOrWhiteSpace(printout.Message)
											? "Kvitteringen kunne ikke genereras på hovedserveren. Prøv igen."
											: printout.Message;
										var messageSent = App.Engine.MessageQueue.SendMessage(
											CashCollectPrintMessageName,
											JsonConvert.SerializeObject(new CashCollectNoticeMessage {
												Message = retryMessage
											}),
											$"from client {info.DeviceName}",
											false
										);
										// The log line records whether SendMessage returned true,
										// printed as yes or no.
										GVLogger.Log(
											"ProcessRequest",
											"Cash collect retry notice blocked by Run Area guard for ReceiptRetryRequested from client " + info.DeviceName + ": " +
											(messageSent ? "yes" : "no"),
											false,
											GVLogger.ErrorLevel.info
										);
										// The client still gets a reply, an empty PdfResult with
										// RequestValidation false, so it does not wait for a
										// document that will not come.
										send(
											JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
												RequestID = "Response_" + request.Request,
												Data = JsonConvert.SerializeObject(new PdfResult()),
												RequestValidation = false
											}),
											"Response_" + request.Request
										);
									}
								} catch(Exception ex) {
									// If the exception came while the greeting was changed, the
									// original text is put back before anything else, so later
									// receipts do not inherit this receipt's QR text.
									if(baseGreetings != null) App.PrintDocumentSetting.GreetingsMessage = baseGreetings;
									GVLogger.LogError("ProcessRequest", ex, $"Failed generating PDF for request from client {info.DeviceName}");
									var errorSent = App.Engine.MessageQueue.SendMessage(
										CashCollectPrintMessageName,
										JsonConvert.SerializeObject(new CashCollectNoticeMessage {
											Message = "Kvitteringen kunne ikke genereras akkurat nu. Prøv igen."
										}),
										$"from client {info.DeviceName}",
										false
									);
									GVLogger.Log(
										"ProcessRequest",
										"Cash collect error notice blocked by Run Area guard for GenerateReceipt from client " + info.DeviceName + ": " +
										(errorSent ? "yes" : "no"),
										false,
										GVLogger.ErrorLevel.info
									);
									// Any failure in receipt handling ends with the same empty,
									// unvalidated PdfResult reply that a failed generation sends.
									send(
										JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
											RequestID = "Response_" + request.Request,
											Data = JsonConvert.SerializeObject(new PdfResult()),
											RequestValidation = false
										}),
										"Response_" + request.Request
									);
								}
							}
							break;
						case "GenerateExcel":
							{
								try {
									// The spreadsheet is returned inside a PdfResult, so the
									// client unpacks FileInBytes the same way as for PDFs.
									var res = await App.Engine.Database.sharedPDFMethods.GenerateExcel();
									var ser = new PdfResult { FileInBytes = res.FileInBytes };
									var data = JsonConvert.SerializeObject(ser);
									send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
										RequestID = "Response_" + request.Request,
										Data = data
									}), "Response_" + request.Request);
								} catch(Exception ex) {
									// Failures are logged and answered with an empty PdfResult and
									// RequestValidation false, so every GenerateExcel request gets
									// exactly one reply.
									GVLogger.LogError("ProcessRequest", ex, $"Failed handling GenerateExcel for client {info.DeviceName}", true);
									send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
										RequestID = "Response_" + request.Request,
										Data = JsonConvert.SerializeObject(new PdfResult()),
										RequestValidation = false
									}), "Response_" + request.Request);
								}
							}
							break;
						case "GenerateCanteenStockTakingValueLabels":
							{
								try {
									// Label data is gathered first and then rendered; a failure in
									// either step leads to the same empty, unvalidated reply.
									var labels = await App.Engine.Database.sharedPDFMethods.GetCanteenStockTakingValueLabelSkuDataAsync();
									var res = await App.Engine.Database.sharedPDFMethods.GenerateCanteenStockTakingValueLabelsPdf(labels);
									var ser = new PdfResult { FileInBytes = res.FileInBytes };
									var data = JsonConvert.SerializeObject(ser);
									send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
										RequestID = "Response_" + request.Request,
										Data = data
									}), "Response_" + request.Request);
								} catch(Exception ex) {
									GVLogger.LogError("ProcessRequest", ex, $"Failed handling GenerateCanteenStockTakingValueLabels for client {info.DeviceName}", true);
									send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
										RequestID = "Response_" + request.Request,
										Data = JsonConvert.SerializeObject(new PdfResult()),
										RequestValidation = false
									}), "Response_" + request.Request);
								}
							}
							break;
						// A forced print stop sends no reply to the client. The null-conditional
						// chain makes a missing engine, database or PDF helper a logged
						// notification rather than an exception.
						case "RequestPrintForceStop":
							try {
								if(App.Engine?.Database?.sharedPDFMethods != null) {
									App.Engine.Database.sharedPDFMethods.RequestManualPrintStop(App.PrintDocumentSetting);
								} else {
									GVLogger.Log("ProcessRequest", "RequestPrintForceStop ignored — sharedPDFMethods unavailable", false, GVLogger.ErrorLevel.notification);
								}
							} catch(Exception ex) {
								GVLogger.LogError("ProcessRequest", ex, "Failed handling RequestPrintForceStop for client " + info.DeviceName, false);
							}
							break;
						case "TestNetwork": {
								GVLogger.Log("ProcessRequest", new[] { "IncomingTCP", "IncomingTCP-Test", "End2End" }, "Received end2end testing to " + info.DeviceName);
								// The UseUDPMulticast setting decides whether endpoints come from
								// multicast statistics or from the TCP client socket service's
								// server list.
								var multicast = Convert.ToBoolean(Configuration.GetInstance("ManagementApp", "UseUDPMulticast", false));
								var list = new List<EndpointAddressInfo>();
								if(multicast) {
									foreach(var eep in App.Engine.udpConnectedMessageService.GetMulticastStats) {
										list.Add(new EndpointAddressInfo() {
											Endpoint = eep.Endpoint,
											AddressData = eep.AddressData
										});
									}
								} else {
									// In TCP mode each server endpoint is described by the
									// protocol version, the handshake's IDENT value and the two
									// parts of the background table MD5 tuple, or "Error creating"
									// when that tuple is null.
									foreach(var cs in App.Engine.tcpClientSocketService.ServerIP) {
										// The MD5 tuple is fetched again for every endpoint, so
										// each entry reflects the table at the moment it was
										// built.
										var table = App.Engine.tcpMessageService.GetBackgroundTableMD5();
										list.Add(new EndpointAddressInfo() {
											Endpoint = cs,
											AddressData = "Protocol " + App.Engine.tcpClientSocketService.AppProtocolVersion + "," + App.Engine.tcpClientSocketService.Handshake.Context.Getvar("IDENT") + ",BackgroundTable(" + (table == null ? "Error creating" : table.Item1) + ") " + (table == null ? "Error creating" : table.Item2)
										});
									}
								}

								var tsc = JsonConvert.SerializeObject(list);
								send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = tsc
								}), "Response_" + request.Request);
							}
							break;
						case "TestNetwork2": {
								GVLogger.Log("ProcessRequest", new[] { "IncomingTCP", "IncomingTCP-Test2", "End2End" }, "Received end2end2 testing to " + info.DeviceName);
								// The reply is the host's current date as a long date string in
								// the current culture; only the first TestNetwork2 ever gets it.
								var data = DateTime.Now.ToLongDateString();
								var res = new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + request.Request,
									Data = data
								};
								var resstr = JsonConvert.SerializeObject(res);
								send(resstr, "Response_" + request.Request);
							}
							break;
						case "CanteenHash":
							// The canteen hash comes from the engine with false as its argument,
							// letting a client compare it with its own copy to decide whether to
							// refresh.
							send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
								RequestID = "Response_" + request.Request,
								Data = App.Engine.constructAppServerCanteenItemsHash(false)
							}), "Response_" + request.Request);
							break;
						case "RequestServerTime":
							// Server time is the local DateTime.Now serialized as JSON, so the
							// client receives local time in Json.NET's default date format.
							send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
								RequestID = "Response_" + request.Request,
								Data = JsonConvert.SerializeObject(DateTime.Now)
							}), "Response_" + request.Request);
							break;
						case "UpdateAll": //everything async to spare server
							{
								GVLogger.Log("UpdateAll", "Client " + info.DeviceName + " Requested full refresh of data.");
								// The request is captured before the background tasks start, and
								// the final reply is built from this copy.
								var refreshRequest = request;
								// Task.Factory.StartNew with an async lambda returns a task that
								// completes when the lambda reaches its first await, so each await
								// here waits only for that first step. Later groups start while
								// earlier ones are still sending.
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.WeaponCategories) {
										// Each item is pushed through the engine's own broadcast
										// under the matching message name, not through send, so it
										// travels as an ordinary update message; the 100 ms delay
										// spaces the messages out.
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateWeaponCategory, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.CaliberTypes) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateCaliberType, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.MemberCategories) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateMemberCategories, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.UserRolesList) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateUserRoles, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.UserSettings) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateUserSetting, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									var ser = new List<bool>();
									foreach(var l in App.CanteenList.Where(this2 => !this2.Deleted)) {
										ser.Add(l.Active);
									}
									var res2 = App.Engine.sendMessage(ClientServerMessageNames.UpdateCanteenItem, JsonConvert.SerializeObject(ser), App.Engine.ToString(), false, true);
								});
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.LookupSettings) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateSetting, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.SYTAREXReadies) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateSytarexType, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.SYTAREXCards) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateSytarexCard, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.SYTAREXResults) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateSytarexResult, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.UserTagTypes) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateUserTagType, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.UserTags) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateUserTag, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.Weapons) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateWeapon, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									var found = new List<Guid>();
									// found is seeded with one Guid built from zero parts, so any
									// shooter data with that ID is skipped along with every
									// repeated ID.
									found.Add(new Guid(0, 0, 0, new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }));
									// Only the most recent 100 shooter data entries are sent: a
									// count of 250 gives start 150 and indices 150 to 249, while a
									// count of 40 gives start 0.
									var start = ((App.ShooterDataModels.Count - 100) < 0 ? 0 : (App.ShooterDataModels.Count - 100));
									for(int i = start; i < App.ShooterDataModels.Count; i++) {
										var b = App.ShooterDataModels.ElementAt(i);
										if(found.Contains(b.ShooterDataID)) continue;
										found.Add(b.ShooterDataID);
										// Each shooter data message is sent inside its own awaited
										// task with no delay between them, unlike the other loops.
										await Task.Factory.StartNew(() => {
											var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateShooterData, JsonConvert.SerializeObject(b), App.Engine.ToString(), false, true);
										});
									}
									GVLogger.Log("UpdateAll", "Client " + info.DeviceName + " requested AttendanceData");
									foreach(var ws in App.Attendances) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateAttendance, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.Caliber) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateCaliber, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.AmmunitionCategories) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateAmmunitionCategory, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.Ammunitions) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateAmmunition, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.IntroduceeRegisters) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateIntroducee, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.Wallets) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateWallet, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.Targets) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateTarget, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									foreach(var ws in App.AttendanceStatusTypes) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateAttendanceStatusType, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									foreach(var ws in App.WeaponTypes) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateWeaponType, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									GVLogger.Log("UpdateAll", "Client " + info.DeviceName + " requested AttendanceDataHistory");
									foreach(var ws in App.AttendancesHistory) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateAttendanceHistory, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									GVLogger.Log("UpdateAll", "Client " + info.DeviceName + " requested WeaponHandOuts " + App.WeaponHandOuts.Count);
									foreach(var ws in App.WeaponHandOuts) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateWeaponHandout, JsonConvert.SerializeObject(new SaveWeaponHandoutHistoryResponse { Handout = ws }), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								await Task.Factory.StartNew(async () => {
									GVLogger.Log("UpdateAll", "Client " + info.DeviceName + " Requested WalletTransactionHistories(" + App.WalletTransactionHistories.Count + ")");
									// Wallet transactions are grouped by WalletInstance and each
									// group is sent as one list, leaving out deleted entries and
									// putting the newest first; this is the list form that the
									// UpdateWalletHistory case reads.
									foreach(var walls in App.WalletTransactionHistories.GroupBy(this2 => this2.WalletInstance)) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateWalletHistory, JsonConvert.SerializeObject(
											walls.Where(this2 => !this2.Deleted).OrderByDescending(this2 => this2.TransactionDate).ToList()), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
									GVLogger.Log("UpdateAll", "Client " + info.DeviceName + " Requested SalesDataHistories(" + App.SalesDataHistories.Count + ")");
									foreach(var ws in App.SalesDataHistories) {
										var res = App.Engine.sendMessage(ClientServerMessageNames.UpdateSalesHistory, JsonConvert.SerializeObject(ws), App.Engine.ToString(), false, true);
										await Task.Delay(100);
									}
								});
								// MarkMeAsSecondaryServer turns the last line of the summary into
								// 0 for a secondary server and 1 otherwise.
								bool isSecondary = Convert.ToBoolean(Configuration.GetInstance("ManagementApp", "MarkMeAsSecondaryServer", false));
								// The reply is a list of status lines, each showing the result of
								// one awaited database check after "1/", followed by the
								// secondary-server flag.
								var testOutput = JsonConvert.SerializeObject(new List<string> { "NETWORK model found(1/" + await App.Engine.Database.IsNetworkModel() + ")",
							"UDP model found(1/" + await App.Engine.Database.IsUDPModel() + ")",
							"SYTAREX Settings found(1/" + await App.Engine.Database.IsSYTAREXSetting() + ")",
							"I'm the main server, I own and control the database version(" + (isSecondary ? "0" : "1") + ")" });
								// This summary reply goes out once every refresh group has
								// started, while messages from the groups may still be arriving.
								send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) {
									RequestID = "Response_" + refreshRequest.Request,
									Data = testOutput
								}), "Response_" + refreshRequest.Request);
							}
							break;
						// Unknown request names get no reply, only a log line that includes the
						// name and the device.
						default: GVLogger.Log("ProcessRequest", "unknown request recevied: " + (request == null ? "request was null" : request.Request + " from client " + info.DeviceName)); break;
					}
					// Returning after the switch skips the outer logging path; the catch blocks
					// below only log and send nothing to the client.
					return;
                } catch(Exception q) {
                    // An exception inside a handler is logged with the request name, the device
                    // and the full exception text.
                    GVLogger.Log("ProcessRequest", "Exception while processing command " + (request == null ? "request was null" : request.Request + " from client " + info.DeviceName + "\r\nException: " + q));
                }
            } catch(Exception q) {
                // This outer catch covers failures before dispatch, such as a stream error or
                // malformed request JSON, and logs only the exception message.
                GVLogger.Log("ProcessRequest", "Inner exception occured while processing command: " + q.Message);
            }
        }
	}
}
