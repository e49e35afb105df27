/*
 * Keeps the lists of connections this machine holds (discovered DNS server responses, sync server
 * client status entries, live sync clients and mobile announce clients), each guarded by its own
 * semaphore with a count of one. Methods take the matching semaphore, read, copy or change the
 * list, release it, and then act on clients or push counts to App.Engine. Disconnect methods copy
 * the list under the lock and call disconnect on the copy after release, so the lock is not held
 * while clients disconnect. UpdateCounters gathers six client and server counts and reports them
 * to the engine.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.NetworkInformation;

namespace PrinoVex.Communication
{
    // # -----------------------------------------------------------------------------------------------
    // # MODEL
    // #
    // # Role: Communication
    // #
    // # Purpose: The Communication class has the responsibility to make sure the current machine is fully connected to all BRIVEVIO clients on the network.
    // #          This is done by using the hub and spoke network system.
    // #
    // # Using class: CommunicationManager
    // # -----------------------------------------------------------------------------------------------
    internal partial class CommunicationManager
    {
        /// <summary>
        /// A Semaphore of (1, 1) works as a mutex that is not tied to a thread, but it is not
        /// reentrant: a thread that waits on it again while holding it blocks itself.
        /// </summary>
        readonly Semaphore _HostAddressesLock = new(1, 1);
        readonly List<BrivevioDnsServerResponse> _HostAddresses = new();
        readonly Semaphore _SyncServerConnectionsLock = new(1, 1);

        readonly Semaphore _LiveSyncClientConnectionsLock = new(1, 1);
        readonly List<LiveSyncClient> _LiveSyncClientConnections = new();

        readonly Semaphore _PaymentProcessorClientConnectionsLock = new(1, 1);

        readonly Semaphore _MobileAnnounceClientConnectionsLock = new(1, 1);
        readonly List<MobileAnnounceClient> _MobileAnnounceClientConnections = new();


        readonly ILogger<CommunicationManager> _Log = App.LogFactory.CreateLogger<CommunicationManager>();



        /// <summary>
        /// Each count is read on its own, so the six values are not one snapshot taken at the same
        /// moment. The three server counts come from one collection, split by message type.
        /// </summary>
        void UpdateCounters()
        {
            App.Engine.ConnectedLiveSyncClientCount(LiveSyncClientConnectionsCount());
            App.Engine.ConnectedPaymentProcessorClientCount(PaymentProcessorClientConnectionsCount());
            App.Engine.ConnectedDeltaSyncClientCount(DeltaSyncClientConnectionsCount());
            App.Engine.ConnectedLiveSyncServerClientCount(GetSyncServerConnectionCount(DnsResponderAnnounce.eMessageType.live_sync_port));
            App.Engine.ConnectedPaymentProcessorServerClientCount(GetSyncServerConnectionCount(DnsResponderAnnounce.eMessageType.payment_processor_port));
            App.Engine.ConnectedDeltaSyncServerClientCount(GetSyncServerConnectionCount(DnsResponderAnnounce.eMessageType.delta_sync_port));
        }



        // # -----------------------------------------------------------------------------------------------
        // #
        // # Host Server Connections
        // #
        // # -----------------------------------------------------------------------------------------------






        void AddNewHostAddress(BrivevioDnsServerResponse response)
        {
            // No duplicate check is made, so a server discovered twice is stored twice.
            _HostAddressesLock.WaitOne();
            _HostAddresses.Add(response);
            _HostAddressesLock.Release();

            // The IsEnabled check skips building the log call and its arguments when Information
            // logging is off.
            if (_Log.IsEnabled(LogLevel.Information))
            { _Log.LogInformation("Discovered new BRIVEVIO DNS server. IP: {ip}, port: {port}", response.ServerIP, response.Port); }
        }

        void RemoveSyncServerConnection(IPAddress address, DnsResponderAnnounce.eMessageType server_type)
        {
            _SyncServerConnectionsLock.WaitOne();
            // Only the first entry matching both the type and the IP is removed; any further
            // matches stay in the list.
            _SyncServerConnections.Remove(_SyncServerConnections.FirstOrDefault(x => x.MessageType == server_type && x.ClientIP.Equals(address)));
            _SyncServerConnectionsLock.Release();
        }

        void DisconnectAllCurrentSyncServerClients()
        {
            _SyncServerConnectionsLock.WaitOne();
            _LiveWriter.WriteContinuousLogger("Disconnect all Sync server clients. 1. Aquired lock");

            // The copy is taken under the lock so that Disconnect can run on each client after
            // release, while the live list may change.
            List<ServerClientStatusModel> copy_of_clients = new(_SyncServerConnections);
            _SyncServerConnectionsLock.Release();
            _LiveWriter.WriteContinuousLogger("Disconnect all Sync server clients. 2. Released lock");

            foreach (ServerClientStatusModel client in copy_of_clients)
                client.Disconnect();
        }




        // # -----------------------------------------------------------------------------------------------
        // #
        // # LiveSync Communications
        // #
        // # LiveSyncClient + DeltaSyncClient
        // #
        // # -----------------------------------------------------------------------------------------------





        int GetLiveSyncClientConnectionCount(IPAddress remote_ip)
        {
            int count = 0;

            _LiveSyncClientConnectionsLock.WaitOne();
            // Counts every entry whose ClientIP equals remote_ip; two clients from one address and
            // one from another give 2 for the first address.
            count = _LiveSyncClientConnections.Where(ip => ip.ClientIP.Equals(remote_ip)).Count();


            _LiveSyncClientConnectionsLock.Release();

            return count;
        }

        List<LiveSyncClient> GetAllLiveSyncClients()
        {
            List<LiveSyncClient> clients = new();

            _LiveSyncClientConnectionsLock.WaitOne();
            // ToList builds a new list, so the caller can iterate it without the lock, though the
            // client objects themselves are shared.
            clients = _LiveSyncClientConnections.ToList();
            _LiveSyncClientConnectionsLock.Release();

            return clients;
        }

        public void SytarexTypesUpdated(SytarexTypes sytarex_type)
        {
            // With no connections the method returns before taking the lock at all.
            if (LiveSyncClientConnectionsCount() == 0)
                return;

            _LiveSyncClientConnectionsLock.WaitOne();
            // Each client call runs while the lock is held, so a slow client call delays every
            // other user of this list.
            foreach (LiveSyncClient client in _LiveSyncClientConnections)
                client.SytarexTypesUpdated(sytarex_type);
            _LiveSyncClientConnectionsLock.Release();
        }

        public void IntroduceeRegisterUpdate(IntroduceeRegister introducee)
        {
            // Unlike SytarexTypesUpdated and EndOfDay, this method has no early return on zero. With
            // no connections the loop simply runs zero times.
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient client in _LiveSyncClientConnections)
                client.IntroduceeRegisterUpdate(introducee);
            _LiveSyncClientConnectionsLock.Release();
        }

        public void EndOfDay()
        {
            // Same pattern as SytarexTypesUpdated: skip the lock when empty, otherwise notify
            // every client under the lock.
            if (LiveSyncClientConnectionsCount() == 0)
                return;

            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (LiveSyncClient client in _LiveSyncClientConnections)
                client.EndOfDay();
            _LiveSyncClientConnectionsLock.Release();
        }


        // # -----------------------------------------------------------------------------------------------
        // #
        // # MobileAnnounce Communications
        // #
        // # MobileAnnounceClient
        // #
        // # -----------------------------------------------------------------------------------------------
        bool ConnectMobileAnnounceClient(Guid finger_print, IPAddress remote_ip, int port)
        {
            DebugPrint($"MOBILE ANNOUNCE CLIENT FOUND! Connecting client with IP: {remote_ip}");
            MobileAnnounceClient client = new(remote_ip);
            // Handlers are attached before Connect is started, so events raised during connecting
            // reach this manager.
            client.OnDisconnected += OnMobileAnnounceClientDisconnected;
            client.OnConnected += OnMobileAnnounceClientConnected;

            // Connect runs on the thread pool and is not awaited, so the true returned below means
            // only that the attempt was started.
            Task.Run(client.Connect);

            // The new client is not added to the list in this method, so this count does not
            // include it.
            App.Engine.ConnectedMobileAnnounceClientCount(MobileAnnounceClientConnectionsCount());



            return true;
        }

        void AddMobileAnnounceClient(MobileAnnounceClient client)
        {
            _MobileAnnounceClientConnectionsLock.WaitOne();
            // No duplicate check: the same client or IP can appear more than once, and
            // UpdateCounters then reports it twice.
            _MobileAnnounceClientConnections.Add(client);
            _MobileAnnounceClientConnectionsLock.Release();

            UpdateCounters();
        }


        void RemoveMobileAnnounceClient(IPAddress address)
        {
            bool removed = false;
            // This loop reads the list while the lock is held. The break right after Remove is
            // what keeps the loop from continuing over a list that has just changed.
            _MobileAnnounceClientConnectionsLock.WaitOne();
            foreach (MobileAnnounceClient client in _MobileAnnounceClientConnections)
            {
                // Null entries are skipped, and only the first client with the given IP is
                // removed.
                if (client != null && client.RemoteIP.Equals(address))
                {
                    _MobileAnnounceClientConnections.Remove(client);
                    removed = true;

                    break;
                }
            }
            _MobileAnnounceClientConnectionsLock.Release();

            // The count is sent after the lock is released, so the value shown no longer
            // includes the removed client.
            if (removed)
                App.Engine.ConnectedMobileAnnounceClientCount(MobileAnnounceClientConnectionsCount());
        }

        void DisconnectAllMobileAnnounceClients()
        {
            _MobileAnnounceClientConnectionsLock.WaitOne();
            // Copying first lets DisconnectMobileAnnounceClient run for each client without this
            // method holding the lock.
            List<MobileAnnounceClient> copy_of_clients = new(_MobileAnnounceClientConnections);
            _MobileAnnounceClientConnectionsLock.Release();

            foreach (MobileAnnounceClient client in copy_of_clients)
                DisconnectMobileAnnounceClient(client);
        }

        void RemoveUnobservedTaskExceptionsMobileAnnounceClients()
        {
            // Disconnected clients are collected first and removed in a second pass, because
            // removing from a List inside its own foreach throws InvalidOperationException.
            List<MobileAnnounceClient> to_remove = new();
            _MobileAnnounceClientConnectionsLock.WaitOne();
            foreach (MobileAnnounceClient client in _MobileAnnounceClientConnections)
            {
                if (!client.IsConnected)
                    to_remove.Add(client);
            }

            foreach (MobileAnnounceClient client in to_remove)
                _MobileAnnounceClientConnections.Remove(client);
            _MobileAnnounceClientConnectionsLock.Release();

            // Counts are pushed only when at least one client was removed, both the mobile count
            // and the six counts from UpdateCounters.
            if (to_remove.Count > 0)
            {
                App.Engine.ConnectedMobileAnnounceClientCount(MobileAnnounceClientConnectionsCount());
                UpdateCounters();
            }

        }

    }
}
