/*
 * Runs the peer side of DeltaSyncServer: it pushes commands to other hosts on the local network,
 * records commands as cloud backup entries, and answers incoming HTTP requests.
 * HandleRequestAsClient dispatches on the "Command" and "Command_client" headers. A backup request
 * runs SendDatabaseAsClient, which brings the ChangedDate columns up to date, reads the database
 * file and hands it with FTP details to the requester. A file upload request asks a remote
 * endpoint for a file name and uploads a stored zip over FTP. Other requests go through
 * CommandStateMachine.ClientCommand, and Send returns the serialized reply.
 * SettingsState.currentlyRunningAsClient is shared between these paths and blocks a second backup
 * while one is in progress.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using FluentFTP;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using HttpListenerContext = System.Net.HttpListenerContext;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        public async Task Send(string msg, string command, bool acceptClientAnswer = false)
        {
            // hosts and IpNames are parallel lists, so index i in both refers to the same address;
            // the sending loop depends on this.
            List<string> hosts = new();
            List<string> IpNames = new();
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (var unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    // The reverse lookup runs for every address, IPv6 included, before the family
                    // check. It is not inside a try, so a lookup exception ends Send before
                    // anything is posted.
                    var host = Dns.GetHostEntry(unicastIPAddressInformation.Address);

                    // Skips addresses that resolve to this machine's own host name, with or
                    // without the ".local" suffix.
                    if (host.HostName == Dns.GetHostName() || host.HostName == Dns.GetHostName() + ".local")
                    {
                        continue;
                    }

                    // Only IPv4 addresses are kept, and both lists get an entry together so their
                    // indexes stay aligned.
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        IpNames.Add(host.HostName);
                        hosts.Add(unicastIPAddressInformation.Address.ToString());
                    }
                }
            }

            for (int i = 0; i < hosts.Count; i++)
            {
                // Only the resolved name is used in the URL. The numeric address stored in hosts
                // never is.
                string url = $"https://{IpNames[i].Split(".")[0]}.local:{SettingsState.deltaSyncPort}/";
                var httpClient = new HttpClient();
                // The body joins the command and the message with a '|'. The same command also
                // travels in the Command header.
                var content = new System.Net.Http.StringContent(command + "|" + msg, Encoding.UTF8, "application/json");
                content.Headers.Add("Command", command);
                try
                {
                    WriteLine("Sending " + command + " to: " + IpNames[i] + ":" + SettingsState.deltaSyncPort + "...");
                    // The response status is not checked. Only an exception counts as a failed
                    // send.
                    await httpClient.PostAsync(url, content);
                    WriteLine("Sent to: " + IpNames[i] + ":" + SettingsState.deltaSyncPort + " " + msg);
                }
                catch (Exception e)
                {
                    WriteLine("Failed to sent " + command + " to: " + IpNames[i] + ":" + SettingsState.deltaSyncPort + " " + e.Message);
                }
            }
        }

        /// <summary>
        /// Encodes "timestamp#client UUID#bound port" with CommandStateMachine.encodeString and
        /// then writes two backup entries under the current username, or an empty name when there
        /// is no user data. Both entries share that encoded tag. For command "sync" the entries are
        /// "sync", carrying msg, and "Response_sync", with an empty message.
        /// </summary>
        public async Task SendViaAzure(string msg, string command)
        {
            string encodedString = CommandStateMachine.encodeString(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "#" + CommandStateMachine.deltaSyncClientUUid + "#" + CommandStateMachine.deltaSyncClientBoundPort); ;

            // The command entry is awaited before its matching response entry is written.
            await AzureDbManager.AddBackupEntry(command, msg, SettingsState.userData?.Username ?? "", encodedString);
            await AzureDbManager.AddBackupEntry($"Response_{command}", "", SettingsState.userData?.Username ?? "", encodedString);
        }

        /// <summary>
        /// Accepts at most one backup at a time. When the flag is already set it replies 503.
        /// Otherwise it sets the flag and replies 202 before doing any work, so the requester only
        /// gets an acknowledgement. The database arrives later through the PUT further down.
        /// Nothing on the success path clears the flag; a later close_client request does that.
        /// </summary>
        private async Task SendDatabaseAsClient(HttpListenerContext context)
        {

            if (SettingsState.currentlyRunningAsClient)
            {
                // Server not ready to receive connections yet.
                context.Response.StatusCode = (int)HttpStatusCode.ServiceUnavailable;
                context.Response.Close();

                return;
            }

            // The flag is set before the response goes out, so a second request that arrives
            // during the work sees the server as busy.
            SettingsState.currentlyRunningAsClient = true;

            // The response is closed here, so no later outcome can be reported on this request.
            context.Response.StatusCode = (int)HttpStatusCode.Accepted;
            context.Response.Close();

            try
            {
            WriteLine("Creating database backup...");
            // Any earlier .bak copy is overwritten.
            File.Copy(DbPath.dbPath, DbPath.dbPath + ".bak", true);

            SqliteConnection db = new SqliteConnection($"Filename={DbPath.dbPath}");
            db.Open();
            using (var cmd = db.CreateCommand())
            {
                // SQLite rejects adding a column that already exists. The empty catch lets this
                // step be repeated, and the method continues whether or not the column was added.
                cmd.CommandText = "ALTER TABLE Members ADD COLUMN ChangedDate DATETIME DEFAULT CURRENT_TIMESTAMP";
                try
                {
                    WriteLine(cmd.ExecuteNonQuery().ToString());
                }
                catch { }

                // The highest Id is only logged and is not used again.
                cmd.CommandText = "SELECT MAX(Id) from Members";
                var highestId = await cmd.ExecuteScalarAsync();
                WriteLine("Highest member id: " + highestId);

                cmd.CommandText = "ALTER TABLE UserTags ADD COLUMN ChangedDate DATETIME DEFAULT CURRENT_TIMESTAMP";
                try
                {
                    WriteLine(cmd.ExecuteNonQuery().ToString());
                }
                catch { }

                cmd.CommandText = "SELECT MAX(Id) from UserTags";
                var highestIdUserTags = await cmd.ExecuteScalarAsync();
                WriteLine("Highest UserTags id: " + highestIdUserTags);

                // Gives each Members row with a NULL ChangedDate a fixed date. The update runs on
                // a separate command because cmd still owns the open reader. SQLite's date() keeps
                // only the day and drops the time part.
                cmd.CommandText = "SELECT Id FROM Members WHERE ChangedDate IS NULL";
                using (var reader = await cmd.ExecuteReaderAsync())
                using (var updateCmd = db.CreateCommand())
                while (reader.Read())
                {
                    // One UPDATE per row. The Id comes from the integer column just read.
                    updateCmd.CommandText = "UPDATE Members SET ChangedDate = date('2022-01-01 00:00:00') WHERE Id = " + reader.GetInt32(0) + "";
                    _ = updateCmd.ExecuteNonQuery();
                    WriteLine("Updated null changed date for member:" + reader.GetInt32(0));
                }

                // Same filling of NULL ChangedDate values, applied to UserTags.
                cmd.CommandText = "SELECT Id FROM UserTags WHERE ChangedDate IS NULL";
                using (var readerUserTags = await cmd.ExecuteReaderAsync())
                using (var updateCmdUserTags = db.CreateCommand())
                while (readerUserTags.Read())
                {
                    updateCmdUserTags.CommandText = "UPDATE UserTags SET ChangedDate = date('2022-01-01 00:00:00') WHERE Id = " + readerUserTags.GetInt32(0) + "";
                    _ = updateCmdUserTags.ExecuteNonQuery();
                    WriteLine("Updated null changed date for usertag" + readerUserTags.GetInt32(0));
                }


                // The connection is closed before the file is read, so the bytes are read once all
                // the updates above have finished.
                db.Close();

                // The whole database file is held in memory and later goes into the JSON payload;
                // Newtonsoft writes byte arrays as base64.
                var byteArray = File.ReadAllBytes(DbPath.dbPath);

                // Starts with the requester's address. If the ping does not succeed, or throws, it
                // falls back to the local endpoint address, which is this machine's address on the
                // interface that received the request.
                var ip = ((IPEndPoint)context.Request.RemoteEndPoint).Address;

                try
                {
                    WriteLine("Pinging " + ip + "...");
                    var ping = new Ping();
                    var result = await ping.SendPingAsync(ip);

                    if(result.Status != IPStatus.Success)
                    {
                        ip = context.Request.LocalEndPoint.Address;
                    }
                }
                catch (Exception e )
                {
                    ip = context.Request.LocalEndPoint.Address;
                }

                WriteLine("New ip: " + ip);

                // Bundles the file bytes, the chosen address and the port and credentials from
                // SettingsState into the payload sent to the client.
                var content = new FtpContent() { FileBytes = byteArray, Address = ip, Port = SettingsState.deltaSyncPort, Username = SettingsState.deltaSyncUsername, Password = SettingsState.deltaSyncPassword };

                var httpClientBackup = new HttpClient();

                // Close client server.
                WriteLine("Sending close client server signal...");
                // The same close_client content goes first to the primary bound port and then to
                // every port key in deltaSyncClientBoundPorts. Errors are ignored so an
                // unreachable port does not hold up the backup.
                var closeContent = new StringContent("Close client server", System.Text.Encoding.UTF8, "application/json");
                closeContent.Headers.Add("Command", "close_client");
                try
                {
                    await httpClientBackup.PostAsync(IpFuncs.ConstructUrl(SettingsState.deltaSyncClientBoundPort), closeContent);
                } catch { }

                foreach (KeyValuePair<int, string> entry in SettingsState.deltaSyncClientBoundPorts)
                {
                    try
                    {
                        await httpClientBackup.PostAsync(IpFuncs.ConstructUrl(entry.Key), closeContent);
                    }
                    catch { }
                }

                // The databasebackup header is added only after the close posts, so those posts
                // never carry it.
                httpClientBackup.DefaultRequestHeaders.Add("Command", "databasebackup");

                var httpContent = new System.Net.Http.StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                httpContent.Headers.Add("Command", "databasebackup");

                try
                {
                    WriteLine("Sending ftp info...");
                    // First tries the CloudHotspot URL. Any exception makes it retry on the Normal
                    // URL. The response status is not checked in either case.
                    _ = await httpClientBackup.PutAsync(IpFuncs.ConstructUrl(SettingsState.deltaSyncClientBoundPort, IpFuncs.ConstructUrlType.CloudHotspot), httpContent);
                    WriteLine("Sent ftp info to hotspot!");
                }
                catch (Exception ex)
                {
                    try
                    {
                        // A fresh client is made because HttpClient does not allow BaseAddress to
                        // be set once it has sent requests. The Command header has to be added
                        // again on the new client.
                        httpClientBackup = new HttpClient();
                        httpClientBackup.DefaultRequestHeaders.Add("Command", "databasebackup");
                        httpClientBackup.BaseAddress = new Uri(IpFuncs.ConstructUrl(SettingsState.deltaSyncClientBoundPort, IpFuncs.ConstructUrlType.Normal));

                        WriteLine("Sending ftp info normally due to exception: " + ex.Message + "...");
                        _ = await httpClientBackup.PutAsync(IpFuncs.ConstructUrl(SettingsState.deltaSyncClientBoundPort, IpFuncs.ConstructUrlType.Normal), httpContent);
                        WriteLine("Sent ftp info normally!");
                    }
                    catch (Exception exx)
                    {
                        // Both send attempts have failed. The flag is cleared so a later backup
                        // request can run, and a localized alert with the error message is shown.
                        // Any failure of the alert itself is swallowed.
                        WriteLine("Failed to send ftp info, error: " + exx.Message);

                        // Send error message if there is a user logged in and is connected to this server.

                        SettingsState.currentlyRunningAsClient = false;

                        try
                        {
                            await Shell.Current.DisplayAlert("Versturen database naar client mislukt",
                        "Het versturen van de database naar de client is mislukt. Probeer dit later opnieuw." +
                            "\n\nFout bericht: " + exx.Message, "Ok");

                            SettingsState.currentlyRunningAsClient = false;
                        } catch { }

                    }

                }

            }
            }
            catch
            {
                // Any other exception clears the flag before rethrowing, so the server does not
                // stay stuck answering 503.
                SettingsState.currentlyRunningAsClient = false;
                throw;
            }

        }


        private async Task HandleRequestAsClient(HttpListenerContext context)
        {
            // Read the data from the request body
            string requestBody = new StreamReader(context.Request.InputStream).ReadToEnd();

            // Command is checked first. The Command_client branches only apply when Command is
            // neither "databasebackup" nor "close_client".
            var command = context.Request.Headers.Get("Command");
            var command_client = context.Request.Headers.Get("Command_client");

            if (command == "databasebackup")
            {
                await SendDatabaseAsClient(context);
            }
            else if (command == "close_client")
            {
                // Only clears the flag set by SendDatabaseAsClient, which lets the next backup
                // request be accepted.
                if (SettingsState.currentlyRunningAsClient)
                {
                    SettingsState.currentlyRunningAsClient = false;
                }

                context.Response.StatusCode = (int)HttpStatusCode.Accepted;
                context.Response.Close();
            }
            else if(command_client == "close server")
            {
                // Closes the listener without writing a response here. The close block at the end
                // of the method then runs.
                SettingsState.server.Close();
            }
            else if(command_client == "file_upload")
            {
                // The body is split on '#' and fields 2 and 3 are used. A body with fewer than
                // four fields throws here, outside the try below.
                var ip = requestBody.Split("#")[2];
                var request_id = requestBody.Split("#")[3];


                // Placeholder path that the parsing below replaces when it succeeds.
                string filePath = "/srv/mockfiles/test.txt";

                WriteLine("Ready to send file...");

                // Request server to open file uploader.

                var url = IpFuncs.ConstructUrl(ip, port: 52652, IpFuncs.ConstructUrlType.Normal, "brivevio_db_sync") + "/";
                // Sends the request id to the remote file_upload endpoint and reads back a text
                // reply that names the target file.
                var httpClientBackup = new HttpClient();

                httpClientBackup.DefaultRequestHeaders.Add("Command", "file_upload");
                HttpContent content = new StringContent(request_id, System.Text.Encoding.UTF8, "application/json");
                content.Headers.Add("Command", "file_upload");
                try
                {
                    // Blocks on .Result for both the post and the body read, then logs the raw
                    // reply.
                    var response = httpClientBackup.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
                    WriteLine("Result" + response);

                    // The scan finds the first character whose code is above zero. It stores that
                    // character in value and sets offset to its code minus '0', then handles one
                    // more character and stops. If offset ends up above zero, that next
                    // character's low byte is shifted left by offset into finalUshort. For
                    // example, '3' followed by 'A' (0x41) gives offset 3 and finalUshort 0x41 << 3
                    // = 0x208.
                    bool charFound = false;
                    bool isFirstChar = true;
                    int offset = 0x00;
                    int value = '-';
                    ushort prevUshort = 0x00;
                    ushort finalUshort = 0x00;

                    foreach (char c in response)
                    {
                        if(offset > 0x00)
                        {
                            int valueForUshort = (byte)c;
                            ushort usVal = (ushort)valueForUshort;
                            ushort currentUshort = (ushort)(usVal << offset);

                            finalUshort = (ushort)(currentUshort + prevUshort);

                            prevUshort = (ushort)(usVal >> (0x08 - offset));

                            WriteLine("FinalUshort for char " + c + ": " + finalUshort.ToString("x"));
                        }
                        WriteLine("Parse char: " + (int)c);

                        // Almost any character has a code above zero, so normally the first
                        // character of the reply is the one marked.
                        if(!charFound && (int)c > 0x00)
                        {
                            WriteLine("Char found!");

                            charFound = true;


                        }

                        if(charFound)
                        {
                            if(isFirstChar)
                            {
                                value = c;
                                isFirstChar = false;


                                WriteLine("First char!");

                                // For a digit this is its numeric value ('3' gives 3). A first
                                // character of '0' or lower leaves offset at or below zero, so no
                                // shift happens and finalUshort stays zero.
                                offset = c - '0';

                                continue;
                            }

                            WriteLine("Second char!");

                            break;
                            
                        }
                    }


                    WriteLine("Value: " + value);
                    WriteLine("Offset: " + offset);

                    // The array is only used inside the block below. There it holds finalUshort's
                    // two bytes, and everything but the last byte is logged as text.
                    byte[] array = finalUshort == 0x00 ? Encoding.ASCII.GetBytes("database.db") : BitConverter.GetBytes(finalUshort);

                    if(finalUshort != 0x00)
                    {
                        for (int y = 0x00; y < array.Length; y++)
                        {
                            WriteLine(y + ":" + array[y].ToString("x"));
                        }
                        var real = Encoding.ASCII.GetString(array, 0x00, array.Length - 0x01);
                        WriteLine("Real string: " + real);

                        WriteLine("Value: " + value);
                        // value is reduced by '0' only when finalUshort is non-zero. So the
                        // delimiter below is either the first character itself or that character's
                        // digit value. With '3' it is either '3' or the character with code 3.
                        value -= 0x30;
                        WriteLine("Value after: " + value);

                        WriteLine("Offset: " + offset);
                    }

                    // Takes the text after the first delimiter, up to the next '<'.
                    // Path.GetFileName then drops any directory parts. If the delimiter is
                    // missing, indexing [1] throws and the catch below leaves filePath unchanged.
                    response = response.Split((char)value)[1].Split("<")[0];
                    response = Path.GetFileName(response);

                    // The hdd address the database is saved to.
                    filePath = "/brivevio_db_sync/" + response;

                    WriteLine("Saving file at: " + filePath);
                }
                catch (Exception ex)
                {
                    // Whatever fails during parsing, the upload below still runs, using the
                    // placeholder path.
                    WriteLine("Exception in HandleRequestAsClient: " + ex.Message);
                }


                // Uses a fixed FTP host, port and credentials written here; none come from
                // SettingsState.
                var ftpClient = new FtpClient("192.168.1.125", 52651, "<ftp-username>", "<ftp-password>");
                await ftpClient.ConnectAsync();

                // Uploads the databaseTempZip bytes, overwriting any existing file and creating
                // the remote directory if it is missing. A name of "unknown" is replaced with
                // database.db.
                await ftpClient.UploadBytesAsync(SettingsState.databaseTempZip, filePath != "/brivevio_db_sync/unknown" ? filePath :"/brivevio_db_sync/database.db", FtpRemoteExists.Overwrite, true);
                await ftpClient.DisconnectAsync();

                return;
            }
            else
            {
                // Handles a batch: pieces are separated by "<EOF>", and each one is
                // "request|sendCommand". Blank pieces, such as the one after a trailing "<EOF>",
                // are skipped. A piece without a '|' throws.
                if (requestBody.Contains("<EOF>"))
                {
                    var splitRequest = requestBody.Split("<EOF>");

                    foreach (var req in splitRequest)
                    {
                        if (req.Trim().Length == 0)
                        {
                            continue;
                        }

                        var parts = req.Split("|");

                        string request = parts[0].Trim();
                        string sendCommand = parts[1].Trim();

                        // Every piece in the batch uses the Command header of the whole request.
                        ClientServerRequest clientReq = new()
                        {
                            Command = command,
                            Request = request,
                        };

                        // The reply is not written to this HTTP response. Send pushes it to the
                        // peer hosts under sendCommand. A reply with empty Data is dropped, and
                        // the status code that is kept is the one from the last piece processed.
                        var response = await CommandStateMachine.ClientCommand(clientReq);

                        if (response != null)
                        {
                            if (response.Data == string.Empty) continue;

                            context.Response.StatusCode = (int)HttpStatusCode.OK;

                            string jsonResponse = JsonConvert.SerializeObject(response);

                            await Send(jsonResponse, sendCommand);
                            

                        }
                        else
                        {
                            context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                        }

                    }

                    // The response is closed once, after all pieces have been processed.
                    context.Response.Close();

                    return;
                }
                else
                {
                    // Handles a single "request|sendCommand" body. It follows the same rules as a
                    // batch piece but does not trim the parts.
                    ClientServerRequest request = new()
                    {
                        Command = command
                    };

                    var parts = requestBody.Split("|");

                    request.Request = parts[0];

                    var sendCommand = parts[1];

                    var response = await CommandStateMachine.ClientCommand(request);

                    if (response != null)
                    {
                        // A reply with empty Data sends nothing to the peers and ends the method
                        // at once.
                        if(response.Data == string.Empty) return;

                        context.Response.StatusCode = (int)HttpStatusCode.OK;

                        string jsonResponse = JsonConvert.SerializeObject(response);

                        await Send(jsonResponse, sendCommand);

                        
                        context.Response.Close();
                    }
                    else
                    {
                        context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                        context.Response.Close();
                    }
                }
            }

            // The output stream may already be closed by a branch above, so an
            // ObjectDisposedException here is ignored.
            try
            {
                context.Response.OutputStream.Close();
            }
            catch (ObjectDisposedException) { }
            context.Response.Close();
        }

        /// <summary>
        /// Get last changed date for all the databases.
        /// </summary>
        public async Task<ClientServerRequestResponse> GetLastChangedDateLocalDatabases(ClientServerRequest request)
        {
            // Starts from the stored member dates and then goes through every member record. A
            // member with no entry, or with a null date, gets a new entry built from the member's
            // changedDate. If reading that date throws, the new entry uses new DateTime(); if the
            // date is null, it uses DateTime(0), which is the same tick-zero value. A member that
            // already has an entry gets it overwritten with the member's date and moved to the end
            // of the list. Entries for Ids that match no member are kept as they are.
            List<MemberChangedDateResponse> changedDatesMember = await DbGetData.GetMemberChangedDates();
            List<ShooterDataModel> members = await DbGetData.GetMembersUnfiltered();

            foreach (var member in members)
            {
                // A linear search for each member, so the cost grows with the number of members
                // times the number of entries.
                MemberChangedDateResponse memberResponse = changedDatesMember.Find(d => d.Id == member.ID);

                if (memberResponse == null || memberResponse.ChangedDate == null)
                {
                    memberResponse = new MemberChangedDateResponse { Id = member.ID };

                    try
                    {
                        memberResponse.ChangedDate = member.changedDate;
                    } catch
                    {
                        memberResponse.ChangedDate = new DateTime();
                    }


                    if (memberResponse.ChangedDate == null)
                    {
                        memberResponse.ChangedDate = new DateTime(0);
                    }

                    changedDatesMember.Add(memberResponse);
                }
                else
                {
                    try
                    {
                        memberResponse.ChangedDate = member.changedDate;
                    } catch { }

                    // Removing and re-adding the same object moves it to the end of the list. The
                    // date change was already applied to that object above.
                    changedDatesMember.Remove(memberResponse);
                    changedDatesMember.Add(memberResponse);
                }
            }

            // request.Request must contain JSON for a RequestDeltaSyncClientConnect, which
            // supplies SenderUUID. The per-table date queries are awaited one after another while
            // the object is built, and the result is serialized into Data.
            return new()
            {
                SenderUUID = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(request.Request).SenderUUID,
                Command = request.Command,
                Data = JsonConvert.SerializeObject(new DeltaSyncServer_lastChangedDates()
                {
                    memberChangedDates = changedDatesMember,
                    attendanceChangedDates = await DbGetData.GetAttendanceChangedDates(),
                    caliberChangedDates = await DbGetData.GetCaliberChangedDates(),
                    caliberTypesChangedDates = await DbGetData.GetCaliberTypeChangedDates(),
                    ammunitionCategoriesChangedDates = await DbGetData.GetAmmunitionCategoriesChangedDates(),
                    ammunitionChangedDates = await DbGetData.GetAmmunitionChangedDates(),
                    walletHistoryChangedDates = await DbGetData.GetWalletHistoryChangedDates(),
                    salesChangedDates = await DbGetData.GetSalesChangedDates(),
                    AttendanceHistoryChangedDates = await DbGetData.GetAttendanceHistoryChangedDates(),
                    AttendanceStatusTypeChangedDates = await DbGetData.GetAttendanceStatusTypeChangedDates(),
                    MemberCategoriesChangedDates = await DbGetData.GetMemberCategoryChangedDates(),
                    TargetsChangedDates = await DbGetData.GetTargetChangedDates(),
                    UserRoleChangedDates = await DbGetData.GetUserRoleChangedDates(),
                    WeaponCategoryChangedDates = await DbGetData.GetWeaponCategoryChangedDates(),
                    SytarexResultChangedDates = await DbGetData.GetSytarexResultChangedDates(),
                    WeaponTypesChangedDates = await DbGetData.GetWeaponTypesChangedDates(),
                    UserTagTypesChangedDates = await DbGetData.GetUserTagTypesChangedDates(),
                    UserTagsChangedDates = await DbGetData.GetUserTagChangedDates(),
                    WeaponChangedDates = await DbGetData.GetWeaponChangedDates(),
                    CanteenItemsChangedDates = await DbGetData.GetCanteenItemsChangedDates(),
                    IntroduceesChangedDates = await DbGetData.GetIntroduceeChangedDates(),
                    WeaponsHandoutHistoryChangedDates = await DbGetData.GetWeaponsHandoutHistoryChangedDates(),
                    SytarexTypeChangedDates = await DbGetData.GetSytarexTypeChangedDates(),
                    SytarexCardChangedDates = await DbGetData.GetSytarexCardHistoryChangedDates(),
                    SettingChangedDates = await DbGetData.GetSettingChangedDates(),
                    UserSettingChangedDates = await DbGetData.GetUserSettingChangedDates(),
                })
            };
        }
    }
}
