/*
 * Tracks hosts found by a DNS-style discovery service and the network connections opened to them,
 * and keeps the two in step. Start either runs a discovery responder (server role) or runs a
 * discovery reader plus a delay trigger (client role). Each detected host goes to
 * DnsReader_HostDetected, which adds or refreshes an entry in the host list and sends keep-alive
 * messages when that host's sync server status is missing or not alive. The delay trigger drives
 * RemoveIdleHostConnections, which disconnects entries that have gone stale. Four connection lists
 * (delta sync, live sync, payment processor, mobile announce) each have add, get and remove paths,
 * and UpdateCounters copies their per-IP counts onto the host entries.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Devices;
using PrinoVex.Discovery;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using PrinoVex.Helpers;

namespace PrinoVex.Communication
{
    internal partial class CommunicationManager
    {
        /// <summary>
        /// Each list below is guarded by a Semaphore created with initial and maximum count 1, used
        /// as a mutual-exclusion lock. Unlike lock or Monitor it is not re-entrant: a thread that
        /// already holds it blocks on a second WaitOne. A Release beyond the maximum throws
        /// SemaphoreFullException, which is why several methods track whether they still hold it.
        /// </summary>
        private readonly Semaphore _HostAddressesLock;
        /// <summary>
        /// Discovered hosts. DnsReader_HostDetected appends an entry only when none shares its
        /// ClientIP and MessageType, so that pair identifies one entry; the same IP can appear once
        /// per message type.
        /// </summary>
        private readonly List<BrivevioDnsServerResponse> _HostAddresses;

        /// <summary>
        /// RemoveDiscoveredClients and RemoveDiscoveredClient take this lock after
        /// _HostAddressesLock, so new code that takes both must keep that order.
        /// </summary>
        private readonly Semaphore _SyncServerConnectionsLock;
        /// <summary>
        /// Sync server status per client IP. It is looked up by ClientIP and dropped when the
        /// matching discovered host is removed.
        /// </summary>
        private readonly List<ServerClientStatusModel> _SyncServerConnections;

        private readonly Semaphore _DeltaSyncClientConnectionsLock;
        private readonly List<DeltaSyncClient> _DeltaSyncClientConnections;

        private readonly Semaphore _LiveSyncClientConnectionsLock;
        private readonly List<LiveSyncClient> _LiveSyncClientConnections;

        private readonly Semaphore _PaymentProcessorClientConnectionsLock;
        private readonly List<PaymentProcessorClient> _PaymentProcessorClientConnections;

        private readonly Semaphore _MobileAnnounceClientConnectionsLock;
        private readonly List<MobileAnnounceClient> _MobileAnnounceClientConnections;

        /// <summary>
        /// Reader used in the client role. It is cleared by Stop and recreated by Start(Client),
        /// and stays null in standalone mode.
        /// </summary>
        private BrivevioDnsReader? _DnsReader = null;

        /// <summary>
        /// Responder used in the server role. Every Start(Server) call builds a new one.
        /// </summary>
        private BrivevioDnsResponder? _BrivevioDnsResponder = null;

        /// <summary>
        /// Token handed to the reader and the responder. Stop cancels and disposes it, then
        /// replaces it, so the next Start hands out a token that is not already cancelled.
        /// </summary>
        private CancellationTokenSource _CancelTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Delay timer. Once Start(Client) hooks its OnDelayCompleted event, that event runs
        /// RemoveIdleHostConnections.
        /// </summary>
        private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;

        private readonly Microsoft.Extensions.Logging.ILogger<CommunicationManager> _Log;
        /// <summary>
        /// App.Engine must already exist, because both IsStandAlone and LogFactory are read here.
        /// Every list and its lock is created before any Start call.
        /// </summary>
        public CommunicationManager()
        {
            _HostAddressesLock = new Semaphore(1, 1);
            _HostAddresses = new List<BrivevioDnsServerResponse>();

            if (App.Engine.IsStandAlone == false)
            {
                _DnsReader = new BrivevioDnsReader();
            }

            _SyncServerConnectionsLock = new Semaphore(1, 1);
            _SyncServerConnections = new List<ServerClientStatusModel>();

            _DeltaSyncClientConnectionsLock = new Semaphore(1, 1);
            _DeltaSyncClientConnections = new List<DeltaSyncClient>();

            _LiveSyncClientConnectionsLock = new Semaphore(1, 1);
            _LiveSyncClientConnections = new List<LiveSyncClient>();

            _PaymentProcessorClientConnectionsLock = new Semaphore(1, 1);
            _PaymentProcessorClientConnections = new List<PaymentProcessorClient>();

            _MobileAnnounceClientConnectionsLock = new Semaphore(1, 1);
            _MobileAnnounceClientConnections = new List<MobileAnnounceClient>();

            _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();

            _Log = App.Engine.LogFactory.CreateLogger<CommunicationManager>();
        }

        /// <summary>
        /// Starts discovery in one role. Server gathers this machine's IPv4 addresses and starts a
        /// responder with them. Client, only when not standalone, hooks the host-detected and
        /// delay-completed handlers and starts the reader and the trigger. Any other message type,
        /// or Client in standalone mode, matches no case and does nothing. Each Client call
        /// attaches the handlers again, so Start and Stop calls must be paired, or each event runs
        /// its handler more than once.
        /// </summary>
        public void Start(DnsResponderAnnounce.eMessageType messageType)
        {
            switch (messageType)
            {
                case DnsResponderAnnounce.eMessageType.Server:

                    List<IPAddress> lIPs = new List<IPAddress>();
                    foreach (var iLoopIP in NetworkInterface.GetAllNetworkInterfaces()
                        .Where(x => x.OperationalStatus == OperationalStatus.Up)
                        .Where(x => x.Name != "Loopback Pseudo-Interface 1")
                        .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Ppp)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Slip)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Tokenring)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Fddi)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.AtmSubInterface)

                        .Where(x => x.GetIPProperties().UnicastAddresses
                        .Where(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Count() > 0))
                    {
                        foreach (var iLoopAddress in iLoopIP.GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
                        {
                            try
                            {
                                // The address is rebuilt by parsing its own text form. An entry
                                // that fails to parse is skipped and the loop goes on.
                                lIPs.Add(IPAddress.Parse(iLoopAddress.Address.ToString()));
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }

                    // The responder receives the collected IPv4 list, the role and
                    // typeof(RecordData). If no interface qualifies, the list it receives is
                    // empty.
                    _BrivevioDnsResponder = new BrivevioDnsResponder(lIPs,
                        messageType, typeof(RecordData)
                        );

                    lIPs = null;

                    // The responder gets the current token, which Stop cancels for either role.
                    _BrivevioDnsResponder.Start(_CancelTokenSource.Token);

                    break;

                // Because of the when clause, a standalone engine never starts client discovery,
                // even when Client is requested.
                case DnsResponderAnnounce.eMessageType.Client when App.Engine.IsStandAlone == false:

                    // If a reader is still referenced from before, it is reused; otherwise a new
                    // one is made.
                    _DnsReader ??= new BrivevioDnsReader();

                    _DnsReader.HostDetected += DnsReader_HostDetected;

                    // The handler is attached before the trigger is started with 15, so the first
                    // completion already reaches RemoveIdleHostConnections.
                    _TriggerOnDelayCompleted.OnDelayCompleted += TriggerOnDelayCompleted_OnDelayCompleted;
                    _TriggerOnDelayCompleted.Start(15);

                    List<IPAddress> lIPsc = new List<IPAddress>();
                    foreach (var iLoopIP in NetworkInterface.GetAllNetworkInterfaces()
                        .Where(x => x.OperationalStatus == OperationalStatus.Up)
                        .Where(x => x.Name != "Loopback Pseudo-Interface 1")
                        .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Ppp)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Slip)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Tokenring)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.Fddi)
                        .Where(X => X.NetworkInterfaceType != NetworkInterfaceType.AtmSubInterface)

                        .Where(x => x.GetIPProperties().UnicastAddresses
                        .Where(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Count() > 0))

                    {
                        foreach (var iLoopAddress in iLoopIP.GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
                        {
                            try
                            {
                                lIPsc.Add(IPAddress.Parse(iLoopAddress.Address.ToString()));
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }

                    // The reader receives the current token and the Client role. Hosts it detects
                    // arrive through the HostDetected handler attached above.
                    _DnsReader.Start(_CancelTokenSource.Token, messageType
                        );


                    lIPsc = null;

                    break;
            }
        }

        /// <summary>
        /// Tears down one role. Both branches first cancel, dispose and replace the token source.
        /// Start gives that one source's token to the reader and to the responder, so stopping
        /// either role also cancels the token the other role's component holds.
        /// </summary>
        public void Stop(DnsResponderAnnounce.eMessageType messageType)
        {

            switch (messageType)
            {
                case DnsResponderAnnounce.eMessageType.Server:

                    _CancelTokenSource.Cancel();
                    _CancelTokenSource.Dispose();
                    _CancelTokenSource = new CancellationTokenSource();

                    // When no reader exists, this return skips stopping the responder and leaves
                    // _BrivevioDnsResponder set.
                    if(_DnsReader == null)
                        return;

                    _DnsReader.Stop();

                    if (_DnsReader == null)
                        return;

                    // After this line, detections from this reader no longer reach
                    // DnsReader_HostDetected.
                    _DnsReader.HostDetected -= DnsReader_HostDetected;

                    // If there is no responder, the method returns here with _DnsReader stopped
                    // and unhooked but still set.
                    if (_BrivevioDnsResponder == null)
                        return;

                    _BrivevioDnsResponder.Stop();

                    // Clearing both references makes the next Start build new instances.
                    _DnsReader = null;
                    _BrivevioDnsResponder = null;

                    break;

                case DnsResponderAnnounce.eMessageType.Client:

                    _CancelTokenSource.Cancel();
                    _CancelTokenSource.Dispose();
                    _CancelTokenSource = new CancellationTokenSource();

                    // The idle-check handler is unhooked first, so later trigger completions stop
                    // calling RemoveIdleHostConnections even when one of the early returns below
                    // is taken.
                    _TriggerOnDelayCompleted.OnDelayCompleted -= TriggerOnDelayCompleted_OnDelayCompleted;

                    // With no reader, the method returns before cancelling the trigger or calling
                    // PurgeAll.
                    if (_DnsReader == null)
                        return;

                    _DnsReader.HostDetected -= DnsReader_HostDetected;
                    _TriggerOnDelayCompleted.Cancel();

                    PurgeAll();

                    if (_BrivevioDnsResponder == null)
                        return;

                    _BrivevioDnsResponder.Stop();

                    if (_DnsReader == null)
                        return;

                    _DnsReader.Stop();

                    _BrivevioDnsResponder = null;
                    _DnsReader = null;
                    break;
            }
        }

        /// <summary>
        /// Returns the number of discovered hosts across all message types. It returns -1 if taking
        /// the lock or reading the count throws. iLock makes sure Release runs only after WaitOne
        /// has succeeded.
        /// </summary>
        public int DiscoveredClientsCount()
        {
            int iLock = 0;
            try
            {
                _HostAddressesLock.WaitOne();
                iLock = 1;

                return _HostAddresses.Count;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:DiscoveredClientsCount", Array.Empty<object>());
            }
            finally
            {
                if (iLock == 1)
                {
                    _HostAddressesLock.Release();
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns a new list holding the discovered entries of one message type. The entries are
        /// the same objects held in _HostAddresses, so later changes to them, such as
        /// LastSecCounter updates, show through this list. On an exception the partly filled list
        /// is cleared and returned empty.
        /// </summary>
        public List<BrivevioDnsServerResponse> GetDiscoveredClients(DnsResponderAnnounce.eMessageType messageType)
        {
            List<BrivevioDnsServerResponse> ret = new List<BrivevioDnsServerResponse>();
            try
            {
                _HostAddressesLock.WaitOne();


                foreach (var iLoop in _HostAddresses.Where(x => x.MessageType == messageType))
                {
                    ret.Add(iLoop);
                }

            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:GetDiscoveredClients", Array.Empty<object>());

                ret.Clear();
            }
            finally
            {
                _HostAddressesLock.Release();
            }



            return ret;
        }

        public List<BrivevioDnsServerResponse> GetDiscoveredClients(IPAddress ip, DnsResponderAnnounce.eMessageType messageType)
        {
            List<BrivevioDnsServerResponse> ret = new List<BrivevioDnsServerResponse>();
            try
            {
                _HostAddressesLock.WaitOne();

                foreach (var iLoop in _HostAddresses.Where(x => !x.ClientIP.Equals(ip) && x.MessageType == messageType
                ))
                {
                    ret.Add(iLoop);
                }

            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:GetDiscoveredClients", Array.Empty<object>());

                ret.Clear();
            }
            finally
            {
                _HostAddressesLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Returns true when any host other than ip, with the given type, has
        /// SubscribeToNotifications set. The first such entry ends the scan, and the finally block
        /// still releases the lock. Returns false when nothing matches or on an exception.
        /// </summary>
        public bool SubscribedToNotifications(IPAddress ip, DnsResponderAnnounce.eMessageType messageType)
        {
            int iLock = 0;
            try
            {
                _HostAddressesLock.WaitOne();
                iLock = 1;


                foreach (var iLoop in _HostAddresses.Where(x => !x.ClientIP.Equals(ip) && x.MessageType == messageType))
                {
                    if (iLoop.SubscribeToNotifications == true)
                        return true;
                }

            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:GetDiscoveredClients", Array.Empty<object>());

            }
            finally
            {
                if (iLock == 1)
                {
                    _HostAddressesLock.Release();
                }
            }

            return false;
        }

        /// <summary>
        /// Handles one discovery result. A new (ClientIP, MessageType) pair is appended as it is.
        /// For a known pair, the subscription flag is copied. If the host identity changed, the new
        /// identity and a fresh timestamp are stored, the lock is released and the method calls
        /// itself again. The second pass then checks the sync server status for that IP and sends
        /// keep-alives when needed, before storing the received LastSecCounter.
        /// </summary>
        private void DnsReader_HostDetected(BrivevioDnsServerResponse tld)
        {
            int TLock = 0;
            try
            {
                _HostAddressesLock.WaitOne();
                TLock = 1;

                // p is a deferred query. Count() and each First() below run it again, and they
                // return the same entry as long as the list is not changed while the lock is held.
                var p = _HostAddresses.Where(x => x.ClientIP.Equals(tld.ClientIP)
                     && x.MessageType == tld.MessageType
                     );

                if (p.Count() > 0)
                {
                    ServerClientStatusModel? serverClientStatusModel = _SyncServerConnections.FirstOrDefault(x => x.ClientIP.Equals(tld.ClientIP));

                    p.First().SubscribeToNotifications = tld.SubscribeToNotifications;

                    if (p.First().HostIdentity != tld.HostIdentity)
                    {
                        p.First().HostIdentity = tld.HostIdentity;
                        p.First().SubscribeToNotifications = tld.SubscribeToNotifications;
                        p.First().LastSecCounter = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

                        var thisIP = p.First().ClientIP;

                        // The lock is released and TLock cleared before the recursive call,
                        // because that call takes the same non-re-entrant Semaphore. With TLock at
                        // 0, this frame's finally block does not release a second time.
                        _HostAddressesLock.Release();
                        TLock = 0;

                        // On re-entry the identities now match, so this branch is skipped and the
                        // liveness check runs once.
                        DnsReader_HostDetected(tld);
                        return;

                    }

                    // Keep-alives are sent when there is no status for this IP, or when its
                    // AreYouAlive() returns false. In the second case, the engine's live sync
                    // client is stopped and cleared, and the stale status is removed, before
                    // sending. If the engine has no live sync client, the method returns without
                    // sending keep-alives or updating LastSecCounter.
                    if(serverClientStatusModel == null || !serverClientStatusModel.AreYouAlive())
                    {
                        if (serverClientStatusModel != null && serverClientStatusModel.AreYouAlive() == false)
                        {
                            if (App.Engine.LiveSyncClient == null)
                                return;

                            App.Engine.LiveSyncClient.Stop();
                            App.Engine.LiveSyncClient = null;

                            _SyncServerConnections.Remove(serverClientStatusModel);
                        }


                        // One keep-alive goes out for each message that
                        // App.Engine.CM_CollectMessages yields for this host. If it yields none,
                        // none is sent.
                        foreach (var message in App.Engine.CM_CollectMessages(tld))
                        {
                            _Log.LogWarning("Sending keepalive.");
                            App.Engine.CM_AreYouAlive(message);
                        }
                    }

                    // The entry's timestamp is taken from the received record.
                    // RemoveIdleHostConnections later compares this value against the current
                    // time.
                    p.First().LastSecCounter = tld.LastSecCounter;


                }
                else
                {
                    _HostAddresses.Add(tld);
                }

            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:DnsReader_DeviceDetected", Array.Empty<object>());

            }
            finally
            {
                if (TLock == 1)
                {
                    _HostAddressesLock.Release();
                }
            }
        }

        /// <summary>
        /// Removes every discovered entry of one type, plus any sync server status with the same
        /// IP, then recomputes the counters. ToList() takes a snapshot of the matches, so
        /// _HostAddresses can be changed inside the loop without invalidating the enumeration.
        /// </summary>
        public void RemoveDiscoveredClients(DnsResponderAnnounce.eMessageType messageType)
        {
            _Log.LogInformation("Removing ALL discovered clients");

            try
            {
                _HostAddressesLock.WaitOne();
                _SyncServerConnectionsLock.WaitOne();


                foreach (var iLoop in _HostAddresses.Where(x => x.MessageType == messageType).ToList())
                {
                    ServerClientStatusModel? serverClientStatusModel = _SyncServerConnections.FirstOrDefault(x => x.ClientIP.Equals(iLoop.ClientIP));
                     
                    _HostAddresses.Remove(iLoop);

                    if (serverClientStatusModel != null)
                        _SyncServerConnections.Remove(serverClientStatusModel);
                }

                // UpdateCounters runs here while both locks are still held, so the host entries it
                // writes cannot change during the update.
                UpdateCounters();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:RemoveDiscoveredClients", Array.Empty<object>());
            }
            finally
            {
                _HostAddressesLock.Release();
                _SyncServerConnectionsLock.Release();
            }

        }

        /// <summary>
        /// Removes the entries of one type whose IP equals ip, plus the sync server status for that
        /// IP, then recomputes the counters.
        /// </summary>
        public void RemoveDiscoveredClient(IPAddress ip, DnsResponderAnnounce.eMessageType messageType)
        {

            _Log.LogInformation("Requested to remove the discovered clients with the ip: {ip} and message type: {messagetype}", ip, messageType);

            // The snapshot is taken before the locks, because GetDiscoveredClients takes
            // _HostAddressesLock itself. Calling it while holding that lock would deadlock the
            // Semaphore. The snapshot holds entries whose IP equals ip.
            List<BrivevioDnsServerResponse> ret = GetDiscoveredClients(messageType).Where(x => x.ClientIP.Equals(ip)).ToList();
            try
            {
                _HostAddressesLock.WaitOne();
                _SyncServerConnectionsLock.WaitOne();

                _Log.LogInformation("Removing discovered clients with the ip: {ip} and message type: {messagetype}", ip, messageType);

                foreach (var iLoop in ret)
                {
                    ServerClientStatusModel? serverClientStatusModel = _SyncServerConnections.FirstOrDefault(x => x.ClientIP.Equals(iLoop.ClientIP));

                    // The snapshot holds the same instances as _HostAddresses. If another thread
                    // removed an entry after the snapshot was taken, Remove returns false and
                    // nothing changes.
                    _HostAddresses.Remove(iLoop);

                    if (serverClientStatusModel != null)
                        _SyncServerConnections.Remove(serverClientStatusModel);
                }

                UpdateCounters();

            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:GetDiscoveredClients", Array.Empty<object>());
            }
            finally
            {
                _HostAddressesLock.Release();
                _SyncServerConnectionsLock.Release();
            }
        }

        /// <summary>
        /// Runs when the delay trigger, started in Start(Client), completes.
        /// </summary>
        private void TriggerOnDelayCompleted_OnDelayCompleted()
        {
            RemoveIdleHostConnections();
        }

        /// <summary>
        /// Under _HostAddressesLock, finds an entry whose LastSecCounter is more than 30 below
        /// Ubertime() of the current UTC system time. It asks the engine to disconnect that entry
        /// according to its type; a MobileAnnounce entry also removes the mobile app and stops the
        /// engine's live sync client. The break after the switch ends the scan, so each call
        /// handles at most one stale entry. After that, the first stale MobileAnnounce entry is
        /// taken out of the list.
        /// </summary>
        private void RemoveIdleHostConnections()
        {

            int TLock = 0;
            try
            {
                _HostAddressesLock.WaitOne();
                TLock = 1;

                 foreach(var iLoop in _HostAddresses)
                {
                    // Worked case: with Ubertime() at 1000, an entry with LastSecCounter 969 or
                    // lower is stale, and one at 970 or higher is kept.
                    if (iLoop.LastSecCounter < ((int)SystemTimeC.systemTime.dateTime.ToUniversalTime().Ubertime() - 30))
                    {
                        // Only the four listed types trigger a disconnect. A stale entry of any
                        // other type still ends the scan through the break below.
                        switch(iLoop.MessageType)
                        {
                            case DnsResponderAnnounce.eMessageType.Client:

                                App.Engine.CM_DeltaSyncDisconnect(iLoop);

                                break;

                            case DnsResponderAnnounce.eMessageType.Server:

                                App.Engine.CM_LiveSyncDisconnect(iLoop);

                                break;

                            case DnsResponderAnnounce.eMessageType.MobileAnnounce:

                                App.Engine.CM_MobileAnnounceDisconnect(iLoop);

                                App.Engine.RemoveMobileApp(iLoop.ClientIP);

                                if (App.Engine.LiveSyncClient != null)
                                {
                                    App.Engine.LiveSyncClient.Stop();
                                    App.Engine.LiveSyncClient = null;
                                }


                                break;

                            case DnsResponderAnnounce.eMessageType.PaymentProcessor:

                                App.Engine.CM_PaymentProcessorDisconnect(iLoop);

                                break;
                        }

                        break;
                    }
                }

                // The query is deferred and reads _HostAddresses only when it is enumerated. The
                // removal inside the loop is followed at once by return, so enumeration never
                // continues after the list has changed.
                var results = from p in _HostAddresses
                              where p.MessageType == DnsResponderAnnounce.eMessageType.MobileAnnounce
                              && (p.LastSecCounter < ((int)SystemTimeC.systemTime.dateTime.ToUniversalTime().Ubertime() - 30))
                              select p;
                if (results != null)
                {
                    foreach (BrivevioDnsServerResponse p in results)
                    {
                        _HostAddresses.Remove(p);
                        // The return leaves through the finally block, which releases the lock.
                        return;
                    }

                    results = null;
                }
               

            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "An error occurred while purging idle host connections.", Array.Empty<object>());
            }
            finally
            {
                if (TLock == 1)
                {
                    _HostAddressesLock.Release();
                }
            }

        }

        private void UpdateCounters()
        {
            _Log.LogDebug("Updating counters.");
            foreach(var iLoop in _HostAddresses)
            {
                switch(iLoop.MessageType)
                {

                    case DnsResponderAnnounce.eMessageType.Client:

                        iLoop.RoleCount = _DeltaSyncClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));

                        iLoop.WeaponTypesCount = _DeltaSyncClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));

                        iLoop.CaliberTypesCount = _DeltaSyncClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));
                        break;

                    case DnsResponderAnnounce.eMessageType.Server:

                        iLoop.RoleCount = _LiveSyncClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));

                        iLoop.WeaponTypesCount = _LiveSyncClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));

                        iLoop.CaliberTypesCount = _LiveSyncClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));
                        break;

                    case DnsResponderAnnounce.eMessageType.MobileAnnounce:

                        iLoop.RoleCount = _MobileAnnounceClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));

                        iLoop.WeaponTypesCount = _MobileAnnounceClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));

                        iLoop.CaliberTypesCount = _MobileAnnounceClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));
                        break;

                    case DnsResponderAnnounce.eMessageType.PaymentProcessor:

                        iLoop.RoleCount = _PaymentProcessorClientConnections.Count(x=>x.RemoteIP.Equals(iLoop.ClientIP));

                        iLoop.WeaponTypesCount = _PaymentProcessorClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));

                        iLoop.CaliberTypesCount = _PaymentProcessorClientConnections.Count(x => x.RemoteIP.Equals(iLoop.ClientIP));
                        break;
                }
            }
        }

        /// <summary>
        /// Reports whether an entry with the same IP and type as tld exists. Returns false when
        /// none does or on an exception, and the return inside try still passes through the finally
        /// release.
        /// </summary>
        private bool DiscoveredClientExists(BrivevioDnsServerResponse tld)
        {
            int TLock = 0;
            try
            {
                _HostAddressesLock.WaitOne();
                TLock = 1;

                var p = _HostAddresses.Where(x => x.ClientIP.Equals(tld.ClientIP)
                     && x.MessageType == tld.MessageType
                     );


                if (p.Count() > 0)
                    return true;


            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:DnsReader_DeviceDetected", Array.Empty<object>());

            }
            finally
            {
                if (TLock == 1)
                {
                    _HostAddressesLock.Release();
                }
            }

            return false;
        }

        #region DeltaSyncClient

        /// <summary>
        /// Handles a dropped delta sync connection and ignores a null IP. Only the first connection
        /// with this IP is examined. Its recorded message type decides whether the delta sync or
        /// the live sync cleanup runs, and the matching engine component (DeltaSyncClient or
        /// Server) is stopped and cleared. _DeltaSyncClientConnectionsLock is held for the whole
        /// scan, including the App.Engine calls.
        /// </summary>
        private void DeltaSyncClientDisconnected(IPAddress? ip)
        {
            if (ip == null)
                return;

            _Log.LogInformation("Delta sync disconnected: IP: {ip}",
                    ip);

            _DeltaSyncClientConnectionsLock.WaitOne();
            for (int iLoop = 0; iLoop < _DeltaSyncClientConnections.Count; iLoop++)
            {
                if (_DeltaSyncClientConnections.ElementAt(iLoop).RemoteIP.Equals(ip))
                {
                    switch (_DeltaSyncClientConnections.ElementAt(iLoop).messageType)
                    {

                        case DnsResponderAnnounce.eMessageType.Client:
                            CM_DeltaSyncRemoveDiscoveredClient(ip);
                            CM_DeltaSyncRemoveClientConnection(ip);
                            if (App.Engine.DeltaSyncClient != null)
                            {
                                App.Engine.DeltaSyncClient.Stop();
                                App.Engine.DeltaSyncClient = null;
                            }
                            break;

                        case DnsResponderAnnounce.eMessageType.Server:
                            CM_LiveSyncRemoveDiscoveredClient(ip);
                            CM_LiveSyncRemoveClientConnection(ip);

                            if (App.Engine.Server != null)
                            {
                                App.Engine.Server.Stop();
                                App.Engine.Server = null;
                            }
                            break;
                    }


                    // The break ends the scan after the first match, whatever its type.
                    break;
                }
            }

            _DeltaSyncClientConnectionsLock.Release();
        }

        /// <summary>
        /// Appends c without checking for an existing connection to the same IP, so one IP can have
        /// several entries here, and UpdateCounters counts each of them. The list lock is released
        /// before _HostAddressesLock is taken, so this method never holds both at once. Always
        /// returns true.
        /// </summary>
        public bool AddDeltaSyncClientConnection(DeltaSyncClient c)
        {
                _Log.LogInformation("Delta sync claimed PC at {ip}", ((DeltaSyncClient)c).RemoteIP.ToString());

                _DeltaSyncClientConnectionsLock.WaitOne();
                _DeltaSyncClientConnections.Add(((DeltaSyncClient)c));
                _DeltaSyncClientConnectionsLock.Release();
                // UpdateCounters runs after the release, with _HostAddressesLock held.
                _HostAddressesLock.WaitOne();
                try
                {
                    UpdateCounters();
                }
                finally
                {
                    _HostAddressesLock.Release();
                }
                return true;
        }

        /// <summary>
        /// Returns the first connection whose RemoteIP equals ip, or null. The lock is released on
        /// both paths before returning.
        /// </summary>
        public DeltaSyncClient? GetDeltaSyncClientConnection(IPAddress ip)
        {
            _DeltaSyncClientConnectionsLock.WaitOne();

            foreach (DeltaSyncClient p in _DeltaSyncClientConnections)
            {
                if (p.RemoteIP.Equals(ip))
                {
                    _DeltaSyncClientConnectionsLock.Release();

                    return p;
                }
            }

            _DeltaSyncClientConnectionsLock.Release();

            return null;
        }

        /// <summary>
        /// Stops connections whose RemoteIP equals ip and removes them from the list, then
        /// recomputes the counters while holding only _DeltaSyncClientConnectionsLock. Returns true
        /// whether or not anything matched, and also after a logged exception.
        /// </summary>
        public bool RemoveDeltaSyncClientConnection(IPAddress ip)
        {
                _DeltaSyncClientConnectionsLock.WaitOne();
                try
                {
                    for (int iLoop = 0; iLoop < _DeltaSyncClientConnections.Count; iLoop++)
                    {
                        if (_DeltaSyncClientConnections.ElementAt(iLoop).RemoteIP.Equals(ip))
                        {
                            // Stop is called while the list lock is still held. The live sync,
                            // payment and mobile removals release it before calling Stop.
                            _DeltaSyncClientConnections.ElementAt(iLoop).Stop();
                            _DeltaSyncClientConnections.RemoveAt(iLoop);
                        }
                    }
                    UpdateCounters();
                }


                catch (Exception ex)
                {
                    _Log.LogError(ex, "CommunicationManager:RemoveClientConnection", Array.Empty<object>());
                }
                finally
                {
                    _DeltaSyncClientConnectionsLock.Release();
                }
            
            return true;
        }
        #endregion
        #region LiveSyncClient
        /// <summary>
        /// Returns true when any live sync connection uses ip, and false when none does or on an
        /// exception.
        /// </summary>
        private bool LiveSyncClientConnectionExists(IPAddress ip)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            
            try
            {
                if(_LiveSyncClientConnections.Any(x=>x.RemoteIP.Equals(ip)))
                    return true;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:LiveSyncClientConnectionExists", Array.Empty<object>());
            }
            finally
            {

                _LiveSyncClientConnectionsLock.Release();
            }

            return false;

        }


        /// <summary>
        /// Works like DeltaSyncClientDisconnected, but on the live sync list. The first connection
        /// with this IP decides the cleanup by its message type, and no App.Engine component is
        /// stopped.
        /// </summary>
        private void LiveSyncClientDisconnected(IPAddress? ip)
        {
            if (ip == null)
                return;

            _Log.LogInformation("Live sync disconnected: IP: {ip}",
                    ip);

            _LiveSyncClientConnectionsLock.WaitOne();
            for (int iLoop = 0; iLoop < _LiveSyncClientConnections.Count; iLoop++)
            {
                if (_LiveSyncClientConnections.ElementAt(iLoop).RemoteIP.Equals(ip))
                {
                    switch (_LiveSyncClientConnections.ElementAt(iLoop).messageType)
                    {

                        case DnsResponderAnnounce.eMessageType.Client:
                            CM_DeltaSyncRemoveDiscoveredClient(ip);
                            CM_DeltaSyncRemoveClientConnection(ip);
                            break;

                        case DnsResponderAnnounce.eMessageType.Server:
                            CM_LiveSyncRemoveDiscoveredClient(ip);
                            CM_LiveSyncRemoveClientConnection(ip);
                            break;
                    }


                    break;
                }
            }

            _LiveSyncClientConnectionsLock.Release();
        }

        /// <summary>
        /// Keeps at most one live sync connection per remote IP. A second connection for the same
        /// IP is not added, yet true is still returned, so callers cannot tell the two outcomes
        /// apart. Logging here goes through App.Log, not _Log.
        /// </summary>
        public bool AddLiveSyncClientConnection(LiveSyncClient c)
        {
            App.Log.LogInformation("Live sync claimed PC at {ip}", ((LiveSyncClient)c).RemoteIP.ToString());

            _LiveSyncClientConnectionsLock.WaitOne();

            if (_LiveSyncClientConnections.Any(x => x.RemoteIP.Equals(c.RemoteIP)))
            {
                _LiveSyncClientConnectionsLock.Release();

                return true;
            }

            _LiveSyncClientConnections.Add(c);
            _LiveSyncClientConnectionsLock.Release();

            _HostAddressesLock.WaitOne();
            try
            {
                UpdateCounters();
            }
            finally
            {
                _HostAddressesLock.Release();
            }
            return true;
        }

        /// <summary>
        /// Returns the first live sync connection for ip, or null. The lock is released before
        /// either return.
        /// </summary>
        public LiveSyncClient? GetLiveSyncClientConnection(IPAddress ip)
        {
            _LiveSyncClientConnectionsLock.WaitOne();

            foreach (LiveSyncClient p in _LiveSyncClientConnections)
            {
                if (p.RemoteIP.Equals(ip))
                {
                    _LiveSyncClientConnectionsLock.Release();

                    return p;
                }
            }

            _LiveSyncClientConnectionsLock.Release();

            return null;
        }

        /// <summary>
        /// Removes the first live sync connection with this IP. The lock is released before
        /// c.Stop(), so Stop runs while no thread holds the list. iLock is set to 0 so the finally
        /// block does not release again, which on this one-slot Semaphore would throw
        /// SemaphoreFullException. Returns true whether or not a match was found.
        /// </summary>
        public bool RemoveLiveSyncClientConnection(IPAddress ip)
        {
            int iLock = 0;
            _LiveSyncClientConnectionsLock.WaitOne();
            iLock = 1;
            try
            {
                for (int iLoop = 0; iLoop < _LiveSyncClientConnections.Count; iLoop++)
                {
                    if (_LiveSyncClientConnections.ElementAt(iLoop).RemoteIP.Equals(ip))
                    {
                            _Log.LogInformation("Removing live sync client connection for {ip}", _LiveSyncClientConnections.ElementAt(iLoop).RemoteIP.ToString());

                            LiveSyncClient c = _LiveSyncClientConnections.ElementAt(iLoop);


                            _LiveSyncClientConnections.RemoveAt(iLoop);
                            _LiveSyncClientConnectionsLock.Release();
                            iLock = 0;

                            c.Stop();

                            UpdateCounters();

                            return true;

                    }
                }
                UpdateCounters();
            }


            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:RemoveClientConnection", Array.Empty<object>());
            }
            finally
            {
                if (iLock == 1)
                {
                    _LiveSyncClientConnectionsLock.Release();
                }
            }

            return true;
        }
        #endregion
        #region PaymentProcessorClient
        /// <summary>
        /// Returns true when any payment processor connection uses ip, and false when none does or
        /// on an exception.
        /// </summary>
        private bool PaymentProcessorClientConnectionExists(IPAddress ip)
        {
            _PaymentProcessorClientConnectionsLock.WaitOne();
            try
            {
                if (_PaymentProcessorClientConnections.Any(x => x.RemoteIP.Equals(ip)))
                    return true;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:PaymentProcessorClientConnectionExists", Array.Empty<object>());
            }
            finally
            {

                _PaymentProcessorClientConnectionsLock.Release();
            }
            return false;
        }

        /// <summary>
        /// Handles a dropped payment processor connection. The first connection with this IP
        /// decides the cleanup by its message type: PaymentProcessor stops and clears the engine's
        /// payment processor client, and MobileAnnounce removes the mobile app and stops the
        /// engine's live sync client. Any other type only ends the scan.
        /// </summary>
        private void PaymentProcessorClientDisconnected(IPAddress? ip)
        {
            if (ip == null)
                return;

            _Log.LogInformation("Payment processor disconnected: IP: {ip}",
                    ip);

            _PaymentProcessorClientConnectionsLock.WaitOne();
            for (int iLoop = 0; iLoop < _PaymentProcessorClientConnections.Count; iLoop++)
            {
                if (_PaymentProcessorClientConnections.ElementAt(iLoop).RemoteIP.Equals(ip))
                {
                    switch (_PaymentProcessorClientConnections.ElementAt(iLoop).messageType)
                    {

                        case DnsResponderAnnounce.eMessageType.PaymentProcessor:
                            CM_PaymentProcessorRemoveDiscoveredClient(ip);
                            CM_PaymentProcessorRemoveClientConnection(ip);

                            if(App.Engine.PaymentProcessorClient != null)
                            {
                                App.Engine.PaymentProcessorClient.Stop();
                                App.Engine.PaymentProcessorClient = null;
                            }

                            break;

                        case DnsResponderAnnounce.eMessageType.MobileAnnounce:
                            CM_MobileAnnounceRemoveDiscoveredClient(ip);
                            CM_MobileAnnounceRemoveClientConnection(ip);

                            App.Engine.RemoveMobileApp(ip);

                            if (App.Engine.LiveSyncClient != null)
                            {
                                App.Engine.LiveSyncClient.Stop();
                                App.Engine.LiveSyncClient = null;
                            }

                            break;
                    }


                    break;
                }
            }

            _PaymentProcessorClientConnectionsLock.Release();
        }

        /// <summary>
        /// Same pattern as AddDeltaSyncClientConnection: no duplicate check, the list lock is
        /// released before _HostAddressesLock is taken for UpdateCounters, and the result is always
        /// true.
        /// </summary>
        public bool AddPaymentProcessorClientConnection(PaymentProcessorClient c)
        {
                _Log.LogInformation("Payment processor claimed PC at {ip}", ((PaymentProcessorClient)c).RemoteIP.ToString());

                _PaymentProcessorClientConnectionsLock.WaitOne();
                _PaymentProcessorClientConnections.Add((PaymentProcessorClient)c);
                _PaymentProcessorClientConnectionsLock.Release();
                _HostAddressesLock.WaitOne();
                try
                {
                    UpdateCounters();
                }
                finally
                {
                    _HostAddressesLock.Release();
                }
                return true;
        }

        /// <summary>
        /// Returns the first payment processor connection for ip, or null, after releasing the
        /// lock.
        /// </summary>
        public PaymentProcessorClient? GetPaymentProcessorClientConnection(IPAddress ip)
        {
            _PaymentProcessorClientConnectionsLock.WaitOne();

            foreach (PaymentProcessorClient p in _PaymentProcessorClientConnections)
            {
                if (p.RemoteIP.Equals(ip))
                {
                    _PaymentProcessorClientConnectionsLock.Release();

                    return p;
                }
            }

            _PaymentProcessorClientConnectionsLock.Release();

            return null;
        }

        /// <summary>
        /// Same pattern as RemoveLiveSyncClientConnection. The first match is removed, the lock is
        /// released before Stop, iLock prevents a second Release, and the result is true in every
        /// case.
        /// </summary>
        public bool RemovePaymentProcessorClientConnection(IPAddress ip)
        {
                int iLock = 0;
                _PaymentProcessorClientConnectionsLock.WaitOne();
                iLock = 1;
                try
                {
                    for (int iLoop = 0; iLoop < _PaymentProcessorClientConnections.Count; iLoop++)
                    {
                        if (_PaymentProcessorClientConnections.ElementAt(iLoop).RemoteIP.Equals(ip))
                        {
                            PaymentProcessorClient c = _PaymentProcessorClientConnections.ElementAt(iLoop);

                            _PaymentProcessorClientConnections.RemoveAt(iLoop);
                            _PaymentProcessorClientConnectionsLock.Release();
                            iLock = 0;

                            c.Stop();

                            UpdateCounters();

                            return true;
                        }
                    }
                    UpdateCounters();
                }


                catch (Exception ex)
                {
                    _Log.LogError(ex, "CommunicationManager:RemoveClientConnection", Array.Empty<object>());
                }
                finally
                {
                    if (iLock == 1)
                    {
                        _PaymentProcessorClientConnectionsLock.Release();
                    }
                }
            

            return true;
        }
        #endregion
        #region MobileAnnounceClient
        /// <summary>
        /// Returns true when any mobile announce connection uses ip, and false when none does or on
        /// an exception.
        /// </summary>
        private bool MobileAnnounceClientConnectionExists(IPAddress ip)
        {
            _MobileAnnounceClientConnectionsLock.WaitOne();
            try
            {
                if (_MobileAnnounceClientConnections.Any(x => x.RemoteIP.Equals(ip)))
                    return true;
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:MobileAnnounceClientConnectionExists", Array.Empty<object>());
            }
            finally
            {

                _MobileAnnounceClientConnectionsLock.Release();
            }
            return false;
        }

        /// <summary>
        /// Unlike the other disconnect handlers, this one has no break. The scan goes on past a
        /// match, and both cleanup calls run once for each connection with this IP.
        /// </summary>
        private void MobileAnnounceClientDisconnected(IPAddress? ip)
        {
            if (ip == null)
                return;

            _Log.LogInformation("Mobile announce disconnected: IP: {ip}",
                    ip);

            _MobileAnnounceClientConnectionsLock.WaitOne();
            for (int iLoop = 0; iLoop < _MobileAnnounceClientConnections.Count; iLoop++)
            {
                if (_MobileAnnounceClientConnections.ElementAt(iLoop).RemoteIP.Equals(ip))
                {
                    CM_MobileAnnounceRemoveDiscoveredClient(ip);
                    CM_MobileAnnounceRemoveClientConnection(ip);
                }
            }

            _MobileAnnounceClientConnectionsLock.Release();
        }

        /// <summary>
        /// Same pattern as AddDeltaSyncClientConnection: no duplicate check, the counters are
        /// recomputed under _HostAddressesLock, and the result is always true.
        /// </summary>
        public bool AddMobileAnnounceClientConnection(MobileAnnounceClient c)
        {
                _Log.LogInformation("Mobile announce claimed PC at {ip}", ((MobileAnnounceClient)c).RemoteIP.ToString());

                _MobileAnnounceClientConnectionsLock.WaitOne();
                _MobileAnnounceClientConnections.Add(((MobileAnnounceClient)c));
                _MobileAnnounceClientConnectionsLock.Release();
                _HostAddressesLock.WaitOne();
                try
                {
                    UpdateCounters();
                }
                finally
                {
                    _HostAddressesLock.Release();
                }
                return true;
        }

        /// <summary>
        /// Returns the first mobile announce connection for ip, or null, after releasing the lock.
        /// </summary>
        public MobileAnnounceClient? GetMobileAnnounceClientConnection(IPAddress ip)
        {
            _MobileAnnounceClientConnectionsLock.WaitOne();

            foreach (MobileAnnounceClient p in _MobileAnnounceClientConnections)
            {
                if (p.RemoteIP.Equals(ip))
                {
                    _MobileAnnounceClientConnectionsLock.Release();

                    return p;
                }
            }

            _MobileAnnounceClientConnectionsLock.Release();

            return null;
        }

        /// <summary>
        /// Same pattern as RemoveLiveSyncClientConnection. The first match is removed, the lock is
        /// released before Stop, and the result is true whether or not anything matched.
        /// </summary>
        public bool RemoveMobileAnnounceClientConnection(IPAddress ip)
        {
                int iLock = 0;
                _MobileAnnounceClientConnectionsLock.WaitOne();
                iLock = 1;
                try
                {
                    for (int iLoop = 0; iLoop < _MobileAnnounceClientConnections.Count; iLoop++)
                    {
                        if (_MobileAnnounceClientConnections.ElementAt(iLoop).RemoteIP.Equals(ip))
                        {
                            MobileAnnounceClient c = _MobileAnnounceClientConnections.ElementAt(iLoop);

                            _MobileAnnounceClientConnections.RemoveAt(iLoop);
                            _MobileAnnounceClientConnectionsLock.Release();
                            iLock = 0;

                            c.Stop();

                            UpdateCounters();

                            return true;
                        }
                    }
                    UpdateCounters();
                }


                catch (Exception ex)
                {
                    _Log.LogError(ex, "CommunicationManager:RemoveClientConnection", Array.Empty<object>());
                }
                finally
                {
                    if (iLock == 1)
                    {
                        _MobileAnnounceClientConnectionsLock.Release();
                    }
                }

                return true;
        }
        #endregion

        /// <summary>
        /// Does the same check as the other DiscoveredClientExists overload, but takes the IP and
        /// type directly instead of a record. Returns false on an exception.
        /// </summary>
        private bool DiscoveredClientExists(IPAddress ip, DnsResponderAnnounce.eMessageType messageType)
        {
            int TLock = 0;
            try
            {
                _HostAddressesLock.WaitOne();
                TLock = 1;

                var p = _HostAddresses.Where(x => x.ClientIP.Equals(ip)
                     && x.MessageType == messageType
                     );


                if (p.Count() > 0)
                    return true;


            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "CommunicationManager:DiscoveredClientExists", Array.Empty<object>());

            }
            finally
            {
                if (TLock == 1)
                {
                    _HostAddressesLock.Release();
                }
            }

            return false;
        }

    }
}
