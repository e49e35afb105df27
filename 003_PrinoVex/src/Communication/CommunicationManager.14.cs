/*
 * Shuts down the communication layer: it stops both DNS components, asks the message queue to
 * close clients when this engine is not a payment processor, then waits for live, delta and
 * payment-processor client queues to drain and afterwards for their connections to drop, all
 * within one shared ten-second limit.
 */
namespace PrinoVex.Communication;

using PrinoVex.Discovery;
using Microsoft.Extensions.Logging;

internal partial class CommunicationManager
{
    public async System.Threading.Tasks.Task Shutdown()
    {
        // The null-conditional calls skip any DNS component that was never created.
        this._DnsReader?.ShutdownApplication();
        this._BrivevioDnsResponder?.ShutdownApplication();

        if (!App.Engine.IsPaymentProcessor)
        {
            App.Engine.SyncClientStatusUpdate("Terminals sluiten...");

            App.Engine.MessageQueue.ShutdownClients();
        }

        var clients = this.AllLiveSyncClientConnections();
        var deltaClients = this.AllDeltaSyncClientConnections();
        var ppClients = this.AllPaymentProcessorClientConnections();

        // Both waits share this single token, so together they last about ten seconds at most; the
        // method then returns quietly even if work remains.
        var cts = new CancellationTokenSource();
        cts.CancelAfter(TimeSpan.FromSeconds(10));

        var queueDepth = clients.Sum(c => c.QueueDepth) + deltaClients.Sum(c => c.QueueDepth) + ppClients.Sum(c => c.QueueDepth);

        // Polls every 100 ms; for example, a total depth of 3 keeps looping until it reaches 0 or
        // time runs out.
        while (queueDepth > 0 && !cts.IsCancellationRequested)
        {
            if (this._Log.IsEnabled(LogLevel.Information))
            {
                this._Log.LogInformation("Waiting for client queues to be empty. Current queue depth: {queueDepth}", queueDepth);
            }

            await Task.Delay(100);

            queueDepth = clients.Sum(c => c.QueueDepth) + deltaClients.Sum(c => c.QueueDepth) + ppClients.Sum(c => c.QueueDepth);
        }

        // Counting disconnections only starts after the queue wait ends, whether it ended by
        // draining or by timeout.
        var connections = this.LiveSyncClientConnectionsCount() + this.DeltaSyncClientConnectionsCount() + this.PaymentProcessorClientConnectionsCount();

        while (connections > 0 && !cts.IsCancellationRequested)
        {
            if (this._Log.IsEnabled(LogLevel.Information))
            {
                this._Log.LogInformation("Waiting for clients to disconnect. Current queue depth: {queueDepth}", queueDepth);
            }

            await Task.Delay(100);

            connections = this.LiveSyncClientConnectionsCount() + this.DeltaSyncClientConnectionsCount() + this.PaymentProcessorClientConnectionsCount();
        }
    }
}
