/*
 * Runs a request/reply server for a payment processor peer: StartServerAsync binds a
 * ResponseSocket to the local IP and payment processor port, then awaits one text frame at a time
 * and hands it to ProcessRequest. ProcessRequest decrypts and deserializes the frame through
 * Receive, checks its authentication token against the engine's communications password, and
 * switches on the request name. Replies are encrypted and sent through Send. ServerAsync starts
 * the loop on a pool thread inside a NetMQRuntime unless the engine is standalone.
 * ShutdownApplication sets a flag that turns later authenticated requests into shutdown replies,
 * and the keep-alive timer handler closes and clears the socket, after which Send and
 * ProcessRequest do nothing.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal class PaymentProcessorServer
{
    #region Data members

    /// <summary>
    /// Null until StartServerAsync binds it, and set back to null by KeepAliveTimer_Elapsed; Send
    /// and ProcessRequest test it so they skip their work once it is gone.
    /// </summary>
    private ResponseSocket? _ResponseSocket;
    /// <summary>
    /// Cancelled only when the receive loop ends through cancellation; no other code in this class
    /// reads it.
    /// </summary>
    private CancellationTokenSource _Cts = new();
    /// <summary>
    /// Set by ShutdownApplication and never cleared here, so once set every later authenticated
    /// request gets the shutdown reply.
    /// </summary>
    private bool _ApplicationShutdownRequested = false;

    private readonly ILogger<PaymentProcessorServer> _Log = App.Engine.LogFactory.CreateLogger<PaymentProcessorServer>();
    /// <summary>
    /// Its Elapsed handler is attached in ServerAsync and detached again in ReleaseReferences
    /// before the timer is disposed.
    /// </summary>
    private readonly System.Timers.Timer _KeepAliveTimer = new();

    #endregion


    #region Events that can be fired

    public delegate void CCDTASHandler(PaymentProcessorServer source, ClientServerRequest args);

    /// <summary>
    /// Raised from the CCDTAS case only after that request's reply has been sent, so subscribers
    /// run after the client already has its answer.
    /// </summary>
    public event CCDTASRequestHandler? OnCCDTAS;

    #endregion



    #region Helper methods

    /// <summary>
    /// Binds the socket, then repeats receive, process, receive. Because ProcessRequest is awaited
    /// before the next receive, requests are handled strictly one at a time, and each reply goes
    /// out before the socket receives again.
    /// </summary>
    public async Task StartServerAsync(CancellationToken token)
    {
        this._ResponseSocket = new ResponseSocket(CommunicationParameters.ServerEndpoint(App.Engine.LocalIP, CommunicationPorts.PaymentProcessorPort));

        if (_Log.IsEnabled(LogLevel.Information))
        {
            _Log.LogInformation("PaymentProcessorServer is listening for requests on port {port}.", CommunicationPorts.PaymentProcessorPort);
        }
       
        try
        {
            // The token is only tested between requests; a cancel while waiting on a frame
            // surfaces instead as OperationCanceledException from the receive call.
            while (!token.IsCancellationRequested)
            {
                if (_Log.IsEnabled(LogLevel.Debug))
                {
                    _Log.LogDebug("Wait until ready processing request...");
                }

                // The tuple holds the frame text and a flag for further frames; only the text is
                // used later.
                var resultTask = this._ResponseSocket.ReceiveFrameStringAsync(token);
                var result = await resultTask;

                await ProcessRequest(result);
            }
        }
        catch (OperationCanceledException)
        {
            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("Received a cancellation request. Processing stopped.");
            }

            // On cancellation the engine is told that both receiving and sending are complete
            // before the shared source is cancelled.
            App.Engine.PaymentProcessorReceiveCompleted();
            App.Engine.PaymentProcessorSendCompleted();
            _Cts.Cancel();
        }
        catch (Exception E)
        {
            // Any other exception is caught outside the while loop, so the loop ends and the
            // server stops listening until ServerAsync runs again.
            _Log.LogError(E, "Error receiving data.");
            System.Diagnostics.Debugger.Break();
        }
    }


    private async Task ProcessRequest((string RequestText, bool HasMore) result)
    {
        try
        {
            // Without a socket there is nothing to reply on, so the request is dropped without an
            // answer.
            if (this._ResponseSocket is null)
            {
                return;
            }

            // Receive never returns null; a frame that deserializes to nothing goes to the else
            // branch at the end of this method.
            var request = Receive(result.RequestText);
            if (!string.IsNullOrEmpty(request.Request))
            {
                // CompareTo returns 0 only for an equal string and returns non-zero for a null
                // token, so a request without a token is rejected here.
                if (App.Engine.CommunicationsPassword.CompareTo(request.AuthenticationToken) != 0)
                {
                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("PaymentProcessor_Server: Authentication token mismatch.");
                    }

                    // The rejection reply is built from the client's own token rather than the
                    // communications password.
                    this.Send(JsonConvert.SerializeObject(
                        new ClientServerRequestResponse(request.AuthenticationToken)
                        {
                            RequestID = "Response_wrong_token",
                            Data = "Request rejected; client is sending the wrong communications token."
                        }),
                        "Response_wrong_token");
                    return;
                }

                if (_Log.IsEnabled(LogLevel.Debug))
                {
                    _Log.LogDebug("PaymentProcessor_Server: Processing request: {request}", request.Request);
                }

                // The shutdown check comes after authentication, so a client with the wrong token
                // still gets the wrong-token reply.
                if (_ApplicationShutdownRequested)
                {
                    this.Send(JsonConvert.SerializeObject(
                        new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_Application_Shutdown",
                            Data = "The application is shutting down, no further requests will be processed."
                        }),
                        "Response_Application_Shutdown");
                    return;
                }

                // In each case the reply's RequestID is "Response_" followed by the request name,
                // except in the default case.
                switch (request.Request)
                {
                    case "KeepAlive":
                        {
                            var returnValue = string.Empty;
                            // For example, Data "x" yields "Receive a KeepAlive message( message
                            // date: x)", which is echoed back.
                            returnValue = string.Concat("Receive a ", request.Request, " message( message date: ", request.Data, ")");

                            this.Send(JsonConvert.SerializeObject(
                                new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Data = returnValue
                                }),
                            "Response_" + request.Request);

                            break;
                        }

                    case "GetWallet":
                        {
                            string returnValue = string.Empty;
                            string.Concat("Receive a ", request.Request, " message( message date: ", request.Data, ")");
                            var wr = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
                            wr.RequestID = "Response_" + request.Request;
                            var response = wr;
                            // Guid.Parse throws on a malformed member id; the outer catch then
                            // sends the error reply.
                            var wallet = await App.Engine.Database.GetWalletByMemberRowGuid(Guid.Parse(request.Data));
                            // The wallet is serialized into Data and then the whole response is
                            // serialized again, so the client has to deserialize twice to reach
                            // the wallet.
                            response.Data = JsonConvert.SerializeObject(wallet);
                            this.Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
                            break;
                        }

                    case "SaveWalletTransactionHistory":
                        {
                            var returnValue = string.Empty;
                            string.Concat("Receive a ", request.Request, " message( message date: ", request.Data, ")");

                            // JSON that deserializes to null becomes an empty list, which passes
                            // the check below and is still handed to the engine.
                            var wth = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data) ?? [];
                            // Every item is checked before anything is saved; a single item with
                            // an empty member id rejects the whole batch with FAILED and skips the
                            // update.
                            foreach(var item in wth)
                            {
                                if (item.MemberRowGuid == Guid.Empty)
                                {
                                    this.Send(JsonConvert.SerializeObject(
                                        new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + request.Request,
                                            Data = "FAILED"
                                        }),
                                    "Response_" + request.Request);
                                    return;
                                }
                            }
                            App.Engine.PP_UpdateWalletTransactionHistory(wth, true);

                            this.Send(JsonConvert.SerializeObject(
                                new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Data = "SUCCES"
                                }),
                            "Response_" + request.Request);

                            break;
                        }

                    case "SaveSalesDataHistory":
                        {
                            var returnValue = string.Empty;
                            string.Concat("Receive a ", request.Request, " message( message date: ", request.Data, ")");

                            // JSON that deserializes to null is replaced by a new
                            // SalesDataHistory, which then goes through the same empty member id
                            // check.
                            var sdh = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data) ?? new SalesDataHistory();
                            // An empty member id answers FAILED and breaks out before
                            // PP_UpdateSalesDataHistory is called.
                            if (sdh.MemberRowGuid == Guid.Empty)
                            {
                                this.Send(JsonConvert.SerializeObject(
                                    new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                    {
                                        RequestID = "Response_" + request.Request,
                                        Data = "FAILED"
                                    }),
                                "Response_" + request.Request);
                                break;
                            }
                            App.Engine.PP_UpdateSalesDataHistory(sdh, true);

                            this.Send(JsonConvert.SerializeObject(
                                new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Data = "SUCCES"
                                }),
                            "Response_" + request.Request);

                            break;
                        }

                    case "Request_PPC_Connect":
                        {
                            var returnValue = string.Empty;

                            // JSON that deserializes to null becomes a default
                            // RequestPaymentProcessorConnect, which is still passed to
                            // ConnectBackRequest.
                            var requestdata = JsonConvert.DeserializeObject<RequestPaymentProcessorConnect>(request.Data) ?? new();

                            try
                            {
                                // The boolean result maps to "success" or "failed". An exception
                                // is caught locally, so its message becomes the reply Data instead
                                // of reaching the outer catch.
                                if (App.Engine.MessageQueue.ConnectBackRequest(requestdata))
                                {
                                    returnValue = "success";
                                }
                                else
                                {
                                    returnValue = "failed";
                                }
                            }
                            catch (Exception ex)
                            {
                                returnValue = ex.Message;
                            }

                            this.Send(JsonConvert.SerializeObject(
                                new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Data = returnValue
                                }),
                            "Response_" + request.Request);

                            break;
                        }

                    case "ConnectionOpen":
                        {
                            var returnValue = string.Empty;
                            returnValue = "Succesfully opened the payment processor connection";
                            // The reply is sent before the message queue is told that the
                            // connection opened.
                            this.Send(JsonConvert.SerializeObject(
                                new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + request.Request,
                                    Data = returnValue
                                }),
                            "Response_" + request.Request);

                            App.Engine.MessageQueue.ConnectionOpened(request, DnsResponderAnnounce.eMessageType.payment_processor_port);

                            break;
                        }

                    case "CCDTAS":
                        {
                            var returnValue = string.Empty;
                            returnValue = string.Concat("Receive a ", request.Request, " message( message date: ", request.Data, ")");

                            this.Send(JsonConvert.SerializeObject(
                                    new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                    {
                                        RequestID = "Response_" + request.Request,
                                        Data = returnValue
                                    }),
                                 "Response_" + request.Request);

                            // The notification goes to subscribers after the acknowledgement has
                            // been sent.
                            OnCCDTAS?.Invoke(App.Engine.MessageQueue, request, DnsResponderAnnounce.eMessageType.payment_processor_port);

                            break;
                        }

                    default:
                        {
                            // RequestID carries the raw received frame text, which is the
                            // encrypted form before Receive decrypted it, not the request name.
                            this.Send(JsonConvert.SerializeObject(
                                new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Failed - unknown command: " + result.RequestText,
                                    Data = string.Empty,
                                }),
                             "Response_" + request.Request);

                            if (_Log.IsEnabled(LogLevel.Information))
                            {
                                _Log.LogInformation("Server request unknown: {item}", result.RequestText);
                            }

                            // The alert is marshalled to the UI thread and not awaited, so the
                            // server keeps processing without waiting for the user to dismiss it.
                            MainThread.BeginInvokeOnMainThread(async () =>
                                await App.Page.DisplayAlertAsync("Server request unknown: \r\n\r\n", result.RequestText, "Okay"));

                            break;
                        }
                }
            }
            else
            {
                // Reached when the decrypted request has no name, including when deserialization
                // returned nothing.
                _Log.LogInformation("PaymentProcessor_Server: Request is NULL?");

                this.Send(JsonConvert.SerializeObject(
                    new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = "Failed - unknown request structure: " + result.RequestText,
                        Data = string.Empty
                    }),
                "Failed - unknown request structure: " + result.RequestText);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged with an empty message, so the exception itself carries all the
            // detail.
            _Log.LogError(ex, "");
            // A response socket must answer each request once; reply here if nothing was sent.
            if (_ResponseSocket?.HasOut == true)
                this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_Error", Data = "Failed - " + ex.Message }), "Response_Error");
        }
    }


    /// <summary>
    /// Returns a completed task in every case; the work happens on the background thread it starts.
    /// </summary>
    public Task ServerAsync(CancellationToken token)
    {
        if (App.Engine.IsStandAlone)
        {
            // In standalone mode no socket is bound and the keep-alive handler is not attached.
            return Task.CompletedTask;
        }

        // StartServerAsync is started without being awaited, so this method returns before the
        // socket is bound and its exceptions are not observed here. NetMQ's async receive runs
        // on the runtime that blocks this pool thread.
        Task.Run(() => { using var runtime = new NetMQRuntime(); runtime.Run(StartServerAsync(token)); });

        // The handler is attached right after the background task is queued, so it can fire before
        // the socket has been bound.
        _KeepAliveTimer.Elapsed += KeepAliveTimer_Elapsed;

        return Task.CompletedTask;
    }


    /// <summary>
    /// The task is discarded, which loses nothing because ServerAsync always returns an
    /// already-completed task.
    /// </summary>
    public void Start(CancellationToken token) => ServerAsync(token);

    /// <summary>
    /// Only the timer is released; the receive loop keeps running until the token passed to Start
    /// is cancelled.
    /// </summary>
    public void Stop() => ReleaseReferences();

    /// <summary>
    /// Later requests are refused with a shutdown reply.
    /// </summary>
    public void ShutdownApplication() => _ApplicationShutdownRequested = true;

    /// <summary>
    /// Detaches the keep-alive handler and disposes the keep-alive timer.
    /// </summary>
    public void ReleaseReferences()
    {
        // The handler is detached before the timer is disposed.
        _KeepAliveTimer.Elapsed -= KeepAliveTimer_Elapsed;
        _KeepAliveTimer.Dispose();
    }


    /// <summary>
    /// Decrypts the frame with the communications password, then deserializes it. A null result is
    /// replaced by a request built from an empty string and IPAddress.None addresses, so callers
    /// never receive null.
    /// </summary>
    public static ClientServerRequest Receive(string incomingdata)
    {
        var text = BrivevioCrypto.DecryptString(
            incomingdata,
            App.Engine.CommunicationsPassword);

        var result = JsonConvert.DeserializeObject<ClientServerRequest>(text)
            ?? new ClientServerRequest(string.Empty, System.Net.IPAddress.None, System.Net.IPAddress.None);

        return result;
    }


    /// <summary>
    /// fromRequest is passed to EncryptString as its third argument. If the socket is null, the
    /// message is dropped without notifying the engine.
    /// </summary>
    private void Send(string message, string fromRequest = "")
    {
        if (this._ResponseSocket is not null)
        {
            // The frame is sent between two engine notifications, one before and one after.
            App.Engine.PaymentProcessorSendingData();
            _ResponseSocket.SendFrame(BrivevioCrypto.EncryptString(message, App.Engine.CommunicationsPassword, fromRequest));
            App.Engine.PaymentProcessorSendData();
        }
    }


    /// <summary>
    /// Closes and disposes the socket, then sets the field to null, after which Send and
    /// ProcessRequest skip their work; the check keeps a second elapse from closing it twice.
    /// </summary>
    private void KeepAliveTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        if (this._ResponseSocket is not null)
        {
            this._ResponseSocket.Close();
            this._ResponseSocket.Dispose();
            this._ResponseSocket = null;

            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("Any chance the responder is done?");
            }
        }
    }

    #endregion

}
