/*
 * Shuts down the communication layer in a fixed order: the DNS reader and responder, then each
 * client connection's own shutdown hook, then explicit disconnects of live sync and delta sync
 * clients, and finally a client registration call capped at five seconds. Errors from that last
 * step are logged as warnings and not rethrown.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Requests;
using PrinoVex.Discovery;
using PrinoVex.Events;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;
using PrinoVex.Communication.Models;
using PrinoVex.Extensions;

namespace PrinoVex.Communication;

internal partial class CommunicationManager
{
    #region Shutdown application
    /// <summary>
    /// Cancellation time in seconds
    /// </summary>
    const int cancellationTimeInSeconds = 5;

    public async Task ShutdownApplicationAsync(System.Threading.CancellationToken cancellationToken = new())
    {
        _Log.LogInformation("Shutting down application. Closing all client connections.");

        // Null-conditional calls skip either DNS component when it was never created.
        _DnsReader?.ShutdownApplication();
        _BrivevioDnsResponder?.ShutdownApplication();

        // Live sync connections get the shutdown hook only on a payment processor engine; delta
        // sync and payment processor connections always get it.
        if (App.Engine.IsPaymentProcessor)
        {
            var liveSyncClientConnections = AllLiveSyncClientConnections();
            foreach (var item in liveSyncClientConnections)
            {
                item.ShutdownApplication();
            }
        }

        // Delta Sync
        var deltaSyncClientConnections = AllDeltaSyncClientConnections();
        foreach (var item in deltaSyncClientConnections)
        {
            item.ShutdownApplication();
        }

        // Payment Processor
        var paymentProcessorClientConnections = AllPaymentProcessorClientConnections();
        foreach (var item in paymentProcessorClientConnections)
        {
            item.ShutdownApplication();
        }

        // Disconnect Live Sync clients
        var liveSyncClientsToDisconnect = AllLiveSyncClientConnections();
        foreach (var item in liveSyncClientsToDisconnect)
        {
            DisconnectLiveSyncClient(item);
        }

        // Disconnect Delta Sync clients
        var deltaSyncClientsToDisconnect = AllDeltaSyncClientConnections();
        foreach (var item in deltaSyncClientsToDisconnect)
        {
            DisconnectDeltaSyncClient(item);
        }


        // The source cancels itself after five seconds. Its token goes to both the registration
        // call and WaitAsync, so the await ends within that time even if registration ignores the
        // token.
        var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(cancellationTimeInSeconds));

        try
        {
            // Create task of client registration
            System.Threading.CancellationToken clientRegistrationToken = cancellationTokenSource.Token;
            PrinoVex.ClientRegistration.RegistrationService registrationService = new();
            Task registerClientTask = registrationService.RegisterClientAsync(clientRegistrationToken);
            Task[] tasks = [registerClientTask];
            Task task = Task.WhenAll(tasks);
            await task.WaitAsync(clientRegistrationToken);

        }
        catch (OperationCanceledException opEx)
        {
            // Reached when the five-second timer fires, so shutdown still returns normally.
            _Log.LogWarning(opEx, "Application Shutdown cancellation. Operation Canceled Exception (Shutdown Sevices)");
        }
        catch (TimeoutException timeoutEx)
        {
            _Log.LogWarning(timeoutEx, "Application Shutdown cancellation. Timeout Exception (Shutdown Sevices)");
        }
        catch (Exception ex)
        {
            _Log.LogWarning(ex, "Application Shutdown cancellation. An exception occured (Shutdown Sevices)");
        }
        finally
        {
            // Runs on every path and releases the source and its timer.
            cancellationTokenSource.Dispose();
        }
    }
    #endregion

}
