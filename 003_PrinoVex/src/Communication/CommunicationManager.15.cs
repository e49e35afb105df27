/*
 * Shuts down every connected exchange client in phases. First it asks live-sync and delta-sync
 * clients to unregister and disconnects payment-processor clients. It then waits up to about ten
 * seconds for the sync clients to report Unregistered, and finally tells all three groups to shut
 * down their applications. The client collections are read once into locals, so every phase
 * iterates what those properties returned at the start.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Communication
{
    internal partial class CommunicationManager
    {
        public async Task SynchronizeShutdownAsync()
        {
            // request quit from new code
            System.Diagnostics.Debug.WriteLine("=== RequestQuit called in code from Satellite");
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"Application {_ClientName} RequestQuit executed");
            int combinedConnections = LiveSyncClientConnectionsCount() + DeltaSyncClientConnectionsCount() +
                                      PaymentProcessorClientConnectionsCount();
            // Create a cancellation token with a timeout
            var cts = new CancellationTokenSource();
            // The ten-second limit only bounds the wait loop below; if it expires, shutdown
            // continues even when some clients never reached Unregistered.
            cts.CancelAfter(TimeSpan.FromSeconds(10));

            var liveSyncClients = LiveSyncClients;
            var deltaSyncClients = DeltaSyncClients;
            var paymentProcessorClients = PaymentProcessorClients;

            // Unregister and disconnect all clients before shutting them down
            foreach (var livesyncClient in liveSyncClients)
            {
                livesyncClient.UnregisterClient();
            }
            foreach (var delatSyncClient in deltaSyncClients)
            {
                delatSyncClient.UnregisterClient();
            }
            foreach (var processorClient in paymentProcessorClients)
            {
                DisconnectPaymentProcessorClient(processorClient);
            }

            // Polls every 100 ms and checks after each delay, so the wait lasts at least 100 ms
            // even if all clients are already unregistered; payment processors are not checked
            // here.
            while (!cts.IsCancellationRequested)
            {
                await Task.Delay(100);
                if (liveSyncClients.All(c => c.Status == ExchangeClientStatus.Unregistered) &&
                    deltaSyncClients.All(c => c.Status == ExchangeClientStatus.Unregistered)) break;
            }

            // Shutdown requests go out only after the wait, giving sync clients time to unregister
            // first.
            foreach (var livesyncClient in liveSyncClients)
            {
                livesyncClient.ShutdownApplication();
            }
            foreach (var delatSyncClient in deltaSyncClients)
            {
                delatSyncClient.ShutdownApplication();
            }
            foreach (var processorClient in paymentProcessorClients)
            {
                System.Diagnostics.Debug.WriteLine($"CommunicationManager: Disconnecting {processorClient.FullName} ip {processorClient.IpAddress}");
                processorClient.ShutdownApplication();
                System.Diagnostics.Debug.WriteLine($"CommunicationManager: Disconnected {processorClient.FullName} ip {processorClient.IpAddress}");
            }
        }
    }
}
