using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Discovery;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using static PrinoVex.Communication.Models.DnsResponderAnnounce;
using Constants = PrinoVex.Shared.Constants;

namespace PrinoVex.Communication
{
  /// <summary>
  /// Handles communication with BRIVEVIO BasisAdministratie Server through the REST Api.
  /// </summary>
  internal partial class CommunicationManager
  {
    #region Communication Manager
    /// <summary>
    /// Returns all of the discovered clients of BRIVEVIO-Mobile apps.
    /// </summary>
    /// <returns></returns>
    public List<MobileAnnounceClient> GetMobileAnnounceClients()
    {
      var result = new List<MobileAnnounceClient>();

      // Get clients
      _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      result = [.. _MobileAnnounceClientConnections];
      _LiveSyncClientConnectionsLock.Release();

      return result;
    }
    #endregion

    #region Live Database Syncronization
    /// <summary>
    /// Sends database changes to all of the active sync clients.
    /// </summary>
    /// <returns></returns>
    public async Task SendAllSyncItems()
    {
      string jsonString;

      SyncMessage<SalesDataHistory> salesDataHistorySyncMessage;

      try
      {
        // Send SalesDataHistory from Payment Processor Clients
        if (_PaymentProcessorClientConnections.Count > 0
            && App.Engine.GetSetting((int)Constants.Setting.Base, (int)Constants.Setting.SaleProcessing, (int)Constants.Setting.DefineSaleProcessing)
            == ((int)Constants.ProcessSalesAfterPayment.OPFromAPP).ToString())
        {
          _Log.LogDebug("Payment Processor Counts: {Counts}", _PaymentProcessorClientConnections.Count);

          // The SalesDataHistory pool is popped once here, and the same item is sent to every
          // payment processor; when both branches are active, an item taken here is not available
          // to the live sync loop below.
          if (SyncItemPool.SyncItemPools[(int)PrinoVex.Shared.SyncItems.SalesDataHistory].TryPop(out jsonString))
          {
            salesDataHistorySyncMessage = new SyncMessage<SalesDataHistory>();
            salesDataHistorySyncMessage.Action = SyncAction.Add;
            salesDataHistorySyncMessage.Content = JsonConvert.DeserializeObject<SalesDataHistory>(jsonString);
            salesDataHistorySyncMessage.CorrelationId = Guid.NewGuid();

            _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
            var paymentProcessorClients = _PaymentProcessorClientConnections.ToList();
            _LiveSyncClientConnectionsLock.Release();

            foreach (var paymentProcessorClient in paymentProcessorClients)
            {
              try
              {
                paymentProcessorClient.PP_SaveSalesDataHistory(salesDataHistorySyncMessage.Content);
              }
              catch (Exception e)
              { // no Payment Processors Events subscribed
                _Log.LogDebug("No Payment Processors to send a request to.");
              }
            }
          }
        }

        // Send changes to live sync clients, none of these messages need (should) be returning responses to us.
        if (_LiveSyncClientConnections.Count > 0)
        {
          _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
          var liveSyncConnections = _LiveSyncClientConnections.ToList();
          _LiveSyncClientConnectionsLock.Release();

          // Queued updates are popped once and sent to every live sync client.
          string attendanceStatusTypeJson = null;
          string userSettingsJson = null;
          bool hasAttendanceStatusType = liveSyncConnections.Count > 0 && SyncItemPool.SyncItemPools[(int)PrinoVex.Shared.SyncItems.AttendanceStatusType].TryPop(out attendanceStatusTypeJson);
          bool hasUserSettings = liveSyncConnections.Count > 0 && SyncItemPool.SyncItemPools[(int)PrinoVex.Shared.SyncItems.UserSettings].TryPop(out userSettingsJson);

          foreach (var liveSyncConnection in liveSyncConnections)
          {
            if (App.Engine.HasAlert(out string alert))
            {
              liveSyncConnection.GunCageDisplayUpdateAlert(alert);
            }

            // The basket and alert are queried once per connection inside the loop, so each live
            // sync client gets its own query result rather than one shared snapshot.
            if (App.Engine.HasShoppingBasket(out jsonString))
            {
              liveSyncConnection.GunCageDisplayUpdateShoppingBasket(jsonString);
            }

            // AttendanceStatusType Updates
            if (hasAttendanceStatusType)
            {
              // Deserialize to prevent deep clone reference issues
              liveSyncConnection.AttendanceStatusTypeUpdated(JsonConvert.DeserializeObject<AttendanceStatusType>(attendanceStatusTypeJson));
            }

            // SalesDataHistory Updates - Only if Payment Processing is managed by MAUI and not Payment Processor
            if (!App.Engine.IsPaymentProcessor
                && App.Engine.GetSetting((int)Constants.Setting.Base, (int)Constants.Setting.SaleProcessing, (int)Constants.Setting.DefineSaleProcessing)
                == ((int)Constants.ProcessSalesAfterPayment.OPFromMAUI).ToString()
                && SyncItemPool.SyncItemPools[(int)PrinoVex.Shared.SyncItems.SalesDataHistory].TryPop(out jsonString))
            {
              liveSyncConnection.HandleSalesDataHistory(JsonConvert.DeserializeObject<SalesDataHistory>(jsonString));
            }

            // UserSettings Updates
            if (hasUserSettings)
            {
              // Deserialize to prevent deep clone reference issues
              liveSyncConnection.UserSettingsUpdated(JsonConvert.DeserializeObject<UserSettings>(userSettingsJson));
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure ends the whole pass, and items already popped from a pool are not put back.
        Debug.WriteLine(ex);
      }

      // The method has no real awaits; it completes synchronously and returns an already finished
      // task.
      await Task.CompletedTask;
    }
    #endregion

    #region Attendance - Delta Synchronization (Download the last X Attendance events)
    /// <summary>
    /// Retrieves the Attendance events since a specified time from the BRIVEVIO BasisAdministratie Server
    /// </summary>
    /// <param name="deltaSyncServerIP">IP address of the Server</param>
    /// <param name="timeInHoursAgo">X hours from the current time. For example, a value of 4 would indicate 4 hours ago</param>
    /// <returns></returns>
    public async Task GetAttendanceEventsDelta(IPAddress deltaSyncServerIP, int timeInHoursAgo)
    {
      // The null-forgiving operator only silences the compiler; when no delta sync connection has
      // this IP, FirstOrDefault returns null and the call throws NullReferenceException.
      await _DeltaSyncClientConnections.FirstOrDefault(connection => deltaSyncServerIP.Equals(connection.IPAddress))!
        .GetAttendanceEventsDelta(timeInHoursAgo);
    }

    /// <summary>
    /// Send a request to the delta server to stop transmitting Attendance events since this client has received them all.
    /// </summary>
    /// <param name="deltaSyncServerIP">IP address of the Server</param>
    /// <returns></returns>
    public async Task TerminateGetAttendanceEventsDelta(IPAddress deltaSyncServerIP)
    {
      await _DeltaSyncClientConnections.FirstOrDefault(connection => deltaSyncServerIP.Equals(connection.IPAddress))!
        .TerminateGetAttendanceEventsDelta();
    }
    #endregion

    #region DNS-SD/Multicast DNS
    /// <summary>
    /// Discover BRIVEVIO BasisAdministratie servers that are running to connect to for REST API services
    /// </summary>
    public void RestartDnsDiscovery()
    {
      _Log.LogDebug("RestartDnsDiscovery");

      // Stop any listening before starting
      _DnsReader?.Stop();
      if (_DnsReader != null)
      {
        _DnsReader.HostDetected -= DnsReader_HostDetected;
      }
      _DnsReader = null;

      _BrivevioDnsResponder?.Stop();
      _BrivevioDnsResponder = null;

      var localIPs = new NetworkInterfaceCommunications().GetLocalIPAddresses();
      if (!localIPs.Any())
      {
        _Log.LogDebug("No DNS listeners are able to be started, no local IP addresses could be determined.");
        return;
      }

      _Log.LogDebug("Using these local IP addresses for mDNS discovery, {localIPs}.", localIPs);

      // Start our local responder service so we can be discovered by mobile apps
      _BrivevioDnsResponder = new BrivevioDnsResponder();
      // The responder announces on the first local address only, while the reader below listens on
      // all of them.
      _BrivevioDnsResponder.Start(localIPs.FirstOrDefault());

      // Start our reader service so we can discover other servers
      _DnsReader = new BrivevioDnsReader();
      _DnsReader.HostDetected += DnsReader_HostDetected;

      _DnsReader.Start(localIPs);

    }
    #endregion


    #region Websockets/Web API - connect to mobile app web server
    // Methods to handle gun cage display updates
    // This list of sync client connections are created from the method "AddLiveSyncClientConnections" that is called
    // from api endpoints that are handling "hello" websocket requests from mobile apps and other sub-servers

    #region Display Notification Message
    /// <summary>
    /// Notify the gun cage display that an alert notification should be displayed.
    /// </summary>
    /// <param name="displayAlertMessage">An instance of DisplayAlertMessage containing the DisplayIdentifier.</param>
    /// <returns></returns>
    public async Task<string> GunCageDisplayAlertNotification(DisplayAlertMessage displayAlertMessage)
    {
      _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time

      try
      {
        // Send the display update identifier to all of the connected gun cage displays
        foreach (var liveSyncClient in _LiveSyncClientConnections)
        {
          liveSyncClient.GunCageDisplayUpdateAlert(displayAlertMessage);
        }
      }
      catch (Exception ex)
      {
        return ex.Message;
      }
      finally
      {
        _LiveSyncClientConnectionsLock.Release();
      }

      await Task.CompletedTask;

      return null;
    }
    #endregion

    #region Display Shopping Basket Message
    /// <summary>
    /// Notify the gun cage display that a shopping basket notification should be displayed.
    /// </summary>
    /// <param name="shoppingBasketMessage">An instance of ShoppingBasketMessage containing the DisplayIdentifier and the AttendanceMessageItems.</param>
    /// <returns></returns>
    public async Task<string> GunCageDisplayShoppingBasketUpdate(ShoppingBasketMessage shoppingBasketMessage)
    {
      _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time

      try
      {
        // Send the display update identifier to all of the connected gun cage displays
        var jsonString = JsonConvert.SerializeObject(shoppingBasketMessage);
        foreach (var liveSyncClient in _LiveSyncClientConnections)
        {
          liveSyncClient.GunCageDisplayUpdateShoppingBasket(jsonString);
        }
      }
      catch (Exception ex)
      {
        return ex.Message;
      }
      finally
      {
        _LiveSyncClientConnectionsLock.Release();
      }

      await Task.CompletedTask;

      return null;
    }
    #endregion
    #endregion

    #region DNS Discovery
    /// <summary>
    /// Runs as an async void event handler, so an exception that escapes the try block cannot be
    /// observed by the reader that raised the event.
    /// </summary>
    private async void DnsReader_HostDetected(object sender, BrivevioDnsServerResponse e)
    {
      _Log.LogDebug("DnsReader_HostDetected, Link Local: {isLinkLocal}, Server response: {e}", IPAddress.IsLinkLocal(e.ClientIP), e);

      // These are internal NAT addresses, we cannot connect to them.
      if (IPAddress.IsLinkLocal(e.ClientIP))
      {
        return;
      }

      // Responses with an unknown message type are ignored before locking, so they never reach the
      // switch below.
      if (e.MessageType == eMessageType._unknown)
      {
        return;
      }

      bool hostAddressesLocked = false;
      try
      {
        _HostAddressesLock.WaitOne(); // Only allow one to access at a time
        hostAddressesLocked = true;

        // Update the hosts that already exist.
        bool hostKnown = false;
        foreach (var serverResponse in _HostAddresses)
        {
          if (serverResponse.ClientIP.Equals(e.ClientIP) && serverResponse.MessageType == e.MessageType)
          {
            serverResponse.MessageType = e.MessageType;
            serverResponse.LastUpdated = DateTimeOffset.UtcNow;
            hostKnown = true;
          }
        }

        // The incoming response is appended only when no entry for the same IP and service was
        // refreshed above; the 60 second age filter in the query methods does not apply to
        // DiscoveredClientCount.
        if (!hostKnown)
        {
          _HostAddresses.Add(e);
        }

        // The lock must be released before UpdateCounters, because DiscoveredClientCount takes the
        // same semaphore and a Semaphore is not re-entrant, so holding it here would block this
        // handler forever.
        _HostAddressesLock.Release();
        hostAddressesLocked = false;

        UpdateCounters();

        switch (e.MessageType)
        {
          case eMessageType.mobile_announce_port:
            await FindAndConnectMobileAnnounceClients(e);
            break;
          case eMessageType.delta_sync_port:
            await FindAndConnectDeltaSyncClients(e);
            break;
          case eMessageType.live_sync_port:
            await FindAndConnectLiveSyncClients(e);
            break;
          case eMessageType.payment_processor_port:
            await FindAndConnectPaymentProcessorClients(e);
            break;
          default:
            _Log.LogError("Discovered service is not supported. Service type is: {eMessageType}.", e.MessageType);
            // This removal runs after the lock has been released, so it is not guarded against a
            // concurrent add or remove on the host list.
            _HostAddresses.Remove(e);
            break;
        }
      }
      catch (Exception ex)
      {
        _Log.LogError(ex.Message);

        // The lock is released here only when the failure was raised while it was still held.
        if (hostAddressesLocked)
        {
          _HostAddressesLock.Release();
        }
      }
    }

    /// <summary>
    /// Query if any discovered instances of a specific device type
    /// </summary>
    /// <param name="messageType">The type of device to check for</param>
    /// <returns>Returns true if at least one instance is present.</returns>
    public bool AnyDiscoveredClients(eMessageType messageType)
    {
      _Log.LogDebug("Checking for discovered clients of {eMessageType}.", messageType.ToString());
      try
      {
        _HostAddressesLock.WaitOne(); // Only allow one to access at a time

        // Only hosts refreshed in the last 60 seconds count, e.g. one last updated 75 seconds ago
        // is treated as absent although it is still in the list.
        return _HostAddresses
          .Where(host => host.MessageType == messageType &&
                         // Remove discovered clients that have been around for a while and no longer responding.
                         (DateTimeOffset.UtcNow - host.LastUpdated).TotalSeconds < 60)
          .Count() > 0;
      }
      catch (Exception ex)
      {
        _Log.LogDebug(ex.Message);
      }
      finally
      {
        _HostAddressesLock.Release();
      }

      return false;
    }

    /// <summary>
    /// Returns the number of discovered instances of a specific device type
    /// </summary>
    /// <param name="messageType">The type of device to count</param>
    /// <returns>A count of the discovered instances of the specified device type.</returns>
    public int DiscoveredClientCount(eMessageType messageType)
    {
      _HostAddressesLock.WaitOne(); // Only allow one to access at a time
      // Unlike AnyDiscoveredClients, this count applies no age limit, so stale and duplicate
      // entries are included in the numbers shown to the operator.
      int count = _HostAddresses.Where(host => host.MessageType == messageType).Count();
      _HostAddressesLock.Release();

      return count;
    }

    /// <summary>
    /// Gets a list of discovered instances of a specific device type
    /// </summary>
    /// <param name="messageType">The type of device to get</param>
    /// <returns>A list of all discovered instances of the specified device type.</returns>
    public List<BrivevioDnsServerResponse> GetDiscoveredClients(IPAddress clientIP, eMessageType messageType)
    {
      _Log.LogDebug("Getting discovered clients of {eMessageType}.", messageType.ToString());
      try
      {
        _HostAddressesLock.WaitOne(); // Only allow one to access at a time

        // Excludes the caller's own IP and entries older than 60 seconds; the list is a copy, so
        // the caller can use it after the lock is released.
        return _HostAddresses
          .Where(serverResponse => !serverResponse.ClientIP.Equals(clientIP) &&
                   serverResponse.MessageType == messageType &&
                   // Remove discovered clients that have been around for a while and no longer responding.
                   (DateTimeOffset.UtcNow - serverResponse.LastUpdated).TotalSeconds < 60).ToList();
      }
      catch (Exception ex)
      {
        _Log.LogDebug(ex.Message);
      }
      finally
      {
        _HostAddressesLock.Release();
      }

      return new List<BrivevioDnsServerResponse>();
    }

    /// <summary>
    /// Remove a discovered client from the list of DNS responses from other servers
    /// </summary>
    /// <param name="clientIP">The IP address of the discovered client</param>
    public void RemoveDiscoveredClient(IPAddress clientIP, eMessageType messageType)
    {
      _HostAddressesLock.WaitOne(); // Only allow one to access at a time

      // Removes only entries matching both IP and type, so a host advertising several services
      // keeps its other entries.
      _HostAddresses.RemoveAll(host => host.ClientIP.Equals(clientIP) && host.MessageType == messageType);

      _HostAddressesLock.Release();

      UpdateCounters();
    }

    //Update the UI with the count of discovered clients so the operator knows a connection is possible.
    private void UpdateCounters()
    {
      _Log.LogDebug("UpdateCounters.");

      App.Engine.DiscoveredDeltaSyncClientCount(DiscoveredClientCount(eMessageType.delta_sync_port));
      App.Engine.DiscoveredLiveSyncClientCount(DiscoveredClientCount(eMessageType.live_sync_port));
      App.Engine.DiscoveredPaymentProcessorClientCount(DiscoveredClientCount(eMessageType.payment_processor_port));

      // Only a server that is not itself a payment processor tries to connect to one, every time
      // the counters are refreshed.
      if (!App.Engine.IsPaymentProcessor)
      {
        ConnectPaymentProcessorClient();
      }
    }
    #endregion

    #region DNS Event Response Actions

    /// <summary>
    /// Request a sync client to connect to us.
    /// </summary>
    public async Task FindAndConnectMobileAnnounceClients(BrivevioDnsServerResponse serverResponse)
    {
      _Log.LogDebug("FindAndConnectMobileAnnounceClients, Server response: {e}", serverResponse);

      _MobileAnnounceClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      // The loop only logs; it never returns on a match and creates no connection, so this method
      // has no effect besides logging.
      foreach (var connection in _MobileAnnounceClientConnections)
      {
        if (connection.IPAddress.Equals(serverResponse.ClientIP))
        {
          _Log.LogInformation("A live sync client with IP: {ip} is already connected. Ignoring new connection attempt.", serverResponse.ClientIP);
          continue;
        }
      }
      _MobileAnnounceClientConnectionsLock.Release();
    }

    /// <summary>
    /// Request a sync client to connect to us.
    /// </summary>
    public async Task FindAndConnectDeltaSyncClients(BrivevioDnsServerResponse serverResponse)
    {
      _Log.LogDebug("FindAndConnectDeltaSyncClients, Server response: {e}", serverResponse);

      _DeltaSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      foreach (var connection in _DeltaSyncClientConnections)
      {
        if (connection.IPAddress.Equals(serverResponse.ClientIP))
        {
          _Log.LogInformation("A delta sync client with IP: {ip} is already connected. Ignoring new connection attempt.", serverResponse.ClientIP);
          // The lock is released before returning, so a host that is already connected does not
          // leave the semaphore held.
          _DeltaSyncClientConnectionsLock.Release();
          return;
        }
      }
      // The lock is released before the client is created, so two detections of the same IP
      // arriving together can both pass this check and connect twice.
      _DeltaSyncClientConnectionsLock.Release();

      // Received a reply from a service on this network that's looking for a Delta Sync server, sync to it!
      // The call to AddDeltaSyncClientConnections will call the ConnectionChanged event which will process the delta events.
      var deltaSyncClient = new DeltaSyncClient(serverResponse.ClientIP);

      deltaSyncClient.OnDisconnected += (ip, msg) => RemoveDiscoveredClient(ip, eMessageType.delta_sync_port);
      // The client is added to the connection list only once it reports connected, not when the
      // connect is requested.
      deltaSyncClient.OnConnected += async (ip, msg) => AddDeltaSyncClientConnections(deltaSyncClient);
      // When the delta sync completes, the server is told to stop sending; that lookup relies on
      // the connection having been added on connect first.
      deltaSyncClient.OnDeltaSyncCompleted += async (ip, msg) => TerminateGetAttendanceEventsDelta(serverResponse.ClientIP);

      // Connecting runs in the background so the discovery handler is not blocked by a slow or
      // unreachable host.
      _ = Task.Run(deltaSyncClient.ConnectToServer);

      if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("Delta Sync Client connect requested, to IP {ip}", serverResponse.ClientIP.ToString());
    }

    /// <summary>
    /// Request a sync client to connect to us.
    /// </summary>
    public async Task FindAndConnectLiveSyncClients(BrivevioDnsServerResponse serverResponse)
    {
      _Log.LogDebug("FindAndConnectLiveSyncClients, Server response: {e}", serverResponse);

      _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      foreach (var connection in _LiveSyncClientConnections)
      {
        if (connection.IPAddress.Equals(serverResponse.ClientIP))
        {
          _Log.LogInformation("A live sync client with IP: {ip} is already connected. Ignoring new connection attempt.", serverResponse.ClientIP);
          _LiveSyncClientConnectionsLock.Release();
          return;
        }
      }
      _LiveSyncClientConnectionsLock.Release();

      // Received a reply from a service on this network that's looking for a Live Sync server, sync to it!
      // The call to AddLiveSyncClientConnections will call the ConnectionChanged event
      var liveSyncClient = new LiveSyncClient(serverResponse.ClientIP);

      liveSyncClient.OnDisconnected += (ip, msg) => RemoveDiscoveredClient(ip, eMessageType.live_sync_port);
      liveSyncClient.OnConnected += async (ip, msg) => AddLiveSyncClientConnections(liveSyncClient);

      _ = Task.Run(liveSyncClient.ConnectToServer);

      if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation("Live Sync Client connect requested, to IP {ip}", serverResponse.ClientIP.ToString());
    }

    /// <summary>
    /// Request a Payment Processor client to connect to us.
    /// </summary>
    public async Task FindAndConnectPaymentProcessorClients(BrivevioDnsServerResponse serverResponse)
    {
      _Log.LogDebug("FindAndConnectPaymentProcessorClients, Server response: {e}", serverResponse);

      // The payment processor list is guarded by the live sync lock, so payment and live sync
      // changes wait on each other here.
      _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      foreach (var connection in _PaymentProcessorClientConnections)
      {
        if (connection.IPAddress.Equals(serverResponse.ClientIP))
        {
          _Log.LogInformation("A Payment Processor client with IP: {ip} is already connected. Ignoring new connection attempt.", serverResponse.ClientIP);
          _LiveSyncClientConnectionsLock.Release();
          return;
        }
      }

      // Received a reply from a service on this network that's looking for a Payment Processor, prepare to communicate!
      // The call to AddPaymentProcessorClientConnections will call the ConnectionChanged event
      var paymentProcessorClient = new PaymentProcessorClient(serverResponse.ClientIP);

      paymentProcessorClient.OnDisconnected += (ip, msg) => RemoveDiscoveredClient(ip, eMessageType.payment_processor_port);
      paymentProcessorClient.OnConnected += (ip, msg) => AddPaymentProcessorClientConnections(paymentProcessorClient);

      _ = Task.Run(paymentProcessorClient.ConnectToServer);

      _Log.LogInformation("Payment Processor Client connect requested, to IP {ip}", serverResponse.ClientIP.ToString());
      // This count is taken right after the connect is started, before OnConnected adds the
      // client, so it does not yet include this connection.
      App.Engine.ConnectedPaymentProcessorClientCount(PaymentProcessorClientConnectionsCount());

      _LiveSyncClientConnectionsLock.Release();

      await Task.CompletedTask;
    }

    #endregion

    #region Sync Connections
    /// <summary>
    /// Add a new connection for live sync events
    /// </summary>
    /// <param name="liveSyncClient">A newly created Live Sync client</param>
    public void AddLiveSyncClientConnections(LiveSyncClient liveSyncClient)
    {
      _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      _LiveSyncClientConnections.Add(liveSyncClient);
      _LiveSyncClientConnectionsLock.Release();

      UpdateCounters();
    }

    /// <summary>
    /// Returns the number of live sync client connections
    /// </summary>
    /// <returns>A count of the number of live sync connections present.</returns>
    public int LiveSyncClientConnectionsCount()
    {
      _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      int count = _LiveSyncClientConnections.Count();
      _LiveSyncClientConnectionsLock.Release();

      return count;
    }

    /// <summary>
    /// Returns the number of mobile announce client connections
    /// </summary>
    /// <returns>A count of the number of mobile announce connections present.</returns>
    public int MobileAnnounceClientConnectionsCount()
    {
      _MobileAnnounceClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      int count = _MobileAnnounceClientConnections.Count;
      _MobileAnnounceClientConnectionsLock.Release();

      return count;
    }

    /// <summary>
    /// Add a new connection for delta sync events
    /// </summary>
    /// <param name="deltaSyncClient">A newly created delta Sync client</param>
    public void AddDeltaSyncClientConnections(DeltaSyncClient deltaSyncClient)
    {
      _DeltaSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      _DeltaSyncClientConnections.Add(deltaSyncClient);
      _DeltaSyncClientConnectionsLock.Release();

      UpdateCounters();
    }

    /// <summary>
    /// Returns the number of delta sync client connections
    /// </summary>
    /// <returns>A count of the number of delta sync connections present.</returns>
    public int DeltaSyncClientConnectionsCount()
    {
      _DeltaSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      int count = _DeltaSyncClientConnections.Count();
      _DeltaSyncClientConnectionsLock.Release();

      return count;
    }

    /// <summary>
    /// Add a new connection for payment processor events
    /// </summary>
    /// <param name="paymentProcessorClient">A newly created payment processor client</param>
    public void AddPaymentProcessorClientConnections(PaymentProcessorClient paymentProcessorClient)
    {
      // Adding a payment processor takes the same lock as the check in
      // FindAndConnectPaymentProcessorClients, so it cannot run while that method is iterating the
      // list.
      _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time
      _PaymentProcessorClientConnections.Add(paymentProcessorClient);
      _LiveSyncClientConnectionsLock.Release();
    }

    /// <summary>
    /// Returns the number of payment processor client connections
    /// </summary>
    /// <returns>A count of the number of payment processor clients present.</returns>
    public int PaymentProcessorClientConnectionsCount()
    {
      return _PaymentProcessorClientConnections.Count();
    }

    /// <summary>
    /// Robustness - Remove discovered clients that have been around for a while and no longer responding.
    ///              Over TCPIP we would miss a TcpConnectStatus.Disconnected notice if the network went out since the disconnected
    ///              client on this server can only send us the notification if they are still availble... therefore
    ///              we prune the list here of discovered clients that have these orphaned client connection remnants.
    /// </summary>
    public async Task PruneOrphanClients()
    {
      _LiveSyncClientConnectionsLock.WaitOne(); // Only allow one to access at a time

      try
      {
        foreach (var client in _LiveSyncClientConnections)
        {
          // A client is treated as orphaned when it has received fewer messages than it has
          // sequenced, meaning at least one reply did not arrive.
          if (client._ReceiveSequenceCount < client.SequenceCounter)
          {
            Debug.WriteLine($"Pruning LiveSyncClient with IP {client.IPAddress.ToString()}");
          }
        }

        // Removal happens after the logging loop because changing a List while iterating it with
        // foreach throws InvalidOperationException.
        _LiveSyncClientConnections.RemoveAll(client => client._ReceiveSequenceCount < client.SequenceCounter);
      }
      catch (Exception ex)
      {
        _Log.LogError(ex.Message);
      }
      finally
      {
        _LiveSyncClientConnectionsLock.Release();
      }

      await Task.CompletedTask;
    }

    #endregion

    /// <summary>
    /// Disconnect a payment processor client
    /// </summary>
    /// <param name="clientIP">The IP address of a payment processor instance</param>
    public void DisconnectPaymentProcessorClient(IPAddress clientIP)
    {
      _Log.LogDebug("DisconnectPaymentProcessorClient");

      foreach (var client in _PaymentProcessorClientConnections)
      {
        if (client.IPAddress.Equals(clientIP))
        {
          client.CloseConnection();
          // Removing inside foreach is allowed only because the loop breaks right after, before
          // the enumerator advances; only the first client with this IP is closed.
          _PaymentProcessorClientConnections.Remove(client);
          break;
        }
      }

      // Counters are refreshed even when no client matched the IP.
      UpdateCounters();
    }
  }
}
