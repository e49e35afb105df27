/*
 * Owns the lifetime of the networking servers and a communication manager, and gives the rest of
 * the program one object to send data changes through and to receive live sync notifications from.
 * Start builds fresh server instances, wires their events to private handlers, then starts them
 * with a shared cancellation token; Stop cancels that token, stops every instance and drops it.
 * The live sync handlers re-raise their events as this class's own events, so subscribers attach
 * here rather than to the servers, and their subscriptions outlive a stop and restart. Most update
 * methods forward to the communication manager, doing nothing in standalone mode or while the
 * manager is null after a stop. A separate concurrent queue holds startup messages that the engine
 * drains one at a time.
 */
using PrinoVex.Communication;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Core
{
    internal partial class MessageQueue
    {
        /// <summary>
        /// Lifecycle states. Stopped is the first member, so it is the value _state holds before
        /// any Start, which lets Stop return early instead of cancelling a token source that was
        /// never created.
        /// </summary>
        private enum EnumMessageQueueState
        {
            Stopped,
            Running,
            Suspended,
            /// <summary>
            /// Set by Stop(true). Start refuses to run from this state and no code here leaves it,
            /// so it ends the queue's networking for the life of this instance.
            /// </summary>
            LockedOut
        }

        /// <summary>
        /// These public events are re-raised from the live sync server with this queue as the
        /// source, so listeners need not resubscribe when Start replaces the server.
        /// </summary>
        public delegate void MemberDataChangedHandler(MessageQueue source, int memberID);
        public event MemberDataChangedHandler MemberDataChanged;

        public delegate void AttendanceDataChangedHandler(MessageQueue source, Attendance attendance);
        public event AttendanceDataChangedHandler AttendanceDataChanged;

        public delegate void UpdateGunCageDisplayMemberDataHandler(MessageQueue source, Guid rowGuid);
        public event UpdateGunCageDisplayMemberDataHandler OnUpdateGunCageDisplayMemberData;

        public delegate void UpdateGunCageDisplayWeaponDataHandler(MessageQueue source, Guid rowGuid);
        public event UpdateGunCageDisplayWeaponDataHandler OnUpdateGunCageDisplayWeaponData;

        public delegate void UpdateGunCageDisplayShoppingBasketHandler(MessageQueue source, List<ReceiptItem> receiptItems);
        public event UpdateGunCageDisplayShoppingBasketHandler OnUpdateGunCageDisplayShoppingBasket;

        public delegate void UpdateGunCageDisplayMolliePaymentHandler(MessageQueue source, MolliePaymentUpdate molliePaymentUpdate);
        public event UpdateGunCageDisplayMolliePaymentHandler OnUpdateGunCageDisplayMolliePayment;

        public delegate void SettingsChangedHandler(MessageQueue source, Setting setting);
        /// <summary>
        /// Private, unlike the other events, so only code inside this class can subscribe; it
        /// carries settings saved through live sync.
        /// </summary>
        private event SettingsChangedHandler OnSettingChanged;

        public delegate void UpdateGunCageDisplayAlertMesssageHandler(MessageQueue source, DisplayAlertMessage displayAlertMessage);
        public event UpdateGunCageDisplayAlertMesssageHandler OnUpdateGunCageDisplayAlertMesssage;

        /// <summary>
        /// Created anew by each Start and handed to every server and the manager; Stop cancels and
        /// disposes it, so a token source is never reused across runs.
        /// </summary>
        private CancellationTokenSource _CtsMessageQueue;
        /// <summary>
        /// These component fields are recreated by each Start and set to null by Stop, so the
        /// null-conditional calls throughout make the forwarding methods no-ops while the queue is
        /// stopped.
        /// </summary>
        private CommunicationManager _CommunicationManager;
        private DeltaSyncServer _deltaSyncServer;
        private LiveSyncServer _liveUpdatesServer;
        private PaymentProcessorServer _PaymentProcessorServer;
        private MobileAnnounceServer _MobileAnnounceServer;
        private readonly ILogger<MessageQueue> _logger;
        private EnumMessageQueueState _state;
        /// <summary>
        /// Holds startup messages in first-in, first-out order; it is separate from the server
        /// fields, so Stop and Start leave it untouched.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentQueue<Message> _startupMessages = new();

        public MessageQueue()
        {
            // Reads the logger factory from App.Engine, so the engine must already exist when this
            // queue is constructed.
            _logger = App.Engine.LogFactory.CreateLogger<MessageQueue>();
        }

        /// <summary>
        /// Queues a startup call for the engine; the flag asks for it to go to the front, which
        /// this queue does not do.
        /// </summary>
        public void AddMessage(Message message, bool priority)
        {
            // Each message is appended at the tail whatever the flag says, so messages come out in
            // the order they were added.
            _startupMessages.Enqueue(message);
        }

        /// <summary>
        /// Takes the next startup call; an empty queue throws "queue_is_empty", which the engine
        /// reads as the end of the queue.
        /// </summary>
        public Message GetMessage()
        {
            // TryDequeue checks for emptiness and removes the message in one step, so another
            // thread cannot empty the queue between a separate check and the removal.
            if (_startupMessages.TryDequeue(out Message? message)) return message;
            throw new InvalidOperationException("queue_is_empty");
        }

        /// <summary>
        /// Closes the communication manager's connections while it still exists.
        /// </summary>
        public async Task TerminateAllConnections()
        {
            // When the manager is null, as after Stop, a completed task is awaited instead, so
            // callers can await this unconditionally.
            await (_CommunicationManager?.ShutdownApplication() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Removes the connection and then reports it closed, always under the delta sync port type
        /// whatever serverType the server passed.
        /// </summary>
        private void _deltaSyncServer_OnCCDTAS(MessageQueue source, ClientServerRequest request, Communication.Models.DnsResponderAnnounce.eMessageType serverType)
        {
            _CommunicationManager?.RemoveServerClientConnection(request, Communication.Models.DnsResponderAnnounce.eMessageType.delta_sync_port);
            _CommunicationManager?.ServerClientConnectionClosed(request, Communication.Models.DnsResponderAnnounce.eMessageType.delta_sync_port);
        }

        /// <summary>
        /// Follows the same remove-then-close sequence as the delta sync handler, tagged with the
        /// live sync port type.
        /// </summary>
        private void _liveUpdatesServer_OnCCDTAS(MessageQueue source, ClientServerRequest request, Communication.Models.DnsResponderAnnounce.eMessageType serverType)
        {
            _CommunicationManager?.RemoveServerClientConnection(request, Communication.Models.DnsResponderAnnounce.eMessageType.live_sync_port);
            _CommunicationManager?.ServerClientConnectionClosed(request, Communication.Models.DnsResponderAnnounce.eMessageType.live_sync_port);
        }

        /// <summary>
        /// Unlike the other server handlers, this one reports a connection opened rather than
        /// closed and passes on the server type it was given.
        /// </summary>
        private void _MobileAnnounceServer_OnCCDTAS(MessageQueue source, ClientServerRequest request, Communication.Models.DnsResponderAnnounce.eMessageType serverType)
        {
            _CommunicationManager?.ServerClientConnectionOpened(request, serverType);
        }

        /// <summary>
        /// Drops the payment processor connection and, through the true flag, asks the manager to
        /// resume delta sync discovery.
        /// </summary>
        private void _PaymentProcessorServer_OnCCDTAS(MessageQueue source, ClientServerRequest request, Communication.Models.DnsResponderAnnounce.eMessageType serverType)
        {
            RemovePaymentProcessor(request, true);
        }

        /// <summary>
        /// Removes the connection from the manager before reporting it closed. With
        /// enableDeltaSyncDiscovery true, which the server event handler passes, the manager is
        /// also told to re-enable delta sync discovery.
        /// </summary>
        private void RemovePaymentProcessor(ClientServerRequest request, bool enableDeltaSyncDiscovery)
        {
            _CommunicationManager?.RemoveServerClientConnection(request, Communication.Models.DnsResponderAnnounce.eMessageType.payment_processor_port);
            _CommunicationManager?.ServerClientConnectionClosed(request, Communication.Models.DnsResponderAnnounce.eMessageType.payment_processor_port);

            if (enableDeltaSyncDiscovery)
            {
                _CommunicationManager?.EnableDeltaSyncDiscovery();
            }
        }

        /// <summary>
        /// These handlers only swap the sender: the live sync server's event is re-raised with this
        /// queue as the source, and the null-conditional invoke skips the raise when nobody is
        /// listening.
        /// </summary>
        private void LiveSyncServer_AttendanceDataChanged(LiveSyncServer source, Attendance eventName)
        {
            AttendanceDataChanged?.Invoke(this, eventName);
        }

        private void LiveSyncServer_MemberDataChanged(LiveSyncServer source, int memberID)
        {
            MemberDataChanged?.Invoke(this, memberID);
        }

        private void LiveSyncServer_OnUpdateGunCageDisplayMemberData(LiveSyncServer source, Guid rowGuid)
        {
            OnUpdateGunCageDisplayMemberData?.Invoke(this, rowGuid);
        }

        private void LiveSyncServer_OnUpdateGunCageDisplayShoppingBasket(LiveSyncServer source, List<ReceiptItem> receiptItems)
        {
            OnUpdateGunCageDisplayShoppingBasket?.Invoke(this, receiptItems);
        }

        private void LiveSyncServer_OnUpdateGunCageDisplayWeaponData(LiveSyncServer source, Guid rowGuid)
        {
            OnUpdateGunCageDisplayWeaponData?.Invoke(this, rowGuid);
        }

        private void LiveSyncServer_OnUpdateGunCageDisplayMolliePayment(LiveSyncServer source, MolliePaymentUpdate molliePaymentUpdate)
        {
            OnUpdateGunCageDisplayMolliePayment?.Invoke(this, molliePaymentUpdate);
        }

        private void LiveSyncServer_OnSaveSetting(LiveSyncServer source, Setting setting)
        {
            OnSettingChanged?.Invoke(this, setting);
        }

        private void LiveSyncServer_OnUpdateGunCageDisplayAlertMesssage(LiveSyncServer source, DisplayAlertMessage displayAlertMessage)
        {
            OnUpdateGunCageDisplayAlertMesssage?.Invoke(this, displayAlertMessage);
        }

        /// <summary>
        /// Three guards come first: a locked-out queue, a queue that is already running, and an
        /// application that is shutting down each log a warning and return without building
        /// anything.
        /// </summary>
        public void Start()
        {
            if (_state == EnumMessageQueueState.LockedOut)
            {
                _logger.LogWarning("Attempted to start message queue, but the app is in a shutdown state.");
                return;
            }

            if (_state == EnumMessageQueueState.Running)
            {
                _logger.LogWarning("Attempted to start message queue, but it is already running. No action taken.");
                return;
            }

            if (App.Engine.IsApplicationShuttingDown())
            {
                _logger.LogWarning("Attempted to start message queue, but it is locked out. No action taken.");
                return;
            }

            // Uses a fresh token source for each run, since Stop disposes the previous one.
            _CtsMessageQueue = new CancellationTokenSource();

            // All five components are built anew, including the payment processor server, which is
            // constructed and wired even when it will not be started, so Stop and
            // ShutdownApplication still find it.
            _deltaSyncServer = new DeltaSyncServer();
            _liveUpdatesServer = new LiveSyncServer();
            _PaymentProcessorServer = new PaymentProcessorServer();
            _CommunicationManager = new CommunicationManager();
            _MobileAnnounceServer = new MobileAnnounceServer();

            // Handlers are attached before any server starts, so an event raised as soon as a
            // server begins running already reaches this queue.
            _liveUpdatesServer.MemberDataChanged += LiveSyncServer_MemberDataChanged;
            _liveUpdatesServer.AttendanceDataChanged += LiveSyncServer_AttendanceDataChanged;
            _liveUpdatesServer.OnUpdateGunCageDisplayMemberData += LiveSyncServer_OnUpdateGunCageDisplayMemberData;
            _liveUpdatesServer.OnUpdateGunCageDisplayWeaponData += LiveSyncServer_OnUpdateGunCageDisplayWeaponData;
            _liveUpdatesServer.OnUpdateGunCageDisplayShoppingBasket += LiveSyncServer_OnUpdateGunCageDisplayShoppingBasket;
            _liveUpdatesServer.OnUpdateGunCageDisplayMolliePayment += LiveSyncServer_OnUpdateGunCageDisplayMolliePayment;
            _liveUpdatesServer.OnSaveSetting += LiveSyncServer_OnSaveSetting;
            _liveUpdatesServer.OnUpdateGunCageDisplayAlertMesssage += LiveSyncServer_OnUpdateGunCageDisplayAlertMesssage;

            // Each server's OnCCDTAS goes to its own handler, which maps it to the matching port
            // type in the communication manager.
            _liveUpdatesServer.OnCCDTAS += _liveUpdatesServer_OnCCDTAS;
            _PaymentProcessorServer.OnCCDTAS += _PaymentProcessorServer_OnCCDTAS;
            _deltaSyncServer.OnCCDTAS += _deltaSyncServer_OnCCDTAS;
            _MobileAnnounceServer.OnCCDTAS += _MobileAnnounceServer_OnCCDTAS;

            // The servers start before the communication manager, which is started last with the
            // same token.
            _MobileAnnounceServer.Start(_CtsMessageQueue.Token);
            _deltaSyncServer.Start(_CtsMessageQueue.Token);
            _liveUpdatesServer.Start(_CtsMessageQueue.Token);

            // Only a node configured as the payment processor runs this server.
            if (App.Engine.IsPaymentProcessor)
            {
                _PaymentProcessorServer.Start(_CtsMessageQueue.Token);
            }

            _CommunicationManager.Start(_CtsMessageQueue.Token);
            // Set last, so if any constructor or Start call above throws, the state stays
            // unchanged and a later Start tries again.
            _state = EnumMessageQueueState.Running;
        }

        /// <summary>
        /// Does nothing in standalone mode or when the queue is already stopped or locked out; the
        /// Stopped check also covers a queue that was never started, whose token source is still
        /// null. Passing indefinitely as true leaves the queue LockedOut so Start will refuse it
        /// afterwards, and false returns it to Stopped.
        /// </summary>
        public void Stop(bool indefinitely)
        {
            if (App.Engine.IsStandAlone)
            {
                _logger.LogInformation("Stop called on message queue, but application is in standalone mode. No action taken.");
                return;
            }

            if (_state == EnumMessageQueueState.Stopped || _state == EnumMessageQueueState.LockedOut)
            {
                return;
            }

            // Only the live sync forwarding handlers are detached here; every server object is
            // released below anyway.
            if (_liveUpdatesServer is not null)
            {
                _liveUpdatesServer.MemberDataChanged -= LiveSyncServer_MemberDataChanged;
                _liveUpdatesServer.AttendanceDataChanged -= LiveSyncServer_AttendanceDataChanged;
                _liveUpdatesServer.OnUpdateGunCageDisplayMemberData -= LiveSyncServer_OnUpdateGunCageDisplayMemberData;
                _liveUpdatesServer.OnUpdateGunCageDisplayWeaponData -= LiveSyncServer_OnUpdateGunCageDisplayWeaponData;
                _liveUpdatesServer.OnUpdateGunCageDisplayShoppingBasket -= LiveSyncServer_OnUpdateGunCageDisplayShoppingBasket;
                _liveUpdatesServer.OnUpdateGunCageDisplayMolliePayment -= LiveSyncServer_OnUpdateGunCageDisplayMolliePayment;
                _liveUpdatesServer.OnSaveSetting -= LiveSyncServer_OnSaveSetting;
                _liveUpdatesServer.OnUpdateGunCageDisplayAlertMesssage -= LiveSyncServer_OnUpdateGunCageDisplayAlertMesssage;
            }

            // Cancelling first signals every component that received this token before each one is
            // told to stop; the disposed source is replaced by the next Start.
            _CtsMessageQueue.Cancel();
            _CtsMessageQueue.Dispose();

            _CommunicationManager?.Stop();

            _MobileAnnounceServer?.Stop();
            _deltaSyncServer?.Stop();
            _liveUpdatesServer?.Stop();
            _PaymentProcessorServer?.Stop();

            // Clearing the fields turns the forwarding methods into no-ops and lets the next Start
            // build fresh instances.
            _CommunicationManager = null;
            _deltaSyncServer = null;
            _liveUpdatesServer = null;
            _PaymentProcessorServer = null;
            _MobileAnnounceServer = null;

            // Forces a full garbage collection right after the components are released.
            GC.Collect();

            _state = indefinitely ? EnumMessageQueueState.LockedOut : EnumMessageQueueState.Stopped;
        }

        /// <summary>
        /// Connections are terminated before Stop because Stop sets the communication manager to
        /// null, after which TerminateAllConnections would find nothing to close. Standalone mode
        /// skips both steps.
        /// </summary>
        public async Task Suspend(bool indefinitely)
        {
            if (App.Engine.IsStandAlone)
            {
                return;
            }

            _logger.LogInformation("Suspending message queue. Stopping all servers and disconnecting all clients.");
            await TerminateAllConnections();
            Stop(indefinitely);
        }

        /// <summary>
        /// Suspends with indefinitely false, so the state ends as Stopped rather than LockedOut and
        /// the Start inside Resume is allowed to run. Because the method is async void, callers
        /// cannot await the restart.
        /// </summary>
        public async void Restart()
        {
            await Suspend(false);
            Resume();
        }

        /// <summary>
        /// The update methods from here on mostly share one pattern: they return at once in
        /// standalone mode, and otherwise pass the record to the matching communication manager
        /// call, which the null-conditional skips while the queue is stopped.
        /// </summary>
        public void MemberDataUpdated(PrinoVex.Database.Models.ShooterDataModel shooter)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.MemberDataUpdated(shooter);
        }

        /// <summary>
        /// Unlike most forwarders, this one has no standalone check and reaches the manager
        /// whenever it exists.
        /// </summary>
        public void SynchronizeRemovedMemberLocalDataStore(PrinoVex.Database.Models.ShooterDataModel shooter)
        {
            _CommunicationManager?.DeleteMember(shooter);
        }

        public void AttendanceDataUpdated(PrinoVex.Database.Models.Attendance att)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.AttendanceDataUpdated(att);
        }

        /// <summary>
        /// Returns false in standalone mode, and also when the manager is null through the ??
        /// fallback.
        /// </summary>
        public bool ConnectBackRequest(ClientConnectBase request)
        {
            if (App.Engine.IsStandAlone) return false;
            return _CommunicationManager?.ConnectBackRequest(request) ?? false;
        }

        public void AmmunitionUpdated(PrinoVex.Database.Models.Ammunition ammunition)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.AmmunitionUpdated(ammunition);
        }

        public void AmmunitionCategoryUpdated(PrinoVex.Database.Models.AmmunitionCategories ammunitionCategories)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.AmmunitionCategoryUpdated(ammunitionCategories);
        }

        public void WeaponUpdated(PrinoVex.Database.Models.Weapons weapon)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.WeaponUpdated(weapon);
        }

        public void WeaponCategoryUpdated(PrinoVex.Database.Models.WeaponCategory weaponCategories)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.WeaponCategoryUpdated(weaponCategories);
        }

        public void CaliberUpdated(PrinoVex.Database.Models.Caliber caliber)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.CaliberUpdated(caliber);
        }

        public void SalesDataHistoryUpdated(PrinoVex.Database.Models.SalesDataHistory history)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.SalesDataHistoryUpdated(history);
        }

        public void AttendanceStatusTypeUpdated(PrinoVex.Database.Models.AttendanceStatusType attendanceStatusTypes)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.AttendanceStatusTypeUpdated(attendanceStatusTypes);
        }

        /// <summary>
        /// Calls the manager's AttendanceStatusTypeUpdate, a different method from the one
        /// AttendanceStatusTypeUpdated calls.
        /// </summary>
        public void AttendanceStatusTypeUpdate(PrinoVex.Database.Models.AttendanceStatusType attendanceStatusType)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.AttendanceStatusTypeUpdate(attendanceStatusType);
        }

        public void AttendanceHistoryUpdated(PrinoVex.Database.Models.AttendanceHistory history)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.AttendanceHistoryUpdated(history);
        }

        public void CanteenItemsUpdated(PrinoVex.Database.Models.CanteenItems canteenItems)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.CanteenItemsUpdated(canteenItems);
        }

        public void CaliberTypesUpdated(PrinoVex.Database.Models.CaliberTypes caliberTypes)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.CaliberTypesUpdated(caliberTypes);
        }

        public void WeaponsHandoutHistoryUpdated(PrinoVex.Database.Models.WeaponsHandoutHistory history)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.WeaponHandoutHistoryUpdated(history);
        }

        public void WeaponTypesUpdated(PrinoVex.Database.Models.WeaponTypes weaponTypes)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.WeaponTypesUpdated(weaponTypes);
        }

        public void UserTagUpdated(PrinoVex.Database.Models.UserTags tags)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.UserTagUpdated(tags);
        }

        public void IntroduceeRegisterUpdate(PrinoVex.Database.Models.IntroduceeRegister introducee)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.IntroduceeRegisterUpdate(introducee);
        }

        public void UserTagTypeUpdated(PrinoVex.Database.Models.UserTagTypes tags)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.UserTagTypeUpdated(tags);
        }

        public void UserRoleUpdate(PrinoVex.Database.Models.UserRoles userRole)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.UserRoleUpdate(userRole);
        }

        public void UserSettingsUpdated(PrinoVex.Database.Models.UserSettings userSettings)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.UserSettingsUpdated(userSettings);
        }

        public void SytarexResultUpdated(PrinoVex.Database.Models.SytarexResults sytarex)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.SytarexResultUpdated(sytarex);
        }

        public void SytarexCardUpdated(PrinoVex.Database.Models.SytarexCards icccard)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.SytarexCardUpdated(icccard);
        }

        public void SytarexTypesUpdated(PrinoVex.Database.Models.SytarexTypes icctype)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.SytarexTypesUpdated(icctype);
        }

        public void TargetUpdated(PrinoVex.Database.Models.Target target)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.TargetUpdated(target);
        }

        public void MemberCategoryUpdated(PrinoVex.Database.Models.MemberCategories membercategory)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.MemberCategoryUpdated(membercategory);
        }

        public void MobileAnnounce(string message)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.MobileAnnounce(message);
        }

        /// <summary>
        /// Has no standalone check, as is also true of ConnectionOpened,
        /// ServerClientConnectionClosed, UpdateGunCageDisplayShoppingBasket and ManualConnect
        /// below.
        /// </summary>
        public void MobileAnnounceReceived(ClientServerRequest request)
        {
            _CommunicationManager?.MobileAnnounceReceived(request);
        }

        public void ClientKeepAliveRequest(ClientServerRequest request, Communication.Models.DnsResponderAnnounce.eMessageType serverType)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.ClientKeepAliveRequest(request, serverType);
        }

        public void ClientKeepAliveResponse(System.Net.IPAddress ipAddress, ClientServerRequestResponse response, Communication.Models.DnsResponderAnnounce.eMessageType serverType)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.ClientKeepAliveResponse(ipAddress, response, serverType);
        }

        /// <summary>
        /// Makes the same manager call as the mobile announce server handler, so callers can report
        /// an opened connection outside the server events.
        /// </summary>
        public void ConnectionOpened(ClientServerRequest request, Communication.Models.DnsResponderAnnounce.eMessageType serverType)
        {
            _CommunicationManager?.ServerClientConnectionOpened(request, serverType);
        }

        public void ServerClientConnectionClosed(ClientServerRequest request, Communication.Models.DnsResponderAnnounce.eMessageType serverType)
        {
            _CommunicationManager?.ServerClientConnectionClosed(request, serverType);
        }

        public void UpdateGunCageDisplayMemberData(Guid rowGuid)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.GunCageDisplayMemberData(rowGuid);
        }

        public void UpdateGunCageDisplayWeaponData(Guid rowGuid)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.GunCageDisplayWeaponData(rowGuid);
        }

        /// <summary>
        /// Takes the basket as a string, while the matching event raised from live sync carries a
        /// list of receipt items.
        /// </summary>
        public void UpdateGunCageDisplayShoppingBasket(string shoppingBasket)
        {
            _CommunicationManager?.GunCageDisplayUpdateShoppingBasket(shoppingBasket);
        }

        public void UpdateGunCageDisplayMolliePayment(MolliePaymentUpdate paymentResult)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.GunCageDisplayMolliePayment(paymentResult);
        }

        /// <summary>
        /// Only keys listed in App.Engine.SettingsToSync are sent; a setting whose key is not in
        /// that list is dropped here even in networked mode.
        /// </summary>
        public void UpdateSetting(Setting setting)
        {
            if (App.Engine.IsStandAlone) return;
            if (!App.Engine.SettingsToSync.Contains(setting.Key)) return;
            _CommunicationManager?.UpdateSetting(setting);
        }

        public void SaveSalesDataHistory(SalesDataHistory salesDataHistory)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.SaveSalesDataHistory(salesDataHistory);
        }

        public void ManualConnect(System.Net.IPAddress ipAddress)
        {
            _CommunicationManager?.ManualConnect(ipAddress);
        }

        /// <summary>
        /// Returns false in standalone mode and while stopped; otherwise the manager decides.
        /// </summary>
        public bool IsPaymnetProcessorConnected()
        {
            if (App.Engine.IsStandAlone) return false;

            if (_CommunicationManager is not null)
            {
                return _CommunicationManager.IsPaymnetProcessorConnected();
            }
            else return false;
        }

        /// <summary>
        /// Standalone mode returns before Start is reached, and Start itself still refuses when the
        /// queue is locked out or already running.
        /// </summary>
        public void Resume()
        {
            if (App.Engine.IsStandAlone) return;
            _logger.LogInformation("Resuming message queue. Restarting all servers and allowing clients to reconnect.");
            Start();
        }

        /// <summary>
        /// The request is logged in every mode, but clients are only shut down outside standalone
        /// mode.
        /// </summary>
        public void ShutdownClients()
        {
            _logger.LogInformation("Shutdown of all clients is requested using the message queue.");

            if (!App.Engine.IsStandAlone)
            {
                _CommunicationManager?.ShutdownClients();
            }
        }

        /// <summary>
        /// Shuts down the manager first and awaits it, then each server in turn, updating the
        /// engine's status text before each step and resetting it at the end. Fields and state are
        /// left as they are, and Task.Delay(0) gives an already completed task to await when the
        /// manager is null.
        /// </summary>
        public async Task ShutdownApplication()
        {
            App.Engine.SyncClientStatusUpdate("Afsluiten CommMgr...");
            await (_CommunicationManager?.ShutdownApplication() ?? Task.Delay(0));

            App.Engine.SyncClientStatusUpdate("Afsluiten mCast...");
            _MobileAnnounceServer?.ShutdownApplication();

            App.Engine.SyncClientStatusUpdate("Afsluiten Delta sync...");
            _deltaSyncServer?.ShutdownApplication();

            App.Engine.SyncClientStatusUpdate("Afsluiten Live sync...");
            _liveUpdatesServer?.ShutdownApplication();

            App.Engine.SyncClientStatusUpdate("Afsluiten iDeal/Wero...");
            _PaymentProcessorServer?.ShutdownApplication();

            App.Engine.SyncClientStatusUpdate(string.Empty);
        }

        public void EndOfDay()
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.EndOfDay();
        }

        /// <summary>
        /// Returns nothing to the caller; the request goes to the manager's GetCanteenReport.
        /// </summary>
        public void UpdateCanteenReport()
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.GetCanteenReport();
        }

        public void GunCageDisplayAlertMesssage(DisplayAlertMessage message)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.GunCageDisplayAlertMesssage(message);
        }

        /// <summary>
        /// The PP_ methods pass payment processor wallet and sales data through the manager, with
        /// the same standalone and stopped guards as the other forwarders.
        /// </summary>
        public void PP_GetWallet(Guid memberRowGuid)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.PP_GetWallet(memberRowGuid);
        }

        public void PP_SaveSalesDataHistory(SalesDataHistory paymentHistory)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.PP_SaveSalesDataHistory(paymentHistory);
        }

        public void PP_SaveWalletTransactionHistory(List<WalletTransactionHistory> transactions)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.PP_SaveWalletTransactionHistory(transactions);
        }

        public void PP_WalletUpdated(Wallet wallet)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.PP_WalletUpdated(wallet);
        }

        public void WalletTransactionHistoryUpdated(List<WalletTransactionHistory> transactions)
        {
            if (App.Engine.IsStandAlone) return;
            _CommunicationManager?.WalletTransactionHistoryUpdated(transactions);
        }

    }
}
