/*
 * Runs a receive loop on a NetMQ response socket bound to the delta sync port, handing each
 * received string frame and its more-frames flag to ProcessRequest. Once the token is cancelled,
 * it tells the engine that delta sync receiving and sending have completed, then cancels _Cts.
 */
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using Microsoft.Extensions.Logging;
using NetMQ;
using NetMQ.Sockets;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        #region Delegates and events
        public delegate void CCDTASHandler(DeltaSyncServer source, ClientServerRequest args);
        #endregion
        
        #region Functions
        private async Task OpenListener(CancellationToken token)
        {
            _Log.LogInformation(
                "DeltaSyncServer is listening for requests on port {port}.",
                CommunicationPorts.DeltaSyncPort);
            // The "@" prefix makes NetMQ bind the socket rather than connect it, and "*" listens
            // on all interfaces.
            _ResponseSocket = new($"@tcp://*:{CommunicationPorts.DeltaSyncPort}");

            bool bLogInformation = _Log.IsEnabled(LogLevel.Information);
            
            while (!token.IsCancellationRequested)
            {
                if (_Log.IsEnabled(LogLevel.Debug))
                    _Log.LogDebug("Wait until ready processing request...");
                string strClient;
                bool bHasMoreFrames;
                try
                {
                    (strClient, bHasMoreFrames) = await _ResponseSocket.ReceiveFrameStringAsync(token);
                }
                catch (System.OperationCanceledException) when (token.IsCancellationRequested)
                {
                    // Only a cancellation caused by this token ends the loop quietly; any other
                    // exception propagates.
                    break;
                }

                // Each request is awaited before the next receive, so requests are handled one at
                // a time.
                await ProcessRequest((strClient, bHasMoreFrames));
            }

            if (bLogInformation)
                _Log.LogInformation("Received a cancellation request. Processing stopped.");
            App.Engine.DeltaSyncReceiveCompleted();
            App.Engine.DeltaSyncSendCompleted();

            _Cts.Cancel();
        }
        #endregion
    }
}
