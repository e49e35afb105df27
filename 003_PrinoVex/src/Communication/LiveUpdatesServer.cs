/*
 * Runs an encrypted request/reply sync server on a NetMQ ResponseSocket bound to the local IP and
 * the live sync port, and applies each request it receives. Start launches a NetMQRuntime on a
 * pool thread; ServerAsync loops ReceiveData, which awaits one frame and hands it to
 * ProcessRequest. ProcessRequest decrypts and parses the request, checks its authentication token
 * and the shutdown flag, then switches on the request name to save data, call the engine, or raise
 * an event, and replies through Send or Acknowledge. A reply socket must answer every request
 * before it can receive the next one, so every path is meant to send exactly one frame. The
 * _processing flag, which ReceiveData sets and ProcessRequest clears in its finally block, is what
 * the loop waits on between cycles.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Makaretu.Dns;
using PrinoVex.Communication.Models;
using PrinoVex.Helpers;
using Newtonsoft.Json;
using NetMQ.Sockets;
using NetMQ;
using System.Net.Sockets;
using System.Timers;
using Timer = System.Timers.Timer;
using System;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer : IDisposable
{
    /// <summary>
    /// Raised on a pool thread after a member record is saved or deleted, and only once the reply
    /// has been sent; a delete passes 0 instead of a member number.
    /// </summary>
    public event MemberDataChangedHandler? MemberDataChanged;
    public event AttendanceDataChangedHandler? AttendanceDataChanged;
    /// <summary>
    /// The five display events are raised after the acknowledgement has gone out, with payloads
    /// deserialized from the request data; a null payload becomes a new empty object, apart from
    /// the Guid ones.
    /// </summary>
    public event UpdateGunCageDisplayMemberDataHandler? OnUpdateGunCageDisplayMemberData;
    public event UpdateGunCageDisplayWeaponDataHandler? OnUpdateGunCageDisplayWeaponData;
    public event UpdateGunCageDisplayShoppingBasketHandler? OnUpdateGunCageDisplayShoppingBasket;
    public event UpdateGunCageDisplayMolliePaymentHandler? OnUpdateGunCageDisplayMolliePayment;
    public event UpdateGunCageDisplayAlertMesssageHandler? OnUpdateGunCageDisplayAlertMesssage;
    /// <summary>
    /// Raised only when SaveSetting returns a non-null setting.
    /// </summary>
    public event SaveSettingHandler? OnSaveSetting;
    /// <summary>
    /// Shared by the CCDTAS and ShutdownClient requests, with the engine's message queue as sender
    /// rather than this server.
    /// </summary>
    public event CCDTASRequestHandler? OnCCDTAS;

    /// <summary>
    /// Set by ShutdownApplication; later requests are answered with Response_Application_Shutdown.
    /// </summary>
    private bool _ApplicationShutdownRequested = false;

    /// <summary>
    /// Created enabled with a five second auto-reset interval, but its Elapsed handler is attached
    /// only in Start and removed in Stop.
    /// </summary>
    private readonly Timer KeepAliveTimer;
    private BrivevioCrypto _BrivevioCrypto = new BrivevioCrypto();
    private readonly ILogger<LiveSyncServer> _Log = App.Engine.LogFactory.CreateLogger<LiveSyncServer>();

    /// <summary>
    /// True from the moment a frame has been taken in until ProcessRequest's finally block runs;
    /// ServerAsync waits on it before starting the next receive.
    /// </summary>
    private bool _processing = false;

    public LiveSyncServer()
    {
        // 5 seconds gives an Interval of 5000 milliseconds; since Enabled is true, the timer runs
        // from construction onward, whether or not Start is ever called.
        KeepAliveTimer = new Timer
        {
            AutoReset = true,
            Enabled = true,
            Interval = TimeSpan.FromSeconds(5).TotalMilliseconds
        };
    }

    /// <summary>
    /// Returns at once: the server itself runs on a pool thread, and in stand-alone mode no server
    /// is started at all.
    /// </summary>
    internal void Start(CancellationToken token)
    {
        // The tick handler is attached before the stand-alone check, so the timer is wired up even
        // when no socket is opened.
        KeepAliveTimer.Elapsed += KeepAliveTimer_Elapsed;
        if (App.Engine.IsStandAlone)
            return;

        // Task.Run keeps the blocking NetMQRuntime.Run call off the caller's thread; the task is
        // discarded, so faults from it are not observed here.
        _ = Task.Run(() => StartServerAsync(token));
    }

    internal void Suspend()
    {
        _Log.LogInformation("Not implemented yet...");
    }

    internal void Resume()
    {
        _Log.LogInformation("Not implemented yet...");
    }

    /// <summary>
    /// Detaches the tick handler before stopping the timer; the socket and the receive loop are
    /// left running, and only the cancellation token ends them.
    /// </summary>
    internal void Stop()
    {
        KeepAliveTimer.Elapsed -= KeepAliveTimer_Elapsed;
        KeepAliveTimer.Stop();
    }

    /// <summary>
    /// Disposes only the timer; the socket is closed by ServerAsync when its loop ends.
    /// </summary>
    public void Dispose() => KeepAliveTimer.Dispose();

    /// <summary>
    /// NetMQRuntime.Run blocks until the ServerAsync task completes, and it gives the socket's
    /// async receive a scheduler on this same thread; the runtime is disposed after the loop exits.
    /// </summary>
    private void StartServerAsync(CancellationToken token)
    {
        using var runtime = new NetMQRuntime();
        runtime.Run(ServerAsync(token));
    }

    /// <summary>
    /// Binds the socket, then serves one request per cycle until cancellation is requested, and
    /// closes the socket on the way out.
    /// </summary>
    private async Task ServerAsync(CancellationToken token)
    {
        // The socket is created here, on the runtime's thread, and stored in the field that
        // ReceiveData, ProcessRequest and Send read.
        _ResponseSocket = new ResponseSocket(CommunicationParameters.ServerEndpoint(App.Engine.LocalIP, CommunicationPorts.LiveSyncPort));

        // The token is checked only between cycles; the pending receive is awaited without it, so
        // after a cancel the loop ends only once the next request has been handled.
        while (!token.IsCancellationRequested)
        {
            // ReceiveData awaits ProcessRequest, so in the normal case the request has already
            // been handled and answered by the time this returns.
            await ReceiveData();
            // Polls every millisecond until the flag is cleared, so a new receive never starts
            // while the previous request is still marked as in progress.
            while (_processing)
                await Task.Delay(1);
        }

        // _ResponseSocket cleanup
        _ResponseSocket.Close();
    }

    /// <summary>
    /// One receive cycle: the request is handled as soon as its frame arrives.
    /// </summary>
    private async Task ReceiveData()
    {
        // Any exception, from the receive or from ProcessRequest, is logged and swallowed, so one
        // bad request does not end the server loop.
        try
        {
            if (_ResponseSocket == null)
                return;

            // The receive is started before the flag is set and before the log line, then awaited
            // below; its result is a tuple of the frame text and a more-frames flag.
            var res = _ResponseSocket.ReceiveFrameStringAsync();
            _Log.LogInformation("LiveSync_Server: Wait until ready processing request...");
            // Set before the await, so the loop in ServerAsync sees the cycle as busy until
            // ProcessRequest's finally block clears it.
            _processing = true;
            // The request is handled once the receive completed normally, on this runtime's thread
            // (the socket is used from that thread only, as the runtime requires). If it faulted
            // or was cancelled, the exception surfaces through the await into the catch.
            await ProcessRequest(await res);
        }
        catch (Exception ex)
        {
            // Only the message is logged, at information level, without the stack trace.
            _Log.LogInformation(ex.Message);
        }
    }

    /// <summary>
    /// result.Item1 is the encrypted frame text; Item2, the more-frames flag, is not read. Every
    /// branch is meant to send one reply so the reply socket can receive again.
    /// </summary>
    private async Task ProcessRequest((string, bool) result)
    {
        if (_ResponseSocket == null)
            return;
        // Declared outside the try so the catch block can still name the failing request in its
        // "Failed" acknowledgement.
        ClientServerRequest? request = null;
        try
        {
            // Decrypts and parses the frame; a JSON parse error throws into the catch below, which
            // then replies "Failed" with an empty request name.
            request = Receive(result.Item1);
            if (request == null)
            {
                // This reply is sent unencrypted as plain JSON and echoes the raw frame text in
                // RequestID, unlike the replies that go through Send.
                _Log.LogInformation($"LiveSync_Server: Request is NULL?");
                // set response to client...
                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(string.Empty)
                {
                    RequestID = "Failed - unknown request structure: " + result.Item1,
                    Data = String.Empty
                }));
                // Redundant with the finally block, which clears the flag on every path anyway.
                _processing = false;
                return;
            }

            // check security token
            if (App.Engine.CommunicationsPassword.CompareTo(request.AuthenticationToken) != 0)
            {
                // Reached when the token in the request differs from the engine's password under
                // an ordinal string compare; a null token compares as greater, so it is rejected
                // here too. The rejection reply goes out unencrypted.
                _Log.LogInformation("LiveSync_Server: Authentication token mismatch.");
                // set response to client...
                _ResponseSocket.SendFrame(JsonConvert.SerializeObject(new ClientServerRequestResponse(request.AuthenticationToken)
                {
                    RequestID = "Response_wrong_token",
                    Data = "Request rejected; client is sending the wrong communications token."
                }));
                // Returning still runs the finally block, so _processing is cleared for the next
                // cycle.
                return;
            }

            _Log.LogInformation($"LiveSync_Server: Processing request: {request.Request}");
            // Checked after authentication, so after ShutdownApplication an authenticated caller
            // gets "Response_Application_Shutdown" while a caller with a wrong token still gets
            // the token rejection.
            if (_ApplicationShutdownRequested)
            {
                Acknowledge("Application_Shutdown", "The application is shutting down, no further requests will be processed.");
                return;
            }
            // Most data cases follow one pattern: deserialize, reply "Failed" on null, save with
            // the second argument true, forward to the message queue when this station is the hub,
            // then reply. For example, "UpdateCaliber" is answered with RequestID
            // "Response_UpdateCaliber", encrypted with that same string as the message ID.
            switch (request.Request)
            {
                case "UpdateMemberData":
                    {
                        var response = "";
                        // If the data is not valid JSON, DeserializeObject throws and the catch
                        // answers "Failed"; it returns null only for input such as the JSON
                        // literal null.
                        var memberData = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                        if(memberData == null)
                        {
                            // Unlike the other failure replies, both the RequestID and the message
                            // ID here are the bare request name, without the "Response_" prefix.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveMember(memberData, true);
                        // Only the hub passes the saved record on to the message queue, and it
                        // forwards the value returned by SaveMember rather than the incoming
                        // object.
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.MemberDataUpdated(saved);
                        // Lid_NR and LastChangeDate are read from the incoming object; the date is
                        // formatted as eight digits, year then month then day.
                        response = $"Succesfully updated / added: {memberData.Lid_NR} ( change date: {memberData.LastChangeDate:yyyyMMdd})";
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        // The event runs on a pool thread after the reply has been sent, so slow
                        // handlers cannot delay the socket; the returned task is not awaited.
                        Task.Run(() => MemberDataChanged?.Invoke(this, memberData.Lid_NR)).Forget();
                        break;
                    }
                case "DeleteMemberID":
                    {
                        var response = String.Empty;
                        // Only RowGuid and Lid_NR of the incoming member are used: the first picks
                        // the row to delete, the second goes into the success text.
                        var data = JsonConvert.DeserializeObject<ShooterDataModel>(request.Data);
                        if (data == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var deleted = await App.Engine.Database.DeleteMemberData(data.RowGuid);
                        if (deleted)
                            response = $"Succesfully deleted: {data.Lid_NR}";
                        else
                            response = "failed";

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        // Passes 0 rather than the deleted member's number.
                        Task.Run(() => MemberDataChanged?.Invoke(this, 0)).Forget();
                        break;
                    }
                // Always answered: if ConnectBackRequest throws, its exception message becomes the
                // reply text in place of "success" or "failed".
                case "Request_LUC_Connect":
                    {
                        var response = String.Empty;
                        // A null payload becomes a new default request object, so
                        // ConnectBackRequest is always called with a non-null value.
                        var clientRequest = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data) ?? new RequestLiveSyncClientConnect();
                        try
                        {
                            var connected = App.Engine.MessageQueue.ConnectBackRequest(clientRequest);
                            response = connected ? "success" : "failed";
                        }
                        catch(Exception ex)
                        {
                            response = ex.Message;
                        }
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                // Data that deserializes to null is replaced by a new Attendance, so validity is
                // judged only by MemberRowGuid being Guid.Empty.
                case "UpdatedAttendanceData":
                    {
                        var response = "";
                        var attendanceData = JsonConvert.DeserializeObject<Attendance>(request.Data) ?? new Attendance();
                        // An empty member Guid is answered with "Failed", and nothing is saved or
                        // forwarded.
                        if (attendanceData.MemberRowGuid == Guid.Empty)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }

                        // save changes
                        var saved = await App.Engine.Database.SaveAttendance(attendanceData, true);
                        response = $"Succesfully updated / added: {attendanceData.RowGuid} ( change date: {attendanceData.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.AttendanceDataUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        // The saved-attendance event passes the incoming object, not the one
                        // SaveAttendance returned, and it fires after the reply.
                        Task.Run(() => AttendanceDataChanged?.Invoke(this, attendanceData)).Forget();

                        break;
                    }
                // This case and the ones that follow through UpdateCanteenItems share one shape:
                // none raises an event, and the hub forwards whatever the save method returns.
                case "UpdatedWeaponCategory":
                    {
                        var response = "";
                        var weaponCat = JsonConvert.DeserializeObject<WeaponCategory>(request.Data);
                        if(weaponCat == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveWeaponCategory(weaponCat, true);

                        response = $"Succesfully updated / added: {weaponCat.RowGuid} ( change date: {weaponCat.LastChangeDate:yyyyMMdd})";
                        // Only the hub forwards the saved category to the message queue; other
                        // stations only store it.
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.WeaponCategoryUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateCaliber":
                    {
                        var response = "";
                        var caliber = JsonConvert.DeserializeObject<Caliber>(request.Data);
                        if (caliber == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveCaliber(caliber, true);

                        response = $"Succesfully updated / added: {caliber.RowGuid} ( change date: {caliber.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.CaliberUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateWeapon":
                    {
                        var response = "";
                        var weapon = JsonConvert.DeserializeObject<Weapons>(request.Data);
                        if (weapon == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveWeapon(weapon, true);

                        response = $"Succesfully updated / added: {weapon.RowGuid} ( change date: {weapon.LastChangeDate:yyyyMMdd})";
                        // The hub forwards only the Weapon member of the value SaveWeapon returns.
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.WeaponUpdated(saved.Weapon);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateAmmunitionCategory":
                    {
                        var response = "";
                        var ammuCat = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data);
                        if (ammuCat == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveAmmunitionCategory(ammuCat, true);

                        response = $"Succesfully updated / added: {ammuCat.RowGuid} ( change date: {ammuCat.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.AmmunitionCategoryUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateAmmunition":
                    {
                        var response = "";
                        var ammo = JsonConvert.DeserializeObject<Ammunition>(request.Data);
                        if (ammo == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveAmmunition(ammo, true);

                        response = $"Succesfully updated / added: {ammo.RowGuid} ( change date: {ammo.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.AmmunitionUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateTarget":
                    {
                        var response = "";
                        var target = JsonConvert.DeserializeObject<Target>(request.Data);
                        if (target == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveTarget(target, true);

                        response = $"Succesfully updated / added: {target.RowGuid} ( change date: {target.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.TargetUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateWalletTransactionHistory":
                    {
                        var response = "";
                        // The payload is a JSON array; for an array of three entries the reply
                        // reads "Succesfully updated / added: 3 wallet transactions".
                        var walet = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data);
                        if (walet == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        await App.Engine.PP_UpdateWalletTransactionHistory(walet, true);

                        response = $"Succesfully updated / added: {walet.Count} wallet transactions";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.WalletTransactionHistoryUpdated(walet);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                // Saved through the engine rather than the database, and the hub forwards the
                // incoming object, since no saved value is returned here.
                case "UpdateSalesDataHistory":
                    {
                        var response = "";
                        var sales = JsonConvert.DeserializeObject<SalesDataHistory>(request.Data);
                        if (sales == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        await App.Engine.PP_UpdateSalesDataHistory(sales, true);

                        response = $"Succesfully updated / added: {sales.RowGuid} ( change date: {sales.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.SalesDataHistoryUpdated(sales);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateAttendanceHistory":
                    {
                        var response = "";
                        var history = JsonConvert.DeserializeObject<AttendanceHistory>(request.Data);
                        if (history == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveAttendanceHistory(history, true);

                        response = $"Succesfully updated / added: {history.RowGuid} ( change date: {history.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.AttendanceHistoryUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateCaliberTypes":
                    {
                        var response = "";
                        var caliber = JsonConvert.DeserializeObject<CaliberTypes>(request.Data);
                        if (caliber == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveCaliberType(caliber, true);

                        response = $"Succesfully updated / added: {caliber.RowGuid} ( change date: {caliber.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.CaliberTypesUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateWeaponTypes":
                    {
                        var response = "";
                        var weaponType = JsonConvert.DeserializeObject<WeaponTypes>(request.Data);
                        if (weaponType == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveWeaponType(weaponType, true);

                        response = $"Succesfully updated / added: {weaponType.RowGuid} ( change date: {weaponType.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.WeaponTypesUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateAttendanceStatusType":
                    {
                        var response = "";
                        var attendanceStatusType = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data);
                        if (attendanceStatusType == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveAttendanceStatusType(attendanceStatusType, true);

                        response = $"Succesfully updated / added: {attendanceStatusType.RowGuid} ( change date: {attendanceStatusType.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.AttendanceStatusTypeUpdate(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateMemberCategory":
                    {
                        var response = "";
                        var memberCat = JsonConvert.DeserializeObject<MemberCategories>(request.Data);
                        if (memberCat == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveMemberCategories(memberCat, true);

                        response = $"Succesfully updated / added: {memberCat.RowGuid} ( change date: {memberCat.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.MemberCategoryUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateUserRole":
                    {
                        var response = "";
                        var userRole = JsonConvert.DeserializeObject<UserRoles>(request.Data);
                        if (userRole == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveUserRole(userRole, true);

                        response = $"Succesfully updated / added: {userRole.RowGuid} ( change date: {userRole.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.UserRoleUpdate(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "UpdateCanteenItems":
                    {
                        var response = "";
                        var item = JsonConvert.DeserializeObject<CanteenItems>(request.Data);
                        if (item == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        var saved = await App.Engine.Database.SaveCanteenItem(item, true);

                        response = $"Succesfully updated / added: {item.RowGuid} ( change date: {item.LastChangeDate:yyyyMMdd})";
                        if (App.Engine.IsHubProcessor)
                            App.Engine.MessageQueue.CanteenItemsUpdated(saved);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                // Sends only an acknowledgement; nothing is stored.
                case "ConnectionOpen":
                    Acknowledge(request.Request, "Succesfully opened the live sync connection");
                    break;
                // Both names share one path: the reply echoes request.Data as the message date,
                // and the event is raised after the reply has been sent.
                case "CCDTAS":
                case "ShutdownClient":
                    Acknowledge(request.Request, "Receive a " + request.Request + " message( message date: " + request.Data + ")");
                    OnCCDTAS?.Invoke(App.Engine.MessageQueue, request, DnsResponderAnnounce.eMessageType.live_sync_port);
                    break;
                // The acknowledgement is sent before request.Data is parsed as a Guid, so if
                // parsing throws the catch finds HasOut false and sends no second reply.
                case "UpdateGunCageDisplayMemberData":
                    Acknowledge(request.Request, request.Data);
                    OnUpdateGunCageDisplayMemberData?.Invoke(this, JsonConvert.DeserializeObject<Guid>(request.Data));
                    break;
                case "UpdateGunCageDisplayWeaponData":
                    Acknowledge(request.Request, request.Data);
                    OnUpdateGunCageDisplayWeaponData?.Invoke(this, JsonConvert.DeserializeObject<Guid>(request.Data));
                    break;
                // The acknowledgement carries no data; a null list is replaced by an empty one
                // before the event is raised.
                case "UpdateGunCageDisplayShoppingBasket":
                    Acknowledge(request.Request, string.Empty);
                    OnUpdateGunCageDisplayShoppingBasket?.Invoke(this, JsonConvert.DeserializeObject<List<ReceiptItem>>(request.Data) ?? new());
                    break;
                case "UpdateGunCageDisplayMolliePayment":
                    Acknowledge(request.Request, string.Empty);
                    OnUpdateGunCageDisplayMolliePayment?.Invoke(this, JsonConvert.DeserializeObject<MolliePaymentUpdate>(request.Data) ?? new());
                    break;
                case "UpdateGunCageDisplayAlertMesssage":
                    Acknowledge(request.Request, string.Empty);
                    OnUpdateGunCageDisplayAlertMesssage?.Invoke(this, JsonConvert.DeserializeObject<DisplayAlertMessage>(request.Data) ?? new());
                    break;
                // Saves first and acknowledges second, so if the save throws, the catch still has
                // an unanswered request and replies "Failed".
                case "SettingUpdate":
                    {
                        var setting = await App.Engine.Database.SaveSetting(JsonConvert.DeserializeObject<Setting>(request.Data) ?? new(), true);
                        Acknowledge(request.Request, string.Empty);
                        if (setting != null)
                            OnSaveSetting?.Invoke(this, setting);
                        break;
                    }
                // Stores through the same engine method as UpdateSalesDataHistory, but
                // acknowledges with empty data and does not forward to the message queue.
                case "SaveSalesDataHistory":
                    await App.Engine.PP_UpdateSalesDataHistory(JsonConvert.DeserializeObject<SalesDataHistory>(request.Data) ?? new(), true);
                    Acknowledge(request.Request, string.Empty);
                    break;
                // These cases go through Store, which substitutes a new T for null data and
                // acknowledges with empty data once the save completes.
                case "SalesDataUpdated":
                    await Store<SalesData>(request, x => App.Engine.Database.SaveSalesData(x, true));
                    break;
                case "UpdatedIntroduceeRegister":
                    await Store<IntroduceeRegister>(request, x => App.Engine.Database.SaveIntroduceeRegister(x, true));
                    break;
                case "UpdatedWeaponHandoutHistory":
                    await Store<WeaponsHandoutHistory>(request, x => App.Engine.Database.SaveWeaponsHandoutHistory(x, true));
                    break;
                case "UpdateSytarexTypes":
                    await Store<SytarexTypes>(request, x => App.Engine.Database.SaveSytarexTypes(x, true));
                    break;
                case "UpdateSytarexResults":
                    await Store<SytarexResults>(request, x => App.Engine.Database.SaveSytarexResults(x, true));
                    break;
                case "UpdateSytarexCard":
                    await Store<SytarexCards>(request, x => App.Engine.Database.SaveSytarexCards(x, true));
                    break;
                case "UpdateUserSettings":
                    await Store<UserSettings>(request, x => App.Engine.Database.SaveUserSettings(x, true));
                    break;
                case "UpdateUserTagType":
                    await Store<UserTagTypes>(request, x => App.Engine.Database.SaveUserTagTypes(x, true));
                    break;
                case "UpdateUserTag":
                    await Store<UserTags>(request, x => App.Engine.Database.SaveUserTags(x, true));
                    break;
                case "EndOfDay":
                    {
                        var response = String.Empty;
                        // The timestamp is taken before EndOfDayActions runs, formatted as
                        // fourteen digits running from year down to seconds.
                        response = "Succesfully executed EndOfDay: " + DateTime.Now.ToString("yyyyMMddHHmmss");
                        App.Engine.EndOfDayActions();
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                // Answered with the received Data echoed back as the message date; nothing else is
                // done.
                case "KeepAlive":
                    {
                        var response = String.Empty;
                        response = "Receive a keepalive message( message date: " + request.Data + ")";
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                case "PP_UpdateWallet":
                    {
                        var response = "";
                        // Unlike the other data cases, the wallet is stored through the engine
                        // with no second argument and is not forwarded to the message queue.
                        var wallet = JsonConvert.DeserializeObject<Wallet>(request.Data);
                        if (wallet == null)
                        {
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = request.Request,
                                Data = "Failed"
                            }), "Response_" + request.Request);
                            break;
                        }
                        // save changes
                        await App.Engine.PP_UpdateWallet(wallet);

                        response = $"Succesfully updated / added: {wallet.RowGuid} ( change date: {wallet.LastChangeDate:yyyyMMdd})";
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + request.Request,
                            Data = response
                        }), "Response_" + request.Request);
                        break;
                    }
                // The reply's RequestID embeds the raw frame text of the unknown request, while
                // its message ID is "Response_" plus the parsed request name.
                default:
                    {
                        // return an unknown command response...
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Failed - unknown command: " + result.Item1,
                            Data = String.Empty
                        }), "Response_" + request.Request);
                        // Logs the same raw frame text that the reply carried.
                        var response = "Server request unknown: " + result.Item1;
                        _Log.LogInformation(response);
                    }
                    break;
            }
            // Cleared after a handled request; on an exception it keeps its value so the catch can
            // name the request.
            request = null;
        }
        catch (Exception ex)
        {
            // If the failure came after the reply was sent, HasOut is false and nothing more is
            // sent; a failure before that gets "Response_" plus the request name with data
            // "Failed".
            _Log.LogInformation(ex.Message);
            // A request that failed before its reply still gets one, so the socket can receive again.
            if (_ResponseSocket.HasOut)
                Acknowledge(request?.Request ?? string.Empty, "Failed");
        }
        finally
        {
            // Runs on every exit path, including the early returns, so ServerAsync's wait loop can
            // move on.
            _processing = false;
        }
    }

    /// <summary>
    /// Decrypts the frame with the communications password and parses it; a null parse result
    /// becomes a new request built with an empty string, so this method does not hand back null.
    /// </summary>
    private ClientServerRequest Receive(string data)
    {
        var json = BrivevioCrypto.DecryptString(data, App.Engine.CommunicationsPassword);
        // Marks the end of the incoming transfer on the engine before parsing, so it runs even if
        // the JSON then fails to parse.
        App.Engine.LiveSyncSendCompleted();
        return JsonConvert.DeserializeObject<ClientServerRequest>(json) ?? new ClientServerRequest("");
    }

    /// <summary>
    /// Encrypts the JSON with the communications password and the message ID, and sends it as a
    /// single frame on the reply socket.
    /// </summary>
    private void Send(string data, string messsageID)
    {
        // The engine status calls bracket the send in a fixed order: LiveSyncReceiving, the send
        // itself, LiveSyncReceiveCompleted, then LiveSyncSending.
        App.Engine.LiveSyncReceiving();
        // With no socket, nothing is sent, but the status calls around it still run.
        _ResponseSocket?.SendFrame(BrivevioCrypto.EncryptString(data, App.Engine.CommunicationsPassword, messsageID));
        App.Engine.LiveSyncReceiveCompleted();
        App.Engine.LiveSyncSending();
    }

    /// <summary>
    /// The reply to a handled request: "Response_" plus the request name, with its data.
    /// </summary>
    private void Acknowledge(string request, string data)
    {
        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
        {
            RequestID = "Response_" + request,
            Data = data
        }), "Response_" + request);
    }

    /// <summary>
    /// Stores a record received from another station (not sent on again) and acknowledges it.
    /// </summary>
    private async Task Store<T>(ClientServerRequest request, Func<T, Task> save) where T : new()
    {
        // Null data is replaced by new T(), which is why T must have a parameterless constructor;
        // the acknowledgement is sent only after the save task completes.
        await save(JsonConvert.DeserializeObject<T>(request.Data) ?? new T());
        Acknowledge(request.Request, string.Empty);
    }

    /// <summary>
    /// Only sets the flag; requests already being handled run to completion, and later ones get the
    /// shutdown reply.
    /// </summary>
    public void ShutdownApplication() => _ApplicationShutdownRequested = true;

    /// <summary>
    /// Null until ServerAsync binds it; the methods that use it check for null first or use a
    /// null-conditional call.
    /// </summary>
    private ResponseSocket? _ResponseSocket;
    private void KeepAliveTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
    }
}
