/*
 * Handles requests that arrive from live-sync clients, choosing a case by the first entry of
 * request.Param. Most cases turn request.Data into a database model with Newtonsoft.Json, store it
 * through App.Database, and reply through Send. Each reply is a ClientServerRequestResponse whose
 * RequestID is "Response_" plus the incoming Request, and whose Data is a status word, a payload
 * or an exception message. The handshake case opens a TcpClient back to the caller, records it in
 * ClientCommunications and sets WorkstationName. Several cases then forward the change to every
 * other connected server in App.LiveSyncServers, skipping any whose WorkstationName matches this
 * one, unless the engine runs in Development mode. State is shared with the rest of the program
 * through App.Database, App.Engine, ClientCommunications and the WorkstationName of this server
 * and its peers.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using EASendMail;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    partial class LiveSyncServer
    {
        /// <summary>
        /// Handles one request from start to finish and returns nothing to its caller; every
        /// outcome goes back through Send. A request whose Request is "X" is always answered under
        /// "Response_X", whether it succeeded or failed. Each case catches its own exceptions and
        /// turns them into a reply carrying ex.Message. Code placed after a case's try/catch, such
        /// as notifications and broadcasts, therefore runs on success and on failure alike.
        /// </summary>
        private async Task LocalInboundData(ClientServerRequest request)
        {
            // Every request, including one that matches no case, first waits between 100 and 249
            // ms, because the upper bound of Random.Shared.Next is exclusive. Random.Shared may be
            // used by several handlers running at the same time.
            await Task.Delay(Random.Shared.Next(100, 250));
            // All cases share this variable and reassign it before they reply. The broadcast loops
            // further down send whatever it holds once the preceding try/catch has finished.
            var result = string.Empty;
            // Only the first Param entry picks the case. A null Param, an empty one or an unknown
            // name matches no case, so the method ends after the delay without sending any
            // Response_ message.
            switch (request.Param?.FirstOrDefault())
            {
                // Handshake case, where Data holds a RequestLiveSyncClientConnect. The steps run
                // in this order: an optional first-run attendance push, then a connection back to
                // the client if this server has none yet, then an Accepted or Denied reply.
                case "AcquireInitialLiveSyncPackage":
                    try
                    {
                        // The raw payload is written to debug output before parsing, so malformed
                        // JSON is still visible there even though the catch replies only with the
                        // parser's message.
                        SimpleDebugHandler.Display(request.Data);
                        // DeserializeObject returns null when Data is the JSON literal null. The
                        // null-conditional test below then skips the first-run block, but the
                        // connect step dereferences the object with !, and the resulting
                        // NullReferenceException is answered by the catch.
                        var parsedObject = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data);

                        // All three flags must hold: the message is a connection request, the
                        // client reports its own first run, and this engine is in its first run as
                        // well. Comparing with == true keeps a null parsedObject out of the block.
                        if (parsedObject?.IsConnectionRequest == true && parsedObject.IsFirstRun && App.Engine.IsFirstRun)
                        {
                            // Only attendance rows created after App.Engine.ServerStartedOn are
                            // loaded, so the client receives what changed since this server
                            // started rather than the whole table.
                            var attendanceItems = await App.Database.GetAttendanceAfter(App.Engine.ServerStartedOn);
                            var shooterDataModels = await App.Database.GetShooterDataModelAfter(App.Engine.ServerStartedOn);
                            // This reply uses the same RequestID as the Accepted or Denied reply
                            // sent later in this case. A first-run client therefore receives two
                            // messages under Response_{request.Request}: first the serialized
                            // attendance list, then a status word.
                            var firstRunResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = JsonConvert.SerializeObject(attendanceItems)
                            };
                            Send(JsonConvert.SerializeObject(firstRunResponse), $"Response_{request.Request}");
                        }

                        // A back-connection is opened only while this server has no client
                        // connection. If one already exists, the block is skipped and execution
                        // reaches the Denied reply, so a second handshake to an occupied server is
                        // refused.
                        if (ClientCommunication == null)
                        {
                            // The name is a fixed prefix plus the local time in yy-MM-dd_hh-mm-ss
                            // form. Here hh is the 12-hour clock, so a handshake at 14:05:09
                            // carries hour 02. The name has one-second resolution.
                            var hostName = $"LiveSyncClient_{DateTime.Now:yy-MM-dd_hh-mm-ss}";
                            // The server dials the client, not the other way round. The client
                            // supplies LocalIPAddress and Port in its handshake, and ConnectAsync
                            // throws if nothing accepts there; the catch then replies with the
                            // socket error text.
                            var newTcpClient = new TcpClient();
                            await newTcpClient.ConnectAsync(parsedObject!.LocalIPAddress, parsedObject.Port);
                            // The client is registered only after ConnectAsync has completed, so a
                            // failed connection leaves ClientCommunications unchanged. The
                            // generated host name is the key.
                            ClientCommunications.Add(hostName, newTcpClient);
                            // ClientCommunication is read again after the Add. The name is stored
                            // and logged only if it is still null at this point.
                            if (ClientCommunication == null)
                            {
                                // The broadcast loops compare this value, ignoring case, with each
                                // peer's WorkstationName so that a change is not sent back to the
                                // server it arrived on.
                                WorkstationName = hostName;
                                SimpleDebugHandler.Display($"New live sync client connected: {WorkstationName}, Data: {request.Data}");
                                // Besides the debug output, the new connection is written to the
                                // persistent log under LogType.LiveSync.
                                SimpleFileRepository.WriteToFile($"New live sync client connected: {WorkstationName}", LogType.LiveSync);
                            }
                            result = "Accepted";
                            var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = result
                            };
                            // Send receives the same id as the RequestID, which pairs the reply
                            // with the request; every reply below follows this pattern.
                            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                            // result was set to Accepted just above, so this test always passes
                            // and break leaves the switch. The Denied reply below is reached only
                            // when the outer check found an existing ClientCommunication.
                            if (!result.IsEmptyOrNull())
                                break;
                        }

                        // By the time Denied is sent, any first-run attendance reply has already
                        // gone out.
                        result = "Denied";
                        var errorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(errorResponse), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        // Every handshake failure, from bad JSON through a null payload to a
                        // refused connection, is reported as the bare exception message under the
                        // same RequestID. The client can tell failure from success only by the
                        // text of Data.
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Stores an attendance record sent by the client, reusing the key of an existing
                // record that has the same Guid.
                case "AddAttendanceChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var attendance = JsonConvert.DeserializeObject<Attendance>(request.Data);
                        // attendance! dereferences the parsed object, so a Data of null throws
                        // here and the catch answers with the exception message.
                        var replaceAttendance = await App.Database.GetAttendanceByGuid(attendance!.Guid);

                        // When a row with this Guid exists, its Id is copied onto the incoming
                        // record, so SaveAttendance receives the stored key together with the new
                        // values. Otherwise the record keeps whatever Id the client sent.
                        if (replaceAttendance != null)
                        {
                            attendance.Id = replaceAttendance.Id;
                        }

                        await App.Database.SaveAttendance(attendance);

                        result = "Added";
                        SimpleDebugHandler.Display($"Data added: {result}");
                        var attendanceResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(attendanceResponse), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        // The error reply has the same shape and RequestID as the success reply;
                        // only the Data text differs.
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    // The attendance notification goes out after the try/catch, so it is sent even
                    // when parsing or saving failed. The ?. skips it when App.ShooterCommunication
                    // is null.
                    App.ShooterCommunication?.SendAttendanceUpdateNotification();
                    return;
                // Saves a shooter data model as it was received, with no lookup or merge into an
                // existing record. This case neither forwards to peers nor sends a notification.
                case "AddShooterDataChange":
                    try
                    {
                        SimpleDebugHandler.Display("Shooter data model incoming:");
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                        // item! throws on a null payload. Otherwise SaveShooterData receives the
                        // deserialized object unchanged.
                        await App.Database.SaveShooterData(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Data added: {result}");
                        var addShooterDataChange = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(addShooterDataChange), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        // A failed parse or save is reported with the exception text, and nothing
                        // is forwarded to other servers.
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Runs the same parse and SaveShooterData call as AddShooterDataChange and differs
                // only in its reply text, Added/Updated. Whether a record is added or updated is
                // decided inside SaveShooterData.
                case "AddOrUpdateShooterDataChange":
                    try
                    {
                        SimpleDebugHandler.Display("Shooter data model incoming:");
                        SimpleDebugHandler.Display(request.Data);
                        // The incoming object is saved directly; unlike UpdateShooterDataChange,
                        // it is not looked up by Hoofdlid first.
                        var item = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                        await App.Database.SaveShooterData(item!);
                        
                        result = "Added/Updated";
                        SimpleDebugHandler.Display($"Data added/updated: {result}");
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Handled exactly like AddShooterDataChange: same parse, same save, same Added
                // reply, and no forwarding to peers.
                case "AddShooterDataChangeFromMobile":
                    try
                    {
                        SimpleDebugHandler.Display("Shooter data model incoming:");
                        SimpleDebugHandler.Display(request.Data);
                        // A null payload throws at item! and is answered by the catch below.
                        var item = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                        await App.Database.SaveShooterData(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Data added: {result}");
                        var addShooterDataChangeFromMobile = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(addShooterDataChangeFromMobile), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Merges the incoming data into the stored record found by Hoofdlid instead of
                // saving the incoming object directly.
                case "UpdateShooterDataChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                        // item! throws on a null payload. Hoofdlid is the lookup key, and a null
                        // key produces the Invalid hoofdlid reply without touching the database.
                        var hoofdlid = item!.Hoofdlid;
                        if (hoofdlid != null)
                        {
                            // A null result from this lookup means no stored record has this
                            // Hoofdlid, which leads to the invalid model reply.
                            var shooterDataModel = await App.Database.GetShooterDataAsync(hoofdlid);
                            if (shooterDataModel != null)
                            {
                                // Update(item) is applied to the stored model, and the stored
                                // model, not the incoming one, is what gets saved.
                                shooterDataModel.Update(item);
                                await App.Database.SaveShooterData(shooterDataModel);
                                result = "Updated";
                            }
                            else
                            {
                                // The three outcome texts differ in letter case: Updated, invalid
                                // model and Invalid hoofdlid. All three go out as Data under the
                                // same RequestID, so a caller must compare the exact text.
                                result = "invalid model";
                            }
                        }
                        else
                        {
                            result = "Invalid hoofdlid";
                        }

                        SimpleDebugHandler.Display($"Data update: {result}");
                        var updateShooterData = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(updateShooterData), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Mobile update: the same lookup and merge as UpdateShooterDataChange, followed by
                // a sales history entry, a refresh check, forwarding to other servers and a
                // shooter notification.
                case "UpdateShooterDataChangeFromMobile":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                        var hoofdlid = item!.Hoofdlid;
                        if (hoofdlid != null)
                        {
                            // The key comes from the mobile payload, and a missing record leads to
                            // the invalid model reply with no save and no forwarding.
                            var shooterDataModel = await App.Database.GetShooterDataAsync(hoofdlid);
                            if (shooterDataModel != null)
                            {
                                shooterDataModel.Update(item);
                                await App.Database.SaveShooterData(shooterDataModel);
                                // The merged model is saved first and then passed to
                                // SaveSalesDataHistoryAsync, so the history call receives the
                                // values that were just written.
                                await App.Database.SaveSalesDataHistoryAsync(shooterDataModel);

                                // On success the reply carries the whole merged model as JSON
                                // instead of a status word. A caller that checks for the text
                                // Updated will not find it on this path.
                                result = JsonConvert.SerializeObject(shooterDataModel);
                                // HostedRefreshIfRequired receives the merged model first and the
                                // incoming item second, and it runs before the forwarding task
                                // starts.
                                HostedRefreshIfRequired(shooterDataModel, item);
                                // The forwarding task is started at once and not awaited. The
                                // reply below goes out without waiting for peers, and an exception
                                // inside the task does not reach this catch.
                                new Task(() =>
                                {
                                    // Development mode turns off forwarding here, as it does in
                                    // every case that forwards.
                                    if (App.Engine.CurrentEnvironment != Database.Enums.EnvironmentMode.Development)
                                    {
                                        foreach (var liveSyncServer in App.LiveSyncServers)
                                        {
                                            // A peer receives the change only if its
                                            // ClientCommunication exists and is Connected, and its
                                            // WorkstationName differs, ignoring case, from this
                                            // server's. This keeps the change from going back to
                                            // the server it arrived on.
                                            if (liveSyncServer.ClientCommunication is { Connected: true } && !liveSyncServer.WorkstationName.Equals(WorkstationName, StringComparison.OrdinalIgnoreCase))
                                            {
                                                // Peers are sent the UpdateShooterDataChange name,
                                                // not the FromMobile one. A new GUID is appended for
                                                // each peer, so every forwarded request has its own
                                                // id.
                                                var dat = new ClientServerRequest
                                                {
                                                    Request = $"UpdateShooterDataChange_{Guid.NewGuid()}",
                                                    Data = result
                                                };
                                                // Send is called on the peer instance, so the
                                                // message goes out through that server's connection
                                                // rather than this one's.
                                                liveSyncServer.Send(JsonConvert.SerializeObject(dat), dat.Request);
                                            }
                                        }
                                    }
                                }).Start();
                            }
                            else
                            {
                                // The not-found and null-key paths skip the save, the history
                                // entry, the refresh and the forwarding, and reply with a status
                                // word instead of JSON.
                                result = "invalid model";
                            }
                        }
                        else
                        {
                            result = "Invalid hoofdlid";
                        }

                        SimpleDebugHandler.Display($"Data update from mobile: {result}");
                        var updateShooterDataFromMobile = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(updateShooterDataFromMobile), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    // The shooter update notification follows the try/catch, so it fires on every
                    // outcome, including invalid model and exceptions.
                    App.ShooterCommunication?.SendShooterUpdateNotification();
                    return;
                // Stores a weapon handout and, outside Development mode, forwards a full shooter
                // export to peers. The caller can receive two replies under one RequestID: first
                // Added or an error, then the export or the export error.
                case "AddWeaponToShooterChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var weaponHandout = JsonConvert.DeserializeObject<WeaponHandout>(request.Data);
                        await App.Database.SaveWeaponHandoutAsync(weaponHandout!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Weapon added to shooter: {result}");
                        var addWeaponToShooterChange = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(addWeaponToShooterChange), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                 
                    // In Development mode the case ends after the first reply, with no export, no
                    // forwarding and no second reply.
                    if (App.Engine.CurrentEnvironment == Database.Enums.EnvironmentMode.Development)
                        return;

                    try
                    {
                        // This block runs even when the save above failed, because the first
                        // try/catch does not return. It exports the whole shooter state, not only
                        // the handout that changed.
                        var shooterState = await App.Database.ExportCompleteShooterDataAsync();
                        // From here on, result holds the serialized export instead of Added, and
                        // both the forwarding and the second reply use it.
                        result = JsonConvert.SerializeObject(shooterState);
                        foreach (var liveSyncServer in App.LiveSyncServers)
                        {
                            // Same peer filter as the other forwarding loops: the peer is
                            // connected and its WorkstationName is not this server's.
                            if (liveSyncServer.ClientCommunication is { Connected: true } && !liveSyncServer.WorkstationName.Equals(WorkstationName, StringComparison.OrdinalIgnoreCase))
                            {
                                var data = new ClientServerRequest
                                {
                                    Request = $"AddWeaponToShooterChange_{Guid.NewGuid()}",
                                    Data = result
                                };
                                liveSyncServer.Send(JsonConvert.SerializeObject(data), data.Request);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the export or a send fails, result holds the exception message and
                        // the peers not yet reached in the loop are skipped. That message is what
                        // the second reply carries.
                        result = ex.Message;
                    }
                    // Second reply for the same request, sent under the same RequestID. Its Data
                    // is either the export JSON or the error from the block above.
                    try
                    {
                        SimpleDebugHandler.Display(result);
                        var addWeaponToShooterChangeResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(addWeaponToShooterChangeResponse), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        // A failure of the second Send is caught here and is not reported to the
                        // caller.
                        result = ex.Message;
                    }
                    return;
                // Mobile variant with the same save, export, forwarding and double reply as
                // AddWeaponToShooterChange. Peers are sent the non-mobile AddWeaponToShooterChange
                // name.
                case "AddWeaponToShooterChangeFromMobile":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var weaponHandout = JsonConvert.DeserializeObject<WeaponHandout>(request.Data);
                        // A null payload throws at weaponHandout! and produces the error reply.
                        // The export and forwarding below still run outside Development mode.
                        await App.Database.SaveWeaponHandoutAsync(weaponHandout!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Weapon added to shooter from mobile: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    if (App.Engine.CurrentEnvironment == Database.Enums.EnvironmentMode.Development)
                        return;

                    try
                    {
                        // As in the non-mobile case, the export is taken after the save attempt,
                        // whatever its outcome, and it replaces result.
                        var shooterState = await App.Database.ExportCompleteShooterDataAsync();
                        result = JsonConvert.SerializeObject(shooterState);
                        foreach (var liveSyncServer in App.LiveSyncServers)
                        {
                            // Only connected peers other than this server are reached, and each
                            // gets its own GUID-suffixed request id.
                            if (liveSyncServer.ClientCommunication is { Connected: true } && !liveSyncServer.WorkstationName.Equals(WorkstationName, StringComparison.OrdinalIgnoreCase))
                            {
                                var data = new ClientServerRequest
                                {
                                    Request = $"AddWeaponToShooterChange_{Guid.NewGuid()}",
                                    Data = result
                                };
                                liveSyncServer.Send(JsonConvert.SerializeObject(data), data.Request);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                    }
                    try
                    {
                        SimpleDebugHandler.Display(result);
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                    }
                    return;
                // Removes a weapon handout and, outside Development mode, forwards to peers. The
                // caller receives a single reply.
                case "RemoveWeaponFromShooterChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var weaponHandout = JsonConvert.DeserializeObject<WeaponHandout>(request.Data);
                        // The parsed handout is passed to RemoveWeaponHandoutAsync as it was
                        // received. A null payload throws at weaponHandout! and produces the error
                        // reply.
                        await App.Database.RemoveWeaponHandoutAsync(weaponHandout!);

                        result = "Removed";
                        SimpleDebugHandler.Display($"Weapon removed from shooter: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    if (App.Engine.CurrentEnvironment == Database.Enums.EnvironmentMode.Development)
                        return;

                    // Forwarding runs whether or not the removal succeeded, because the catch
                    // above does not return. Each forwarded request carries the current contents
                    // of result.
                    foreach (var liveSyncServer in App.LiveSyncServers)
                    {
                        if (liveSyncServer.ClientCommunication is { Connected: true } && !liveSyncServer.WorkstationName.Equals(WorkstationName, StringComparison.OrdinalIgnoreCase))
                        {
                            var data = new ClientServerRequest
                            {
                                Request = $"RemoveWeaponFromShooterChange_{Guid.NewGuid()}",
                                Data = result
                            };
                            liveSyncServer.Send(JsonConvert.SerializeObject(data), data.Request);
                        }
                    }
                    return;
                // Mobile variant handled like RemoveWeaponFromShooterChange. Peers receive the
                // non-mobile request name with a new GUID.
                case "RemoveWeaponFromShooterChangeFromMobile":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var weaponHandout = JsonConvert.DeserializeObject<WeaponHandout>(request.Data);
                        await App.Database.RemoveWeaponHandoutAsync(weaponHandout!);

                        result = "Removed";
                        SimpleDebugHandler.Display($"Weapon removed from shooter from mobile: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    if (App.Engine.CurrentEnvironment == Database.Enums.EnvironmentMode.Development)
                        return;

                    foreach (var liveSyncServer in App.LiveSyncServers)
                    {
                        // The same connected, not-this-server filter decides which peers receive
                        // the change.
                        if (liveSyncServer.ClientCommunication is { Connected: true } && !liveSyncServer.WorkstationName.Equals(WorkstationName, StringComparison.OrdinalIgnoreCase))
                        {
                            var dataToSend = new ClientServerRequest
                            {
                                Request = $"RemoveWeaponFromShooterChange_{Guid.NewGuid()}",
                                Data = result
                            };
                            liveSyncServer.Send(JsonConvert.SerializeObject(dataToSend), dataToSend.Request);
                        }
                    }
                    return;
                // The simple store cases start here. Each parses Data into one model, saves it,
                // and replies Added or the exception message, with no forwarding or notification
                // unless a case says otherwise.
                case "AddWeaponCategoryChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<WeaponCategory>(request.Data);
                        // A null payload throws at item! and produces the error reply; nothing is
                        // saved.
                        await App.Database.SaveWeaponCategory(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Category added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Caliber records are saved through SaveCaliber as received, with no lookup or
                // merge here.
                case "AddCaliberChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<Caliber>(request.Data);
                        await App.Database.SaveCaliber(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Caliber added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // The payload type is SaveWeaponResponse, and it is handed to SaveWeapon
                // unchanged. With default Newtonsoft settings, JSON properties that do not match
                // that type are ignored rather than rejected.
                case "AddWeaponChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<SaveWeaponResponse>(request.Data);
                        await App.Database.SaveWeapon(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Weapon added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // The AmmunitionCategories object is stored through SaveAmmunitionCategories,
                // using the usual Added or error-message reply.
                case "AddAmmunitionCategoryChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data);
                        await App.Database.SaveAmmunitionCategories(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Ammo category added: {result}");
                        var ammoResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(ammoResponse), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // One Ammunition object is stored through SaveAmmunition; nothing is forwarded to
                // peers.
                case "AddAmmunitionChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                        await App.Database.SaveAmmunition(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Ammo caliber category added: {result}");
                        var ammoCaliberResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(ammoCaliberResponse), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Target records go through SaveTarget. The reply is Added whether the save
                // created or changed a target, because the handler does not tell the two apart.
                case "AddTargetChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<Target>(request.Data);
                        await App.Database.SaveTarget(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Target changed: {result}");
                        var targetChangedResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(targetChangedResponse), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Batch case. Data is a JSON array of WalletTransactionHistory entries, saved one
                // by one in array order and then forwarded to peers outside Development mode.
                case "AddWalletItemChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data);
                        // item! throws on a null payload. An empty array saves nothing and still
                        // replies Added wallet transactions. Saves run in sequence, so a failing
                        // save stops the loop and the catch replies with its error; entries saved
                        // earlier are not undone here.
                        foreach (var changedItem in item!)
                        {
                            await App.Database.SaveWalletTransactionHistoryAsync(changedItem);
                        }
                        result = "Added wallet transactions";
                        SimpleDebugHandler.Display($"Added wallet transactions");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    if (App.Engine.CurrentEnvironment == Database.Enums.EnvironmentMode.Development)
                        return;

                    // Forwarding runs after either outcome, with the same peer filter and a new
                    // GUID for each peer.
                    foreach (var liveSyncServer in App.LiveSyncServers)
                    {
                        if (liveSyncServer.ClientCommunication is { Connected: true } && !liveSyncServer.WorkstationName.Equals(WorkstationName, StringComparison.OrdinalIgnoreCase))
                        {
                            var data = new ClientServerRequest
                            {
                                Request = $"AddWalletItemChange_{Guid.NewGuid()}",
                                Data = result
                            };
                            liveSyncServer.Send(JsonConvert.SerializeObject(data), data.Request);
                        }
                    }
                    return;
                // Stores one SalesDataHistory entry through AddSalesDataItem, replies, and then
                // forwards to peers outside Development mode.
                case "AddSalesItemChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data);
                        await App.Database.AddSalesDataItem(item!);

                        result = "Added sales data transaction";
                        SimpleDebugHandler.Display($"Attendance added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    if (App.Engine.CurrentEnvironment == Database.Enums.EnvironmentMode.Development)
                        return;

                    // The sales change reaches every connected peer except this server, each under
                    // its own GUID-suffixed request id.
                    foreach (var liveSyncServer in App.LiveSyncServers)
                    {
                        if (liveSyncServer.ClientCommunication is { Connected: true } && !liveSyncServer.WorkstationName.Equals(WorkstationName, StringComparison.OrdinalIgnoreCase))
                        {
                            var data = new ClientServerRequest
                            {
                                Request = $"AddSalesItemChange_{Guid.NewGuid()}",
                                Data = result
                            };
                            liveSyncServer.Send(JsonConvert.SerializeObject(data), data.Request);
                        }
                    }
                    return;
                // Attendance history is stored with SaveAttendanceHistory. This case neither
                // forwards nor sends the attendance notification that AddAttendanceChange sends.
                case "AddAttendanceHistoryChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);

                        var attendanceHistory = JsonConvert.DeserializeObject<AttendanceHistory>(request.Data);
                        await App.Database.SaveAttendanceHistory(attendanceHistory!);

                        result = "Added";
                        SimpleDebugHandler.Display($"File added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // CaliberTypes records go through SaveCaliberTypesChangedAsync, and the reply and
                // error handling follow the simple store pattern.
                case "AddCaliberTypeChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<CaliberTypes>(request.Data);
                        await App.Database.SaveCaliberTypesChangedAsync(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // A WeaponTypes record is stored through SaveWeaponTypeTask, with no forwarding.
                case "AddWeaponTypeChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<WeaponTypes>(request.Data);
                        await App.Database.SaveWeaponTypeTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // An AttendanceStatusType record is stored through SaveAttendanceStatusTypeTask,
                // with no forwarding.
                case "AddAttendanceStatusTypeChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data);
                        await App.Database.SaveAttendanceStatusTypeTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // A MemberCategories record is stored through SaveMemberCategoriesTask, with no
                // forwarding.
                case "AddMemberCategoriesChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<MemberCategories>(request.Data);
                        await App.Database.SaveMemberCategoriesTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // A UserRoles record is stored through SaveUserRoleTask. Nothing is forwarded, so
                // other servers do not receive role changes through this case.
                case "AddUserRoleChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<UserRoles>(request.Data);
                        await App.Database.SaveUserRoleTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // A CanteenItems record is stored through SaveCanteenItemTask, with the usual
                // Added or error-message reply.
                case "AddCanteenItemChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<CanteenItems>(request.Data);
                        await App.Database.SaveCanteenItemTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Parses a Wallet, stores it through SaveFlushedWalletHistoryAsync, replies Added
                // flush data, and then forwards to peers outside Development mode.
                case "AddFlushedDataChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<Wallet>(request.Data);
                        await App.Database.SaveFlushedWalletHistoryAsync(item!);

                        result = "Added flush data";
                        SimpleDebugHandler.Display($"Added flush data");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    if (App.Engine.CurrentEnvironment == Database.Enums.EnvironmentMode.Development)
                        return;

                    // The forwarding runs even after a failed save, using the same peer filter as
                    // the other cases.
                    foreach (var liveSyncServer in App.LiveSyncServers)
                    {
                        if (liveSyncServer.ClientCommunication is { Connected: true } && !liveSyncServer.WorkstationName.Equals(WorkstationName, StringComparison.OrdinalIgnoreCase))
                        {
                            var data = new ClientServerRequest
                            {
                                Request = $"AddFlushedDataChange_{Guid.NewGuid()}",
                                Data = result
                            };
                            liveSyncServer.Send(JsonConvert.SerializeObject(data), data.Request);
                        }
                    }
                    return;
                // Unlike the other cases, this one keeps its own result variable and sends exactly
                // one reply after the save's try/catch, so success and failure share a single Send
                // call.
                case "AddIntroduceeChange":
                    // The variable always receives either Added or an exception message before the
                    // reply is built.
                    var resultAddIntroduceeChange = string.Empty;
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var introduceeRegister = JsonConvert.DeserializeObject<IntroduceeRegister>(request.Data);
                        await App.Database.SaveIntroduceeRegisterAsync(introduceeRegister!);

                        resultAddIntroduceeChange = "Added";
                        SimpleDebugHandler.Display($"Added");
                    }
                    catch (Exception ex)
                    {
                        resultAddIntroduceeChange = ex.Message;
                    }
                    // A failure of this Send is caught and is not reported to the caller; the
                    // shared result variable is the only thing it changes.
                    try
                    {
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = resultAddIntroduceeChange
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                    }
                    return;
                // Language change. The Data holds a Setting object saved through SaveSettingTask,
                // the same call that AddChangeSettingsChange uses.
                case "AddChangeLanguageSetting":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<Setting>(request.Data);
                        await App.Database.SaveSettingTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Read-only case. request.Data is only logged, and the reply Data is whatever
                // App.Database.Language() returns.
                case "AddAcquireLanguageSetting":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        // The language value becomes Data directly, as a plain string inside the
                        // reply, without being serialized on its own.
                        result = await App.Database.Language();

                        SimpleDebugHandler.Display($"Language=> {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // A SytarexTypes record is stored through SaveSytarexTypeTask, with no forwarding.
                case "AddSytarexTypeChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<SytarexTypes>(request.Data);
                        await App.Database.SaveSytarexTypeTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // The payload type is SytarexResults, saved through SaveSytarexResultTypeTask.
                case "AddSytarexResultTypeChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<SytarexResults>(request.Data);
                        await App.Database.SaveSytarexResultTypeTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // A SytarexCards save followed by the usual Development-mode check and forwarding
                // to peers, with a new GUID for each peer.
                case "AddSytarexCardChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<SytarexCards>(request.Data);
                        await App.Database.SaveSytarexCardTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    if (App.Engine.CurrentEnvironment == Database.Enums.EnvironmentMode.Development)
                        return;

                    // The card change goes to connected peers other than this server, whether or
                    // not the save above succeeded.
                    foreach (var liveSyncServer in App.LiveSyncServers)
                    {
                        if (liveSyncServer.ClientCommunication is { Connected: true } && !liveSyncServer.WorkstationName.Equals(WorkstationName, StringComparison.OrdinalIgnoreCase))
                        {
                            var data = new ClientServerRequest
                            {
                                Request = $"AddSytarexCardChange_{Guid.NewGuid()}",
                                Data = result
                            };
                            liveSyncServer.Send(JsonConvert.SerializeObject(data), data.Request);
                        }
                    }
                    return;
                // A UserTagTypes record is stored through SaveUserTagTypesTask, with no
                // forwarding.
                case "AddUserTagTypeChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<UserTagTypes>(request.Data);
                        await App.Database.SaveUserTagTypesTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Saves a UserTags record, then starts CallDispatcherAlert.
                case "UpdateUserTag":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<UserTags>(request.Data);
                        await App.Database.SaveUserTagTask(item!);

                        // CallDispatcherAlert runs on the thread pool and is not awaited, so the
                        // reply does not wait for the alert, and an exception it throws is not
                        // seen by this catch.
                        _ = Task.Run(() => CallDispatcherAlert());

                        // The reply text repeats the full raw request.Data.
                        result = $"Succesfully forwarded to UpdateUserTag alert message: {request.Data}";
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Saves a Setting, with the same payload type and save call as
                // AddChangeLanguageSetting.
                case "AddChangeSettingsChange":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        var item = JsonConvert.DeserializeObject<Setting>(request.Data);
                        await App.Database.SaveSettingTask(item!);

                        result = "Added";
                        SimpleDebugHandler.Display($"Item added: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Returns the output of App.Database.SettingsFile() as the reply Data; the request
                // payload is only logged.
                case "AddAcquireSettings":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        // result2 is local to this case, so the shared result stays empty on
                        // success and only the catch assigns it.
                        var result2 = await App.Database.SettingsFile();

                        SimpleDebugHandler.Display($"Settings=> {result2}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result2
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
                // Reports whether a shooting session is active, and shows a local alert when it
                // is.
                case "AddShowShooterProfile":
                    try
                    {
                        SimpleDebugHandler.Display(request.Data);
                        // If GetSetting returns null, or the setting's Value is null, the
                        // dereference on the next line throws and the catch replies with the
                        // message.
                        var setting = await App.Database.GetSetting("MH.SHOOTING.ACTIVITY");
                        // Only the text True, in any letter case, counts as an active session. Any
                        // other value, for example False or 1, counts as no session.
                        var isShooting = setting.Value.Equals("True", StringComparison.OrdinalIgnoreCase);
                        if (isShooting)
                        {
                            // When a session is active, this machine's AppShell shows an alert
                            // with translated texts in addition to the reply. The call is not
                            // awaited here.
                            App.AppShell.DisplayAlert(Program.GetTranslation("Message"), Program.GetTranslation("UnableToShowShooterProfileWhenInSession"), Program.GetTranslation("OK"));
                        }

                        // The reply is Caught for an active session and Succes otherwise, and the
                        // caller receives these exact spellings.
                        result = isShooting ? "Caught" : "Succes";
                        SimpleDebugHandler.Display($"Is there an active session: {result}");
                        var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        var customErrorResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{request.Request}",
                            Data = result
                        };
                        Send(JsonConvert.SerializeObject(customErrorResponse), $"Response_{request.Request}");
                    }
                    return;
            }
        }
    }
}
