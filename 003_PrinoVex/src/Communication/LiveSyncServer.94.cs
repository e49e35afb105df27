/*
 * Runs a NetMQ reply socket bound to the live-sync port, awaiting each string frame and handing it
 * to ProcessRequest before reading the next. Cancellation or any error ends the loop, marks both
 * live-sync directions completed on the engine and cancels _Cts.
 */
using System.Diagnostics;
using PrinoVex.Communication.Models;
using Microsoft.Extensions.Logging;
using NetMQ;
using NetMQ.Sockets;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    private async Task ListenAsync(CancellationToken token)
    {
        try
        {
            // The leading @ makes NetMQ bind rather than connect, on every interface.
            _ResponseSocket = new ResponseSocket("@tcp://*:" + CommunicationPorts.LiveSyncPort);

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("Listening for requests on port {port}.", CommunicationPorts.LiveSyncPort);

            while (!token.IsCancellationRequested)
            {
                if (_Log.IsEnabled(LogLevel.Debug)) _Log.LogDebug("Wait until ready processing request...");

                var (message, moreToSend) =
                    await _ResponseSocket.ReceiveFrameStringAsync(token);

                // The next receive starts only after this request has been fully handled.
                await ProcessRequest((message, moreToSend));
            }

            // If the loop exits on cancellation, this throw routes it into the cancellation
            // handler below.
            token.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException tce)
        {
            _Log.LogInformation("Received a cancellation request. Processing stopped.");
            App.Engine.LiveSyncReceiveCompleted();
            App.Engine.LiveSyncSendCompleted();
            _Cts.Cancel();
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Error receiving data.");
            App.Engine.LiveSyncReceiveCompleted();
            App.Engine.LiveSyncSendCompleted();
            _Cts.Cancel();
            if (Debugger.IsAttached) Debugger.Break();
        }
    }
}
