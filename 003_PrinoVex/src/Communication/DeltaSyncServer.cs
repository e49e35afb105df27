/*
 * Runs the delta sync server: Start launches a NetMQ runtime on a pool thread, and ServerAsync
 * receives encrypted request frames on a response socket. Each frame is decrypted into a
 * ClientServerRequest, checked against the communications password, and answered by
 * GetResponseData with a database query serialized to JSON. The reply is encrypted and sent back
 * before the next receive. The shared shutdown flag only changes how requests are answered; the
 * loop ends when the token passed to Start is cancelled, after which the socket is disposed and
 * the engine's sync status is reset.
 */
using System.Diagnostics;
using System.Net;
using PrinoVex.Communication.Models;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// How a sync server tells the message queue that a client closed its connection (CCDTAS).
/// </summary>
internal delegate void CCDTASRequestHandler(MessageQueue source, ClientServerRequest request, DnsResponderAnnounce.eMessageType serverType);

/// <summary>
/// This is the BRIVEVIO Basis Synchronization server which should only be active on the MASTER.
/// All clients (BrivevioAdministratie apps) will connect to this one to sync data.
/// </summary>
internal partial class DeltaSyncServer
{
    #region Delta Sync Server Code

    /// <summary>
    /// A NetMQ response socket must alternate receive and send, so every received frame, including
    /// unreadable or rejected ones, has to be answered through Send before the loop can receive
    /// again.
    /// </summary>
    private ResponseSocket? _ResponseSocket;
    /// <summary>
    /// This is the token the NetMQ runtime runs under; it is separate from the token passed to
    /// Start. ServerAsync cancels it when its loop ends, which releases runtime.Run.
    /// </summary>
    private CancellationTokenSource? _Cts;
    /// <summary>
    /// Set by both ShutdownApplication and Stop. It does not end the receive loop; it only makes
    /// ProcessRequest reply with a shutdown notice instead of data.
    /// </summary>
    private bool _ApplicationShutdownRequested;
    private readonly Microsoft.Extensions.Logging.ILogger<DeltaSyncServer> _Log;

    /// <summary>
    /// Raised when a client closes its delta sync connection (CCDTAS).
    /// </summary>
    public event CCDTASRequestHandler? OnCCDTAS;

    public DeltaSyncServer()
    {
        _Cts = new CancellationTokenSource();
        _Log = App.Engine.LogFactory.CreateLogger<DeltaSyncServer>();
    }

    /// <summary>
    /// Receives the clients' requests on this station's sync address until the token is
    /// cancelled; each request gets exactly one reply.
    /// </summary>
    private async Task ServerAsync(CancellationToken token)
    {
        _ResponseSocket = new ResponseSocket(CommunicationParameters.ServerEndpoint(App.Engine.LocalIP, CommunicationPorts.DeltaSyncPort));
        _Log.LogInformation("DeltaSyncServer is listening for requests on port {port}.", CommunicationPorts.DeltaSyncPort);
        try
        {
            while (token.IsCancellationRequested == false)
            {
                // Only the first frame is read, and the more-frames flag is discarded. Cancelling
                // the token makes this await throw OperationCanceledException, which is caught
                // below.
                var (message, _) = await _ResponseSocket.ReceiveFrameStringAsync(token);
                await ProcessRequest(message);
            }
        }
        catch (OperationCanceledException)
        {
            _Log.LogInformation("Received a cancellation request. Processing stopped.");
        }
        // Reached after a cancellation or when the loop condition turns false; other exceptions
        // skip this line and surface in StartServerAsync.
        _Cts.Cancel();
    }

    private async Task ProcessRequest(string received)
    {
        ClientServerRequest request;
        try
        {
            request = GetBrivevioCryptoDecryptedMessage(received);
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "DeltaSyncServer: request could not be read.");
            // An unreadable message still produces a request object, so a reply is always sent and
            // the socket stays in step.
            request = new ClientServerRequest(string.Empty, IPAddress.None, IPAddress.None);
        }

        // For example, a request named "GetWeapons" is answered with the ID "Response_GetWeapons".
        // The ID is also passed to the encryption as the uid.
        var requestID = "Response_" + request.Request;
        string data;
        // A null token makes CompareTo return a non-zero value, so such a request is rejected. The
        // token is checked before the shutdown flag, so a wrong token is reported even during
        // shutdown.
        if (App.Engine.CommunicationsPassword.CompareTo(request.AuthenticationToken) != 0)
        {
            requestID = "Response_wrong_token";
            data = "Request rejected; client is sending the wrong communications token.";
        }
        else if (_ApplicationShutdownRequested)
        {
            requestID = "Response_Application_Shutdown";
            data = "The application is shutting down, no further requests will be processed.";
        }
        else
        {
            try
            {
                data = await GetResponseData(request);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "DeltaSyncServer: {request} failed.", request.Request);
                // A failed query keeps the normal "Response_" ID but sends empty data.
                data = string.Empty;
            }
        }

        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
        {
            RequestID = requestID,
            Data = data
        }), requestID);

        // The event is raised only after the reply has gone out, so the client has its answer
        // before any handler acts.
        if (request.Request == "CCDTAS")
            OnCCDTAS?.Invoke(App.Engine.MessageQueue, request, DnsResponderAnnounce.eMessageType.delta_sync_port);
    }

    /// <summary>
    /// The reply data for each request the DeltaSyncClient sends: the rows of one table, or the
    /// members asked for by their guids.
    /// </summary>
    private static async Task<string> GetResponseData(ClientServerRequest request)
    {
        var db = App.Engine.Database;
        // Plain strings are passed through unchanged, query results are serialized below, and an
        // unknown request name yields null. "GetMemberData" and "GetMemberDataBlock10" are handled
        // identically. A date that DateTime.Parse cannot read throws, and ProcessRequest turns
        // that into empty data.
        object? result = request.Request switch
        {
            "ConnectionOpen" => "Succesfully opened the delta sync connection",
            "ConnectionClose" => "Succesfully closed the delta sync connection.",
            "KeepAlive" or "CCDTAS" => "Receive a " + request.Request + " message( message date: " + request.Data + ")",
            "Request_DSC_Connect" => App.Engine.MessageQueue.ConnectBackRequest(JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(request.Data) ?? new RequestDeltaSyncClientConnect()) ? "success" : "failed",
            "GetAvailableMemberGuids" => await db.GetAllRowsModifiedDateForSync(),
            "GetMemberData" or "GetMemberDataBlock10" => await GetMembers(JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(request.Data) ?? new()),
            "GetWalletTransactionHistory" => await db.GetWalletTransactionHistory(),
            "GetSalesDataHistory" => await db.GetSalesDataHistory(),
            "GetAttendanceHistory" => await db.GetAttendanceHistory(),
            "GetCallibers" => await db.GetCalibersAndSortAsync(),
            "GetCalliberTypes" => await db.GetCaliberTypesListAsync(),
            "GetAmmunitionCategories" => await db.GetAllAmmunitionCategories(),
            "GetAmmunition" => await db.GetAllAmmunitionsAsync(),
            "GetAttendanceStartingFrom" => await db.GetAttendance(DateTime.Parse(request.Data, System.Globalization.CultureInfo.InvariantCulture)),
            "GetAttendanceStatusType" => await db.GetAttendanceStatusTypes(),
            "GetMemberCategories" => await db.GetMemberCategories(),
            "GetTarget" => await db.GetAllTargetsAsync(),
            "GetUserRoles" => await db.GetAllUserRolesAsync(),
            "GetWeaponCategory" => await db.getWeaponCategoryList(),
            "GetWeaponTypes" => await db.SelectAllFromWeaponTypesAsync(),
            "GetWeapons" => await db.GetAllWeaponsAsync(),
            "GetCanteenItems" => await db.GetCanteenItemsAsync(),
            "GetIntroduceeRegistered" => await db.GetIntroduceeListAsync(),
            "GetWeaponHandoutHistory" => await db.getAllWeaponsHandoutHistoryAsync(),
            "GetSytarexCards" => await db.GetSytarexCards(),
            "GetSytarexTypes" => await db.GetSytarexTypesAsync(),
            "GetSytarexResults" => await db.GetSytarexResults(),
            "GetSettingsFromPaymentProcessor" => await db.GetSettingsToSync(),
            "GetUserSettings" => await db.GetAllUserSettingsAsync(),
            "GetUserTagTypes" => await db.GetUserTagTypesAsync(new UserTagTypesFilterOptions()),
            "GetUserTags" => await db.GetUserTagsAsync(new UserTagsFilterOptions()),
            _ => null,
        };
        // For example, "Request_DSC_Connect" returns "success" as is, a list of weapons becomes a
        // JSON array, and an unknown name gives an empty string.
        return result as string ?? (result == null ? string.Empty : JsonConvert.SerializeObject(result));
    }

    /// <summary>
    /// Members are looked up one guid at a time, in input order. Guids with no matching member are
    /// skipped, so the list can be shorter than the input, and repeated guids give repeated
    /// entries.
    /// </summary>
    private static async Task<List<ShooterDataModel>> GetMembers(List<MemberChangedDateResponse> members)
    {
        var result = new List<ShooterDataModel>();
        foreach (var member in members)
        {
            var shooter = await App.Engine.Database.GetMemberByRowGuid(member.MemberRowGuid);
            if (shooter != null)
                result.Add(shooter);
        }
        return result;
    }

    public void ShutdownApplication()
    {
        // Later requests are answered with Response_Application_Shutdown.
        _ApplicationShutdownRequested = true;
    }


    private void StartServerAsync(CancellationToken token)
    {
        // The async socket calls in ServerAsync need this runtime. It is disposed when this method
        // returns.
        using var runtime = new NetMQRuntime();

        try
        {
            // Blocks this pool thread until ServerAsync completes or _Cts is cancelled.
            runtime.Run(_Cts!.Token, ServerAsync(token));
        }
        catch (Exception e)
        {
            _Log.LogError(e, "DeltaSyncServer: Error in runtime.");
            Debugger.Break();
        }
        finally
        {
            // Runs however the runtime ended, so the engine's receive and send states are cleared.
            App.Engine.DeltaSyncReceiveCompleted();
            App.Engine.DeltaSyncSendCompleted();

            // Cleared to null so Send becomes a no-op once the runtime has finished.
            _ResponseSocket?.Close();
            _ResponseSocket?.Dispose();
            _ResponseSocket = null;

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("NetMQRuntime for the DeltaSyncServer is finalized.");
        }
    }

    /// <summary>
    /// The task is not awaited or stored, so errors surface only through the log in
    /// StartServerAsync.
    /// </summary>
    public void Start(CancellationToken token)
    {
        // The server runs only when the engine is not stand-alone; otherwise Start does nothing.
        if (App.Engine.IsStandAlone == false)
            Task.Run(() => StartServerAsync(token));
    }

    /// <summary>
    /// Stop only sets the shutdown flag; the loop keeps answering until the token given to Start is
    /// cancelled.
    /// </summary>
    public void Stop()
    {
        _ApplicationShutdownRequested = true;
    }

    public void Pause()
    {
        if (_Log.IsEnabled(LogLevel.Information))
            _Log.LogInformation("Not implemented yet...");
    }

    public void Resume()
    {
        if (_Log.IsEnabled(LogLevel.Information))
            _Log.LogInformation("Not implemented yet...");
    }

    private static ClientServerRequest GetBrivevioCryptoDecryptedMessage(string receivedMessage)
    {
        // Decryption uses the same communications password that Send uses for encryption.
        var message = BrivevioCrypto.DecryptString(receivedMessage, App.Engine.CommunicationsPassword);

        // This closes the sending state left open by the previous Send, so the engine shows
        // "sending" until the next request arrives. If decryption throws, this call is skipped.
        App.Engine.DeltaSyncSendCompleted();

        // A message that deserializes to null becomes an empty request with no addresses.
        return JsonConvert.DeserializeObject<ClientServerRequest>(message) ?? 
               new ClientServerRequest("", IPAddress.None, IPAddress.None);
    }

    private event CCDTASHandler? MessageReceived;

    delegate void CCDTASHandler(string message, bool timeToStop);

    private void Send(string message, string uid)
    {
        // Sequence: mark receiving, send the frame, end receiving, then mark sending; the next
        // decrypted request ends the sending state. When the socket is null the frame is dropped,
        // but the status calls still run.
        App.Engine.DeltaSyncReceiving();
        _ResponseSocket?.SendFrame(BrivevioCrypto.EncryptString(message, App.Engine.CommunicationsPassword, uid));
        App.Engine.DeltaSyncReceiveCompleted();
        App.Engine.DeltaSyncSending();
    }

    #endregion
}
