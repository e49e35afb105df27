/*
 * Runs a request/response endpoint that mobile clients call on this station's local IP and mobile
 * announce port, unless the engine runs stand-alone. Start hands StartServerAsync to a pool
 * thread, which hosts a NetMQRuntime driving ServerAsync until _Cts is cancelled. ServerAsync
 * binds the ResponseSocket and loops: it receives one frame and awaits ProcessRequest for it.
 * ProcessRequest decrypts the frame, checks the request name, version, token and shutdown flag in
 * turn, and then dispatches on the request name. Its replies are JSON responses, encrypted by
 * Send, and each handled request gets exactly one reply, as the response socket requires.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using NetMQ;
using NetMQ.Sockets;
using System.Net;
using System.Net.Sockets;

namespace PrinoVex.Communication
{
    /// <summary>
    /// The responder application will make a service available...
    /// </summary>
    internal class MobileAnnounceServer
    {
        /// <summary>
        /// Handler shape taking the server that received the request and the parsed request.
        /// </summary>
        public delegate void CCDTASHandler(MobileAnnounceServer source, ClientServerRequest args);

        /// <summary>
        /// Raised only in the CCDTAS branch, after the reply has been sent, with the message queue,
        /// the request and the mobile announce message type.
        /// </summary>
        public event CCDTASRequestHandler? OnCCDTAS;

        /// <summary>
        /// Created in ServerAsync and closed and set to null in StartServerAsync's finally block;
        /// ProcessRequest returns at once when it is null.
        /// </summary>
        private ResponseSocket? _ResponseSocket;
        /// <summary>
        /// Its token is passed to runtime.Run, so cancelling it through Stop or at loop exit ends
        /// the runtime; it is created once and never replaced.
        /// </summary>
        private CancellationTokenSource _Cts = new CancellationTokenSource();
        /// <summary>
        /// Set by ShutdownApplication; it is checked only after a request passes the version and
        /// token checks, so only valid clients get the shutdown reply.
        /// </summary>
        private bool _ApplicationShutdownRequested = false;
        private readonly ILogger<MobileAnnounceServer> _Log;

        public MobileAnnounceServer()
        {
            // Needs App.Engine and its LogFactory to exist before the server is built.
            _Log = App.Engine.LogFactory.CreateLogger<MobileAnnounceServer>();
        }

        /// <summary>
        /// Start the service. The service will be started asynchronously and the task 
        /// is not awaited by the caller.
        /// </summary>
        /// <param name="token">Cancellation token.</param>
        public void Start(CancellationToken token)
        {
            // In stand-alone mode no socket is bound and no task starts.
            if (App.Engine.IsStandAlone == false)
            {
                // The task is not awaited, so StartServerAsync catches and logs its own failures.
                Task.Run(() => StartServerAsync(token));
            }
        }

        /// <summary>
        /// Despite the name it is synchronous: it blocks its pool thread until runtime.Run returns.
        /// </summary>
        private void StartServerAsync(CancellationToken token)
        {
            // The runtime gives the socket's async receive its scheduler; disposing it ends that
            // support once the server stops.
            using (var runtime = new NetMQRuntime())
            {
                try
                {
                    // Blocks until ServerAsync finishes or _Cts is cancelled, whichever comes
                    // first.
                    runtime.Run(_Cts.Token, ServerAsync(token));
                }
                catch (Exception ex)
                {
                    _Log.LogError(ex, "MobileAnnounceServer: Error in runtime.");
                    System.Diagnostics.Debugger.Break();
                }
                finally
                {
                    // Resets the engine's receive and send indicators however the runtime ended,
                    // normally or by exception.
                    App.Engine.MobileAnnounceReceiveCompleted();
                    App.Engine.MobileAnnounceSendCompleted();

                    // The socket is closed, disposed and cleared here, after the runtime no longer
                    // drives ServerAsync.
                    _ResponseSocket?.Close();
                    _ResponseSocket?.Dispose();
                    _ResponseSocket = null;

                    _Log.LogInformation("NetMQRuntime for the MobileAnnounceServer is finalized.");
                }
            }
        }

        /// <summary>
        /// Processes incoming clients.
        /// </summary>
        private async Task ServerAsync(CancellationToken token)
        {
            // In NetMQ the "@" prefix binds the socket rather than connecting out, here on this
            // station's sync address.
            _ResponseSocket = new ResponseSocket(CommunicationParameters.ServerEndpoint(App.Engine.LocalIP, CommunicationPorts.MobileAnnouncePort));
            _Log.LogInformation("MobileAnnounceServer is listening for requests on port {port}.", CommunicationPorts.MobileAnnouncePort);

            try
            {
                // The loop watches the token passed to Start, while the runtime watches _Cts;
                // either can end the server.
                while (token.IsCancellationRequested == false)
                {
                    _Log.LogDebug("Wait until ready processing request...");

                    // Returns the frame text with a more-frames flag; when the token is cancelled
                    // during the wait it throws OperationCanceledException into the catch below.
                    var requestType = await _ResponseSocket!.ReceiveFrameStringAsync(token);

                    // Awaited so the next receive waits for this reply, keeping the
                    // receive-then-send alternation a response socket requires.
                    await ProcessRequest(requestType);
                }

                _Log.LogInformation("Received a cancellation request. Processing stopped.");
                // On a normal loop exit the indicators are reset and _Cts is cancelled, so
                // runtime.Run returns.
                App.Engine.MobileAnnounceReceiveCompleted();
                App.Engine.MobileAnnounceSendCompleted();
                _Cts.Cancel();
            }
            catch (OperationCanceledException)
            {
                // The token mostly ends the wait for a request: the runtime is stopped the same
                // way, while it still runs (a later Stop then finds _Cts cancelled already).
                _Cts.Cancel();
            }
            catch (Exception ex)
            {
                // Any other failure ends ServerAsync, and so the runtime, after it is logged.
                _Log.LogError(ex, "Error receiving data.");
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Item1 holds the encrypted frame text; the more-frames flag in Item2 is not read.
        /// </summary>
        private async Task ProcessRequest((string,bool) result)
        {
            try
            {
                if (_ResponseSocket == null)
                {
                    return;
                }

                // A frame that decrypts to JSON null becomes a request with an empty name, which
                // the next check rejects.
                ClientServerRequest request = Receive(result.Item1);

                // With no request name the reply goes out as plain JSON via SendFrame, not through
                // Send, and its RequestID echoes the raw frame.
                if (string.IsNullOrEmpty(request.Request))
                {
                    _Log.LogInformation("Request is NULL?");

                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(
                        new ClientServerRequestResponse(string.Empty)
                        {
                            RequestID = "Failed - unknown request structure: " + result.Item1,
                            Data = string.Empty
                        }), false);
                    App.Engine.MobileAnnounceSendCompleted();
                    return;
                }
                else if (App.Engine.CurrentVersion.CompareTo(request.Version) != 0)
                {
                    // The version must match exactly: a client sending "1.2" to an engine at "1.3"
                    // is rejected, and this reply too is sent unencrypted.
                    _Log.LogInformation("Request has wrong message version:{version}", request.Version + " expected: " + App.Engine.CurrentVersion);

                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(
                        new ClientServerRequestResponse(request.AuthenticationToken)
                        {
                            RequestID = "Response_Error",
                            Data = "Failed - wrong version: " + request.Version
                        }), false);
                    App.Engine.MobileAnnounceSendCompleted();
                    return;
                }
                else if (App.Engine.CommunicationsPassword.CompareTo(request.AuthenticationToken) != 0)
                {
                    // This reply goes through Send, so it is encrypted with this station's
                    // password, not the client's.
                    _Log.LogInformation("Authentication token mismatch.");
                    Send(JsonConvert.SerializeObject(
                        new ClientServerRequestResponse(request.AuthenticationToken)
                        {
                            RequestID = "Response_wrong_token",
                            Data = "Request rejected; client is sending the wrong communications token."
                        }), "Response_wrong_token");
                    return;
                }

                _Log.LogDebug("Processing request: {request}", request.Request);

                // Even during shutdown a reply is still sent, because the response socket cannot
                // take another request until it answers this one.
                if (_ApplicationShutdownRequested)
                {
                    Send(JsonConvert.SerializeObject(
                        new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_Application_Shutdown",
                            Data = "The application is shutting down, no further requests will be processed."
                        }), "Response_Application_Shutdown");
                    return;
                }

                // Each case sends its reply first and then acts on the engine, so a failure in
                // that later step cannot stop the client from getting its answer.
                switch (request.Request)
                {
                    case "Request_MAC_Connect":
                    {
                        string announceResponse = string.Empty;

                        try
                        {
                            // Data carries a nested JSON payload; a null result is replaced by a
                            // default request object.
                            RequestMobileAnnounceClientConnect s_Request = JsonConvert.DeserializeObject<RequestMobileAnnounceClientConnect>(request.Data) ?? new RequestMobileAnnounceClientConnect();

                            // Any exception becomes the reply text, so the client learns the
                            // reason while the single reply is still sent.
                            announceResponse = App.Engine.MessageQueue.ConnectBackRequest(s_Request) ? "success" : "failed";
                        }
                        catch (Exception ex)
                        {
                            announceResponse = ex.Message;
                        }

                        Send(JsonConvert.SerializeObject(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = announceResponse
                            }), "Response_" + request.Request);
                        break;
                    }
                    case "ConnectionOpen":
                    {
                        var responsOpenConnection = string.Empty;

                        responsOpenConnection = "Succesfully opened the mobile announce connection";

                        Send(JsonConvert.SerializeObject(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = responsOpenConnection
                            }), "Response_" + request.Request);
                        // If this throws, the reply is already out, so the catch block's HasOut
                        // check stops a second reply.
                        App.Engine.MessageQueue.ConnectionOpened(request, DnsResponderAnnounce.eMessageType.mobile_announce_port);
                        break;
                    }
                    case "ConnectionClose":
                    {
                        var closeConnectionResponse = string.Empty;

                        closeConnectionResponse = "Succesfully closed the announce connection.";

                        Send(JsonConvert.SerializeObject(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = closeConnectionResponse
                            }), "Response_" + request.Request);
                        App.Engine.MessageQueue.ServerClientConnectionClosed(request, DnsResponderAnnounce.eMessageType.mobile_announce_port);
                        break;
                    }
                    case "KeepAlive":
                    {
                        var keepAliveResponse = string.Empty;

                        // Example: a KeepAlive with Data "X" is answered with "Receive a KeepAlive
                        // message( message date: X)".
                        keepAliveResponse = "Receive a " + request.Request + " message( message date: " + request.Data + ")";

                        Send(JsonConvert.SerializeObject(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = keepAliveResponse
                            }), "Response_" + request.Request);
                        break;
                    }
                    case "CCDTAS":
                    {
                        var ccdtasResponse = string.Empty;

                        ccdtasResponse = "Receive a " + request.Request + " message( message date: " + request.Data + ")";

                        Send(JsonConvert.SerializeObject(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = ccdtasResponse
                            }), "Response_" + request.Request);
                        // Subscribers run on the runtime's thread, after the client has been
                        // answered.
                        OnCCDTAS?.Invoke(App.Engine.MessageQueue, request, DnsResponderAnnounce.eMessageType.mobile_announce_port);
                        break;
                    }
                    case "MobileAnnounce":
                    {
                        var mobileAnnounceResponse = string.Empty;

                        mobileAnnounceResponse = "Receive a " + request.Request + " message( message date: " + request.Data + ")";

                        Send(JsonConvert.SerializeObject(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = mobileAnnounceResponse
                            }), "Response_" + request.Request);
                        // The engine learns of the announce only after the reply has gone out.
                        App.Engine.MessageQueue.MobileAnnounceReceived(request);
                        break;
                    }
                    default:
                    {
                        // RequestID echoes the raw encrypted frame, while the encryption key
                        // argument still follows the "Response_" plus name pattern.
                        Send(JsonConvert.SerializeObject(
                            new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Failed - unknown command: " + result.Item1,
                                Data = string.Empty
                            }), "Response_" + request.Request);
                        // ProcessRequest runs on the runtime's thread, so the alert is marshalled
                        // to the UI thread and not awaited here.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await App.Page.DisplayAlertAsync("Server request unknown: \r\n\r\n", result.Item1, "Okay");
                        });
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from decrypting, parsing or dispatching lands here.
                _Log.LogError(ex, "");

                // A response socket must answer each request once; reply here if nothing was sent.
                if (_ResponseSocket != null && _ResponseSocket.HasOut)
                {
                    _ResponseSocket.SendFrame(JsonConvert.SerializeObject(
                        new ClientServerRequestResponse(string.Empty)
                        {
                            RequestID = "Response_Error",
                            Data = "Failed - " + ex.Message
                        }), false);
                }
                System.Diagnostics.Debugger.Break();
            }

            // Reached after every switch case and after the catch; the early-return branches skip
            // it, and the name and version branches make this call themselves.
            App.Engine.MobileAnnounceSendCompleted();
            _Log.LogDebug("Finished processing request...");
        }

        private ClientServerRequest Receive(string message)
        {
            // Decrypts with the shared communications password; if decryption or parsing throws,
            // ProcessRequest's catch sends the error reply.
            message = BrivevioCrypto.DecryptString(message, App.Engine.CommunicationsPassword);

            App.Engine.MobileAnnounceSendCompleted();

            // A null deserialization falls back to an empty request with IPAddress.None for both
            // addresses.
            return JsonConvert.DeserializeObject<ClientServerRequest>(message) ?? new ClientServerRequest(string.Empty, IPAddress.None, IPAddress.None);
        }

        /// <summary>
        /// Encrypts the reply with the communications password and the response name as a third
        /// argument, and sends it as one frame.
        /// </summary>
        private void Send(string message, string requestResponse)
        {
            // The indicator calls run in a fixed order around the send: receiving, then receive
            // completed, then sending, and ProcessRequest later marks the send completed.
            App.Engine.MobileAnnounceReceiving();
            _ResponseSocket?.SendFrame(BrivevioCrypto.EncryptString(message, App.Engine.CommunicationsPassword, requestResponse), false);
            App.Engine.MobileAnnounceReceiveCompleted();
            App.Engine.MobileAnnounceSending();
        }

        public void Pause()
        {
            _Log.LogInformation("Not implemented yet...");
        }

        public void Resume()
        {
            _Log.LogInformation("Not implemented yet...");
        }

        /// <summary>
        /// Stop the service.
        /// </summary>
        public void Stop()
            => _Cts.Cancel();

        /// <summary>
        /// If this is invoked the announce server will refuse new requests.
        /// </summary>
        public void ShutdownApplication()
            => _ApplicationShutdownRequested = true;
    }
}
