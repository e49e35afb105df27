using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Discovery;
using Makaretu.Dns;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Communication;

internal partial class CommunicationManager
{
    /// <summary>The Weapon servers per weapon category</summary>
    /// <param name="weapon">The <see cref="Target"/></param>
    /// <returns>A list of <see cref="ServerClientStatusModel"/></returns>
    internal List<ServerClientStatusModel> GetWeaponSyncServers(Target weapon)
    {
        // no weapon given
        if (weapon.WeaponUidFk.Equals(App.Engine.DatabaseLookups.DefaultUidFk)) { return []; }

        // attempt to retrieve the instance
        BrivevioDnsServerResponse? instance = GetDiscoveredBrivevioServer(Guid.Parse(weapon.WeaponUidFk),
            DnsResponderAnnounce.eMessageType.LIVE_SYNC);

        // retrieve currently known server connections
        List<ServerClientStatusModel> connections = GetSyncServerConnections(new ClientServerRequest(),
            DnsResponderAnnounce.eMessageType.LIVE_SYNC);

        // no known servers (weapon?) at all
        if (instance == null && connections.Count == 0)
        { return []; }

        // local function to evaluate the connection
        bool ValidWeapon(BrivevioDnsServerResponse response)
            => response.InstanceUid.Equals(App.Engine.DatabaseLookups.DefaultUidFk)
                || Guid.Parse(response.InstanceUid).Equals(Guid.Empty)
                    || response.InstanceUid.Equals(weapon.WeaponUidFk);

        // ValidWeapon also accepts servers whose instance uid is the default uid or Guid.Empty, so
        // unassigned servers count as matching the weapon. A null DiscoveredServer on a connected
        // entry would throw here.
        List<ServerClientStatusModel> activeServers = connections.Where(connection => connection.NetworkConnected &&
            ValidWeapon(connection.DiscoveredServer!)).ToList();

        // no active connected servers found (not having a network connection), and server instances to create new connections
        if (activeServers.Count.Equals(0) && (instance != null || connections.Count > 0))
        {
            // propagate connections
            ClientServerRequest? clientServer = null;

            // A discovered instance for this weapon takes precedence over picking an existing
            // STATIC connection.
            if (instance != null)
            {
                string peer = App.Engine.CommunicationsPassword;
                // An unrecognised or unparsable tag type from the announcement falls back to
                // GUEST. ToUpper matches the upper-case enum names.
                if (!Enum.TryParse(instance.UserTagType.ToUpper(), out eUserTagType peerType))
                { peerType = eUserTagType.GUEST; }

                // The client IP is this station's address: shooterCircleApiConnect returns
                // straight away for a request whose client IP is IPAddress.None.
                clientServer = new ClientServerRequest(peer,
                    App.Engine.LocalIP, peerType, IPAddress.Parse(instance.ServerIP), instance.ServerPort ?? 0);
            }
            else if (connections.Count > 0)
            {
                // select the best server connection for the network connected LiveSync requests
                ClientServerRequest? staticClientServer = connections
                    .Where(connection => connection.NetworkConnected)
                    .Where(connection => GetIdentity(connection).Contains(eUserTagType.STATIC.ToString()))
                    .Select(connection => new ClientServerRequest(connection.Password,
                        App.Engine.LocalIP, IPAddress.Parse(connection.DiscoveredServer!.ServerIP), 0))
                            .FirstOrDefault();

                // With no connected STATIC server, clientServer stays null and the method returns
                // an empty list below.
                if (staticClientServer != null)
                {
                    clientServer = staticClientServer;
                }
            }

            // ServerIP is the only field checked before connecting, and a null request also ends
            // here.
            if (clientServer?.ServerIP == null) { return []; }

            // The connect runs in the background and is not awaited, so the sleep below gives it
            // time before the list is read again.
            shooterCircleApiConnect(clientServer, DnsResponderAnnounce.eMessageType.LIVE_SYNC);

            // wait for connection to be large enough to become active for returning the list of active server connections:
            // Default 3 seconds, no larger then 6100 miliseconds.
            Thread.Sleep((int)Math.Clamp(App.Engine.CommunicationsDiscoveryRefreshCycles * 100, 3000, 6100));

            // refresh
            connections = GetSyncServerConnections(new ClientServerRequest(),
                DnsResponderAnnounce.eMessageType.LIVE_SYNC);

            // no valid specific weapon server(s) (weapon uid), which requires a refresh using the latest information provided
            if (connections.Count(c => c.NetworkConnected &&
                c.DiscoveredServer != null && c.DiscoveredServer.InstanceUid.Equals(weapon.WeaponUidFk)) == 0)
            {
                // attempt to retrieve the instance again (refresh)
                instance = GetDiscoveredBrivevioServer(Guid.Parse(weapon.WeaponUidFk),
                    DnsResponderAnnounce.eMessageType.LIVE_SYNC);
                // The default uid means no specific server is known for this weapon, so there is
                // nothing to connect to.
                if (instance == null || instance.InstanceUid.Equals(App.Engine.DatabaseLookups.DefaultUidFk))
                { return []; }

                // Uses the refreshed list, so connections that came up during the wait above are
                // counted.
                activeServers = connections.Where(connection =>
                    connection.NetworkConnected && ValidWeapon(connection.DiscoveredServer!)).ToList();

                // no active connections though it is a valid weapon?
                if (activeServers.Count.Equals(0))
                {
                    // create a connection request
                    ClientServerRequest specificClientServer = new(App.Engine.CommunicationsPassword, App.Engine.LocalIP,
                        eUserTagType.GUEST, IPAddress.Parse(instance.ServerIP), instance.ServerPort ?? 0);

                    // connect and query the active servers for this weapon
                    List<ServerClientStatusModel> queryForServers(int count)
                    {
                        // Every call issues a new connect request. shooterCircleApiConnect skips
                        // it only when a matching LIVE_SYNC connection to that server IP already
                        // exists.
                        shooterCircleApiConnect(specificClientServer, DnsResponderAnnounce.eMessageType.LIVE_SYNC);

                        // local function to evaluate the active connection
                        bool ValidWeaponRefreshed(ServerClientStatusModel sc)
                            => sc.NetworkConnected
                                && sc.DiscoveredServer!.InstanceUid.Equals(instance.InstanceUid);

                        // find all network connected instances with the same weapon uid
                        return GetSyncServerConnections(new ClientServerRequest(),
                            DnsResponderAnnounce.eMessageType.LIVE_SYNC)
                                .Where(ValidWeaponRefreshed).ToList();
                    }

                    // Errors from connecting or querying are logged and swallowed. activeServers
                    // keeps whatever the last successful query returned, which may be empty.
                    try
                    {
                        // Sleeps first, then calls queryForServers, which opens the connection
                        // again each pass. The loop stops at the first pass that finds a connected
                        // server with the instance's uid.
                        for (int timeoutCounter = 0, loop = 0; loop < 25; ++loop)
                        {
                            // The loop runs at most 25 passes, so the cumulative wait tops out at
                            // 19 × 250 + 6 × 500 = 7750 ms. The 10000, 15000 and 25000 ms
                            // branches, and the final-query branch, are never reached.
                            if (timeoutCounter < 4750)
                            { Thread.Sleep(250); timeoutCounter += 250; } // 250 mseconds

                            else if (timeoutCounter < 10000)
                            {
                                int millisecondsTimeout = 500;
                                Thread.Sleep(millisecondsTimeout);                          // 500 mseconds

                                timeoutCounter += millisecondsTimeout;
                            }
                            else if (timeoutCounter < 15000)
                            { timeoutCounter += 1000; Thread.Sleep(1000); }             // 1000 mseconds

                            else if (timeoutCounter < 25000)
                            { timeoutCounter += 1500; Thread.Sleep(1500); }             // 1500 mseconds

                            else
                            {
                                // This line runs only once the waits have added up to 25000 ms,
                                // and it makes a last query before giving up.
                                activeServers = queryForServers(loop + 1);
                                break;
                            }

                            // try again
                            activeServers = queryForServers(loop + 1);

                            // any active server(s) left
                            if (activeServers.Count > 0) { break; }
                        }
                    }
                    catch (Exception error)
                    {
                        _Log.LogError("Exception while attempting to retrieve servers. Message: {msg}.", error.Message);
                    }
                }
            }
        }

        // WeaponChange, no result (weapon server offline?)
        if (activeServers.Count == 0 && instance == null && connections.Count > 0)
        {
            // Returns every connected LIVE_SYNC server as a fallback when no server for this
            // weapon is active.
            _Log.LogWarning("Attempted to change weapon connections, while there are no active weapon servers for weapon uid: {wuid}.", weapon.WeaponUidFk);
            return [.. connections.Where(connection => connection.NetworkConnected)];
        }

        // May be empty. Callers get an empty list rather than null in every case.
        return activeServers;
    }

    #region Client Server connections
    #region GetNetworkClients
    /// <summary>
    /// Getting a list of all tcp peers connected to our server
    /// </summary>
    /// <returns></returns>
    private List<DeltaSyncClient> GetDeltaSyncClients()
    {
        // Returns a copy, so callers can iterate while the live collection changes. This overload
        // takes no lock, unlike the other client lists.
        List<DeltaSyncClient> result = [.. _DeltaSyncClientConnections];
        return result;
    }

    /// <summary>
    /// Getting a list of the tcp peers with the given IP connected to our server
    /// </summary>
    /// <param name="ip">An <see cref="IPAddress"/></param>
    /// <returns></returns>
    private List<DeltaSyncClient> GetDeltaSyncClients(IPAddress ip)
    {
        // Returns a copy filtered by remote IP. An IP with no clients gives an empty list.
        List<DeltaSyncClient> result = [.. _DeltaSyncClientConnections.Where(c => c.RemoteIP.Equals(ip))];
        return result;
    }

    /// <summary>
    /// Getting a list of all tcp peers connected to our server
    /// </summary>
    /// <returns></returns>
    private List<LiveSyncClient> GetLiveSyncClients()
    {
        // Copies under the semaphore so callers never enumerate the shared list while another
        // thread changes it. An exception here would leave the lock held.
        _LiveSyncClientConnectionsLock.WaitOne();
        List<LiveSyncClient> result = [.. _LiveSyncClientConnections];
        _LiveSyncClientConnectionsLock.Release();
        return result;
    }

    /// <summary>
    /// Getting a list of the tcp peers with the given IP connected to our server
    /// </summary>
    /// <param name="ip">An <see cref="IPAddress"/></param>
    /// <returns></returns>
    private List<LiveSyncClient> GetLiveSyncClients(IPAddress ip)
    {
        // The filtered copy is taken under the same semaphore that guards every other use of the
        // live-sync list.
        _LiveSyncClientConnectionsLock.WaitOne();
        List<LiveSyncClient> result = [.. _LiveSyncClientConnections.Where(c => c.RemoteIP.Equals(ip))];
        _LiveSyncClientConnectionsLock.Release();
        return result;
    }

    /// <summary>
    /// Getting a list of all tcp peers connected to our server
    /// </summary>
    /// <returns></returns>
    private List<PaymentProcessorClient> GetPaymentProcessorClients()
    {
        // Copies under the semaphore guarding the payment processor list.
        _PaymentProcessorClientConnectionsLock.WaitOne();
        List<PaymentProcessorClient> result = [.. _PaymentProcessorClientConnections];
        _PaymentProcessorClientConnectionsLock.Release();
        return result;
    }

    /// <summary>
    /// Getting a list of the tcp peers with the given IP connected to our server
    /// </summary>
    /// <param name="ip">An <see cref="IPAddress"/></param>
    /// <returns></returns>
    private List<PaymentProcessorClient> GetPaymentProcessorClients(IPAddress ip)
    {
        // Filtered copy taken under the payment processor lock.
        _PaymentProcessorClientConnectionsLock.WaitOne();
        List<PaymentProcessorClient> result = [.. _PaymentProcessorClientConnections.Where(c => c.RemoteIP.Equals(ip))];
        _PaymentProcessorClientConnectionsLock.Release();
        return result;
    }

    /// <summary>
    /// Getting a list of all tcp peers connected to our server
    /// </summary>
    /// <returns></returns>
    private List<MobileAnnounceClient> GetMobileAnnounceClients()
    {
        // Copies under the semaphore guarding the mobile announce list.
        _MobileAnnounceClientConnectionsLock.WaitOne();
        List<MobileAnnounceClient> result = [.. _MobileAnnounceClientConnections];
        _MobileAnnounceClientConnectionsLock.Release();
        return result;
    }

    /// <summary>
    /// Getting a list of the tcp peers with the given IP connected to our server
    /// </summary>
    /// <param name="ip">An <see cref="IPAddress"/></param>
    /// <returns></returns>
    private List<MobileAnnounceClient> GetMobileAnnounceClients(IPAddress ip)
    {
        // Filtered copy taken under the mobile announce lock.
        _MobileAnnounceClientConnectionsLock.WaitOne();
        List<MobileAnnounceClient> result = [.. _MobileAnnounceClientConnections.Where(c => c.RemoteIP.Equals(ip))];
        _MobileAnnounceClientConnectionsLock.Release();
        return result;
    }
    #endregion

    #region LiveSyncMethods
    /// <summary>
    /// Pushes the history to every live-sync client while holding the lock. A slow client therefore
    /// blocks all other users of the list until it returns.
    /// </summary>
    internal void SaveWeaponMemberDutyCheckInHistory(List<WeaponMemberDutyCheckInHistory> history)
    {
        // The lock is released in finally, so it is freed even if a client call throws.
        _LiveSyncClientConnectionsLock.WaitOne();
        try
        {
            foreach (LiveSyncClient client in _LiveSyncClientConnections)
            client.WeaponMemberDutyCheckInHistoryUpdated(history);
        }
        finally { _LiveSyncClientConnectionsLock.Release(); }
    }

    /// <summary>
    /// Tells every live-sync client that data is available, with the same lock rules as above.
    /// </summary>
    internal void DataAvailable(bool sendData)
    {
        _LiveSyncClientConnectionsLock.WaitOne();
        try
        {
            foreach (LiveSyncClient client in _LiveSyncClientConnections)
                client.DataAvailable(sendData);
        }
        finally { _LiveSyncClientConnectionsLock.Release(); }
    }
    #endregion
    #endregion

    #region CheckDatarowExistsInLocalDatabase
    /// <summary>
    /// Reads the count under the lock. The value may be stale as soon as the lock is released.
    /// </summary>
    private int LiveSyncClientConnectionsCount()
    {
        _LiveSyncClientConnectionsLock.WaitOne();
        int count = _LiveSyncClientConnections.Count;
        _LiveSyncClientConnectionsLock.Release();

        return count;
    }
    #endregion

    #region SaveWalletTransactionHistory
    /// <summary>
    /// Pushes wallet transaction history to every live-sync client under the live-sync lock.
    /// </summary>
    internal void SaveWalletTransactionHistory(List<WalletTransactionHistory> dataList)
    {
        _LiveSyncClientConnectionsLock.WaitOne();
        try
        {
            foreach (LiveSyncClient client in _LiveSyncClientConnections)
                client.WalletTransactionHistoryUpdated(dataList);
        }
        finally { _LiveSyncClientConnectionsLock.Release(); }
    }
    #endregion

    #region QueueImage
    /// <summary>
    /// Does nothing until AnnouncePassive has created the DNS reader.
    /// </summary>
    internal void queueImage(ClientServerRequest request)
    {
        if (_DnsReader == null) { return; }

        _DnsReader.ProcessMobileAnnounce(request);
    }
    #endregion

    #region InternalMethods
    #region AddDiscoveredClient_OnDnsReadMsg
    /// <summary>
    /// All four known message types go to IsValid. Any other type yields an empty list.
    /// </summary>
    private List<ServerClientStatusModel> GetSyncServerConnections(ClientServerRequest request, DnsResponderAnnounce.eMessageType messageType)
    {
        // local function to retrieve all results which evaluate to the provided custom clientRequest
        bool isValid(ServerClientStatusModel c)
           => messageType switch
           {
               DnsResponderAnnounce.eMessageType.DELTA_SYNC => c.IsValid(request, messageType),
               DnsResponderAnnounce.eMessageType.LIVE_SYNC => c.IsValid(request, messageType),
               DnsResponderAnnounce.eMessageType.PAYMENT_PROCESSOR_ANNOUNCE => c.IsValid(request, messageType),
               DnsResponderAnnounce.eMessageType.MOBILE_ANNOUNCE => c.IsValid(request, messageType),
               _ => false
           };

        // Returns a new list, so callers are isolated from later changes to
        // _SyncServerConnections.
        return [.. _SyncServerConnections.Where(isValid)];
    }

    private bool CheckIfSyncServerConnectionsExists(IPAddress serverIp, DnsResponderAnnounce.eMessageType messageType)
    {
        _Log.LogDebug("Retrieving server connection count for message type: {messageType}", messageType);
        // Checks whether a connection exists whose filter matches the communications password and
        // this server IP for the message type.
        return GetSyncServerConnections(new ClientServerRequest(App.Engine.CommunicationsPassword, IPAddress.None, serverIp), messageType).Count > 0;
    }
    #endregion

    #region AfterMethod_AddDiscoveredClient_OnDnsReadMsg
    /// <summary>
    /// Opens at most one connection per server IP and message type. The connect is fire-and-forget,
    /// and its result or failure is not observed here.
    /// </summary>
    private void shooterCircleApiConnect(ClientServerRequest request, DnsResponderAnnounce.eMessageType messageType)
    {
        // valid request
        if (IPAddress.None.Equals(request.ClientIP)) { return; }

        // client server request provides a server IP
        if (request.ServerIP != null)
        {
            // Prevents duplicate connections to the same server for the same message type.
            if (CheckIfSyncServerConnectionsExists(request.ServerIP, messageType))
            {
                _Log.LogWarning("Open connection request received from: {ip} for message type: {messageType}. Existing connection observed: {count} connections. Ignoring the open connection request.",
                    request.ServerIP, messageType, _SyncServerConnections.Count);

                return;
            }

            _Log.LogDebug("Open {msg} connection request received from: {ip} for message type: {messageType}. Existing connection observed: {count} connections. Adding new connection.",
                request.AsTypeString(), request.ServerIP, messageType, _SyncServerConnections.Count);
        }
        else
        {
            _Log.LogWarning("Open {msg} connection request received from: {ip} for message type: {messageType}. Existing connection observed: {count} connections. Ignoring the open connection request.",
                request.AsTypeString(), request.ServerIP, messageType, _SyncServerConnections.Count);

            return;
        }

        // Every connect starts at index 0.
        int index = 0;
        // The discard drops the ValueTask without awaiting it, so exceptions from the connect are
        // not surfaced here.
        _ = messageType switch
        {
            DnsResponderAnnounce.eMessageType.DELTA_SYNC => DoComAsync(request, index),
            DnsResponderAnnounce.eMessageType.LIVE_SYNC => DoLiveAsync(request, index),
            DnsResponderAnnounce.eMessageType.PAYMENT_PROCESSOR_ANNOUNCE => DoPaymentProcessorAnnounceAsync(request, index),
            DnsResponderAnnounce.eMessageType.MOBILE_ANNOUNCE => DoMobileAnnounceAsync(request, index),
            _ => ValueTask.CompletedTask
        };


        // local functions
        ValueTask DoComAsync(ClientServerRequest request, int index) => DeltaSyncClient.ConnectAsync(request, index);
        ValueTask DoLiveAsync(ClientServerRequest request, int index) => LiveSyncClient.ConnectAsync(request, index); // sync objects
        ValueTask DoPaymentProcessorAnnounceAsync(ClientServerRequest request, int index) => PaymentProcessorClient.ConnectAsync(request, index);
        ValueTask DoMobileAnnounceAsync(ClientServerRequest request, int index) => MobileAnnounceClient.ConnectAsync(request, index);
    }
    #endregion
    #endregion

    #region Passive Discovery services

    #region EventLogIncludeClientPortAndVersion
    #region AnnouncePassiveMethod
    /// <summary>
    /// Anounce your presence on the network to notify other known devices
    /// </summary>
    void AnnouncePassive()
    {
        // Prefers a connected server whose user tag type matches our own, falling back to any
        // connected server. selected is null when nothing is connected.
        ServerClientStatusModel? selected = _SyncServerConnections
            .Where(r => r.NetworkConnected)
                .OrderByDescending(r => r.DiscoveredServer != null
                    && App.Engine.IdentificationInfo.UserTagType.ToString()
                        .Equals(r.DiscoveredServer.UserTagType)).FirstOrDefault(); /* multiple servers can be active, select best pick */ ;

        List<DnsResponderAnnounce> announcements =
        [
            new()
            {
                // The only announcement is DNS_OBSERVE, carrying this product instance uid.
                MessageType = DnsResponderAnnounce.eMessageType.DNS_OBSERVE,
                IdKey2 = App.Engine.ProductInstanceUid
            }
        ];

        // free up networking resources
        if (_DnsReader == null)
        {
            // The responder is rebuilt together with the reader, so both always bind to the same
            // IP list.
            if (_BrivevioDnsResponder != null)
            {
                _BrivevioDnsResponder.Stop();
                _BrivevioDnsResponder = null;
            }

            // Without a selected server, a random port is used and the default local IPv4
            // addresses for that port.
            int port = selected?.ServerPort ?? App.Engine.GetRandomPortNumber();
            List<IPAddress> ipAddresses = selected?.GetLocalIPAddresses()
                ?? CommunicationSettings
                    .GetDefaultLocalIPv4Addresses(port);

            // An empty address list is only logged. The reader and responder are still created
            // with it.
            if (ipAddresses.Any())
            {
                _Log.LogDebug("Using {ips} as local IP addresses", string.Join(", ", ipAddresses.Select(ip => ip.ToString())));
            }
            else
            {
                _Log.LogError("No local IP addresses found, cannot start BRIVEVIO DNS service. Using one {rnd} or set through admin settings.", port);
            }

            // setup for BrivevioDns
            _DnsReader = new BrivevioDnsReader(ipAddresses, App.Engine.ClientDiscoveryPath, port);
            // Subscribed once, because the reader is only ever created while _DnsReader is null.
            _DnsReader.DnsRead += OnDnsRead;

            _BrivevioDnsResponder = new BrivevioDnsResponder(ipAddresses);
        }

        // create a pointer to be more efficient
        BrivevioDnsResponder brivevio = _BrivevioDnsResponder!;
        // Failures are logged and not rethrown, so a failed announcement leaves the reader in
        // place and the next call retries using the existing responder.
        try
        {
            // start service (no stage 2 --> no response = no responding client)
            brivevio.AnnouncePassive(StageServiceType.Stage0, announcements);
        }
        catch (Exception err)
        {
            _Log?.LogError("Failed to announce passive services. Message: {msg}", err.Message);
        }
    }
    #endregion
    #endregion
    #endregion
}
