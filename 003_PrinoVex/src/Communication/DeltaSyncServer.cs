using System.Diagnostics;
using System.Net;
using PrinoVex.Communication.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// This is the BRIVEVIO Basis Synchronization server which should only be active on the MASTER.
/// All clients (BrivevioAdministratie apps) will connect to this one to sync data.
/// </summary>
internal partial class DeltaSyncServer
{
    #region Delta Sync Server Code

    private ResponseSocket? _ResponseSocket;
    private CancellationTokenSource? _Cts;
    private bool _ApplicationShutdownRequested;
    private readonly Microsoft.Extensions.Logging.ILogger<DeltaSyncServer> _Log;


    /// <summary>
    /// Runs on a thread-pool thread; blocks until the NetMQ runtime ends, then always resets the
    /// receive/send indicators and releases the socket, even after an error.
    /// </summary>
    private void StartServerAsync(CancellationToken token)
    {
        using var runtime = new NetMQRuntime();

        try
        {
            // The loop is driven by two tokens: the runtime stops on _Cts, while ServerAsync gets
            // the caller's token.
            runtime.Run(_Cts!.Token, ServerAsync(token));
        }
        catch (Exception e)
        {
            _Log.LogError(e, "DeltaSyncServer: Error in runtime.");
            Debugger.Break();
        }
        finally
        {
            App.Engine.DeltaSyncReceiveCompleted();
            App.Engine.DeltaSyncSendCompleted();

            // Cleared to null so SendResponse becomes a no-op once the runtime has finished.
            _ResponseSocket?.Close();
            _ResponseSocket?.Dispose();
            _ResponseSocket = null;

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("NetMQRuntime for the DeltaSyncServer is finalized.");
        }
    }

    public void Start(CancellationToken token)
    {
        // The server only runs when the engine reports stand-alone; otherwise Start does nothing.
        if (App.Engine.IsStandAlone)
            Task.Run(() => StartServerAsync(token));
    }

    public void Stop()
    {
        // Only sets a flag; the running loop has to observe it to stop.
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
        var message = BrivevioCrypto.DecryptString(receivedMessage, App.Engine.CommunicationsPassword);

        App.Engine.DeltaSyncSendCompleted();

        // A body that deserializes to null yields an empty request with IPAddress.None for both
        // addresses instead of null.
        return JsonConvert.DeserializeObject<ClientServerRequest>(message) ?? 
               new ClientServerRequest("", IPAddress.None, IPAddress.None);
    }

    private event CCDTASHandler? MessageReceived;

    delegate void CCDTASHandler(string message, bool timeToStop);

    private void SendResponse(string message, string uid)
    {
        App.Engine.DeltaSyncReceiving();
        // The reply is encrypted with the shared communications password plus the request's uid.
        _ResponseSocket?.SendFrame(BrivevioCrypto.EncryptString(message, App.Engine.CommunicationsPassword, uid));
        App.Engine.DeltaSyncReceiveCompleted();
        App.Engine.DeltaSyncSending();
    }

    #endregion
}
