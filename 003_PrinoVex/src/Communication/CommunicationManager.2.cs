/*
 * Discovers peer hosts through a DNS-style reader, connects to them as live-sync or
 * age-verification clients, and broadcasts model updates to every connected live-sync client.
 * StartServices and NetworkChange_NetworkAddressChanged both replace the cancellation source, arm
 * a delayed restart of the responder, and start a new reader and responder on the new token.
 * Detected hosts flow from DnsReader_HostDetected into _HostAddresses and then into
 * ConnectToHubProcessor or ConnectToAgeVerificationProcessor. A live-sync client that completes
 * its handshake joins _LiveSyncClientConnections and leaves it again when its disconnect wait
 * completes without an exception. Each client list is guarded by its own single-count Semaphore,
 * taken with WaitOne and given back with Release.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Discovery;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using static PrinoVex.Communication.Models.DnsResponderAnnounce;

namespace PrinoVex.Communication
{
    internal class CommunicationManager
    {
        #region Class Variables

        #region Client Connection Lists

        /// <summary>
        /// Hosts already handled by DnsReader_HostDetected, told apart by IP string plus message
        /// type. No semaphore guards this list; it is changed from the discovery callback, the
        /// network-change handler and the disconnect continuations.
        /// </summary>
        private readonly List<BrivevioDnsServerResponse> _HostAddresses = new List<BrivevioDnsServerResponse>();
        /// <summary>
        /// Each Semaphore(1, 1) acts as a mutex: the count starts at 1 with a maximum of 1, so one
        /// WaitOne succeeds and the next blocks until Release. A semaphore has no owning thread, so
        /// the Release may run on a different thread from the WaitOne.
        /// </summary>
        private readonly Semaphore _SyncServerConnectionsLock = new Semaphore(1, 1);
        /// <summary>
        /// Read here only by SyncServerConnectionsCount, which filters it by message type.
        /// </summary>
        private readonly List<ServerClientStatusModel> _SyncServerConnections = new List<ServerClientStatusModel>();
        private readonly Semaphore _DeltaSyncClientConnectionsLock = new Semaphore(1, 1);
        /// <summary>
        /// Kept free of duplicate remote IPs by AddDeltaSyncClientConnection and shrunk by
        /// DisconnectDeltaSyncClient.
        /// </summary>
        private readonly List<DeltaSyncClient> _DeltaSyncClientConnections = new List<DeltaSyncClient>();
        private readonly Semaphore _LiveSyncClientConnectionsLock = new Semaphore(1, 1);
        /// <summary>
        /// Target of every broadcast in the Live Sync and Payment Processor regions. The
        /// payment-processor count reads this same list under this same semaphore.
        /// </summary>
        private readonly List<LiveSyncClient> _LiveSyncClientConnections = new List<LiveSyncClient>();

        #endregion

        /// <summary>
        /// Replaced by a new instance on each start and on each network change, and the new
        /// instance gets its own HostDetected subscription. The instance created here by the field
        /// initializer is never started.
        /// </summary>
        private BrivevioDnsReader _DnsReader = new BrivevioDnsReader();
        /// <summary>
        /// Stays null until StartServices runs in non-standalone mode. The network-change handler
        /// is subscribed only after this field is assigned, so it is set whenever that handler
        /// runs.
        /// </summary>
        private BrivevioDnsResponder _BrivevioDnsResponder = null;

        /// <summary>
        /// Each restart cancels and disposes the current source and then creates a new one. The new
        /// token is passed to the reader and responder started after it. Cancelling the unused
        /// initial source on the first StartServices call has no effect on anything.
        /// </summary>
        private CancellationTokenSource _CancelTokenSource = new CancellationTokenSource();

        #endregion

        #region Subscriber & Counter Classes
        /// <summary>
        /// Raises OnDelayCompleted once the delay given to SetDelay has passed. The handler
        /// unsubscribes itself, so each restart path can subscribe again without handlers piling
        /// up.
        /// </summary>
        readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();

        #endregion

        private readonly ILogger<CommunicationManager> _Log = LogHelper.CreateLogger<CommunicationManager>();

        /// <summary>
        /// Does nothing in standalone mode. Each non-standalone call adds one more
        /// NetworkAddressChanged subscription, so after two calls the handler runs twice per
        /// address change. The method contains no await and therefore completes synchronously.
        /// </summary>
        public async Task StartServices()
        {
            if (!App.Engine.IsStandAlone)
            {

                // Cancel comes before Dispose, so anything still holding the old token sees
                // cancellation. The field is replaced before the new reader and responder read its
                // Token.
                _CancelTokenSource.Cancel();
                _CancelTokenSource.Dispose();
                _CancelTokenSource = new CancellationTokenSource();
                // This subscription is removed inside the handler, so the callback runs once for
                // each time the delay is armed.
                _TriggerOnDelayCompleted.OnDelayCompleted += TriggerOnDelayCompleted_OnDelayCompleted;
                _TriggerOnDelayCompleted.SetDelay(5000); ;

                _DnsReader = new BrivevioDnsReader();
                _DnsReader.HostDetected += DnsReader_HostDetected;
                _DnsReader.Start(_CancelTokenSource.Token);

                _BrivevioDnsResponder = new BrivevioDnsResponder();
                _BrivevioDnsResponder.Start(_CancelTokenSource.Token);

                NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            }
        }

        /// <summary>
        /// Runs after the delay armed by StartServices or by the network-change handler, and
        /// detaches itself first. It attaches HostDetected once more on the current reader and
        /// replaces the responder with one started on the current token. The reader then has two
        /// HostDetected handlers. Each handler's duplicate check and Add run before its first
        /// await, so when they are raised one after the other, the second sees the first's entry
        /// and skips the host.
        /// </summary>
        private void TriggerOnDelayCompleted_OnDelayCompleted()
        {
            _TriggerOnDelayCompleted.OnDelayCompleted -= TriggerOnDelayCompleted_OnDelayCompleted;

            if (_DnsReader != null)
            {
                _DnsReader.HostDetected += DnsReader_HostDetected;
            }
            if (_BrivevioDnsResponder != null)
            {
                _BrivevioDnsResponder.Stop();
                _BrivevioDnsResponder = new BrivevioDnsResponder();
                _BrivevioDnsResponder.Start(_CancelTokenSource.Token);
            }
        }

        /// <summary>
        /// async void because it is an event handler. An exception thrown after the await cannot be
        /// caught by the code that raised HostDetected.
        /// </summary>
        private async void DnsReader_HostDetected(BrivevioDnsServerResponse serverDetected)
        {
            _Log.LogInformation($"New Host discovered - IP: {serverDetected.IP} - Port: {serverDetected.Port}");
            // The duplicate key is IP string plus message type, so one IP can be recorded once as
            // HUB_PROCESSOR and once as AGE_VERIFICATION_PROCESSOR. Example: a second
            // HUB_PROCESSOR announcement from host A is skipped, but an AGE_VERIFICATION_PROCESSOR
            // announcement from host A is still accepted.
            if (!_HostAddresses.Any(h => h.IP.ToString().Equals(serverDetected.IP.ToString()) && h.MessageType.Equals(serverDetected.MessageType)))
            {
                switch (serverDetected.MessageType)
                {
                    case eMessageType.HUB_PROCESSOR:
                        // A hub processor does not connect to other hubs. Such announcements are
                        // not recorded, so they are evaluated again on every detection.
                        if (!App.Engine.IsHubProcessor)
                        {
                            // The entry is added before the await, so a repeated announcement
                            // during the pending connect is filtered out. The entry stays even if
                            // the connection returns null or the handshake fails, so that host is
                            // not retried from here while the entry remains.
                            _HostAddresses.Add(serverDetected);
                            await ConnectToHubProcessor(serverDetected.IP);
                        }
                        break;
                    case eMessageType.AGE_VERIFICATION_PROCESSOR:
                        // Recorded and connected whether or not this node is a hub processor.
                        _HostAddresses.Add(serverDetected);
                        await ConnectToAgeVerificationProcessor(serverDetected.IP);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the IP of the first HUB_PROCESSOR host in discovery order, or null when none is
        /// recorded.
        /// </summary>
        public IPAddress CurrentServerIP()
        {
            var brivevioDnsServer = _HostAddresses.FirstOrDefault(h => h.MessageType.Equals(eMessageType.HUB_PROCESSOR));

            return brivevioDnsServer != null ? brivevioDnsServer.IP : null;
        }

        /// <summary>
        /// Returns all recorded HUB_PROCESSOR IPs in discovery order, or an empty list rather than
        /// null when there are none.
        /// </summary>
        public List<IPAddress> SyncServerAddresses()
        {
            var syncServers = _HostAddresses.Where(h => h.MessageType.Equals(eMessageType.HUB_PROCESSOR));
            return syncServers.Select(s => s.IP).ToList();
        }

        /// <summary>
        /// Restarts discovery after an address change and clears the host entries of connected
        /// live-sync clients, so those hosts are accepted again when rediscovered. The live-sync
        /// clients themselves remain in their list.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object? sender, System.EventArgs e)
        {
            _CancelTokenSource.Cancel();
            _CancelTokenSource.Dispose();
            _CancelTokenSource = new CancellationTokenSource();

            _TriggerOnDelayCompleted.OnDelayCompleted += TriggerOnDelayCompleted_OnDelayCompleted;
            _TriggerOnDelayCompleted.SetDelay(5000);

            foreach (var client in _LiveSyncClientConnections)
            {
                // Matches with IPAddress.Equals and removes at most one entry per client. If an IP
                // is recorded under both message types, the entry that comes first in list order
                // is removed.
                var server = _HostAddresses.Where(h => h.IP.Equals(client.Connection.RemoteIP)).FirstOrDefault();
                if (server != null)
                {
                    _HostAddresses.Remove(server);
                    _Log.LogInformation($"Host removed - IP: {server.IP} - Port: {server.Port} - client type: {client.GetType().Name}");
                }
            }

            // The old reader is stopped before the new one is created, subscribed and started on
            // the new token.
            _DnsReader?.Stop();
            _DnsReader = new BrivevioDnsReader();
            _DnsReader.HostDetected += DnsReader_HostDetected;
            _DnsReader.Start(_CancelTokenSource.Token);
            
            _BrivevioDnsResponder.Stop();
            _BrivevioDnsResponder = new BrivevioDnsResponder();
            _BrivevioDnsResponder.Start(_CancelTokenSource.Token);
        }

        /// <summary>
        /// Opens a transport to port 56800 through StartHubProcessorConnections. It wraps the
        /// transport in a LiveSyncClient with a new BrivevioCryptographics instance and runs the
        /// handshake through Connect. A null transport ends the method with no log entry.
        /// </summary>
        private async Task ConnectToHubProcessor(IPAddress ip)
        {
            ClientConnectBase clientConnection = await StartHubProcessorConnections(ip, 56800);

            if (clientConnection != null)
            {
                BrivevioCryptographics brivevioCryptographics = new BrivevioCryptographics();

                LiveSyncClient liveSyncClient = new LiveSyncClient(clientConnection, brivevioCryptographics);

                // After a failed handshake the client is disconnected and never added to the list.
                if (!await liveSyncClient.Connect())
                {
                    await liveSyncClient.DisconnectAsync();
                    _Log.LogInformation(
                        $"Connection FAILED to - IP: {clientConnection.RemoteIP} - Port: {clientConnection.RemotePort} - Type: LiveSyncClient");
                    return;
                }

                _Log.LogInformation(
                    $"Connection SUCCESSFUL to - IP: {clientConnection.RemoteIP} - Port: {clientConnection.RemotePort} - Type: LiveSyncClient");
                // Added without taking _LiveSyncClientConnectionsLock and without the remote-IP
                // duplicate check that AddLiveSyncClientConnection applies.
                _LiveSyncClientConnections.Add(liveSyncClient);

                // Not awaited; the continuation runs when the connection ends. Only a disconnect
                // wait that finishes without an exception removes the host entry and the client. A
                // faulted wait leaves both in place.
                clientConnection.WaitForDisconnectAsync().ContinueWith((t) =>
                {
                    if (t.Exception == null)
                    {
                        _Log.LogInformation(
                            "Host removed - IP: {ip} - Port: {port} - client type: LiveSyncClient", liveSyncClient.RemoteIP, liveSyncClient.RemotePort);
                        // Removal uses a newly built response with only IP and Port set.
                        // List.Remove finds a match only if BrivevioDnsServerResponse equality
                        // treats it as equal to a stored entry.
                        _HostAddresses.Remove(new BrivevioDnsServerResponse
                            { IP = clientConnection.RemoteIP, Port = clientConnection.RemotePort });

                        // Removes the client from the list under the live-sync semaphore, taken
                        // from the continuation's thread.
                        DisconnectLiveSyncClient(liveSyncClient);
                    }
                });
            }
        }

        /// <summary>
        /// Follows the same connect pattern on port 49000 with an AgeVerificationClient. The client
        /// is not stored in any list and gets no disconnect continuation. After a successful
        /// handshake, only a log line and a console marker record the connection.
        /// </summary>
        private async Task ConnectToAgeVerificationProcessor(IPAddress ip)
        {
            ClientConnectBase clientConnection = await StartAgeVerificationProcessorConnection(ip, 49000);

            if (clientConnection != null)
            {
                AgeVerificationClient ageVerificationClient = new AgeVerificationClient(clientConnection);

                if (!await ageVerificationClient.Connect())
                {
                    await ageVerificationClient.DisconnectAsync();
                    _Log.LogInformation(
                        $"Connection FAILED to - IP: {clientConnection.RemoteIP} - Port: {clientConnection.RemotePort} - Type: AgeVerificationClient");
                    return;
                }

                _Log.LogInformation(
                    $"Connection SUCCESSFUL to - IP: {clientConnection.RemoteIP} - Port: {clientConnection.RemotePort} - Type: AgeVerificationClient");

                Console.Write("AgeVerificationDone");
            }
        }

        /// <summary>
        /// Adds a live-sync client unless one with the same remote IP string is already listed.
        /// Example: with a client for host A listed, a second client object for host A is ignored
        /// and is not disconnected here.
        /// </summary>
        internal void AddLiveSyncClientConnection(LiveSyncClient liveSyncClient)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            // The comparison uses strings, so an IPv4 address and its IPv4-mapped IPv6 form count
            // as different hosts.
            if (!_LiveSyncClientConnections.Any(l => 
                    l.Connection.RemoteIP.ToString().Equals(liveSyncClient.Connection.RemoteIP.ToString())))
            {
                _LiveSyncClientConnections.Add(liveSyncClient);
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        /// <summary>
        /// Uses the same remote-IP-string rule as AddLiveSyncClientConnection, applied to the
        /// delta-sync list under its own semaphore.
        /// </summary>
        internal void AddDeltaSyncClientConnection(DeltaSyncClient deltaSyncClient)
        {
            _DeltaSyncClientConnectionsLock.WaitOne();

            if (!_DeltaSyncClientConnections.Any(l =>
                    l.Connection.RemoteIP.ToString().Equals(deltaSyncClient.Connection.RemoteIP.ToString())))
            {
                _DeltaSyncClientConnections.Add(deltaSyncClient);
            }

            _DeltaSyncClientConnectionsLock.Release();
        }



        /// <summary>
        /// True when at least one live-sync client is listed, read from a count taken under the
        /// lock.
        /// </summary>
        internal bool HasLiveSyncClientConnections() 
        {
            return LiveSyncClientConnectionsCount() > 0;
        }

        /// <summary>
        /// Counts the same live-sync list as HasLiveSyncClientConnections, so both give the same
        /// answer at a given moment.
        /// </summary>
        internal bool HasPaymentProcessorClientConnections() 
        {
            return PaymentProcessorClientConnectionsCount() > 0;
        }

        #region Live Sync

        /// <summary>
        /// Sends method and args to each live-sync client whose remote IP equals ip.
        /// GetLiveSyncClients takes and releases the semaphore itself, so the semaphore is taken
        /// here only after that call returns. The semaphore is not re-entrant, so taking it first
        /// would make GetLiveSyncClients block.
        /// </summary>
        internal async Task SendHandlerRequestLiveSync(IPAddress ip, string method, params object[] args)
        {
            try
            {
                var connections = GetLiveSyncClients(ip);

                _LiveSyncClientConnectionsLock.WaitOne();
                // Iterates over the filtered snapshot taken with ToList, so the loop does not fail
                // if the list is changed during enumeration.
                foreach (var client in connections)
                {
                    client.SendHandlerRequest(method, args);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                // When a send throws, control arrives here with the semaphore still held, and this
                // Release pairs with the WaitOne above.
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogInformation($"Error occured when trying to send a LiveSync request: {method}. {e.Message}");
            }
        }

        /// <summary>
        /// Pushes the roles to every live-sync client through UpdateGlobal while holding the
        /// semaphore, so no client is added or removed during the loop. The broadcast methods below
        /// repeat this lock, loop and release pattern, with Release also in the catch, and differ
        /// only in the client call and the log text. None of them awaits anything, so each runs
        /// synchronously and blocks its caller on the semaphore.
        /// </summary>
        internal async Task GetCurrentUserRoles(UserRoles userRoles)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.UpdateGlobal(userRoles);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update UserRoles. {e.Message}");
            }
        }

        internal async Task GetCurrentUserSettings(UserSettings userSettings)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.UpdateGlobal(userSettings);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update UserSettings. {e.Message}");
            }
        }

        internal async Task GetCurrentCaliber(Caliber caliber)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    // Uses the dedicated CaliberUpdated call rather than UpdateGlobal.
                    client.CaliberUpdated(caliber);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update Caliber. {e.Message}");
            }
        }

        internal async Task GetCurrentTargetWaterType(WaterType target)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    // Uses the dedicated CurrentTargetWaterTypeUpdated call rather than
                    // UpdateGlobal.
                    client.CurrentTargetWaterTypeUpdated(target);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update TargetWaterTap. {e.Message}");
            }
        }

        internal async Task GetCurrentTarget(Target target)
        {
            // Skips the broadcast in standalone mode, the same mode in which StartServices starts
            // nothing.
            if (App.Engine.IsStandAlone)
            {
                return;
            }

            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.CurrentTargetUpdated(target);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update Target. {e.Message}");
            }
        }

        internal async Task GetCurrentAttendance(Attendance attendance)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    // Forwards the attendance through the client's GetCurrentAttendance, which is
                    // distinct from this manager method of the same name.
                    client.GetCurrentAttendance(attendance);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update Attendance. {e.Message}");
            }
        }

        internal async Task GetAmmunitionCategoryList(AmmunitionCategories ammunitionCategorie)
        {
            // Skips the broadcast in standalone mode, like GetCurrentTarget.
            if (App.Engine.IsStandAlone)
            {
                return;
            }

            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.UpdateGlobal(ammunitionCategorie);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update AmmunitionCategories. {e.Message}");
            }
        }

        internal async Task GetCurrentWeaponType(WeaponTypes weaponType)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.UpdateGlobal(weaponType);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update WeaponType. {e.Message}");
            }
        }



        internal async Task GetCurrentSalesDataHistory(SalesDataHistory salesDataHistory)
        {
            // This count takes and releases the semaphore separately from the loop. The list can
            // change between the check and the loop, and the loop then sends to whatever clients
            // are listed at that point.
            if (LiveSyncClientConnectionsCount() == 0)
            {
                return;
            }

            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.UpdateGlobal(salesDataHistory);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update SalesDataHistory. {e.Message}");
            }
        }

        internal async Task GetCurrentCanteenItems(CanteenItems canteenItem)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.UpdateGlobal(canteenItem);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update CanteenItem. {e.Message}");
            }
        }

        internal async Task GetCurrentShooterData(ShooterDataModel shooterDataModel)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.UpdateGlobal(shooterDataModel);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update ShooterData. {e.Message}");
            }
        }

        internal void ShooterDataRemoved(byte[] context)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            _LiveSyncClientConnectionsLock.Release();
        }

        internal async Task GetCurrentLeave(Database.Models.Leaves leave)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.UpdateGlobal(leave);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogError($"Error occured when trying to update Leave. {e.Message}");
            }
        }

        internal void EnableAllowPeronalUserAdministration(UserTags userTag)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            _LiveSyncClientConnectionsLock.Release();
        }

        internal void TimeIntervalAmmunitionReport(UserTagTypes userTagType)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            _LiveSyncClientConnectionsLock.Release();
        }

        internal void TimeIsUpSetSingleGuestHardRange(UserTags userTag)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            _LiveSyncClientConnectionsLock.Release();
        }

        internal void SetCurrentSingleTargetHardRange(UserTagTypes userTagType)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            _LiveSyncClientConnectionsLock.Release();
        }

        internal void SetCurrentGuestTargetHardRange(UserTags userTag)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            _LiveSyncClientConnectionsLock.Release();
        }

        internal void useIconTypeItem(UserTags userTag)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            _LiveSyncClientConnectionsLock.Release();
        }

        internal void SetCurrentBlueTargetHardRange(UserTagTypes userTagType)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            _LiveSyncClientConnectionsLock.Release();
        }

        internal void TimeIsUpSetRedGuestHardRange(UserTags userTag)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            _LiveSyncClientConnectionsLock.Release();
        }

        #endregion






        #region Payment Processor

        /// <summary>
        /// Sends to the clients returned by GetPaymentProcessorClients for ip, while the loop holds
        /// the live-sync semaphore. Failures are logged at Debug level as missing payment
        /// processors, not as errors.
        /// </summary>
        internal async Task SendHandlerRequestPaymentProcessor(IPAddress ip, string method, object obj)
        {
            try
            {
                var connections = GetPaymentProcessorClients(ip);

                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in connections)
                {
                    client.SendHandlerRequest(method, obj);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogDebug($"No Payment Processors to send a request {method}. {e.Message}");
            }
        }

        /// <summary>
        /// A Guid argument binds to this overload rather than the object one, because C# overload
        /// resolution prefers the exact parameter type.
        /// </summary>
        internal async Task SendHandlerRequestPaymentProcessor(IPAddress ip, string method, Guid guid)
        {
            try
            {
                var connections = GetPaymentProcessorClients(ip);

                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in connections)
                {
                    client.SendHandlerRequest(method, guid);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogDebug($"No Payment Processors to send a request {method}. {e.Message}");
            }
        }

        /// <summary>
        /// Asks every live-sync client for the wallet of memberRowGuid through PP_GetWallet. The
        /// targets are not filtered by IP.
        /// </summary>
        internal async Task SendMemberRowGuid(Guid memberRowGuid)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.PP_GetWallet(memberRowGuid);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogDebug("No Payment Processors to send a request to.");
            }
        }

        internal async Task SendWiegandCardData(string data)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogDebug($"No Payment Processors to send a request to. {e.Message}");
            }
        }

        /// <summary>
        /// Makes one PP_SaveWalletTransactionHistory call per live-sync client, each with the full
        /// transaction list.
        /// </summary>
        internal async Task SendWalletTransaction(List<WalletTransactionHistory> walletTransactionHistory)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                foreach (var client in _LiveSyncClientConnections)
                {
                    client.PP_SaveWalletTransactionHistory(walletTransactionHistory);
                }
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogDebug($"No Payment Processors to send a request to. {e.Message}");
            }
        }

        internal async Task SendMollieRefunded(Guid molliePaymentRowGuid)
        {
            try
            {
                _LiveSyncClientConnectionsLock.WaitOne();
                _LiveSyncClientConnectionsLock.Release();
            }
            catch (Exception e)
            {
                _LiveSyncClientConnectionsLock.Release();
                _Log.LogDebug($"No Payment Processors to send a request to. {e.Message}");
            }
        }

        #endregion

        #region Age Verification Processor

        internal async Task SendHandlerRequestAgeVerification(IPAddress ip, string method, params object[] args)
        {
        }

        #endregion

        /// <summary>
        /// Builds a new list of the live-sync clients whose remote IP equals ip under the
        /// semaphore, so callers can iterate it without holding the lock. The list is empty when
        /// nothing matches or when ip is null, because IPAddress.Equals(null) is false.
        /// </summary>
        internal List<LiveSyncClient> GetLiveSyncClients(IPAddress ip)
        {
            List<LiveSyncClient> liveSyncClients = new List<LiveSyncClient>();

            _LiveSyncClientConnectionsLock.WaitOne();
            liveSyncClients = _LiveSyncClientConnections.Where(h => h.Connection.RemoteIP.Equals(ip)).ToList();
            _LiveSyncClientConnectionsLock.Release();

            return liveSyncClients;
        }

        /// <summary>
        /// Counts the sync-server connections of the given message type under their own semaphore.
        /// The Debug log records messageType as a structured field.
        /// </summary>
        internal int SyncServerConnectionsCount(eMessageType messageType)
        {
            _Log.LogDebug("Retrieving server connection count for message type: {messageType}", messageType);

            _SyncServerConnectionsLock.WaitOne();
            var count = _SyncServerConnections.Where(s => s.MessageType.Equals(messageType)).Count();
            _SyncServerConnectionsLock.Release();

            return count;
        }

        /// <summary>
        /// Returns a snapshot count that may be out of date as soon as the semaphore is released.
        /// </summary>
        internal int LiveSyncClientConnectionsCount()
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            var count = _LiveSyncClientConnections.Count;
            _LiveSyncClientConnectionsLock.Release();

            return count;
        }

        internal int DeltaSyncClientConnectionsCount()
        {
            _DeltaSyncClientConnectionsLock.WaitOne();
            var count = _DeltaSyncClientConnections.Count;
            _DeltaSyncClientConnectionsLock.Release();

            return count;
        }

        /// <summary>
        /// Reads the live-sync list under the live-sync semaphore, so it matches
        /// LiveSyncClientConnectionsCount.
        /// </summary>
        internal int PaymentProcessorClientConnectionsCount()
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            var count = _LiveSyncClientConnections.Count;
            _LiveSyncClientConnectionsLock.Release();

            return count;
        }

        #region Disconnect

        /// <summary>
        /// Removes only the list entry and does not close the connection. List.Remove drops the
        /// first matching element and does nothing when the client is absent, so a repeated call
        /// for the same client changes nothing.
        /// </summary>
        internal void DisconnectLiveSyncClient(LiveSyncClient liveClient)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            _LiveSyncClientConnections.Remove(liveClient);
            _LiveSyncClientConnectionsLock.Release();
        }

        /// <summary>
        /// Follows the same removal rule as DisconnectLiveSyncClient, applied to the delta-sync
        /// list under its own semaphore.
        /// </summary>
        internal void DisconnectDeltaSyncClient(DeltaSyncClient deltaSyncClient)
        {
            _DeltaSyncClientConnectionsLock.WaitOne();
            _DeltaSyncClientConnections.Remove(deltaSyncClient);
            _DeltaSyncClientConnectionsLock.Release();
        }

        #endregion
    }
}
