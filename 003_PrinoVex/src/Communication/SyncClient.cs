/*
 * Queues requests for one remote station and sends them one at a time over a NetMQ request socket,
 * handing each reply to the derived class's ProcessResponse. Start or StartClientAsync(port,
 * fingerprint) queues a ConnectionOpen request and then runs ClientAsync on a dedicated NetMQ
 * runtime on the thread pool. ClientAsync connects, waits for the monitor's Connected event and
 * then loops: it sends the head of the queue, waits until _ReadyForNextcommand is set, and reports
 * an empty queue once per idle stretch. A keep-alive timer queues KeepAlive requests, and a
 * no-data trigger abandons a reply wait after five minutes; Stop cancels all of this and clears
 * the queue.
 */
#nullable enable
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NetMQ;
using NetMQ.Monitoring;
using NetMQ.Sockets;
using Makaretu.Dns;
using Newtonsoft.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Helpers;
using TriggerOnDelayCompleted = PrinoVex.Helpers.TriggerOnDelayCompleted;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
namespace PrinoVex.Communication;
internal abstract class SyncClient
{
    /// <summary>
    /// Connection states; new_connection is the starting value and the others are set by the socket
    /// monitor handlers and by StartClientAsync when the runtime ends.
    /// </summary>
    internal enum EnumSyncClientConnectionStatus { new_connection, connection_accepted, connection_established, connection_closed, connection_failed, connection_terminated };
    private EnumSyncClientConnectionStatus _ConnectionStatus = EnumSyncClientConnectionStatus.new_connection;
    private readonly ILogger<SyncClient> _Log;
    public delegate void DisconnectedHandler(SyncClient source, EventArgs args);
    public event DisconnectedHandler? OnDisconnected;

    public delegate void ConnectedHandler(SyncClient source, EventArgs args);
    public event ConnectedHandler? OnConnected;

    public delegate void QueueEmptyHandler(SyncClient source, EventArgs args);
    public event QueueEmptyHandler? OnQueueEmpty;
    /// <summary>
    /// Fires KeepAliveTimer_OnDelayCompleted after CommunicationParameters.ConstKeepAliveInterval;
    /// it is first armed once the connection is up and is re-armed by each KeepAlive.
    /// </summary>
    protected readonly TriggerOnDelayCompleted _KeepAliveTimer;
    /// <summary>
    /// Armed for each request that waits for a reply; if it fires, it cancels
    /// _WaitingForDataTokenSource so the wait in ReceiveClientData ends.
    /// </summary>
    protected readonly TriggerOnDelayCompleted _NoDataReceivedTrigger;
    /// <summary>
    /// Replaced by a new source each time the no-data trigger fires, so a request that times out
    /// does not leave the next request's wait already cancelled.
    /// </summary>
    protected CancellationTokenSource _WaitingForDataTokenSource;
    protected IPAddress? _LocalIP;
    protected int _LocalPort;
    protected IPAddress? _RemoteIP;
    protected int _RemotePort;
    protected Guid _FingerPrint;
    private CancellationTokenSource _Cts;
    private RequestSocket? _RequestSocket;
    /// <summary>
    /// A count of one makes this semaphore a lock around _requests, which the send loop and callers
    /// on other threads both touch.
    /// </summary>
    private Semaphore _RequestsSemaphore;
    private List<ClientServerRequest> _requests;
    /// <summary>
    /// The send loop waits until this is true before it takes the next request. ReceiveClientData
    /// sets it to true only on timeout or error; because the field is protected, ProcessResponse
    /// implementations can set it as well.
    /// </summary>
    protected bool _ReadyForNextcommand;
    private bool _TerminateAfterLastMessage = false;

    public EnumSyncClientConnectionStatus ConnectionStatus => _ConnectionStatus;
    public IPAddress? RemoteIP => _RemoteIP;
    public int RemotePort => _RemotePort;
    public int LocalPort => _LocalPort;
    public int QueueCount => _requests.Count;

    protected abstract Task ProcessResponse((string, bool) data);

    protected SyncClient()
    {
        _Log = App.Engine.LogFactory.CreateLogger<SyncClient>();
        _KeepAliveTimer = new TriggerOnDelayCompleted();
        _NoDataReceivedTrigger = new TriggerOnDelayCompleted();
        _WaitingForDataTokenSource = new CancellationTokenSource();
        _Cts = new CancellationTokenSource();
        _RequestsSemaphore = new Semaphore(1, 1);
        _requests = new List<ClientServerRequest>();
    }

    /// <summary>
    /// Connects to the service a discovered host announced and starts sending the queue; the
    /// token stops the client.
    /// </summary>
    public void Start(BrivevioDnsServerResponse server, CancellationToken token)
    {
        _RemoteIP = server.ClientIP;
        // Cancelling the caller's token stops the client through Stop.
        token.Register(Stop);
        StartClientAsync(server.Port, server.FingerPrint);
    }

    /// <summary>
    /// Hooks for the derived clients to show sending on the status bar.
    /// </summary>
    protected virtual void SendStarted() { }

    protected virtual void SendCompleted() { }

    /// <summary>
    /// Turns an encrypted reply frame into a response object through DecryptResponse.
    /// </summary>
    protected ClientServerRequestResponse Receive(string data) => DecryptResponse(data);

    public void StartClientAsync(IPAddress ip, int port)
    {
        try
        {
            // NetMQRuntime.Run blocks this thread until ClientAsync completes, so every statement
            // after it runs only once the client loop has ended.
            using var runtime = new NetMQRuntime();
            runtime.Run(ClientAsync(ip, port, _Cts.Token));
            runtime.Dispose();
            _ConnectionStatus = EnumSyncClientConnectionStatus.connection_terminated;
            _RequestSocket?.Close();
            _RequestSocket?.Dispose();
            App.Engine.SyncClientStatusUpdate(string.Empty);
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "StartClientAsync terminated with an exception.");
            Debugger.Break();
        }
    }
    protected virtual async Task ClientAsync(IPAddress ip, int port, CancellationToken token)
    {
        _RemotePort = port;
        string connect_string = "tcp://" + ip.ToString() + ":" + _RemotePort.ToString();
        _RequestSocket = new RequestSocket();
        var connected = false;
        // The monitor's inproc endpoint is derived from the remote IP and port, giving clients for
        // different remotes separate monitor endpoints.
        using var monitor = new NetMQMonitor(_RequestSocket, "inproc://" + ip?.ToString() + ":" + _RemotePort.ToString(),
            SocketEvents.Connected | SocketEvents.ConnectDelayed | SocketEvents.ConnectRetried | SocketEvents.Listening | SocketEvents.BindFailed |
            SocketEvents.Accepted | SocketEvents.AcceptFailed | SocketEvents.Closed | SocketEvents.CloseFailed | SocketEvents.Disconnected);
        monitor.EventReceived += (obj, e) => _Log.LogDebug("Event received from {ip}:{event}", e.Address, e.SocketEvent.ToString());
        // Sets the local flag that the connection wait loop below polls, and records the local
        // address used for the connection.
        monitor.Connected += (s, e) =>
        {
            _ConnectionStatus = EnumSyncClientConnectionStatus.connection_established;
            try
            {
                _Log.LogInformation("Connected server {server} on local port: {local}", e.Address, e.Socket?.LocalEndPoint.Address);
                _LocalIP = e.Socket?.LocalEndPoint.Address ?? IPAddress.None;
                connected = true;
                OnConnected?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Socket connection error in the sync client.");
            }
        };
        monitor.Listening += (s, e) =>
        {
            _ConnectionStatus = EnumSyncClientConnectionStatus.connection_accepted;
            _Log.LogInformation("Accepted connection from {ip}:{port}", e.Address, e.Socket?.LocalEndPoint.Port);
            _LocalPort = e.Socket?.LocalEndPoint.Port ?? 0;
        };
        monitor.Disconnected += (s, e) =>
        {
            _ConnectionStatus = EnumSyncClientConnectionStatus.connection_closed;
            _Log.LogInformation("Disconnected from {ip}:{port}", ip, _RemotePort);
            OnDisconnected?.Invoke(this, null);
        };
        try
        {
            Task clientTask = monitor.StartAsync();
            // Waits for the monitor task to reach Running before connecting, so that the Connected
            // event fired by Connect is not raised before the monitor can report it.
            while ((clientTask.Status.Equals(TaskStatus.Running) == false) && (token.IsCancellationRequested == false))
            {
                await Task.Delay(50, token);
                _Log.LogDebug("Waiting for monitor to start for {ip}:{port}...", ip, _RemotePort);
            }
            _RequestSocket.Connect(connect_string);

            _Log.LogInformation("Waiting for connection to {ip}:{port}...", ip, _RemotePort);
            while ((token.IsCancellationRequested == false) && (connected == false)) await Task.Delay(50, token);
            _Log.LogInformation("Connected to {ip}:{port}", ip, _RemotePort);
            _KeepAliveTimer.SetDelay(CommunicationParameters.ConstKeepAliveInterval);
            // This local flag, unlike the _TerminateAfterLastMessage field, records that the
            // current empty stretch has already been reported. Example: after two queued requests
            // are sent, the status bar is cleared and OnQueueEmpty is raised once, then the loop
            // polls every millisecond without raising it again until another request has been
            // sent.
            var terminateAfterLastMessage = false;
            while (!token.IsCancellationRequested)
            {
                if (_requests.Count > 0)
                {
                    terminateAfterLastMessage = false;
                    // A request socket must receive a reply before it can send again, so the loop
                    // sends one request and then blocks on _ReadyForNextcommand.
                    await ReceiveClientData(GetFirstFromQueue());
                    while (_ReadyForNextcommand == false)
                    {
                        try { await Task.Delay(1, token); }
                        catch (TaskCanceledException)
                        {
                            _Log.LogWarning("Sync client requested to stop processing. Though busy with receiving data...");
                            return;
                        }
                    }
                }
                else if (_TerminateAfterLastMessage == true)
                {
                    _KeepAliveTimer.Cancel();
                    if (_requests.Count == 0)
                    {
                        // Stop runs on another task; it cancels _Cts, which is also the token this
                        // loop reads, and break leaves the loop straight away.
                        _ = Task.Run(() =>
                        {
                            _Log.LogInformation("No more messages in the queue and client is set to terminate after the last message. Stopping client...");
                            Stop();
                        });
                        break;
                    }
                }
                else
                {
                    if (terminateAfterLastMessage == false)
                    {
                        App.Engine.SyncClientStatusUpdate(string.Empty);
                        OnQueueEmpty?.Invoke(this, null);
                    }
                    terminateAfterLastMessage = true;
                    try { await Task.Delay(1, token); }
                    catch (TaskCanceledException)
                    {
                        _Log.LogInformation("Sync client requested to stop processing.");
                        return;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Failed to connect to {ip}:{port}", ip, _RemotePort);
        }
    }
    /// <summary>
    /// Does nothing in standalone mode. ConnectionOpen is queued before the client task starts, so
    /// it is the first request sent on the connection.
    /// </summary>
    public void StartClientAsync(int port, Guid fingerPrint)
    {
        if (App.Engine.IsStandAlone == true) return;
        _NoDataReceivedTrigger.OnDelayCompleted += NoDataReceivedTrigger_OnDelayCompleted;
        _KeepAliveTimer.OnDelayCompleted += KeepAliveTimer_OnDelayCompleted;
        _FingerPrint = fingerPrint;
        ConnectionOpen();
        // The continuation runs only when the client task completes normally and unhooks the
        // keep-alive handler; the no-data handler stays subscribed.
        Task.Run(() => StartClientAsync(_RemoteIP, port)).ContinueWith(async (t, state) =>
        {
            _Log.LogInformation("Client connection stopped for {ip}:{port}", _RemoteIP, port);
            _KeepAliveTimer.OnDelayCompleted -= KeepAliveTimer_OnDelayCompleted;
        }, TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled);
    }
    /// <summary>
    /// Cancels both timers, any pending reply wait and the client loop, and then drops every
    /// request that has not been sent yet.
    /// </summary>
    public void Stop()
    {
        _Log.LogInformation("Stopping client... Messages in the queue: {queueCount}", _requests.Count);
        _KeepAliveTimer.Cancel();
        _NoDataReceivedTrigger.Cancel();
        _WaitingForDataTokenSource.Cancel();
        _Cts.Cancel();
        _requests.Clear();
    }
    /// <summary>
    /// After this call AddToQueue rejects new requests, keep-alives included, and the loop stops
    /// itself once the queue is empty.
    /// </summary>
    public void TerminateAfterLastMessage()
    {
        _Log.LogInformation("Client {client_ip} will be terminated after processing the last message in the queue. Current queue count: {queueCount}", _RemoteIP, _requests.Count);
        _TerminateAfterLastMessage = true;
    }
    /// <summary>
    /// Decrypts with the shared communications password and then deserialises the JSON; a null JSON
    /// result becomes an empty response, so callers never get null.
    /// </summary>
    protected static ClientServerRequestResponse DecryptResponse(string data)
    {
        var result = JsonConvert.DeserializeObject<ClientServerRequestResponse>(BrivevioCrypto.DecryptString(data, App.Engine.CommunicationsPassword));
        if (result == null) result = new ClientServerRequestResponse("");
        return result;
    }
    /// <summary>
    /// Matches a discovery response to this client only when both the remote IP and the fingerprint
    /// are equal.
    /// </summary>
    public bool IsConnection(BrivevioDnsServerResponse response)
    {
        if (response.ClientIP.Equals(_RemoteIP)) return _FingerPrint.Equals(response.FingerPrint);
        return false;
    }
    /// <summary>
    /// With insertFirst the request goes to the front of the queue and is sent before any other
    /// waiting request.
    /// </summary>
    public void AddToQueue(ClientServerRequest request, bool insertFirst = false)
    {
        if (App.Engine.IsStandAlone == true) return;
        if (_TerminateAfterLastMessage == true)
        {
            _Log.LogWarning("Trying to add a message to the queue while the client is set to terminate after the last message. Message: {message}", request.Request);
            return;
        }
        _RequestsSemaphore.WaitOne();
        if (insertFirst == true) _requests.Insert(0, request);
        else _requests.Add(request);
        _RequestsSemaphore.Release();
    }
    /// <summary>
    /// Inserts the list at the front in its own order: inserting [a, b] into [x, y] gives [a, b, x,
    /// y].
    /// </summary>
    public void InsertInQueue(List<ClientServerRequest> requests)
    {
        _RequestsSemaphore.WaitOne();
        int index = 0;
        foreach (var request in requests)
        {
            _requests.Insert(index, request);
            index++;
        }
        _RequestsSemaphore.Release();
    }
    public void Send(string data, string logRequestString)
    {
        try
        {
            // Does nothing while the socket has not been created. logRequestString is passed to
            // EncryptString together with the data.
            _RequestSocket?.SendFrame(BrivevioCrypto.EncryptString(data, App.Engine.CommunicationsPassword, logRequestString));
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Error in sending data to the client.");
            OnDisconnected?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Takes the head of the queue under the semaphore and stamps it with the current local IP and
    /// application version just before it is sent.
    /// </summary>
    private ClientServerRequest GetFirstFromQueue()
    {
        _RequestsSemaphore.WaitOne();
        var result = _requests.First();
        if (result == null) return new ClientServerRequest("", IPAddress.None, IPAddress.None);
        _requests.Remove(result);
        _RequestsSemaphore.Release();
        result.LocalIP = _LocalIP;
        result.Version = App.Engine.CurrentVersion;
        _Log.LogDebug("(" + _RemoteIP?.ToString() + ") Removed from the queue: " + result.Request);
        return result;
    }
    private async Task ReceiveClientData(ClientServerRequest clientServerRequest)
    {
        try
        {
            _ReadyForNextcommand = false;
            _Log.LogDebug("(" + _RemoteIP?.ToString() + ") Wait until ready processing message...");
            _Log.LogDebug("(" + _RemoteIP?.ToString() + ") Send message: " + clientServerRequest.Request);
            var stopwatch = Stopwatch.StartNew();

            if (string.IsNullOrWhiteSpace(clientServerRequest.StatusMessage) == false) App.Engine.SyncClientStatusUpdate(clientServerRequest.StatusMessage);
            string data = JsonConvert.SerializeObject(clientServerRequest);
            if (_RequestSocket != null)
            {
                // Reply timeout in milliseconds: 300000 ms is five minutes.
                var timeout = 300000;
                Send(data, "Send message: " + clientServerRequest.Request);
                var receiveTask = _RequestSocket.ReceiveFrameStringAsync();
                // The reply is handled on the thread pool, not on this client's NetMQ runtime: a
                // reply still being stored when the client stops must not resume on that runtime
                // once it is disposed.
                _ = receiveTask.ContinueWith(async (x, state) =>
                {
                    _NoDataReceivedTrigger.Cancel();
                    await ProcessResponse(x.Result);
                    stopwatch.Stop();
                    _Log.LogDebug(clientServerRequest.Request + $" elapsed time: {stopwatch.Elapsed}");
                }, null, _WaitingForDataTokenSource.Token, TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
                try
                {
                    _NoDataReceivedTrigger.SetDelay(timeout);
                    // Ends either on the reply or when the no-data trigger cancels the token; the
                    // cancellation is caught below and frees the loop for the next request.
                    await receiveTask.WaitAsync(_WaitingForDataTokenSource.Token);
                    _NoDataReceivedTrigger.Cancel();
                }
                catch (TaskCanceledException)
                {
                    _Log.LogInformation("(PaymentProcessorClient) No data received within " + timeout.ToString() + "ms.");
                    _ReadyForNextcommand = true;
                }
                catch (Exception ex)
                {
                    _Log.LogError(ex, "Error in receiving client data.");
                    _ReadyForNextcommand = true;
                }
            }
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            _ReadyForNextcommand = true;
            OnDisconnected?.Invoke(this, null);
        }
        finally
        {
            // Runs on every path, including timeouts and errors, so the engine always learns that
            // this exchange has finished.
            App.Engine.DeltaSyncReceiveCompleted();
            App.Engine.DeltaSyncSendCompleted();
        }
    }
    /// <summary>
    /// Does nothing in standalone mode. Queues at most one connect-back request per distinct local
    /// IPv4 address, and the payload carries the address, port, message type and fingerprint the
    /// remote needs to connect to this station.
    /// </summary>
    public void RequestClientToConnect(string request)
    {
        if (App.Engine.IsStandAlone == true) return;
        var addresses = new List<IPAddress>();
        // The address asked to connect back to is this station's sync address from its settings.
        foreach (var address in new[] { App.Engine.LocalIP })
        {
            _Log.LogInformation("IP address {address}", address);
            // Only IPv4 addresses that IsLocalAddress accepts are kept, and duplicates are
            // skipped, so with a single configured address at most one request is queued.
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                if ((BrivevioDnsServerResponse.IsLocalAddress(address) == true) && (addresses.Contains(address) == false)) addresses.Add(address);
            }
        }
        foreach (var address in addresses)
        {
            _Log.LogDebug("({ip}) Adding to queue: {request}", _RemoteIP, request);
            AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
            {
                Request = request,
                Data = JsonConvert.SerializeObject(new RequestLiveSyncClientConnect()
                {
                    IP = address.ToString(),
                    MessageType = DnsResponderAnnounce.GetMessageType(this),
                    Port = DnsResponderAnnounce.GetPort(this),
                    FingerPrint = App.Engine.GetUniqueInstanceID,
                    Version = App.Engine.CurrentVersion
                }),
                StatusMessage = "Synchronisatie loopt..."
            }, false);
        }
    }
    /// <summary>
    /// Queued at the back of the queue; because StartClientAsync calls it before the client task
    /// starts, it normally goes out first.
    /// </summary>
    private void ConnectionOpen()
    {
        if (App.Engine.IsStandAlone == true) return;
        _Log.LogDebug("({ip}) Adding to queue: ConnectionOpen", _RemoteIP);
        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "ConnectionOpen",
            Data = string.Empty,
            StatusMessage = "Openen verbinding..."
        }, false);
    }
    public void ShutdownApplication()
    {
        if (App.Engine.IsStandAlone == true) return;
        _Log.LogDebug("({ip}) Adding to queue: ShutdownApplication", _RemoteIP);
        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "CCDTAS",
            Data = string.Empty,
            StatusMessage = "Afsluiten applicatie..."
        }, false);
    }
    /// <summary>
    /// The data is the local time formatted from the year down to hundredths of a second. Re-arming
    /// the timer here makes keep-alives repeat at ConstKeepAliveInterval until the timer is
    /// cancelled.
    /// </summary>
    private void KeepAlive()
    {
        if (App.Engine.IsStandAlone == true) return;
        _Log.LogDebug("({ip}) Adding to queue: KeepAlive", _RemoteIP);
        AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP)
        {
            Request = "KeepAlive",
            Data = DateTime.Now.ToString("yyyyMMddHHmmssff"),
            StatusMessage = ""
        }, false);
        _KeepAliveTimer.SetDelay(CommunicationParameters.ConstKeepAliveInterval);
    }
    private void KeepAliveTimer_OnDelayCompleted()
    {
        KeepAlive();
    }
    /// <summary>
    /// Cancels the current reply wait and installs a fresh source, so the next request in
    /// ReceiveClientData waits on a token that has not been cancelled.
    /// </summary>
    private void NoDataReceivedTrigger_OnDelayCompleted()
    {
        _WaitingForDataTokenSource.Cancel();
        _WaitingForDataTokenSource = new CancellationTokenSource();
    }
}
