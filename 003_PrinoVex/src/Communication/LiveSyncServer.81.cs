/*
 * Handles one decoded client request by switching on its type and replying over the same client
 * connection. A connect request stores the client's board in listOfBuild under the client IP and
 * cancels the shared token source. If the board's identifier names a stored shooter, it forwards
 * that shooter's attendances and the shooter record as one batch, then refreshes onboard member
 * status and broadcasts it. Lookup requests read shooters from CosmosDBService and return them as
 * JSON, while a gun cage request hands a shooter id to the channel service in the background. Each
 * reply is built with the engine's communications password and carries an ID derived from
 * request.Request.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Service;
using PrinoVex.Constant;
using PrinoVex.Cryptography;
using PrinoVex.Database.Models;
using PrinoVex.Database.Service;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Service;
using PrinoVex.ViewModel;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using IPAddress = System.Net.IPAddress;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// Replies are tagged "Response_" or "Error_" plus request.Request so the caller can match them
    /// to its request; any exception that escapes a case is swallowed by the outer catch.
    /// </summary>
    private async Task HandleClientRequestAsync(LiveSyncServer client, ClientServerRequest request)
    {
        try
        {
            switch (request.TypeOfRequest)
            {
                case TypeOfClientServerRequest.CLIENT_CONNECT:
                {
                    try
                    {
                        //Convert json to the model
                        RequestLiveSyncClientConnect board;
                        try
                        {
                            // The full connect model is tried first; if that throws, Data is read
                            // as a bare integer port instead, and if that also throws, the case's
                            // catch logs the error and no reply is sent.
                            board = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data, App.JsonSerializerSettings);
                        }
                        catch
                        {
                            board = new RequestLiveSyncClientConnect
                            {
                                PortNumber = JsonConvert.DeserializeObject<int>(request.Data)
                            };
                        }

                        // The key is the client IP string, so each address keeps at most one
                        // board; the log line fires only when an earlier entry was replaced.
                        if (listOfBuild.TryRemove(clientIpAddress.ToString(), out _))
                            AppendDebugLogFile("INFO", "ClientBuildRequestHandler", $"Removed existing placeholder for client {clientIpAddress}.");

                        // Both the add and update factories return the same board, so the stored
                        // value is identical whether the key is new or not.
                        listOfBuild.AddOrUpdate(clientIpAddress.ToString(), (Board)board, (_, _) => (Board)board);

                        // The type set here is overwritten with SERVER_INFO_RESPONSE before the
                        // reply goes out, so the client sees only the response type.
                        request.TypeOfRequest = TypeOfClientServerRequest.DISCONNECT_REQUEST;
                        sharedCancelTokenSource.Cancel();

                        ShooterDataModel? fullShooter = null;
                        // A null, empty or non-GUID identifier skips the lookup, so nothing is
                        // forwarded, but the server info reply is still sent.
                        if (Guid.TryParse(board.Identifier, out var shooterId))
                        {
                            fullShooter = await CosmosDBService.Instance.GetShooterAsync(shooterId).ConfigureAwait(false);
                        }

                        if (fullShooter != null)
                        {
                            var actions = new List<CommunicationModel>();
                            if (fullShooter.Attendances != null)
                            {
                                // One model is built per attendance, and each takes its CRUD_ID
                                // from that attendance.
                                foreach (var att in fullShooter.Attendances)
                                {
                                    var model = new CommunicationModel
                                    {
                                        LogAction = App.Resources.GetValue<string>("strSaveTransaction") + " [" + fullShooter.ArcheryClub + " / " + fullShooter.Name + "]",
                                        ActionLogged = DateTime.Now, TransactionType = TransactionType.Attendance, AttendanceModel = att, CRUD_ID = att.CRUD_ID,
                                    };
                                    actions.Add(model);
                                }
                            }

                            // Emit a synthetic CommunicationModel for the shooter itself
                            var shooterModel = new CommunicationModel
                            {
                                LogAction = App.Resources.GetValue<string>("strSaveTransaction") + " [" + fullShooter.ArcheryClub + " / " + fullShooter.Name + "]",
                                ActionLogged = DateTime.Now, TransactionType = TransactionType.Shooter, ShooterModel = fullShooter,
                                CRUD_ID = $"{fullShooter.PartitionKey}_{fullShooter.RowGuid}",
                            };
                            // The shooter record goes last, after its attendances; its CRUD_ID
                            // joins partition key and row GUID with an underscore, e.g. "P1_"
                            // followed by the GUID.
                            actions.Add(shooterModel);

                            // The shooter model was just added, so a found shooter always yields
                            // one forwarded batch.
                            if (actions.Any())
                                await ForwardBatch(actions);

                            try
                            {   
                                // A failure here is only logged as a warning and does not stop the
                                // connect reply below.
                                await OnboardMemberStatusService.Instance.Start();
                                WeakReferenceMessenger.Default.Send(new OnboardMemberChangedMessage(onboardMemberStatuses));
                            }
                            catch (Exception ex)
                            {
                                AppendDebugLogFile("WARN", "ClientBuildRequestHandler", $"Failed to sync onboard member status: {ex.Message}");
                            }
                        }

                        // The reply carries the server's own port and a request ID of "Response_"
                        // plus the original request, and it is sent as the whole request object
                        // rather than as a string.
                        request.Data = JsonConvert.SerializeObject(new ClientServerV54Response(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            PortNumber = App.Engine.Port,
                        });
                        request.TypeOfRequest = TypeOfClientServerRequest.SERVER_INFO_RESPONSE;
                        client.Send(request);
                    }
                    catch (Exception E)
                    {
                        LogError(E, "LIVE SYNC", "ClientConnect");
                    }
                    break;
                }
                case TypeOfClientServerRequest.GET_SHOOTER_BK53:
                    try
                    {
                        // Data must be a plain GUID string; a parse failure or lookup exception
                        // lands in the catch and returns the exception message under an "Error_"
                        // ID.
                        var rowguid = Guid.Parse(request.Data);
                        var shooter = await CosmosDBService.Instance.GetShooterAsync(rowguid).ConfigureAwait(false);
                        // A missing shooter is answered with empty Data under a "Response_" ID,
                        // not as an error.
                        if (shooter is null)
                        {
                            client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                { RequestID = $"Response_{request.Request}", Data = string.Empty, }),
                                $"Response_{request.Request}");
                            break;
                        }
                        // The shooter is serialized with the app settings and then embedded as a
                        // string inside the envelope, which uses default settings, so the client
                        // must deserialize twice.
                        var strShooter = JsonConvert.SerializeObject(shooter!, App.JsonSerializerSettings);
                        client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}", Data = strShooter,
                            }),
                            $"Response_{request.Request}");
                    }
                    catch (Exception E)
                    {
                        client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                { RequestID = $"Error_{request.Request}", Data = E.Message, }),
                            $"Error_{request.Request}");
                    }

                    break;

                case TypeOfClientServerRequest.WEB_UPDATE_LASTACTION_BYTIME:
                {
                    try
                    {
                        // All shooters are returned in one payload, with the same two-level
                        // serialization as the single-shooter lookup.
                        var shooters = await CosmosDBService.Instance.GetShootersAsync().ConfigureAwait(false);
                        if (shooters is null)
                            client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                    { RequestID = $"Response_{request.Request}", Data = string.Empty, }),
                                $"Response_{request.Request}");
                        var strShooters = JsonConvert.SerializeObject(shooters!, App.JsonSerializerSettings);
                        client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}", Data = strShooters,
                            }),
                            $"Response_{request.Request}");
                    }
                    catch (Exception E)
                    {
                        client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                { RequestID = $"Error_{request.Request}", Data = E.Message, }),
                            $"Error_{request.Request}");
                    }

                    break;
                }
                
                case TypeOfClientServerRequest.GUN_CAGE_DISPLAY:
                {
                    try
                    {
                        // Data here holds a JSON-encoded GUID, meaning a quoted string, unlike the
                        // bare GUID text expected by the shooter lookup.
                        var item = JsonConvert.DeserializeObject<Guid>(request.Data);
                        // The send is started without awaiting it, so the success reply confirms
                        // only the handoff, and errors from the channel service never reach this
                        // client.
                        Task.Run(async () => await spellenChannelService.SendCallTargetMessageAsync(item)).Forget();
                        var strEastablished = $"Succesfully updated forwarded to GunCageDisplay shooter rowguid: {item}";
                        client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                { RequestID = $"Response_{request.Request}", Data = strEastablished }),
                            $"Response_{request.Request}");
                    }
                    catch (Exception E)
                    {
                        // Errors in this case are returned under a "Response_" ID with the inner
                        // exception text appended, so the caller must inspect Data to tell failure
                        // from success.
                        client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                { RequestID = $"Response_{request.Request}", Data = E.Message + " Inner: " + E.InnerException, }),
                            $"Response_{request.Request}");
                    }

                    break;
                }

                default:
                    // Unrecognized request types get an "Error_" reply whose Data is the
                    // Failed_Error code name.
                    client.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            { RequestID = $"Error_{request.Request}", Data = GetCommunicationMessage.Failed_Error.ToString(), }),
                        $"Error_{request.Request}");
                    break;
            }
        }
        catch
        {
        }
    }
}
