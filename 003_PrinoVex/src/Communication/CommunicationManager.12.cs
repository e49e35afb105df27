/*
 * Keeps the lists of connected clients of four kinds (live sync, delta sync, payment processor and
 * mobile announce), and adds, removes, monitors and shuts them down. It also has static helpers
 * that store incoming wallets, categories and SYTAREX cards. The live and delta lists are each
 * guarded by a one-slot semaphore, taken with WaitOne and given back with Release(1). The payment
 * processor and mobile announce lists are changed without one. The monitoring methods walk a list
 * under its lock and query pending database changes for each healthy client.
 * ReplicaIsAuthenticated empties the live list, waits until the delta list drains, stores the
 * authenticated replica's sync settings and then hands over to the engine.
 */
using PrinoVex.Communication.Helpers;
using PrinoVex.Communication.Models;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Sockets;

namespace PrinoVex.Communication
{
    internal partial class CommunicationManager
    {
        /// <summary>
        /// Creates the delta list, the live lock and the logger. App.LogFactory must be set before
        /// this constructor runs, because the null-forgiving operator only silences the compiler
        /// warning.
        /// </summary>
        public CommunicationManager()
        {
            _DeltaSyncClientConnections = new();
            // One free slot and a maximum of one, so at most one thread holds the live list at a
            // time. The semaphore is not reentrant: a thread that already holds it and calls
            // WaitOne again blocks itself. Releasing it when it is already free throws
            // SemaphoreFullException.
            _LiveSyncClientConnectionsLock = new(1, 1);
            _Log = App.LogFactory!.CreateLogger<CommunicationManager>();
        }

        /// <summary>
        /// Adds under the delta lock, like DisconnectDeltaSyncClient and the monitoring
        /// loop, which both take it.
        /// </summary>
        public void AddDeltaSyncClientConnections(DeltaSyncClient client)
        {
            _DeltaSyncClientConnectionsLock.WaitOne();
            _DeltaSyncClientConnections.Add(client);
            _DeltaSyncClientConnectionsLock.Release(1);
        }

        /// <summary>
        /// Handles a reconnect from the same remote address. Every listed live client with that
        /// address is told to finish its last message and shut down, and any exception from that is
        /// swallowed so one broken connection cannot stop the add. The old entries are only shut
        /// down, not removed. They stay in the list until CleanConnection or ReplicaIsAuthenticated
        /// takes them out, so for a while the list can hold two clients with the same address.
        /// </summary>
        public void AddLiveSyncClientConnections(LiveSyncClient client)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (var item in _LiveSyncClientConnections)
            {
                if (item.RemoteIP == client.RemoteIP)
                {
                    try
                    {
                        item.TerminateAfterLastMessage();
                        item.Shutdown();
                    }
                    catch { }
                }
            }
            // The add comes after the loop. Changing a List<T> while a foreach is running over it
            // makes the next MoveNext throw InvalidOperationException.
            _LiveSyncClientConnections.Add(client);
            _LiveSyncClientConnectionsLock.Release(1);
        }

        /// <summary>
        /// Appends with no lock and no duplicate check, so the same client added twice is listed
        /// twice.
        /// </summary>
        public void AddMobileAnnounceClientConnections(MobileAnnounceClient client)
        {
            _MobileAnnounceClients.Add(client);
        }

        public void AddPaymentProcessorClientConnections(PaymentProcessorClient client)
        {
            _PaymentProcessorClients.Add(client);
        }

        /// <summary>
        /// Entries are matched by RemoteIP, not by reference. The first listed entry with the same
        /// address is the one shut down or removed, and it may be a different object from the
        /// connection passed in. Client types with no case here fall out of the switch and nothing
        /// happens.
        /// </summary>
        public void CleanConnection(SyncClient connection)
        {
            switch (connection.ClientType)
            {
                case SyncClient.eClientType.LiveSync:
                    _LiveSyncClientConnectionsLock.WaitOne();
                    try
                    {
                        // Takes two passes. The first shuts down the first entry that matches, and
                        // the second removes the first entry that matches. With an old and a new
                        // client at the same address, the older one is both shut down and removed,
                        // and the newer one stays listed.
                        foreach (var item in _LiveSyncClientConnections)
                        {
                            if (item.RemoteIP == connection.RemoteIP)
                            {
                                item.Shutdown();
                                break;
                            }
                        }
                        foreach (var item in _LiveSyncClientConnections)
                        {
                            if (item.RemoteIP == connection.RemoteIP)
                            {
                                _Log.LogInformation($"Live sync disconnected: IP: {{ip}}", item.RemoteIP);
                                // Both the search and the removal are done under the live lock.
                                _LiveSyncClientConnections.Remove(item);
                                // Removing an item ends the foreach. Going on after a Remove would
                                // throw InvalidOperationException on the next step.
                                break;
                            }
                        }
                    }
                    finally
                    {
                        _LiveSyncClientConnectionsLock.Release(1);
                    }
                    break;
                case SyncClient.eClientType.DeltaSync:
                    _DeltaSyncClientConnectionsLock.WaitOne();
                    try
                    {
                        // Removes only the first delta entry with that address. A second entry
                        // with the same address stays until another call removes it.
                        foreach (var item in _DeltaSyncClientConnections)
                        {
                            if (item.RemoteIP == connection.RemoteIP)
                            {
                                _Log.LogInformation($"Delta sync disconnected: IP: {{ip}}", item.RemoteIP);
                                _DeltaSyncClientConnections.Remove(item);
                                break;
                            }
                        }
                    }
                    finally
                    {
                        _DeltaSyncClientConnectionsLock.Release(1);
                    }
                    break;
                case SyncClient.eClientType.PaymentProcessor:
                    // Unlike the live and delta cases, this search and removal take no lock.
                    foreach (var item in _PaymentProcessorClients)
                    {
                        if (item.RemoteIP == connection.RemoteIP)
                        {
                            _Log.LogInformation($"Payment processor disconnected: IP: {{ip}}", item.RemoteIP);
                            _PaymentProcessorClients.Remove(item);
                            break;
                        }
                    }
                    break;
                case SyncClient.eClientType.MobileAnnounce:
                    foreach (var item in _MobileAnnounceClients)
                    {
                        // Mobile announce entries hold their address as a non-string value, so it
                        // is turned into text before it is compared with the connection's string
                        // address.
                        if (item.RemoteIP.ToString() == connection.RemoteIP)
                        {
                            _Log.LogInformation($"Mobile announce client disconnected: IP: {{ip}}", item.RemoteIP);
                            _MobileAnnounceClients.Remove(item);
                            break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads Count without taking the delta lock, so the result is a snapshot that can change
        /// straight after it is returned.
        /// </summary>
        public int DeltaSyncClientConnectionsCount()
        {
            return _DeltaSyncClientConnections.Count;
        }

        /// <summary>
        /// Removes by reference, unlike CleanConnection, which matches by address. If the client is
        /// not listed, List.Remove returns false and the list is left unchanged.
        /// </summary>
        public void DisconnectDeltaSyncClient(DeltaSyncClient client)
        {
            _DeltaSyncClientConnectionsLock.WaitOne();
            _DeltaSyncClientConnections.Remove(client);
            _DeltaSyncClientConnectionsLock.Release(1);
        }

        /// <summary>
        /// Runs checks only for clients that are authenticated, not terminated and not shutting
        /// down. The pending-change queries do not depend on the client, yet they run once for each
        /// qualifying client. With three such clients, GetPendingMembers is called three times in
        /// one pass, and pending member categories can be written back once per client.
        /// </summary>
        public void IsMonitoringDeltaSyncClients()
        {
            _DeltaSyncClientConnectionsLock.WaitOne();
            try
            {
                foreach (var client in _DeltaSyncClientConnections)
                {
                    if (client.IsAuthenticated && !client.IsTerminated && !client.IsShutdownStarted)
                    {
                        // Passes a cutoff of the current UTC time minus ProtocolLevelLogMinutes.
                        // For example, with 15 minutes at 12:00 UTC the cutoff is 11:45 UTC.
                        if (App.Engine.IsProtocolLevelLogEnabled)
                            client.MonitorProtocolLog(DateTime.UtcNow.AddMinutes(-App.Engine.ProtocolLevelLogMinutes));
                        // With at least one pending member, only the count is logged. With none,
                        // the client is sent SendReplicaQuitting carrying this application's GUID.
                        var lastSyncTime = App.Engine.Database.GetPendingMembers();
                        if (lastSyncTime.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime.Count} member changes do not all belong to this replica and so should not yet have been updated");
                        }
                        else
                            client.SendReplicaQuitting(App.Engine.ApplicationGuid);
                        var lastSyncTime1 = App.Engine.Database.GetPendingMemberCategories();
                        if (lastSyncTime1.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime1.Count} member category changes do not all belong to this replica and so should not yet have been updated");
                            // Each pending member category is claimed for this application: its
                            // OwnershipGuid is set to ApplicationGuid, it is written back through
                            // the engine, and its name is logged.
                            foreach (var item in lastSyncTime1)
                            {
                                item.OwnershipGuid = App.Engine.ApplicationGuid;
                                App.Engine.UpdateMemberCategory(item);
                                if (_Log.IsEnabled(LogLevel.Information))
                                    _Log.LogInformation($"Member category update: Name: {{name}}", item.Name);
                            }
                        }
                        // Pending weapon categories, SYTAREX cards and SYTAREX results are only counted and
                        // logged. Nothing here changes them.
                        var lastSyncTime2 = App.Engine.Database.GetPendingWeaponCategories();
                        if (lastSyncTime2.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime2.Count} weapon category changes do not all belong to this replica and so should not yet have been updated");
                        }
                        var lastSyncTime3 = App.Engine.Database.GetPendingSytarexCards();
                        if (lastSyncTime3.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime3.Count} SYTAREX card changes do not all belong to this replica and so should not yet have been updated");
                        }
                        var lastSyncTime4 = App.Engine.Database.GetPendingSytarexResults();
                        if (lastSyncTime4.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime4.Count} SYTAREX result changes do not all belong to this replica and so should not yet have been updated");
                        }
                    }
                }
            }
            finally
            {
                // The lock is held for the whole loop, including the database calls, and is
                // released even when an exception is thrown inside the loop.
                _DeltaSyncClientConnectionsLock.Release(1);
            }
        }

        /// <summary>
        /// Does the same health filter and pending-change queries as the delta monitor, with two
        /// differences. No quitting message is sent when no members are pending. Each client's work
        /// is wrapped in a try whose catch swallows every exception, so a failing client or query
        /// does not stop the loop over the others.
        /// </summary>
        public void IsMonitoringLiveSyncClients()
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (var client in _LiveSyncClientConnections)
            {
                if (client.IsAuthenticated && !client.IsTerminated && !client.IsShutdownStarted)
                {
                    try
                    {
                        if (App.Engine.IsProtocolLevelLogEnabled)
                            client.MonitorProtocolLog(DateTime.UtcNow.AddMinutes(-App.Engine.ProtocolLevelLogMinutes));
                        var lastSyncTime = App.Engine.Database.GetPendingMembers();
                        if (lastSyncTime.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime.Count} member changes do not all belong to this replica and so should not yet have been updated");
                        }
                        var lastSyncTime1 = App.Engine.Database.GetPendingMemberCategories();
                        if (lastSyncTime1.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime1.Count} member category changes do not all belong to this replica and so should not yet have been updated");
                            foreach (var item in lastSyncTime1)
                            {
                                // Claims each pending member category for this application before
                                // writing it back, the same step the delta monitor takes.
                                item.OwnershipGuid = App.Engine.ApplicationGuid;
                                App.Engine.UpdateMemberCategory(item);
                                if (_Log.IsEnabled(LogLevel.Information))
                                    _Log.LogInformation($"Member category update: Name: {{name}}", item.Name);
                            }
                        }
                        var lastSyncTime2 = App.Engine.Database.GetPendingWeaponCategories();
                        if (lastSyncTime2.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime2.Count} weapon category changes do not all belong to this replica and so should not yet have been updated");
                        }
                        var lastSyncTime3 = App.Engine.Database.GetPendingSytarexCards();
                        if (lastSyncTime3.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime3.Count} SYTAREX card changes do not all belong to this replica and so should not yet have been updated");
                        }
                        var lastSyncTime4 = App.Engine.Database.GetPendingSytarexResults();
                        if (lastSyncTime4.Count > 0)
                        {
                            if (_Log.IsEnabled(LogLevel.Information))
                                _Log.LogInformation($"{lastSyncTime4.Count} SYTAREX result changes do not all belong to this replica and so should not yet have been updated");
                        }
                    }
                    catch { }
                }
            }
            // Exceptions thrown inside the per-client try are swallowed, so they do not skip this
            // release.
            _LiveSyncClientConnectionsLock.Release(1);
        }

        /// <summary>
        /// Reads Count without taking the live lock. The value is a snapshot.
        /// </summary>
        public int LiveSyncClientConnectionsCount()
        {
            return _LiveSyncClientConnections.Count;
        }

        /// <summary>
        /// Hands the connections over to a newly authenticated replica in a fixed order. First
        /// every live client is shut down, told to end after its last message, and the list is
        /// cleared. Next the method waits until no delta clients are listed. Then the replica's
        /// sync endpoint, last sync time and fingerprint are saved as settings, and finally the
        /// engine is told.
        /// </summary>
        public async Task ReplicaIsAuthenticated(Guid replicaGuid)
        {
            _LiveSyncClientConnectionsLock.WaitOne();
            foreach (var client in _LiveSyncClientConnections)
            {
                client.ShutdownClients();
                client.TerminateAfterLastMessage();
            }
            _LiveSyncClientConnections.Clear();
            _LiveSyncClientConnectionsLock.Release(1);
            int connectionsCount = 0;
            // Polls once per second with no time limit, waiting as long as any delta client stays
            // listed. For example, if two delta clients leave after 2.5 s, the checks at 0, 1 and
            // 2 s see 2 and wait. The check at 3 s sees 0 and leaves the loop.
            while (true)
            {
                // The lock is held only for the count read and is released before the delay. That
                // lets DisconnectDeltaSyncClient and CleanConnection remove entries while this
                // method waits.
                _DeltaSyncClientConnectionsLock.WaitOne();
                connectionsCount = _DeltaSyncClientConnections.Count;
                _DeltaSyncClientConnectionsLock.Release(1);
                if (connectionsCount > 0)
                    await Task.Delay(1000);
                else
                    break;
            }
            var replicaToAuthenticate = App.Engine.Database.GetReplicaToAuthenticate(replicaGuid);
            if (replicaToAuthenticate != null)
            {
                // Uses App.SettingsDatabase's StoreSetting when it exists, otherwise the engine's
                // SetSetting. Both store the same four keys.
                if (App.SettingsDatabase != null)
                {
                    App.SettingsDatabase.StoreSetting("Database.ExternalSyncIP", replicaToAuthenticate.SyncIP!);
                    App.SettingsDatabase.StoreSetting("Database.ExternalSyncPort", replicaToAuthenticate.SyncPort.ToString());
                    // The port and the last sync time are stored as text. DateTime.ToString()
                    // formats with the current culture.
                    App.SettingsDatabase.StoreSetting("Database.ExternalSyncTime", replicaToAuthenticate.LastSyncTime.ToString());
                    App.SettingsDatabase.StoreSetting("Database.ExternalSyncFingerPrint", replicaToAuthenticate.FingerPrint!);
                }
                else
                {
                    App.Engine.SettingsDatabase.SetSetting("Database.ExternalSyncIP", replicaToAuthenticate.SyncIP!);
                    App.Engine.SettingsDatabase.SetSetting("Database.ExternalSyncPort", replicaToAuthenticate.SyncPort.ToString());
                    App.Engine.SettingsDatabase.SetSetting("Database.ExternalSyncTime", replicaToAuthenticate.LastSyncTime.ToString());
                    App.Engine.SettingsDatabase.SetSetting("Database.ExternalSyncFingerPrint", replicaToAuthenticate.FingerPrint!);
                }
            }
            // Runs even when no replica with that GUID was found and no settings were stored.
            App.Engine.ReplicaIsAuthenticated(replicaGuid);
        }

        /// <summary>
        /// Finds the mobile announce client through App.ClientConnectionManager rather than through
        /// this instance's own list. A null message throws ArgumentNullException before anything
        /// else. If no client is found, a translated text is shown instead. Otherwise the
        /// announcement is sent and the client's address is logged.
        /// </summary>
        public static void SendMobileAnnounce(string message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            var serverClient = App.ClientConnectionManager!.FindMobileAnnounceClient();
            if (serverClient == null)
                App.Engine.ShowMessage(BrivevioTranslation.GetText(2159, Resources.Strings.MobileAnnounceClient));
            else
            {
                serverClient.MobileAnnounce(message);
                App.Engine.LogGeneralMessage($"Mobile announcement has been sent to mobile client with IP {serverClient.RemoteIP}");
            }
        }

        /// <summary>
        /// Builds a delta sync client for the given address, port and fingerprint from the engine's
        /// current replica and sync flags. IPAddress.Parse throws FormatException on text that is
        /// not an address. The new object is discarded: this method keeps no reference to it.
        /// </summary>
        public void StartDefaultReplicaClient(string ip, int port, Guid fingerPrint)
        {
            _ = new DeltaSyncClient(
                    App.Engine.ThisReplica,
                    IPAddress.Parse(ip),
                    port,
                    fingerPrint,
                    App.Engine.Database,
                    App.Engine.IsAutoSync,
                    App.Engine.IsAutoSyncStaff,
                    App.Engine.IsAutoSyncMembers,
                    App.Engine.IsPaymentProcessor,
                    false,
                    App.Engine.ThisReplica.SyncIP!,
                    App.Engine.ThisReplica.SyncPort,
                    true);
        }

        /// <summary>
        /// Passes exactly the same arguments as StartDefaultReplicaClient.
        /// </summary>
        public void StartPaymentsReplicaClient(string ip, int port, Guid fingerPrint)
        {
            _ = new DeltaSyncClient(
                    App.Engine.ThisReplica,
                    IPAddress.Parse(ip),
                    port,
                    fingerPrint,
                    App.Engine.Database,
                    App.Engine.IsAutoSync,
                    App.Engine.IsAutoSyncStaff,
                    App.Engine.IsAutoSyncMembers,
                    App.Engine.IsPaymentProcessor,
                    false,
                    App.Engine.ThisReplica.SyncIP!,
                    App.Engine.ThisReplica.SyncPort,
                    true);
        }

        /// <summary>
        /// Being async void, callers cannot await this method or catch its exceptions. It acts only
        /// on a payment processor instance, and only when a wallet exists for the member.
        /// </summary>
        public static async void StoreAssociationRule(Guid memberRowGuid)
        {
            if (App.Engine.IsPaymentProcessor)
            {
                Wallet? wallet = await App.Engine.Database.GetWalletByMemberRowGuid(memberRowGuid);
                if (wallet != null)
                {
                    // The bitwise OR sets the StoreAssociationRule bit and keeps every other flag.
                    // Setting it on a wallet that already has it changes nothing.
                    wallet.Flags = wallet.Flags | (int)Wallet.eFlags.StoreAssociationRule;
                    App.Engine.UpdateWallet(wallet);
                }
            }
        }

        /// <summary>
        /// Takes the same path as StoreMemberCategory. The null-forgiving operator on Name does not
        /// stop a null reaching StoreCategory, which then throws ArgumentNullException.
        /// </summary>
        public static void StoreCategory(WeaponCategory category)
        {
            StoreCategory(
                category.OwnershipGuid,
                category.Name!,
                category.SortOrder,
                category.Description,
                category.ImageUrl,
                category.ProductUrl,
                category.TransactionGroup,
                category.VisibilityFlags,
                category.CreationTime,
                category.LastChangeTime);
        }

        public static void StoreMemberCategory(MemberCategories category)
        {
            StoreCategory(
                category.OwnershipGuid,
                category.Name!,
                category.SortOrder,
                category.Description,
                category.ImageUrl,
                category.ProductUrl,
                category.TransactionGroup,
                category.VisibilityFlags,
                category.CreationTime,
                category.LastChangeTime);
        }

        private static void StoreCategory(
            Guid ownershipGuid,
            string name,
            double sortOrder,
            string? description,
            string? imageUrl,
            string? productUrl,
            int? transactionGroup,
            int visibilityFlags,
            DateTime creationTime,
            DateTime lastChangeTime)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// Passes updateIfExists as false, so a card that already exists with the same RowGuid is
        /// left unchanged. The callee is async void, so this returns before any database work
        /// finishes.
        /// </summary>
        public static void StoreSytarexCard(SytarexCards card)
        {
            StoreOrUpdateSytarexCard(
                card.RowGuid,
                card.OwnershipGuid,
                card.MemberRowGuid,
                card.CaptureTime,
                card.ProgramCode,
                card.VersionNumber,
                card.ProgramType,
                card.Generalized,
                card.SubjectRowGuid,
                card.Sticky,
                card.CustomInfo1,
                card.CustomInfo2,
                card.BoolVal1,
                card.BoolVal2,
                card.NumVal1,
                card.NumVal2,
                card.StrVal1,
                card.StrVal2,
                card.CreationTime,
                card.LastChangeTime,
                false);
        }

        public static void StoreSytarexResult(SytarexResults result)
        {
            if (result == null)
                throw new ArgumentNullException(nameof(result));
        }

        /// <summary>
        /// Same path as the MemberCategories overload, for callers that hold the fields separately
        /// rather than a MemberCategories object.
        /// </summary>
        public static void StoreMemberCategory(Guid ownershipGuid, string name, double sortOrder, string? description, string? imageUrl, string? productUrl, int? transactionGroup, int visibilityFlags, DateTime creationTime, DateTime lastChangeTime)
        {
            StoreCategory(
                    ownershipGuid,
                    name,
                    sortOrder,
                    description,
                    imageUrl,
                    productUrl,
                    transactionGroup,
                    visibilityFlags,
                    creationTime,
                    lastChangeTime);
        }

        public static void StoreMobileDemand(Guid memberRowGuid, Guid productRowGuid, uint quantity, string? description)
        {
        }

        /// <summary>
        /// Creates a SYTAREX card, or overwrites an existing one when updateIfExists is true, and
        /// then clears the sticky calibration flag on other matching cards with the same subject.
        /// It acts only on a payment processor instance. An existing card with updateIfExists false
        /// is left untouched. Being async void, even the null-check exception is not returned to
        /// the caller; it is raised on the synchronization context.
        /// </summary>
        public static async void StoreOrUpdateSytarexCard(
            Guid rowGuid,
            Guid ownershipGuid,
            Guid memberRowGuid,
            DateTime captureTime,
            string programCode,
            ushort versionNumber,
            Programs.eProgramType programType,
            bool? generalized,
            Guid? subjectRowGuid,
            bool? sticky,
            string? customInfo1,
            string? customInfo2,
            bool? boolVal1,
            bool? boolVal2,
            double? numVal1,
            double? numVal2,
            string? strVal1,
            string? strVal2,
            DateTime creationTime,
            DateTime lastChangeTime,
            bool updateIfExists)
        {
            if (programCode == null)
                throw new ArgumentNullException(nameof(programCode));
            if (App.Engine.IsPaymentProcessor)
            {
                // RowGuid is what decides whether this is a create or an update.
                SytarexCards? sytarexCard = await App.Engine.Database.GetSytarexCardByRowGuid(rowGuid);
                if (sytarexCard == null)
                {
                    var result = App.Engine.CreateSytarexCard(new SytarexCards()
                    {
                        RowGuid = rowGuid,
                        OwnershipGuid = ownershipGuid,
                        MemberRowGuid = memberRowGuid,
                        CaptureTime = captureTime,
                        ProgramCode = programCode,
                        VersionNumber = versionNumber,
                        ProgramType = programType,
                        Generalized = generalized,
                        SubjectRowGuid = subjectRowGuid,
                        Sticky = sticky,
                        CustomInfo1 = customInfo1,
                        CustomInfo2 = customInfo2,
                        BoolVal1 = boolVal1,
                        BoolVal2 = boolVal2,
                        NumVal1 = numVal1,
                        NumVal2 = numVal2,
                        StrVal1 = strVal1,
                        StrVal2 = strVal2,
                        CreationTime = creationTime,
                        LastChangeTime = lastChangeTime
                    });
                    // If the create fails, no sticky clean-up runs.
                    if (result.Success)
                    {
                        // The sticky clean-up runs only when member scan items are selected and
                        // the card has a subject.
                        if (App.Engine.HasSelectedMemberScanItems && subjectRowGuid != null)
                        {
                            SytarexCards[]? sytarexCards = await App.Engine.Database.GetSytarexCardsBySubjectRowGuid(subjectRowGuid!.Value);
                            if (sytarexCards != null)
                            {
                                foreach (var card in sytarexCards)
                                {
                                    // Matches another card, not the one just created, that is
                                    // still sticky and fits the engine's current program code,
                                    // version and type. A null Generalized counts as true. A null
                                    // ActualSpecificGuid skips the subject test. For example, a
                                    // card with Generalized null passes when ActualGeneralized is
                                    // true.
                                    if ((card.RowGuid != result.CreateResult!.RowGuid) && card.IsStickyCalibrationData
                                        && (card.ProgramCode == App.Engine.ActualProgramCode)
                                        && (card.VersionNumber == App.Engine.ActualVersionNumber)
                                        && (card.ProgramType == App.Engine.ActualProgramType)
                                        && ((card.Generalized ?? true) == App.Engine.ActualGeneralized)
                                        && ((App.Engine.ActualSpecificGuid == null)
                                                || (card.SubjectRowGuid == App.Engine.ActualSpecificGuid)))
                                    {
                                        card.IsStickyCalibrationData = false;
                                        // The update is not awaited, so the loop starts each
                                        // card's update without waiting for the previous one.
                                        var updateResult = App.Engine.UpdateSytarexCardAsync(card, true);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (updateIfExists)
                {
                    // Every field except RowGuid is overwritten with the incoming values,
                    // CreationTime included.
                    sytarexCard.OwnershipGuid = ownershipGuid;
                    sytarexCard.MemberRowGuid = memberRowGuid;
                    sytarexCard.CaptureTime = captureTime;
                    sytarexCard.ProgramCode = programCode;
                    sytarexCard.VersionNumber = versionNumber;
                    sytarexCard.ProgramType = programType;
                    sytarexCard.Generalized = generalized;
                    sytarexCard.SubjectRowGuid = subjectRowGuid;
                    sytarexCard.Sticky = sticky;
                    sytarexCard.CustomInfo1 = customInfo1;
                    sytarexCard.CustomInfo2 = customInfo2;
                    sytarexCard.BoolVal1 = boolVal1;
                    sytarexCard.BoolVal2 = boolVal2;
                    sytarexCard.NumVal1 = numVal1;
                    sytarexCard.NumVal2 = numVal2;
                    sytarexCard.StrVal1 = strVal1;
                    sytarexCard.StrVal2 = strVal2;
                    sytarexCard.CreationTime = creationTime;
                    sytarexCard.LastChangeTime = lastChangeTime;
                    // Not awaited, so the subject query below can run before this update
                    // completes.
                    App.Engine.UpdateSytarexCardAsync(sytarexCard, true);
                    if (App.Engine.HasSelectedMemberScanItems && subjectRowGuid != null)
                    {
                        SytarexCards[]? sytarexCards = await App.Engine.Database.GetSytarexCardsBySubjectRowGuid(subjectRowGuid!.Value);
                        if (sytarexCards != null)
                        {
                            foreach (var card in sytarexCards)
                            {
                                // Uses the same filter as the create path, leaving out the updated
                                // card itself by its RowGuid.
                                if ((card.RowGuid != sytarexCard.RowGuid) && card.IsStickyCalibrationData
                                    && (card.ProgramCode == App.Engine.ActualProgramCode)
                                    && (card.VersionNumber == App.Engine.ActualVersionNumber)
                                    && (card.ProgramType == App.Engine.ActualProgramType)
                                    && ((card.Generalized ?? true) == App.Engine.ActualGeneralized)
                                    && ((App.Engine.ActualSpecificGuid == null)
                                            || (card.SubjectRowGuid == App.Engine.ActualSpecificGuid)))
                                {
                                    card.IsStickyCalibrationData = false;
                                    var updateResult = App.Engine.UpdateSytarexCardAsync(card, true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
