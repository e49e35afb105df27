/*
 * Discovers peer stations on the local network and keeps a list of announced host entries, each
 * known by client IP, message type and fingerprint. Changes to that list create one delta sync,
 * live sync or payment processor client per entry. Announcements from the DNS reader, connect-back
 * requests and manual connects all pass through AddConnetion, which refreshes a known entry, ages
 * entries replaced by a new fingerprint and adds entries from a local subnet; adding raises
 * CollectionChanged, which starts the matching client. A recurring delay trigger purges entries
 * not seen for a minute and stops their clients, and keep-alive calls keep LastSeen fresh. One
 * semaphore guards the lists shared by these paths, and data changes and wallet requests are
 * fanned out to the connected clients under it; Start must run before entries can be added, and
 * Stop cancels the token shared by all started clients.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Discovery;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// Tracks peer installations found on the local network and keeps one delta-sync, live-update or
/// payment-processor client per announced host entry. Data changes and wallet requests made here
/// are forwarded to those clients. Every member returns early when the app runs stand-alone.
/// The message queue starts it as its communication manager.
/// </summary>
internal partial class CommunicationManager
{
  private readonly ILogger<CommunicationManager> _Log =
    App.Engine.LogFactory.CreateLogger<CommunicationManager>();

  /// <summary>
  /// Drives the idle purge: it is armed in the constructor and armed again after each run, so the
  /// purge recurs for the life of the object.
  /// </summary>
  private readonly TriggerOnDelayCompleted triggerOnDelayCompleted;
  private BrivevioDnsResponder? _brivevioDnsResponder = new();
  private BrivevioDnsReader? _dnsReader;
  /// <summary>
  /// Guards the host and client lists. With a count of one it works as a lock, but a Semaphore is
  /// not reentrant and not owned by a thread, so code holding it must never wait on it again, and
  /// any thread may release it.
  /// </summary>
  private Semaphore _listSemaphore = new(1, 1);

  /// <summary>
  /// Announced host entries, matched by client IP and message type, with the fingerprint telling a
  /// restarted host from a known one. Adding an entry raises CollectionChanged, which creates and
  /// starts the client for it.
  /// </summary>
  private ObservableCollection<BrivevioDnsServerResponse> _hostAddresses = new();
  private ObservableCollection<DeltaSyncClient> _syncProcesses = new();
  private ObservableCollection<LiveSyncClient> _liveProcesses = new();
  private ObservableCollection<PaymentProcessorClient> _PaymentProcessorProcesses = new();

  /// <summary>
  /// One token source shared by every client started here; cancelling it in Stop reaches all of
  /// them at once.
  /// </summary>
  private CancellationTokenSource cancelTokenSource = new();

  public CommunicationManager()
  {
    triggerOnDelayCompleted = new TriggerOnDelayCompleted();
    // The handler is attached before the first delay is set, so the first expiry is not missed.
    triggerOnDelayCompleted.DelayCompleted += TriggerOnDelayCompleted_OnDelayCompleted;
    triggerOnDelayCompleted.SetDelay(15000);
  }

  /// <summary>
  /// Purges idle entries and arms the delay again in finally, so an exception in the purge is
  /// logged but does not end the recurring cycle.
  /// </summary>
  private void TriggerOnDelayCompleted_OnDelayCompleted(TriggerOnDelayCompleted source, EventArgs args)
  {
    try
    {
      PurgeIdleHostConnections();
    }
    catch (Exception err)
    {
      _Log.LogInformation("Error: " + err.Message);
    }
    finally
    {
      triggerOnDelayCompleted.SetDelay(15000);
    }
  }

  /// <summary>
  /// Walks the entries backwards so removing one does not shift those still to visit. An entry
  /// stays while its LastSeen is within the last minute, unless force is set: seen 30 seconds ago
  /// it stays; seen 70 seconds ago, aged by two minutes in PurgeStaleConnections, or set to
  /// DateTime.MinValue, it is removed. For each removed entry, the client of the same message type
  /// that matches it is stopped.
  /// </summary>
  private void PurgeIdleHostConnections(bool force = false)
  {
    for (var i = _hostAddresses.Count() - 1; i >= 0; i--)
    {
      var connection = _hostAddresses.ElementAt(i);

      if (connection.LastSeen > DateTime.Now.AddMinutes(-1) && !force)
      {
        continue;
      }

      // Only the removal holds the semaphore, and it is released before the log and Stop, so a
      // caller must not hold it when calling the purge. Removal raises CollectionChanged, which
      // recounts the discovered entries.
      _listSemaphore.WaitOne();
      try
      {
        _hostAddresses.Remove(connection);
      }
      finally
      {
        _listSemaphore.Release();
      }
      _Log.LogInformation("Connection removed: " + JsonConvert.SerializeObject(connection));

      switch (connection.MessageType)
      {
        case DnsResponderAnnounce.eMessageType.delta_sync_port:
        {
          // When no client matches, a new unstarted client is created only so that Stop has an
          // object to act on.
          var syncProcess = _syncProcesses.FirstOrDefault(x => x.IsConnection(connection)) ?? new DeltaSyncClient();
          syncProcess.Stop();
          break;
        }
        case DnsResponderAnnounce.eMessageType.live_sync_port:
        {
          var syncProcess = _liveProcesses.FirstOrDefault(x => x.IsConnection(connection)) ?? new LiveSyncClient();
          syncProcess.Stop();
          break;
        }
        case DnsResponderAnnounce.eMessageType.payment_processor_port:
        {
          var syncProcess = _PaymentProcessorProcesses.FirstOrDefault(x => x.IsConnection(connection)) ?? new PaymentProcessorClient();
          syncProcess.Stop();
          break;
        }
      }
    }
  }

  /// <summary>
  /// Runs synchronously on the thread that changed _hostAddresses; for adds, that is inside
  /// AddConnetion with the semaphore held. After handling old and new items it recounts entries per
  /// message type. The discovered counts therefore reflect host entries, not connected clients, and
  /// a Clear, raised as a reset, gives counts of zero.
  /// </summary>
  private void _hostAddresses_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
  {
    ProcessRemovedAddresses(sender, e);
    ProcessAddedAdddresses(sender, e);

    App.Engine.DiscoveredLiveSyncClientCount(_hostAddresses
      .Where(x => x.MessageType.Equals(DnsResponderAnnounce.eMessageType.live_sync_port))
      .Count());
    App.Engine.DiscoveredDeltaSyncClientCount(_hostAddresses
      .Where(x => x.MessageType.Equals(DnsResponderAnnounce.eMessageType.delta_sync_port))
      .Count());
    App.Engine.DiscoveredPaymentProcessorCount(_hostAddresses
      .Where(x => x.MessageType.Equals(DnsResponderAnnounce.eMessageType.payment_processor_port))
      .Count());
  }

  /// <summary>
  /// Creates one client per added entry, chosen by its message type. Each client is added to its
  /// list at once on the calling thread, while Start and the attaching of OnDisconnected run later
  /// on a worker task. A client can therefore be listed, and receive forwarded updates, before
  /// Start has run.
  /// </summary>
  private void ProcessAddedAdddresses(object? sender, NotifyCollectionChangedEventArgs e)
  {
    if (e.NewItems == null)
    {
      return;
    }

    foreach (var item in e.NewItems)
    {
      switch (((BrivevioDnsServerResponse)item).MessageType)
      {
        case DnsResponderAnnounce.eMessageType.live_sync_port:
        {
          var liveUpdate = new LiveSyncClient();
          Task.Run(() =>
          {
            // The disconnect handler is attached only after Start returns on this task.
            liveUpdate.Start((BrivevioDnsServerResponse)item, cancelTokenSource.Token);
            liveUpdate.OnDisconnected += (s, e) =>
            {
              // The semaphore is released before Stop and the forced purge, because the purge
              // takes the same semaphore and waiting on it while holding it would block for good.
              // The forced purge removes every host entry and stops every matched client, not only
              // this one.
              _listSemaphore.WaitOne();
              _liveProcesses.Remove(liveUpdate);
              _listSemaphore.Release();
              s.Stop();
              PurgeIdleHostConnections(true);
              App.Engine.ConnectedLiveSyncClientCount(_liveProcesses.Count);
            };
          });
          _liveProcesses.Add(liveUpdate);
          App.Engine.ConnectedLiveSyncClientCount(_liveProcesses.Count);

          // On iOS, on Android, or on a station that is not the hub processor, the peer is also
          // asked to connect back to this station.
          if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS ||
              Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android ||
              !App.Engine.IsHubProcessor)
          {
            // Connect to announced localhost. Windows could make a recursive call....
            liveUpdate.RequestClientToConnect("Request_LUC_Connect");
          }

          break;
        }
        case DnsResponderAnnounce.eMessageType.delta_sync_port:
        {
          var deltaSyncClient = new DeltaSyncClient();
          // DeltaSyncStarted is reported before the client is started on the worker task.
          App.Engine.DeltaSyncStarted("Delta sync start...");

          Task.Run(() =>
          {
            deltaSyncClient.Start((BrivevioDnsServerResponse)item, cancelTokenSource.Token);
            deltaSyncClient.OnDisconnected += (s, e) =>
            {
              _listSemaphore.WaitOne();
              _syncProcesses.Remove(deltaSyncClient);
              _listSemaphore.Release();
              s.Stop();
              App.Engine.ConnectedDeltaSyncClientCount(_syncProcesses.Count);
            };
          });

          // Completed removes this client from the list and reports DeltaSyncCompleted through
          // DeltaSync_OnCompleted.
          deltaSyncClient.Completed += this.DeltaSync_OnCompleted;
          deltaSyncClient.OnDeltaSyncCompleted += (s, e) =>
          {
            for (var i = 0; i < _syncProcesses.Count; i++)
            {
              if (!_syncProcesses[i].DeltaSyncCompleted)
              {
                return;
              }
            }
          };

          _syncProcesses.Add(deltaSyncClient);
          App.Engine.ConnectedDeltaSyncClientCount(_syncProcesses.Count);

          if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS ||
              Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android ||
              !App.Engine.IsHubProcessor)
          {
            deltaSyncClient.RequestClientToConnect("Request_DSC_Connect");
          }

          break;
        }
        case DnsResponderAnnounce.eMessageType.payment_processor_port:
        {
          // A station that is itself a payment processor refuses announced payment processors. The
          // return leaves the whole method, so later items in the same notification are not
          // handled either.
          if (App.Engine.IsPaymentProcessor)
          {
            // It has been decided that this connection is not allowed because it is a singleton service...
            this._Log.LogInformation("Only 1 payment process is allowed to advertise over the network!");
            return;
          }

          var paymentProcessorClient = new PaymentProcessorClient();
          Task.Run(() =>
          {
            paymentProcessorClient.Start((BrivevioDnsServerResponse)item, cancelTokenSource.Token);
            paymentProcessorClient.OnDisconnected += (s, e) =>
            {
              _listSemaphore.WaitOne();
              _PaymentProcessorProcesses.Remove(paymentProcessorClient);
              _listSemaphore.Release();
              s.Stop();
              App.Engine.ConnectedPaymentProcessorClientCount(_PaymentProcessorProcesses.Count);
            };
          });

          // Listed and counted on the calling thread, before Start has run on the worker task.
          _PaymentProcessorProcesses.Add(paymentProcessorClient);
          App.Engine.ConnectedPaymentProcessorClientCount(_PaymentProcessorProcesses.Count);

          if (App.Engine.IsPaymentProcessor)
          {
            if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS ||
                Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
            {
              paymentProcessorClient.RequestClientToConnect("Request_PPC_Connect");
            }
          }
          break;
        }
      }
    }
  }

  /// <summary>
  /// Reports whether the announced client IP lies in the subnet of any unicast address on any local
  /// interface, as judged by NetworkHelper.IsInSubnet with that address and its IPv4 mask. It stops
  /// at the first match and logs each interface it visits by name, description and addresses.
  /// </summary>
  private bool MatchLocalAddress(BrivevioDnsServerResponse item)
  {
    var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
    foreach (var networkInterface in networkInterfaces)
    {
      _Log.LogInformation("Name: " + networkInterface.Name);
      _Log.LogInformation("Description: " + networkInterface.Description);
      _Log.LogInformation("Addresses: ");
      var ipProperties = networkInterface.GetIPProperties();
      foreach (System.Net.NetworkInformation.UnicastIPAddressInformation? ipAddress in ipProperties.UnicastAddresses)
      {
        _Log.LogInformation(" " + ipAddress.Address.ToString());

        if (NetworkHelper.IsInSubnet(ipAddress.Address, ipAddress.IPv4Mask, item.ClientIP!))
        {
          return true;
        }
      }

      _Log.LogInformation("");
    }

    return false;
  }

  /// <summary>
  /// A completed delta sync client leaves the list, and the connected count is updated while the
  /// semaphore is still held; DeltaSyncCompleted is reported after the release.
  /// </summary>
  private void DeltaSync_OnCompleted(DeltaSyncClient source, EventArgs args)
  {
    _listSemaphore.WaitOne();
    _syncProcesses.Remove(source);
    App.Engine.ConnectedDeltaSyncClientCount(_syncProcesses.Count);
    _listSemaphore.Release();
    App.Engine.DeltaSyncCompleted();
  }

  /// <summary>
  /// Removal needs no client work here, because the purge stops the client of each entry it
  /// removes. A change without old items returns at once.
  /// </summary>
  private void ProcessRemovedAddresses(object? sender, NotifyCollectionChangedEventArgs e)
  {
    if (e.OldItems == null)
    {
      return;
    }

    if (e.NewItems is not IEnumerable<BrivevioDnsServerResponse> propChanged)
    {
      return;
    }

    var addressToRemove = new List<BrivevioDnsServerResponse>(propChanged);
  }

  /// <summary>
  /// Raised by the DNS reader created in Start for each host it detects.
  /// </summary>
  private void DnsReader_HostDetected(BrivevioDnsReader source, BrivevioDnsServerResponse connectionDetails)
  {
    AddConnetion(connectionDetails);
  }

  /// <summary>
  /// Entry point for discovered, connect-back and manual hosts. Example: a host at one IP restarts
  /// and announces a new fingerprint for live sync. No entry matches that fingerprint, so the old
  /// entry is aged by two minutes and the new one is added. The next purge run removes the old
  /// entry and stops its client, and the new entry gets a fresh client.
  /// </summary>
  private void AddConnetion(BrivevioDnsServerResponse connectionDetails)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    // The semaphore is released in finally on every path, also when a line below throws, or all
    // later list access blocks.
    _listSemaphore.WaitOne();
    try
    {
      // The same IP and message type with an equal fingerprint is the same host still announcing,
      // so only LastSeen is refreshed and nothing is added. The ToList snapshot keeps this loop
      // apart from later changes to the list.
      foreach (var item in _hostAddresses
                 .Where(x => x.ClientIP!.Equals(connectionDetails.ClientIP) &&
                                     x.MessageType.Equals(connectionDetails.MessageType))
                 .ToList())
      {
        if (item.FingerPrint.CompareTo(connectionDetails.FingerPrint) == 0)
        {
          item.LastSeen = DateTime.Now;
          _Log.LogInformation("Connection updated: " + item.HostName + "( " + item.ClientIP!.ToString() + " ).");
          return;
        }
      }

      PurgeStaleConnections(connectionDetails);

      // Hosts outside every local subnet are dropped without being listed.
      if (!MatchLocalAddress(connectionDetails))
      {
        return;
      }
      // Add raises CollectionChanged synchronously, so client creation in ProcessAddedAdddresses
      // runs while the semaphore is still held. Nothing on that path may wait on the semaphore
      // directly.
      _hostAddresses.Add(connectionDetails);
    }
    finally
    {
      _listSemaphore.Release();
    }

    // Reached only when a new entry was added; refreshed and dropped hosts return earlier.
    _Log.LogInformation(
        "New host detected: " + connectionDetails.HostName + " - IP: " + connectionDetails.ClientIP?.ToString() + " - Port: " + connectionDetails.Port.ToString() + " - MessageType: " + connectionDetails.MessageType.ToString());
  }

  /// <summary>
  /// Ages entries with the same IP and message type but a different fingerprint to two minutes ago,
  /// past the one-minute idle window, so the next purge removes them and stops their clients. It
  /// runs inside AddConnetion's lock and takes none itself.
  /// </summary>
  private void PurgeStaleConnections(BrivevioDnsServerResponse connectionDetails)
  {
    foreach (var item in _hostAddresses
               .Where(x => x.ClientIP!.Equals(connectionDetails.ClientIP) && x.MessageType.Equals(connectionDetails.MessageType))
               .ToList())
    {
      if (item.FingerPrint.CompareTo(connectionDetails.FingerPrint) != 0)
      {
        item.LastSeen = DateTime.Now.AddMinutes(-2);
      }
    }
  }

  /// <summary>
  /// Until this runs, no clients are created for new entries, because the CollectionChanged
  /// subscription is made here. The responder announces this station, and the DNS reader is created
  /// and started on a worker task. The token only keeps that task from starting if it is already
  /// cancelled.
  /// </summary>
  internal void Start(CancellationToken token)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._hostAddresses.CollectionChanged += this._hostAddresses_CollectionChanged;

    this._brivevioDnsResponder!.Start();

    Task.Run(() =>
    {
      _dnsReader = new BrivevioDnsReader();
      _dnsReader.HostDetected += DnsReader_HostDetected;
      _dnsReader.LocateBrivevioWindowsApp();
      return;
    }, token);

  }

  /// <summary>
  /// Holding the semaphore across the loop keeps disconnect handlers from removing a client from
  /// _liveProcesses while it is enumerated, which would make the enumeration throw.
  /// </summary>
  internal void DeleteMember(ShooterDataModel item)
  {
    _listSemaphore.WaitOne();

    foreach (var liveUpdateClient in _liveProcesses)
    {
      liveUpdateClient.DeleteMemberID(item);
    }

    _listSemaphore.Release();
  }

  internal void MemberDataUpdated(ShooterDataModel item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    _listSemaphore.WaitOne();
    foreach (var liveUpdateClient in _liveProcesses)
    {

      liveUpdateClient.UpdateMemberData(item);
    }

    _listSemaphore.Release();
  }

  /// <summary>
  /// Turns a connect-back request into a host entry. It returns false for a null request, a request
  /// that yields no entry, or a version that does not compare equal to CurrentVersion. True only
  /// means the entry was handed to AddConnetion, which may still drop it or just refresh an
  /// existing entry.
  /// </summary>
  internal bool ConnectBackRequest(ClientConnectBase? req)
  {
    if (req == null)
    {
      return false;
    }

    var con = BrivevioDnsServerResponse.Create(req);

    // get connection details
    if (con == null)
    {
      return false;
    }

    // if incompatible exit
    if (App.Engine.CurrentVersion.CompareTo(con.Version) != 0)
    {
      return false;
    }
    else
    {
      AddConnetion(con);
      return true;
    }
  }

  /// <summary>
  /// Stops discovery and announcing, then cancels the shared token, which reaches every client
  /// started with it. The host and client lists are left as they are.
  /// </summary>
  internal void Stop()
  {
    if (this._dnsReader != null)
    {
      this._dnsReader.Stop();
    }

    // This station is no longer announced once its servers stop.
    _brivevioDnsResponder?.Stop();


    cancelTokenSource.Cancel();
  }

  /// <summary>
  /// Same pattern as the other update methods: nothing happens in stand-alone mode, otherwise each
  /// live sync client gets the change while the semaphore is held.
  /// </summary>
  internal void AttendanceDataUpdated(Database.Models.Attendance item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (var liveUpdateClient in _liveProcesses)
    {
      liveUpdateClient.AttendanceDataUpdated(item);
    }

    this._listSemaphore.Release();
  }

  internal void WeaponCategoryUpdated(WeaponCategory item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.WeaponCategoryUpdated(item);
    }

    this._listSemaphore.Release();
  }

  internal void CaliberUpdated(Caliber item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.CaliberUpdated(item);
    }

    this._listSemaphore.Release();
  }

  internal void WeaponUpdated(Weapons item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.WeaponUpdated(item);
    }

    this._listSemaphore.Release();
  }

  internal void AmmunitionCategoryUpdated(AmmunitionCategories item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateAmmunitionCategories(item);
    }

    this._listSemaphore.Release();
  }

  internal void AmmunitionUpdated(Ammunition item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateAmmunition(item);
    }

    this._listSemaphore.Release();
  }

  internal void TargetUpdated(Target item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateTarget(item);
    }

    this._listSemaphore.Release();
  }

  internal void SalesDataUpdated(SalesData item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.SalesDataUpdated(item);
    }

    this._listSemaphore.Release();
  }

  /// <summary>
  /// The whole list of transactions is handed to each live sync client in one call.
  /// </summary>
  internal void WalletTransactionHistoryUpdated(List<WalletTransactionHistory> item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateWalletTransactionHistory(item);
    }

    this._listSemaphore.Release();
  }

  internal void SalesDataHistoryUpdated(SalesDataHistory item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.SalesDataHistoryUpdated(item);
    }

    this._listSemaphore.Release();
  }

  internal void AttendanceHistoryUpdated(AttendanceHistory item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateAttendanceHistory(item);
    }

    this._listSemaphore.Release();
  }

  internal void CaliberTypesUpdated(CaliberTypes item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateCaliberTypes(item);
    }

    this._listSemaphore.Release();
  }

  internal void WeaponTypesUpdated(WeaponTypes item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateWeaponTypes(item);
    }

    this._listSemaphore.Release();
  }

  internal void AttendanceStatusTypeUpdated(AttendanceStatusType item)
  {

    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.AttendanceStatusTypeUpdated(item);
    }

    this._listSemaphore.Release();
  }

  internal void MemberCategoryUpdated(MemberCategories item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.MemberCategoryUpdated(item);
    }

    this._listSemaphore.Release();
  }

  internal void UserRoleUpdate(UserRoles item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateUserRole(item);
    }

    this._listSemaphore.Release();
  }

  /// <summary>
  /// Adds three entries for one address, one per message type, each with the IP text as host name
  /// and the fixed port of that type. Each still passes through AddConnetion, so an address outside
  /// the local subnets is not added.
  /// </summary>
  internal void ManualConnect(System.Net.IPAddress iPAddress)
  {
    var port = CommunicationPorts.DeltaSyncPort;
    AddConnetion(new BrivevioDnsServerResponse()
    {
      HostName = iPAddress.ToString(),
      ClientIP = iPAddress,
      MessageType = DnsResponderAnnounce.eMessageType.delta_sync_port,
      Port = port,
    });

    port = CommunicationPorts.LiveSyncPort;
    AddConnetion(new BrivevioDnsServerResponse()
    {
      HostName = iPAddress.ToString(),
      ClientIP = iPAddress,
      MessageType = DnsResponderAnnounce.eMessageType.live_sync_port,
      Port = port,
    });
    port = CommunicationPorts.PaymentProcessorPort;
    AddConnetion(new BrivevioDnsServerResponse()
    {
      HostName = iPAddress.ToString(),
      ClientIP = iPAddress,
      MessageType = DnsResponderAnnounce.eMessageType.payment_processor_port,
      Port = port,
    });
  }

  internal void AttendanceStatusTypeUpdate(AttendanceStatusType item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateAttendanceStatusType(item);
    }

    this._listSemaphore.Release();
  }

  internal void CanteenItemsUpdated(CanteenItems item)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateCanteenItems(item);
    }

    this._listSemaphore.Release();
  }

  internal void EndOfDay()
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.EndOfDay();
    }

    this._listSemaphore.Release();
  }

  /// <summary>
  /// Wallet requests go to exactly one payment processor. With none connected, a station that is
  /// itself the payment processor reads the wallet from its own database on a worker task and
  /// updates it; any other station only logs. With two or more connected, the request is refused
  /// and logged. The count checks run before the semaphore is taken.
  /// </summary>
  internal void PP_GetWallet(Guid memberRowGuid)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    if (this._PaymentProcessorProcesses.Count == 0)
    {
      if (App.Engine.IsPaymentProcessor)
      {
        Task.Run(async () =>
        {
          App.Engine.UpdateWallet(await App.Engine.Database.GetWalletByMemberRowGuid(memberRowGuid));
        });
      }
      else
      {
        this._Log.LogInformation("No Payment Processors to send a request to.");
      }
      return;
    }

    if (this._PaymentProcessorProcesses.Count > 1)
    {
      this._Log.LogInformation("More then 1 Payment Processors connected. This is  not allowed as it is a single instance service.");
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (PaymentProcessorClient? paymentProcessor in this._PaymentProcessorProcesses)
    {
      paymentProcessor.GetWallet(memberRowGuid);
    }

    this._listSemaphore.Release();
  }

  /// <summary>
  /// Same rules as PP_GetWallet: handled locally when no client is listed and this station is the
  /// payment processor, only logged when none is listed otherwise, refused at two or more, and
  /// otherwise forwarded to the single client.
  /// </summary>
  internal void PP_SaveWalletTransactionHistory(List<WalletTransactionHistory> walletTransactionHistory)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    if (this._PaymentProcessorProcesses.Count == 0)
    {
      if (App.Engine.IsPaymentProcessor)
      {
        App.Engine.PP_UpdateWalletTransactionHistory(walletTransactionHistory, false);
        return;
      }
      else
      {
        this._Log.LogInformation("No Payment Processors to send a request to.");
      }
      return;
    }

    if (this._PaymentProcessorProcesses.Count > 1)
    {
      this._Log.LogInformation("More then 1 Payment Processors connected. This is  not allowed as it is a single instance service.");
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (PaymentProcessorClient? paymentProcessor in this._PaymentProcessorProcesses)
    {
      paymentProcessor.SaveWalletTransactionHistory(walletTransactionHistory);
    }

    this._listSemaphore.Release();
  }

  /// <summary>
  /// Same zero, one or many rules; the local path calls PP_UpdateSalesDataHistory with false.
  /// </summary>
  internal void PP_SaveSalesDataHistory(SalesDataHistory salesDataHistory)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    if (this._PaymentProcessorProcesses.Count == 0)
    {
      if (App.Engine.IsPaymentProcessor)
      {
        App.Engine.PP_UpdateSalesDataHistory(salesDataHistory, false);
        return;
      }
      else
      {
        this._Log.LogInformation("No Payment Processors to send a request to.");
      }
      return;
    }

    if (this._PaymentProcessorProcesses.Count > 1)
    {
      this._Log.LogInformation("More then 1 Payment Processors connected. This is  not allowed as it is a single instance service.");
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (PaymentProcessorClient? paymentProcessor in this._PaymentProcessorProcesses)
    {
      paymentProcessor.SaveSalesDataHistory(salesDataHistory);
    }

    this._listSemaphore.Release();
  }

  /// <summary>
  /// The updated wallet goes to the live sync clients, not to payment processors.
  /// </summary>
  internal void PP_WalletUpdated(Wallet wallet)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.UpdateWallet(wallet);
    }

    this._listSemaphore.Release();
  }

  /// <summary>
  /// Unlike PP_SaveSalesDataHistory, this sends the history to every live sync client.
  /// </summary>
  internal void SaveSalesDataHistory(SalesDataHistory salesDataHistory)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    this._listSemaphore.WaitOne();
    foreach (LiveSyncClient liveUpdateClient in this._liveProcesses)
    {
      liveUpdateClient.SaveSalesDataHistory(salesDataHistory);
    }

    this._listSemaphore.Release();
  }

  /// <summary>
  /// True when at least one payment processor client is listed or this station is itself the
  /// payment processor.
  /// </summary>
  internal bool IsPaymnetProcessorConnected()
  {
    if (this._PaymentProcessorProcesses.Count > 0)
    {
      return true;
    }
    if (App.Engine.IsPaymentProcessor)
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Only logs; no connection is paused or resumed.
  /// </summary>
  internal void Suspend()
  {
    this._Log.LogInformation("Not implemented yet...");
  }

  internal void Resume()
  {
    this._Log.LogInformation("Not implemented yet...");
  }

  /// <summary>
  /// The forced purge removes every host entry and stops the client matched to each, then the lists
  /// are cleared, which also drops clients that had no entry. Clearing _hostAddresses raises a
  /// reset that sets the discovered counts to zero. Purge errors are logged and the clearing still
  /// runs.
  /// </summary>
  internal void PurgeAll()
  {
    try
    {
      this.PurgeIdleHostConnections(true);
    }
    catch (Exception err)
    {
      this._Log.LogInformation("Error: " + err.Message);
    }
    finally
    {
      this._Log.LogInformation("Purging all HostAddress connections...");
    }

    this._hostAddresses.Clear();
    this._syncProcesses.Clear();
    this._liveProcesses.Clear();
    this._PaymentProcessorProcesses.Clear();
  }

  /// <summary>
  /// Refreshes LastSeen for every entry with this IP and message type, which keeps them out of the
  /// idle purge for another minute.
  /// </summary>
  internal void KeepAlivereceived(System.Net.IPAddress ip, DnsResponderAnnounce.eMessageType messageType)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    // The snapshot is taken under the semaphore, so a host added meanwhile does not break it.
    _listSemaphore.WaitOne();
    var items = _hostAddresses
               .Where(x => x.ClientIP!.Equals(ip) &&
                                   x.MessageType.Equals(messageType))
               .ToList();
    _listSemaphore.Release();
    foreach (var item in items)
    {
      // Each update takes the lock on its own, and the logging runs outside it.
      _listSemaphore.WaitOne();
      item.LastSeen = DateTime.Now;
      _listSemaphore.Release();
      _Log.LogInformation("Connection updated: " + item.HostName + "( " + item.ClientIP!.ToString() + " ).");
    }
  }

  /// <summary>
  /// Hands one change to every connected live sync client, as the update methods above do.
  /// </summary>
  private void ForEachLiveClient(Action<LiveSyncClient> send)
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    // The send action runs while the semaphore is held, so it must not call back into anything
    // that waits on it.
    _listSemaphore.WaitOne();
    foreach (var liveUpdateClient in _liveProcesses)
    {
      send(liveUpdateClient);
    }

    _listSemaphore.Release();
  }

  /// <summary>
  /// Each member below forwards one change through ForEachLiveClient, so none of them sends
  /// anything in stand-alone mode.
  /// </summary>
  internal void WeaponHandoutHistoryUpdated(WeaponsHandoutHistory item) => ForEachLiveClient(c => c.UpdatedWeaponHandoutHistory(item));

  internal void UserTagUpdated(UserTags item) => ForEachLiveClient(c => c.UpdateUserTag(item));

  internal void IntroduceeRegisterUpdate(IntroduceeRegister item) => ForEachLiveClient(c => c.UpdatedIntroduceeRegister(item));

  internal void UserTagTypeUpdated(UserTagTypes item) => ForEachLiveClient(c => c.UpdateUserTagType(item));

  internal void UserSettingsUpdated(UserSettings item) => ForEachLiveClient(c => c.UpdateUserSettings(item));

  internal void SytarexResultUpdated(SytarexResults item) => ForEachLiveClient(c => c.UpdateSytarexResults(item));

  internal void SytarexCardUpdated(SytarexCards item) => ForEachLiveClient(c => c.UpdateSytarexCard(item));

  internal void SytarexTypesUpdated(SytarexTypes item) => ForEachLiveClient(c => c.UpdateSytarexTypes(item));

  internal void GunCageDisplayMemberData(Guid rowGuid) => ForEachLiveClient(c => c.GunCageDisplayMemberDataUpdated(rowGuid));

  internal void GunCageDisplayWeaponData(Guid rowGuid) => ForEachLiveClient(c => c.GunCageDisplayWeaponDataUpdated(rowGuid));

  internal void GunCageDisplayUpdateShoppingBasket(string shoppingBasket) => ForEachLiveClient(c => c.GunCageDisplayUpdateShoppingBasket(shoppingBasket));

  internal void GunCageDisplayMolliePayment(MolliePaymentUpdate paymentResult) => ForEachLiveClient(c => c.GunCageDisplayMolliePayment(paymentResult));

  internal void GunCageDisplayAlertMesssage(DisplayAlertMessage message) => ForEachLiveClient(c => c.GunCageDisplayAlertMessage(message));

  internal void UpdateSetting(Setting setting) => ForEachLiveClient(c => c.SettingUpdate(setting));

  /// <summary>
  /// Carries no data; GetCanteenReport is called on each live sync client.
  /// </summary>
  internal void GetCanteenReport() => ForEachLiveClient(c => c.GetCanteenReport());

  /// <summary>
  /// Asks every connected station to close its connections to us.
  /// </summary>
  internal void ShutdownClients() => ForEachLiveClient(c => c.ShutdownClient());

  /// <summary>
  /// Tells each station we are connected to that this one closes (CCDTAS), gives the queues a
  /// moment to send it, then stops every client.
  /// </summary>
  internal async Task ShutdownApplication()
  {
    if (App.Engine.IsStandAlone)
    {
      return;
    }

    // All three client lists are handled through their common SyncClient type, and the snapshot is
    // taken without the semaphore.
    var clients = _syncProcesses.Cast<SyncClient>().Concat(_liveProcesses).Concat(_PaymentProcessorProcesses).ToList();
    foreach (var client in clients)
    {
      client.ShutdownApplication();
    }

    // Waits in 100 ms steps while any client still has queued messages, for at most 20 steps,
    // about two seconds, before Stop. Example: queues empty at 350 ms, so the checks at 0, 100,
    // 200 and 300 ms each wait, and the check at 400 ms ends the loop.
    for (var wait = 0; wait < 20 && clients.Any(c => c.QueueCount > 0); wait++)
    {
      await Task.Delay(100);
    }

    Stop();
  }

  /// <summary>
  /// Delta sync is announced again, e.g. once a payment processor has gone.
  /// </summary>
  internal void EnableDeltaSyncDiscovery()
  {
    // Only the responder's flag is set; discovery is not restarted here.
    if (_brivevioDnsResponder != null)
    {
      _brivevioDnsResponder.DeltaSyncServerEnabled = true;
    }
  }

  /// <summary>
  /// A station closed its connection to one of our servers: its entry is aged past the idle
  /// window, so the purge stops our client to it and it is connected again once it announces.
  /// </summary>
  internal void RemoveServerClientConnection(ClientServerRequest request, DnsResponderAnnounce.eMessageType messageType)
  {
    // DateTime.MinValue is older than any idle limit, so the non-forced purge that follows removes
    // these entries and stops their clients. Entries with another IP or message type are left
    // alone.
    foreach (var item in _hostAddresses.Where(x => x.ClientIP.Equals(request.LocalIP) && x.MessageType.Equals(messageType)).ToList())
    {
      item.LastSeen = DateTime.MinValue;
    }

    PurgeIdleHostConnections();
  }

  internal void ServerClientConnectionClosed(ClientServerRequest request, DnsResponderAnnounce.eMessageType messageType)
  {
    // Only logs; the entry stays until the idle purge removes it for lack of keep-alives.
    _Log.LogInformation("Connection closed by " + request.LocalIP + " (" + messageType + ").");
  }

  internal void ServerClientConnectionOpened(ClientServerRequest request, DnsResponderAnnounce.eMessageType messageType)
  {
    // An opened server connection counts as a sign of life for that IP and message type.
    KeepAlivereceived(request.LocalIP, messageType);
  }

  internal void ClientKeepAliveRequest(ClientServerRequest request, DnsResponderAnnounce.eMessageType messageType) => KeepAlivereceived(request.LocalIP, messageType);

  /// <summary>
  /// The response content is not used; only the address and message type refresh the entry.
  /// </summary>
  internal void ClientKeepAliveResponse(System.Net.IPAddress ipAddress, ClientServerRequestResponse response, DnsResponderAnnounce.eMessageType messageType) => KeepAlivereceived(ipAddress, messageType);

  /// <summary>
  /// An announcement that reached us over the mobile announce server instead of multicast DNS.
  /// </summary>
  internal void MobileAnnounceReceived(ClientServerRequest request) => _dnsReader?.ProcessClientServerRequest(request);

  /// <summary>
  /// No mobile announce clients are connected from here: that processor runs on iOS only.
  /// </summary>
  internal void MobileAnnounce(string message)
  {
    // Only writes a debug log entry; nothing is sent.
    _Log.LogDebug("Mobile announce not sent, no mobile announce clients: " + message);
  }
}
