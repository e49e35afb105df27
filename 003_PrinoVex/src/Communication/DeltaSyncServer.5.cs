/*
 * Serves a JSON request and response protocol over an HttpListener for a sync peer. Each request
 * is dispatched by its URL path to a database read or write, and the result is serialized to JSON
 * and written back with status 200. Reads go through either the instance _DBManager or
 * App._DBManager, and writes to shooter data, attendance and user settings go to those same
 * stores. The connect handshake stores the client's addresses on App._serverLogic and then starts
 * SyncJsonDatabase in the background. Local requests, unknown paths and most empty lookups get an
 * empty body or a JSON empty string.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System.Net;
using System.Text;
using System.Text.Json;
using static DeltaSync.DeltaSyncClient;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Handles one listener context from start to end. It reads the whole body as one string in
        /// the request's declared encoding and picks a branch from the path. That branch fills
        /// responseString, which is then written as UTF-8 with status 200 before the output stream
        /// is closed. Exceptions from parsing or database calls are not caught in this method, so
        /// they leave it before the response is written.
        /// </summary>
        private async Task HandleRequest(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;

            // Setup response headers
            response.Headers.Add("Content-Type", "application/json");
            // Stays empty unless a branch sets it. An empty string goes out as a zero-length body,
            // which differs from the two-character JSON "" that the not-found branches send.
            string responseString = string.Empty;

            // Only callers from other machines reach the dispatcher. A request from the local
            // machine skips it and receives a 200 with an empty body.
            if (!request.IsLocal)
            {
                // Read request body for POST/PUT requests
                string requestBody = string.Empty;
                // Without an entity body, requestBody stays empty, and every branch that needs a
                // body then leaves the response empty.
                if (request.HasEntityBody)
                {
                    // Both using blocks release the reader and the input stream as soon as the
                    // body has been read into a string.
                    using (System.IO.Stream body = request.InputStream)
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(body, request.ContentEncoding))
                    {
                        requestBody = await reader.ReadToEndAsync();
                    }
                }

                // Routes on the path with its leading slashes removed, so "/GetCalibers" and
                // "//GetCalibers" reach the same case. The query string is not part of LocalPath,
                // and the match is exact and case-sensitive.
                switch (request.Url.LocalPath.TrimStart('/'))
                {
                    case "GetShooterMemberByMemberId":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            // The body is turned back into raw bytes with the same encoding it was
                            // decoded with. The member id therefore arrives as the first four
                            // bytes of the text, not as decimal digits.
                            var uint32Id = request.ContentEncoding.GetBytes(requestBody);
                            // Fewer than four bytes cannot hold a UInt32, so the reply becomes a
                            // JSON empty string before BitConverter is called.
                            if (uint32Id.Length < 4)
                            {
                                responseString = JsonSerializer.Serialize(string.Empty);
                                break;
                            }
                            // BitConverter reads the bytes in the machine's byte order, so on a
                            // little-endian host the bytes 01 00 00 00 give 1. Any bytes after the
                            // fourth are ignored.
                            UInt32 value = BitConverter.ToUInt32(uint32Id, 0);

                            // A null result means no shooter has that id, and the client gets a
                            // JSON empty string.
                            var shooterData = await _DBManager.GetShooterData(value);
                            if (shooterData == null)
                                responseString = JsonSerializer.Serialize(string.Empty);
                            else
                                responseString = JsonSerializer.Serialize(shooterData);
                        }
                        break;
                    case "GetChangedMembersSinceLastSync":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            // The body must be a date text that DateTime.Parse accepts under the
                            // current culture. Text it cannot parse raises a FormatException out
                            // of this method.
                            DateTime lastSyncDate = DateTime.Parse(requestBody);

                            List<MemberChangedDateResponse> list = new List<MemberChangedDateResponse>();

                            // Each member the database returns for that date is reduced to just
                            // its id and its change time.
                            foreach (var item in await _DBManager.GetShooterMembersForSync(lastSyncDate))
                            {
                                var memberChangedResponse = new MemberChangedDateResponse();
                                memberChangedResponse.MemberId = item.MemberId;

                                // A member with no recorded change time is reported as changed
                                // now, so it is newer than any earlier sync date. The value is set
                                // only on the loaded item and is not saved by this code.
                                if (item.ChangedDate == null)
                                    item.ChangedDate = DateTime.Now;
                                memberChangedResponse.ChangedDate = item.ChangedDate.Value;

                                list.Add(memberChangedResponse);
                            }

                            // An empty result still serializes as [] rather than as a JSON empty
                            // string.
                            responseString = JsonSerializer.Serialize(list);
                        }
                        break;
                    case "SetNoPrompt":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            // Unlike the member lookup above, this branch re-encodes the body as
                            // ASCII whatever the request's encoding was, and the first four bytes
                            // form the id.
                            var byteData = ASCIIEncoding.ASCII.GetBytes(requestBody);
                            UInt32 value = BitConverter.ToUInt32(byteData, 0);

                            var shooterData = await _DBManager.GetShooterData(value);
                            if (shooterData != null)
                            {
                                // The flag is set on the loaded record, passed back to
                                // AddShooterData, and the updated record is echoed to the client.
                                shooterData.NoPrompt = true;
                                await App._DBManager.AddShooterData(shooterData);
                                responseString = JsonSerializer.Serialize(shooterData);
                            }
                            else
                                responseString = JsonSerializer.Serialize(string.Empty);
                        }
                        break;
                    case "SetRenewOnCallTime":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            // The client sends a whole ShooterDataModel as JSON. It is passed to
                            // AddShooterData as received and echoed back.
                            var shooterData = JsonSerializer.Deserialize<ShooterDataModel>(requestBody);
                            if (shooterData != null)
                            {
                                await App._DBManager.AddShooterData(shooterData);
                                responseString = JsonSerializer.Serialize(shooterData);
                            }
                            else
                                responseString = JsonSerializer.Serialize(string.Empty);
                        }
                        break;
                    case "GetAttendanceOfDay":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            // The body is passed through as the day argument without any parsing,
                            // so its format is whatever GetAttendanceOfDay expects.
                            var attendanceList = await App._DBManager.GetAttendanceOfDay(requestBody);
                            if (attendanceList != null)
                            {
                                responseString = JsonSerializer.Serialize(attendanceList);
                            }
                            else
                                responseString = JsonSerializer.Serialize(string.Empty);
                        }
                        break;
                    case "AddAttendance":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            // A successful add leaves responseString empty, so the client gets a
                            // zero-length body. Only a request that cannot be read or that has no
                            // attendance gets a JSON empty string.
                            var sync = JsonSerializer.Deserialize<RequestAddAttendance>(requestBody);
                            if (sync != null && sync.attendance != null)
                            {
                                // The numeric attendanceTypeId is cast to eAttendanceType, and a
                                // C# enum cast does not check that the value is a defined member.
                                await App._DBManager.AddAttendance(sync.attendance,
                                    (Database.Models.eAttendanceType)sync.attendanceTypeId,
                                    sync.fireArmId,
                                    sync.isCaliberShooting,
                                    sync.isWeaponShooting);
                            }
                            else
                                responseString = JsonSerializer.Serialize(string.Empty);
                        }
                        break;
                    case "GetCalibers":
                        // The lookup branches from here on take no body and share one shape. Each
                        // fetches the whole list, serializes it, and falls back to a JSON empty
                        // string when the call returns null.
                        var calibers = await App._DBManager.GetCalibers();
                        if (calibers != null)
                        {
                            responseString = JsonSerializer.Serialize(calibers);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetCaliberTypes":
                        var caliberTypes = await App._DBManager.GetCaliberTypes();
                        if (caliberTypes != null)
                        {
                            responseString = JsonSerializer.Serialize(caliberTypes);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetAmmunitionCategories":
                        var ammunitionCategories = await App._DBManager.GetAmmunitionCategories();
                        if (ammunitionCategories != null)
                        {
                            responseString = JsonSerializer.Serialize(ammunitionCategories);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetAmmunition":
                        var ammunition = await App._DBManager.GetAmmunition();
                        if (ammunition != null)
                        {
                            responseString = JsonSerializer.Serialize(ammunition);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetEnrichedWalletHistory":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            // This branch takes its response string ready-made from App and sends
                            // it unchanged. Without a body, the client gets an empty JSON array
                            // rather than an empty string.
                            responseString = await App.GetEnrichedWalletHistoryDirect(requestBody);
                        }
                        else
                        {
                            responseString = JsonSerializer.Serialize(new List<object>());
                        }
                        break;
                    case "GetSalesHistory":
                        // Reads the entire SalesDataHistory table with no filter, so the reply
                        // grows as the table grows.
                        var salesHistory = await App._DBManager.Table<SalesDataHistory>().ToListAsync();
                        if (salesHistory != null)
                        {
                            responseString = JsonSerializer.Serialize(salesHistory);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetAttendanceHistory":
                        // Like the sales history, this returns every AttendanceHistory row with no
                        // filter.
                        var attendanceHistory = await App._DBManager.Table<AttendanceHistory>().ToListAsync();
                        if (attendanceHistory != null)
                        {
                            responseString = JsonSerializer.Serialize(attendanceHistory);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "DeleteAttendance":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            // The body must be a plain integer id, and int.Parse throws on any
                            // other text. Nothing is written back, so a successful delete and a
                            // missing body both give an empty reply.
                            int intVal = int.Parse(requestBody);
                            await App._DBManager.DeleteAttendance(intVal);
                        }
                        break;
                    case "GetHighestAttendanceId":
                        var count = await App._DBManager.GetHighestAttendanceId();
                        // A highest id of zero or below is answered with a JSON empty string
                        // instead of the number. For example, 0 from an empty table gives "",
                        // while 57 gives 57.
                        if (count > 0)
                        {
                            responseString = JsonSerializer.Serialize(count);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetAttendanceStatusTypes":
                        var attendanceStatusTypes = await App._DBManager.GetAttendanceStatusTypes();
                        if (attendanceStatusTypes != null)
                        {
                            responseString = JsonSerializer.Serialize(attendanceStatusTypes);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetMemberCategories":
                        var memberCategories = await App._DBManager.GetMemberCategories();
                        if (memberCategories != null)
                        {
                            responseString = JsonSerializer.Serialize(memberCategories);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetTargets":
                        var targets = await App._DBManager.GetTargets();
                        if (targets != null)
                        {
                            responseString = JsonSerializer.Serialize(targets);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetUserRoles":
                        var roles = await App._DBManager.GetUserRoles();
                        if (roles != null)
                        {
                            responseString = JsonSerializer.Serialize(roles);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetWeaponCategories":
                        var weaponCategory = await App._DBManager.GetWeaponCategories();
                        if (weaponCategory != null)
                        {
                            responseString = JsonSerializer.Serialize(weaponCategory);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetAllSytarexResults":
                        // The body is passed unchanged as the argument to GetSytarexResults.
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            var sytarexResults = await App._DBManager.GetSytarexResults(requestBody);
                            if (sytarexResults != null)
                            {
                                responseString = JsonSerializer.Serialize(sytarexResults);
                            }
                            else
                                responseString = JsonSerializer.Serialize(string.Empty);
                        }
                        break;
                    case "GetWeaponTypes":
                        var weaponTypes = await App._DBManager.GetWeaponTypes();
                        if (weaponTypes != null)
                        {
                            responseString = JsonSerializer.Serialize(weaponTypes);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetUserTagTypes":
                        var userTagTypes = await App._DBManager.GetUserTagTypes();
                        if (userTagTypes != null)
                        {
                            responseString = JsonSerializer.Serialize(userTagTypes);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetUserTags":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            // Only the memberId field of RequestWeapons is used here. GetWeapons
                            // below reads the same request shape.
                            var sync = JsonSerializer.Deserialize<RequestWeapons>(requestBody);
                            if (sync != null)
                            {
                                var userTags = await App._DBManager.GetUserTags(sync.memberId);
                                if (userTags != null)
                                {
                                    responseString = JsonSerializer.Serialize(userTags);
                                }
                                else
                                    responseString = JsonSerializer.Serialize(string.Empty);
                            }
                        }
                        break;
                    case "GetWeapons":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            var sync = JsonSerializer.Deserialize<RequestWeapons>(requestBody);
                            if (sync != null)
                            {
                                var weapons = await App._DBManager.GetWeapons(sync.memberId);
                                if (weapons != null)
                                {
                                    responseString = JsonSerializer.Serialize(weapons);
                                }
                                else
                                    responseString = JsonSerializer.Serialize(string.Empty);
                            }
                        }
                        break;
                    case "GetCanteenPrices":
                        var canteenItems = await App._DBManager.GetCanteenItems();
                        if (canteenItems != null)
                        {
                            responseString = JsonSerializer.Serialize(canteenItems);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetIntroduceeRegisters":
                        var introduceeRegisters = await App._DBManager.GetIntroduceeRegisters();
                        if (introduceeRegisters != null)
                        {
                            responseString = JsonSerializer.Serialize(introduceeRegisters);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetWeaponsHandoutHistory":
                        var weaponsHandoutHistory = await App._DBManager.GetWeaponsHandoutHistory();
                        if (weaponsHandoutHistory != null)
                        {
                            responseString = JsonSerializer.Serialize(weaponsHandoutHistory);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetSytarexTypes":
                        var sytarexTypes = await App._DBManager.GetSytarexTypes();
                        if (sytarexTypes != null)
                        {
                            responseString = JsonSerializer.Serialize(sytarexTypes);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetSytarexCards":
                        var sytarexCards = await App._DBManager.GetSytarexCards();
                        if (sytarexCards != null)
                        {
                            responseString = JsonSerializer.Serialize(sytarexCards);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "GetSettings":
                        var settings = await App._DBManager.GetSettings();
                        if (settings != null)
                        {
                            responseString = JsonSerializer.Serialize(settings);
                        }
                        else
                            responseString = JsonSerializer.Serialize(string.Empty);
                        break;
                    case "DeltaSyncClientConnect":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
							// Deserializes the connect request. The logging that follows sits in
							// an empty catch, so a logging failure does not stop the handshake.
							var sync = JsonSerializer.Deserialize<RequestDeltaSyncClientConnect>(requestBody);
							if (sync != null)
                            {
                                try
                                {
                                    App._LogInst.LogDebugEntry($"Server received Sync Request from {sync.ClientName}", App._compactPattern);
                                    App._LogInst.LogEntry($"Server received Sync Request from {sync.ClientName}", App._ZLGControlLog, App._compactPattern);
                                } catch
                                {

                                }
                            }
                            // These defaults stay empty when the body deserializes to null. The
                            // App._serverLogic fields set below are then overwritten with empty
                            // strings rather than keeping values from an earlier client.
                            string IP = string.Empty;
                            string macAddress = string.Empty;
                            string adresses = string.Empty;
                            string clientName = string.Empty;

                            if (sync != null)
                            {
                                IP = sync.IP;
                                macAddress = sync.MAC;
                                adresses = sync.Adresses;
                                clientName = sync.ClientName;
                            }

                            // SaveClientInformation is itself a JSON string holding a list of
                            // UserSettings, so it is deserialized in a second pass. A missing or
                            // empty value skips the merge.
                            List<UserSettings>? usersettings = !string.IsNullOrEmpty(sync?.SaveClientInformation) ? JsonSerializer.Deserialize<List<UserSettings>?>(sync.SaveClientInformation) : null;
                            if (usersettings != null)
                            {
                                foreach (UserSettings userSettings in usersettings)
                                {
                                    // For each incoming setting, an existing row with the same
                                    // MemberId and Key is deleted before the new one is inserted.
                                    // A pair that had one row ends with only the client's row.
                                    if (this._DBManager.UserSettings.Any(p => p.MemberId == userSettings.MemberId && p.Key == userSettings.Key))
                                    {
                                        UserSettings? myuserSettings = this._DBManager.UserSettings.FirstOrDefault(p => p.MemberId == userSettings.MemberId && p.Key == userSettings.Key);
                                        if(myuserSettings != null)
                                        {
                                            // Only the first matching row is deleted. The insert
                                            // below runs whether or not a match was found.
                                            await _DBManager.Delete(myuserSettings);
                                        }

                                    }
                                    await _DBManager.Insert(userSettings);
                                }
                            }

                            try
                            {
                                // If the detailed log calls throw, a plainer LogEntry overload is
                                // tried. A failure there is ignored as well.
                                App._LogInst.LogDebugEntry($"Server IP Adresses for Client are IP: {IP} MAC: {macAddress} Adresses: {adresses}");
                                App._LogInst.LogEntry($"Server IP Adresses for Client are IP: {IP} MAC: {macAddress} Adresses: {adresses}", App._ZLGControlLog, App._compactPattern);
                            } catch
                            {
								try
								{
									App._LogInst.LogEntry($"Server IP Adresses for Client are IP: {IP} MAC: {macAddress} Adresses: {adresses}");
								}
								catch
								{
								}
							}

                            // These fields are set before SyncJsonDatabase is started below. Note
                            // that the client's Adresses value is stored as clientSyncServerIp.
                            App._serverLogic.clientSyncServerIp = adresses;
                            App._serverLogic.clientSyncClientName = clientName;
                            App._serverLogic.clientIP = IP;
                            App._serverLogic.clientMac = macAddress;

                            // The reply is the settings collection from
                            // AccountManagement._DBManager, serialized after the merge above has
                            // run.
                            responseString = JsonSerializer.Serialize(AccountManagement._DBManager.UserSettings);

                            // The sync runs on a thread-pool task that is not awaited. The
                            // response is sent without waiting for the sync, and any exception it
                            // throws is not observed here.
                            System.Threading.Tasks.Task.Run(async () => {
                                await App._serverLogic.SyncJsonDatabase();
                            });
                        }
                        break;
                    case "GetDeltaSyncData":
                        if (!string.IsNullOrEmpty(requestBody))
                        {
							// Only the Key of the posted UserSettings is used. The stored row is
							// looked up under MemberId "0", and if no row exists the reply stays
							// empty.
							var sync = JsonSerializer.Deserialize<UserSettings>(requestBody);
							string key = sync.Key;
							sync = await App._DBManager.Table<UserSettings>().Where((p) => p.MemberId == "0" && p.Key == key).FirstOrDefaultAsync();
							if (sync is not null)
							{
								responseString = JsonSerializer.Serialize(sync);
							}
							break;
						}

                        break;
                    // Unknown paths fall through with an empty body and still get status 200.
                    default:
                        break;
                }
            }

            // Write response
            byte[] buffer = Encoding.UTF8.GetBytes(responseString);
            // Status is always 200, even for results that were not found. Clients tell outcomes
            // apart by the body, which is JSON data, a JSON empty string, or nothing.
            response.StatusCode = (int)HttpStatusCode.OK;
            // HttpListener needs ContentLength64 set before the first write. It counts the bytes
            // of the UTF-8 encoding, not the characters of the string.
            response.ContentLength64 = buffer.Length;
            System.IO.Stream output = response.OutputStream;
            await output.WriteAsync(buffer, 0, buffer.Length);
            // Closing the output stream completes the response and sends it to the client.
            output.Close();
        }
    }
}
