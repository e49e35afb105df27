/*
 * Reads the shared discovered-host, delta-sync and live-sync lists, each only while holding its
 * own lock, and copies or searches before releasing it; host additions are logged before counters
 * refresh.
 */
using PrinoVex.Communication.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace PrinoVex.Communication
{
  internal partial class CommunicationManager
  {
    /// <summary>
    /// Logs the host's details, then refreshes the counters.
    /// </summary>
    void OnHostAdded(BrivevioDnsServerResponse response)
    {
      _Log.LogInformation("Host added: {hostName} - IP: {ip} - Port: {port} - MessageType: {messageType}", response.HostName, response.ClientIP, response.Port, response.MessageType);
      UpdateCounters();
      return;
    }

    List<BrivevioDnsServerResponse> GetAllDiscoveredClients()
    {
      _HostAddressesLock.WaitOne();
      // Copying under the lock lets callers enumerate the result after release while other threads
      // change the list.
      var result = _HostAddresses.ToList();
      _HostAddressesLock.Release();
      return result;
    }

    List<BrivevioDnsServerResponse> GetDiscoveredClientsByAddress(IPAddress ip)
    {
      var result = new List<BrivevioDnsServerResponse>();
      _HostAddressesLock.WaitOne();
      // Static Equals compares addresses by value and tolerates null, and every entry at that
      // address is returned, whatever its port.
      result = [.. _HostAddresses.Where(x => Equals(x.ClientIP, ip))];
      _HostAddressesLock.Release();
      return result;
    }

    #region DELTASYNC
    List<DeltaSyncClient> GetDeltaSyncClients(IPAddress ip)
    {
      List<DeltaSyncClient> result = [];
      _DeltaSyncClientConnectionsLock.WaitOne();
      result = [.. _DeltaSyncClientConnections.Where(x => Equals(x.ClientIP, ip))];
      _DeltaSyncClientConnectionsLock.Release();
      return result;
    }

    DeltaSyncClient? GetDeltaSyncClient(BrivevioDnsServerResponse connection)
    {
      _DeltaSyncClientConnectionsLock.WaitOne();
      // Address and port must both match; the result is null when none does, and the first entry
      // when several do.
      var result = _DeltaSyncClientConnections.FirstOrDefault(x => Equals(x.ClientIP, connection.ClientIP) && x.Port == connection.Port);
      _DeltaSyncClientConnectionsLock.Release();
      return result;
    }
    #endregion

    #region LIVESYNC
    LiveSyncClient? GetLiveSyncClient(BrivevioDnsServerResponse connection)
    {
      _LiveSyncClientConnectionsLock.WaitOne();
      // Same match as GetDeltaSyncClient, on the live-sync list under its own lock.
      var result = _LiveSyncClientConnections.FirstOrDefault(x => Equals(x.ClientIP, connection.ClientIP) && x.Port == connection.Port);
      _LiveSyncClientConnectionsLock.Release();
      return result;
    }
    #endregion

    private void LogNotImplemented()
    {
      _Log.LogInformation("Not implemented yet...");
      return;
    }
  }
}
