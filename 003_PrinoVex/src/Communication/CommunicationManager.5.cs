/*
 * Broadcasts live-sync updates (attendance status types, member deletions, canteen items, gun cage
 * display data) to every live-sync client connection. It also holds helpers for discovery and
 * connection handling: counting discovered hosts, snapshotting delta-sync clients, tearing down
 * every connection for a sync client's IP, stopping DNS discovery, and logging. Each shared
 * collection has its own lock (_LiveSyncClientConnectionsLock, _DeltaSyncClientConnectionsLock,
 * _HostAddressesLock), taken with WaitOne and freed with Release. Some helpers log and then return
 * a fixed true or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Communication
{
    partial class CommunicationManager
    {
        /// <summary>
        /// Holds the lock for the whole loop so the connection set cannot change mid-broadcast. If
        /// one connection throws, the remaining ones are skipped and the exception propagates, but
        /// finally still disposes the enumerator and releases the lock. The three Send methods
        /// below follow the same pattern.
        /// </summary>
        private void SendAttendanceStatusTypeUpdate(AttendanceStatusType attendanceStatusType)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            var tempEnumerator = _LiveSyncClientConnections.GetEnumerator();

            try
            {
                while (tempEnumerator.MoveNext())
                    tempEnumerator.Current.AttendanceStatusTypeUpdate(attendanceStatusType);
            }
            finally
            {
                tempEnumerator.Dispose();
                _LiveSyncClientConnectionsLock.Release();
            }
        }

        private void SendDeleteMember(ShooterDataModel member)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            var tempEnumerator = _LiveSyncClientConnections.GetEnumerator();

            try
            {
                while (tempEnumerator.MoveNext())
                    tempEnumerator.Current.DeleteMember(member);
            }
            finally
            {
                tempEnumerator.Dispose();
                _LiveSyncClientConnectionsLock.Release();
            }
        }

        private void SendCanteenItemsUpdated(CanteenItems canteenItems)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            var tempEnumerator = _LiveSyncClientConnections.GetEnumerator();

            try
            {
                while (tempEnumerator.MoveNext())
                    tempEnumerator.Current.CanteenItemsUpdated(canteenItems);
            }
            finally
            {
                tempEnumerator.Dispose();
                _LiveSyncClientConnectionsLock.Release();
            }
        }

        private void SendGunCageDisplayMemberData(Guid id)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            var tempEnumerator = _LiveSyncClientConnections.GetEnumerator();

            try
            {
                while (tempEnumerator.MoveNext())
                    tempEnumerator.Current.GunCageDisplayMemberData(id);
            }
            finally
            {
                tempEnumerator.Dispose();
                _LiveSyncClientConnectionsLock.Release();
            }
        }

        /// <summary>
        /// Disconnects by the request's LocalIP; messageType does not affect which client is
        /// disconnected.
        /// </summary>
        private void DisconnectLiveSyncClientOnRequest(Models.DnsResponderAnnounce.eMessageType messageType, Models.ClientServerRequest connectRequest)
        {
            DisconnectLiveSyncClient(connectRequest.LocalIP);
        }

        private void LogIgnoredOpenConnectionRequest(Models.ClientServerRequest request, Models.DnsResponderAnnounce.eMessageType messageType)
        {
            // The source reported in the warning is request.ServerIP, not LocalIP.
            _Log.LogWarning("Open connection request received from: {ip} for message type: {messageType}. IP address is None. Ignoring the open connection request.", request.ServerIP, messageType);
        }

        /// <summary>
        /// Releases _DeltaSyncClientConnectionsLock without acquiring it, so the caller must
        /// already hold it. Stop and UpdateCounters then run outside the lock.
        /// </summary>
        private void StopDeltaSyncClient(DeltaSyncClient client)
        {
            _DeltaSyncClientConnectionsLock.Release();
            client.Stop();
            UpdateCounters();
        }

        int DiscoveredHostCount()
        {
            _HostAddressesLock.WaitOne();

            int result = _HostAddresses
                                .Select(h => h.IP)
                                .Distinct()
                            .Count();

            _HostAddressesLock.Release();

            return result;
        }

        /// <summary>
        /// Returns true after logging, giving callers a fixed result.
        /// </summary>
        private bool LogNewHostDetected(System.Net.IPAddress clientIP)
        {
            _Log.LogInformation("New host detected: IP: {ip}", clientIP);

            return true;
        }

        /// <summary>
        /// Returns immediately when no reader exists. Otherwise it stops the reader and nulls both
        /// the reader and the responder, so a repeated call stops at the null check.
        /// </summary>
        private void StopDnsDiscovery()
        {
            if (_DnsReader is null)
                return;

            _DnsReader.Stop();
            _BrivevioDnsResponder = null;
            _DnsReader = null;
        }

        /// <summary>
        /// First removes the status entries for the client's IP under all four port message types.
        /// It then disconnects the live-sync, delta-sync, mobile announce and payment processor
        /// clients at that IP, and finally removes the IP from the discovered clients.
        /// </summary>
        private void RemoveSyncClient(SyncClient client)
        {
            RemoveSyncServerConnection(new Models.ServerClientStatusModel { ClientIP = client.RemoteIP, MessageType = Models.DnsResponderAnnounce.eMessageType.live_sync_port });
            RemoveSyncServerConnection(new Models.ServerClientStatusModel { ClientIP = client.RemoteIP, MessageType = Models.DnsResponderAnnounce.eMessageType.mobile_announce_port });
            RemoveSyncServerConnection(new Models.ServerClientStatusModel { ClientIP = client.RemoteIP, MessageType = Models.DnsResponderAnnounce.eMessageType.payment_processor_port });
            RemoveSyncServerConnection(new Models.ServerClientStatusModel { ClientIP = client.RemoteIP, MessageType = Models.DnsResponderAnnounce.eMessageType.delta_sync_port });

            DisconnectLiveSyncClient(client.RemoteIP);
            DisconnectDeltaSyncClient(client.RemoteIP);
            DisconnectMobileAnnounceClient(client.RemoteIP);
            DisconnectPaymentProcessorClient(client.RemoteIP);
            RemoveDiscoveredClient(client.RemoteIP);
        }

        /// <summary>
        /// Returns false after logging at debug level, giving callers a fixed result.
        /// </summary>
        private bool LogPaymentProcessorAlreadyConnected(System.Net.IPAddress clientIP)
        {
            _Log.LogDebug("A payment processor client with IP: {ip} is already connected. Ignoring new connection attempt.", clientIP);

            return false;
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can iterate it without holding the lock
        /// while the shared list changes. The initial empty list is replaced by the copy.
        /// </summary>
        private List<DeltaSyncClient> GetDeltaSyncClients()
        {
            List<DeltaSyncClient> networkClients = new();

            _DeltaSyncClientConnectionsLock.WaitOne();

            networkClients = _DeltaSyncClientConnections.ToList();

            _DeltaSyncClientConnectionsLock.Release();

            return networkClients;
        }

        private void LogPaymentProcessorClientRemoved(PaymentProcessorClient client)
        {
            _Log.LogDebug("Host removed - IP: {ip} - Port: {port} - client type: PaymentProcessorClient", client.RemoteIP, client.RemotePort);
        }

        /// <summary>
        /// Removes by the request's LocalIP, limited to the given message type.
        /// </summary>
        private void RemoveDiscoveredClientOnRequest(Models.ClientServerRequest request, Models.DnsResponderAnnounce.eMessageType messageType)
        {
            RemoveDiscoveredClient(request.LocalIP, messageType);
        }

        /// <summary>
        /// Adds findItem as a connection and reports true; messageType and connectRequest do not
        /// affect the outcome.
        /// </summary>
        private bool AddFoundConnection(Models.BrivevioDnsServerResponse findItem, Models.DnsResponderAnnounce.eMessageType messageType, Models.ClientConnectBase connectRequest)
        {
            AddConnetion(findItem);
            return true;
        }

        /// <summary>
        /// Backdates LastSeen by two minutes from local time: at 10:05:00 it becomes 10:03:00.
        /// </summary>
        private void MarkHostExpired(Models.BrivevioDnsServerResponse item)
        {
            DateTime time = DateTime.Now;
            item.LastSeen = time.AddMinutes(-2);
        }

        private void LogNetworkInterfaceName(NetworkInterface ni)
        {
            _Log.LogDebug("Name: {name}", ni.Name);
        }
    }
}
