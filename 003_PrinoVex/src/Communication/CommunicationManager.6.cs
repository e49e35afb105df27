/*
 * Starts the discovery responder and registers this machine's own endpoints. Keeps one list of
 * server connections and one list per client kind, each guarded by its own lock, and passes data
 * changes on to the connected sync clients. Some changes go only to the first delta sync or live
 * sync client. Others go to every live sync client while the live sync lock is held. StartListen
 * replaces the shared cancellation token source, so anything started with the earlier token is
 * signalled to cancel before the new responder starts.
 */
using PrinoVex.Communication;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Connection;
using PrinoVex.Database.Models;
using PrinoVex.Discovery;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace PrinoVex.Communication;

internal partial class CommunicationManager
{
    public async Task StartListen()
    {
        // Cancel comes before Dispose because calling Cancel on a disposed source throws
        // ObjectDisposedException; tasks holding the old token see the cancellation.
        _CancelTokenSource.Cancel();
        _CancelTokenSource.Dispose();
        _CancelTokenSource = new CancellationTokenSource();
        // In stand-alone mode a fresh token exists but no responder is started and no local
        // endpoints are added.
        if (App.Engine.IsStandAlone)
            return;
        _BrivevioDnsResponder = new BrivevioDnsResponder();
        _BrivevioDnsResponder.Start(_CancelTokenSource.Token);

        // Each primary and secondary address gets its own set of four endpoint entries.
        foreach (var ip in await StaticProps.GetPrimaryAndSecondaryIPAddress())
        {
            AddLocalConnections(ip);
        }
    }

    private void AddLocalConnections(IPAddress ip)
    {
        AddConnetion(new BrivevioDnsServerResponse()
        {
            HostName = ip.ToString(),
            ClientIP = ip,
            MessageType = DnsResponderAnnounce.eMessageType.delta_sync_port,
            Port = CommunicationPorts.DeltaSyncPort
        });
        AddConnetion(new BrivevioDnsServerResponse()
        {
            HostName = ip.ToString(),
            ClientIP = ip,
            MessageType = DnsResponderAnnounce.eMessageType.live_sync_port,
            Port = CommunicationPorts.LiveSyncPort
        });
        AddConnetion(new BrivevioDnsServerResponse()
        {
            HostName = ip.ToString(),
            ClientIP = ip,
            MessageType = DnsResponderAnnounce.eMessageType.payment_processor_port,
            Port = CommunicationPorts.PaymentProcessorPort
        });
        AddConnetion(new BrivevioDnsServerResponse()
        {
            HostName = ip.ToString(),
            ClientIP = ip,
            MessageType = DnsResponderAnnounce.eMessageType.mobile_announce_port,
            Port = CommunicationPorts.MobileAnnouncePort
        });
    }

    private void AddDiscoveredClient(BrivevioDnsServerResponse messageRecieved)
    {
        // The add happens under the server list lock; UpdateCounters runs after release.
        _SyncServerConnectionsLock.WaitOne();
        _SyncServerConnections.Add(new ServerClientStatusModel(messageRecieved));
        _SyncServerConnectionsLock.Release();
        UpdateCounters();
    }
    internal void UpdateCounters()
    {
        // Only writes debug log lines; it reads the list counts without taking their locks and
        // changes no state.
        _Log.LogDebug("UpdateCounters Servers: {counter}", _SyncServerConnections.Count);
        _Log.LogDebug("UpdateCounters DeltaSyncClients: {counter}", _DeltaSyncClientConnections.Count);
        _Log.LogDebug("UpdateCounters LiveSyncClients: {counter}", _LiveSyncClientConnections.Count);
        _Log.LogDebug("UpdateCounters PaymentProcessorClients: {counter}", _PaymentProcessorClientConnections.Count);
        _Log.LogDebug("UpdateCounters MobileAnnounceClients: {counter}", _MobileAnnounceClientConnections.Count);
    }

    private void ProcessAddedAddress(BrivevioDnsServerResponse newConnection)
    {
        // No old connection is passed here, so ReconnectOnVersionChange returns false and nothing
        // further happens.
        if (ReconnectOnVersionChange(newConnection))
            return;
    }

    /// <summary>
    /// Returns true only when an old connection is given and the new response's version differs
    /// from the engine's current one (CompareTo not 0); only then is Reconnect called with both.
    /// </summary>
    private bool ReconnectOnVersionChange(BrivevioDnsServerResponse newConnection, ClientConnectBase? old = null)
    {
        if (old == null)
            return false;

        if (App.Engine.CurrentVersion().CompareTo(newConnection.Version) == 0)
            return false;

        Reconnect(old, newConnection);

        return true;
    }

    internal void PasswordChanged(User user)
    {
        // Only the first delta sync client receives the user update. The reference is read under
        // the lock and the call is made after release, so the list is not locked during
        // UserUpdated.
        _DeltaSyncClientConnectionsLock.WaitOne();
        var foundDeltaSync = _DeltaSyncClientConnections.FirstOrDefault();
        _DeltaSyncClientConnectionsLock.Release();

        if (foundDeltaSync == null)
            return;

        foundDeltaSync.UserUpdated(user);
    }

    internal void MatchStateChanged(Match match)
    {
        // Same pattern as PasswordChanged, for the first live sync client only.
        _LiveSyncClientConnectionsLock.WaitOne();
        var foundLiveSync = _LiveSyncClientConnections.FirstOrDefault();
        _LiveSyncClientConnectionsLock.Release();

        if (foundLiveSync == null)
            return;

        foundLiveSync.MatchStateUpdated(match);
    }

    internal void AttendanceAdded(Attendance attendance)
    {
        // This method and CaliberChanged return early in stand-alone mode; the other broadcast
        // methods here do not check it.
        if (App.Engine.IsStandAlone)
            return;

        _LiveSyncClientConnectionsLock.WaitOne();
        // The lock stays held while every client's call runs, so the list cannot change mid-loop;
        // finally releases it even when a call throws.
        try
        {
            foreach (var liveSync in _LiveSyncClientConnections)
                liveSync.AttendanceAdded(attendance);
        }
        finally
        {
            _LiveSyncClientConnectionsLock.Release();
        }
    }

    internal void SubcategoryChanged(SubCategory subCategory)
    {
        _DeltaSyncClientConnectionsLock.WaitOne();
        var foundDeltaSync = _DeltaSyncClientConnections.FirstOrDefault();
        _DeltaSyncClientConnectionsLock.Release();

        if (foundDeltaSync == null)
            return;

        foundDeltaSync.SubcategoryUpdated(subCategory);
    }

    internal void SettingsChanged(Setting setting)
    {
        _LiveSyncClientConnectionsLock.WaitOne();
        try
        {
            foreach (var liveSync in _LiveSyncClientConnections)
                liveSync.SettingUpdated(setting);
        }
        finally
        {
            _LiveSyncClientConnectionsLock.Release();
        }
    }

    internal void ShooterChanged(ShooterDataModel target)
    {
        _LiveSyncClientConnectionsLock.WaitOne();
        try
        {
            foreach (var liveSync in _LiveSyncClientConnections)
                liveSync.MemberDataUpdated(target);
        }
        finally
        {
            _LiveSyncClientConnectionsLock.Release();
        }
    }

    internal void CaliberChanged(Caliber target)
    {
        if (App.Engine.IsStandAlone)
            return;

        _LiveSyncClientConnectionsLock.WaitOne();
        try
        {
            foreach (var liveSync in _LiveSyncClientConnections)
                liveSync.CaliberUpdated(target);
        }
        finally
        {
            _LiveSyncClientConnectionsLock.Release();
        }
    }

    internal void SytarexCardsChanged(SytarexCards target)
    {
        _LiveSyncClientConnectionsLock.WaitOne();
        try
        {
            foreach (var liveSync in _LiveSyncClientConnections)
                liveSync.SytarexCardUpdated(target);
        }
        finally
        {
            _LiveSyncClientConnectionsLock.Release();
        }
    }

    internal void TargetChanged(Target target)
    {
        _LiveSyncClientConnectionsLock.WaitOne();
        try
        {
            foreach (var liveSync in _LiveSyncClientConnections)
                liveSync.TargetUpdated(target);
        }
        finally
        {
            _LiveSyncClientConnectionsLock.Release();
        }
    }

    internal void SendPaymentRequest(MolliePaymentUpdate payment)
    {
        _LiveSyncClientConnectionsLock.WaitOne();
        try
        {
            foreach (var liveSync in _LiveSyncClientConnections)
                liveSync.SendStatusPaymentRequest(payment);
        }
        finally
        {
            _LiveSyncClientConnectionsLock.Release();
        }
    }

    internal DeltaSyncClient? DeltaSyncClientConnectionsFirst(BrivevioDnsServerResponse connection)
    {
        _DeltaSyncClientConnectionsLock.WaitOne();
        // Matches a client's LocalIP against the response's ClientIP; returns null when none
        // matches.
        var found = _DeltaSyncClientConnections.FirstOrDefault(item => item.LocalIP.Equals(connection.ClientIP));
        _DeltaSyncClientConnectionsLock.Release();

        return found;
    }

    internal LiveSyncClient? LiveSyncClientConnectionsFirst(BrivevioDnsServerResponse connection)
    {
        _LiveSyncClientConnectionsLock.WaitOne();
        var found = _LiveSyncClientConnections.FirstOrDefault(item => item.LocalIP.Equals(connection.ClientIP));
        _LiveSyncClientConnectionsLock.Release();

        return found;
    }

    internal MobileAnnounceClient? MobileAnnounceClientConnectionsFirst(BrivevioDnsServerResponse connection)
    {
        _MobileAnnounceClientConnectionsLock.WaitOne();
        var found = _MobileAnnounceClientConnections.FirstOrDefault(item => item.LocalIP.Equals(connection.ClientIP));
        _MobileAnnounceClientConnectionsLock.Release();

        return found;
    }

    private int CountDeltaSyncClients(IPAddress remoteIP)
    {
        _DeltaSyncClientConnectionsLock.WaitOne();
        var count = _DeltaSyncClientConnections
            .Count(item => remoteIP.Equals(item.RemoteIP));
        _DeltaSyncClientConnectionsLock.Release();

        return count;
    }

    private int CountPaymentProcessorClients(IPAddress remoteIP)
    {
        _PaymentProcessorClientConnectionsLock.WaitOne();
        var count = _PaymentProcessorClientConnections
            .Count(item => remoteIP.Equals(item.RemoteIP));
        _PaymentProcessorClientConnectionsLock.Release();

        return count;
    }

    private bool CanReachNetwork(BrivevioDnsServerResponse newHostConnection)
    {
        // The only false result is when no network is available; otherwise the method always
        // returns true, because the loop below only logs.
        if (NetworkInterface.GetIsNetworkAvailable() == false)
        {
            _Log.LogInformation("network operation requested while no network is available");
            return false;
        }
        // Locks on the manager instance, so concurrent calls log their adapter lists one at a
        // time.
        lock (this)
        {
            var localInacessable = new ushort[] { 0, 1, 2, 3, 5, 99 };

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                var properties = adapter.GetIPProperties();

                foreach (UnicastIPAddressInformation unicast in properties.UnicastAddresses)
                {
                    var localIP = unicast.Address;

                    // Logged before the filter, so every unicast address of every adapter appears
                    // here.
                    _Log.LogDebug("able to connect {ip} via network {name}", localIP, adapter.Name);
                    if ((localIP.AddressFamily != AddressFamily.InterNetwork && localIP.AddressFamily != AddressFamily.InterNetworkV6) || localInacessable.Any(item
                        => localIP.GetAddressBytes()[3] == item))
                        continue;

                    _Log.LogDebug("networkName={name}, networkType={type}, address={data}", adapter.Name, adapter.NetworkInterfaceType.ToString(), localIP.ToString());
                }
            }
        }

        return true;
    }

    private void AddServerConnection(ServerClientStatusModel newConnection)
    {
        _SyncServerConnectionsLock.WaitOne();
        _SyncServerConnections.Add(newConnection);
        _SyncServerConnectionsLock.Release();
        UpdateCounters();
    }

    #region Connection Logic

    private bool ReconnectLiveSync(BrivevioDnsServerResponse newConnection, ClientConnectBase? old = null)
    {
        // Opens the live sync connection first, then registers the response through AddConnetion;
        // the method always returns true.
        ConnectLiveSync(newConnection.FingerPrint, newConnection.ClientIP, newConnection.Port);
        AddConnetion(newConnection);

        return true;
    }
    private bool ReconnectDeltaSync(BrivevioDnsServerResponse newConnection, ClientConnectBase? old = null)
    {
        // Without a responder it connects directly. With one, it first calls
        // AdvertiseDeltaSyncServer(false) and then connects. Both paths return false.
        if (_BrivevioDnsResponder == null)
        {
            ConnectDeltaSync(newConnection.FingerPrint, newConnection.ClientIP, newConnection.Port);
            return false;
        }

        _BrivevioDnsResponder.AdvertiseDeltaSyncServer(false);
        ConnectDeltaSync(newConnection.FingerPrint, newConnection.ClientIP, newConnection.Port);
        return false;
    }

    #endregion
}
