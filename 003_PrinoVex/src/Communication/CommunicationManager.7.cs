/*
 * Steps of a state machine for the communication manager: each static method does one small
 * action, then reports where to go next through the ref parameters nextState, exitCode and
 * resumeState. The steps parse announces into host records, check them against local addresses,
 * open the matching client kind, keep the per-kind connection lists under their own locks, and
 * send updates to every live sync connection. Loops are split over several steps: one takes a lock
 * and creates an enumerator or zeroes an index, another tests or advances it, and another releases
 * the lock or disposes the enumerator. A lock taken in one step therefore stays held until a later
 * step releases it, so the steps only work in the order the state numbers encode. Steps share
 * state through the manager instance and through ref locals (enumerators, indexes, lookup objects)
 * that outlive a single call.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Discovery;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using static PrinoVex.Communication.Models.DnsResponderAnnounce;

namespace PrinoVex.Communication
{
    internal partial class CommunicationManager
    {
        /// <summary>
        /// Branches only on whether Debug logging is enabled: state 763 when it is, 764 when not;
        /// no other values change here.
        /// </summary>
        private static void IgnoregetIsArray(ref int nextState, ref int exitCode, ref int resumeState, CommunicationManager manager, ServerClientStatusModel client)
        {
            nextState = manager._Log.IsEnabled(LogLevel.Debug) ? 763 : 764;
        }

        
        /// <summary>
        /// Tests whether the address enumerator was ever created: 13 when it exists, 14 when it is
        /// still null. Later steps can then treat the two cases apart.
        /// </summary>
        private static void ResourceExposureAttributeSerTrace(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref IEnumerable<IPAddress> addresses, ref IEnumerator<IPAddress> addressEnumerator, ref IPAddress address, CommunicationManager manager)
        {
            nextState = addressEnumerator is not null ? 13 : 14;
        }

        
        /// <summary>
        /// Ends with exitCode 0 and changes nothing else; the connections list, request and message
        /// type passed in are not touched.
        /// </summary>
        private static void SafeHashHandleTags(ref int nextState, ref int exitCode, ref int resumeState, ref List<ServerClientStatusModel> connections, CommunicationManager manager, ClientServerRequest request, DnsResponderAnnounce.eMessageType messageType)
        {
            exitCode = 0;
        }

        
        /// <summary>
        /// Answers whether any mobile announce connection satisfies the lookup's vtt predicate for
        /// the given remote IP. A fresh bxy object is made on every call, so the predicate never
        /// sees a remote IP left over from an earlier check.
        /// </summary>
        private static bool SetURIConfigurationFileValue(ref int nextState, ref int exitCode, ref int resumeState, ref CommunicationManager.bxy lookup, IPAddress remoteIP, CommunicationManager manager)
        {
            var newLookup = new CommunicationManager.bxy();
            // The new object is stored in the caller's ref slot before its field is filled, so
            // caller and predicate share the same instance.
            lookup = newLookup;
            lookup.remoteIP = remoteIP;
            // The mobile announce lock is held only for the Any scan and released right after, so
            // the answer can be out of date as soon as the lock is dropped.
            manager._MobileAnnounceClientConnectionsLock.WaitOne();
            // Any stops at the first match; an empty connection list gives false.
            bool result = manager._MobileAnnounceClientConnections.Any(lookup.vtt);
            manager._MobileAnnounceClientConnectionsLock.Release();
            exitCode = 0;
            return result;
        }

        
        /// <summary>
        /// Debug-logging branch inside the network interface scan: 142 when Debug is on, 143
        /// otherwise. The bool result is just default (false); only nextState is set.
        /// </summary>
        private static bool DelimiterByte(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref NetworkInterface[] interfaces, ref int index, ref NetworkInterface networkInterface, ref IEnumerator<UnicastIPAddressInformation> addressEnumerator, ref UnicastIPAddressInformation addressInfo, ref bool isLocal, CommunicationManager manager, BrivevioDnsServerResponse host)
        {
            nextState = manager._Log.IsEnabled(LogLevel.Debug) ? 142 : 143;
            return default;
        }

        
        /// <summary>
        /// Unconditional jump to 514.
        /// </summary>
        private static void getTrackResurrectionArrayListEnumerator(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, AmmunitionCategories categories)
        {
            nextState = 514;
        }

        
        /// <summary>
        /// Branches on whether the engine runs stand-alone: 720 if so, 721 otherwise.
        /// </summary>
        private static void MscorlibDictionaryKeyCollectionDebugViewBuild(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<PaymentProcessorClient>.Enumerator enumerator, CommunicationManager manager, SalesDataHistory history)
        {
            nextState = App.Engine.IsStandAlone ? 720 : 721;
        }

        
        /// <summary>
        /// Loop tail over discovered hosts: drops the current mobile announce client, then advances
        /// the shared host enumerator. It goes to 36 while elements remain and to 47 once MoveNext
        /// returns false.
        /// </summary>
        private static void LoaderOptimizationAttributeTryTake(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<BrivevioDnsServerResponse>.Enumerator enumerator, ref BrivevioDnsServerResponse host, ref DnsResponderAnnounce.eMessageType messageType, ref DeltaSyncClient deltaSyncClient, ref LiveSyncClient liveSyncClient, ref PaymentProcessorClient paymentProcessorClient, ref MobileAnnounceClient mobileAnnounceClient, ref Exception error, CommunicationManager manager)
        {
            manager.DisconnectMobileAnnounceClient(mobileAnnounceClient);
            // List<T>.Enumerator is a struct passed by ref, so MoveNext here advances the same
            // copy the other steps read through Current.
            int state = enumerator.MoveNext() ? 36 : 47;
            nextState = state;
        }

        
        /// <summary>
        /// Pushes a fresh snapshot of every client and server connection count to the engine, then
        /// finishes with exitCode 0.
        /// </summary>
        private static void ServerChannelSinkStackgetZone(ref int nextState, ref int exitCode, ref int resumeState, CommunicationManager manager)
        {
            // The discovered count is asked for the payment_processor_port message type only.
            App.Engine.DiscoveredClientCount(manager.DiscoveredClientCount(eMessageType.payment_processor_port));

            App.Engine.ConnectedLiveSyncClientCount(manager.LiveSyncClientConnectionsCount());
            App.Engine.ConnectedPaymentProcessorClientCount(manager.PaymentProcessorClientConnectionsCount());
            App.Engine.ConnectedDeltaSyncClientCount(manager.DeltaSyncClientConnectionsCount());

            // Server-side counts are grouped by port message type: live sync, payment processor
            // and delta sync each get their own value.
            App.Engine.ConnectedLiveSyncServerClientCount(manager.GetSyncServerConnectionCount(eMessageType.live_sync_port));
            App.Engine.ConnectedPaymentProcessorServerClientCount(manager.GetSyncServerConnectionCount(eMessageType.payment_processor_port));
            App.Engine.ConnectedDeltaSyncServerClientCount(manager.GetSyncServerConnectionCount(eMessageType.delta_sync_port));
            exitCode = 0;
            return;
        }

        
        /// <summary>
        /// Starts an indexed scan of the sync server connections: takes their lock, sets index to 0
        /// and goes to 781. The lock is not released in this step.
        /// </summary>
        private static void ExpirationResourceTypeManifestResourcesDependency(ref int nextState, ref int exitCode, ref int resumeState, ref int index, ref eMessageType messageType, ref ServerClientStatusModel connection, CommunicationManager manager, ServerClientStatusModel client)
        {
            manager._SyncServerConnectionsLock.WaitOne();
            int start = 0;
            index = start;
            nextState = 781;
        }

        
        /// <summary>
        /// Reports exitCode 5 with resumeState 718, so the machine records where it should
        /// continue.
        /// </summary>
        private static void getSubjectGacIdentityPermissionAttribute(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<PaymentProcessorClient>.Enumerator enumerator, CommunicationManager manager, List<WalletTransactionHistory> transactions)
        {
            exitCode = 5;
            resumeState = 718;
        }

        
        /// <summary>
        /// Logs the remote IP at Debug level, takes the mobile announce lock and starts an index
        /// scan from 0 at state 311. The lock stays held after this step returns.
        /// </summary>
        private static void CommonPrefixWithgetPath(ref int nextState, ref int exitCode, ref int resumeState, ref int index, CommunicationManager manager, ref MobileAnnounceClient client)
        {
            manager._Log.LogDebug("Payment processor disconnected: IP: {ip}", client.RemoteIP);
            manager._MobileAnnounceClientConnectionsLock.WaitOne();
            int start = 0;
            index = start;
            nextState = 311;
        }

        
        /// <summary>
        /// Unconditional jump to 525.
        /// </summary>
        private static void IsGrantedComposedOfNoStaticMembers(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Ammunition ammunition)
        {
            nextState = 525;
        }

        
        /// <summary>
        /// Starts an indexed scan of the live sync connections: takes their lock, zeroes index and
        /// goes to 239. Release happens in a later step.
        /// </summary>
        private static void getIsImportOAVariantLib(ref int nextState, ref int exitCode, ref int resumeState, ref int index, CommunicationManager manager, ref LiveSyncClient client)
        {
            manager._LiveSyncClientConnectionsLock.WaitOne();
            int start = 0;
            index = start;
            nextState = 239;
        }

        
        /// <summary>
        /// Always returns false with exitCode 0; host and messageType are not read.
        /// </summary>
        private static bool ObjectSecurityPositiveInfinitySymbol(ref int nextState, ref int exitCode, ref int resumeState, ref eMessageType messageType, BrivevioDnsServerResponse host, CommunicationManager manager)
        {
            bool result = false;

            exitCode = 0;
            return result;
        }

        
        /// <summary>
        /// Comparison inside the sync server scan: 776 when the entry at index has the same client
        /// IP as the given client, 780 otherwise. index must be below the list count, and the lock
        /// taken in the scan's first step must be held.
        /// </summary>
        private static void getSharedStatetpHosted(ref int nextState, ref int exitCode, ref int resumeState, ref int index, ref eMessageType messageType, ref ServerClientStatusModel connection, CommunicationManager manager, ServerClientStatusModel client)
        {
            // IPAddress.Equals compares address values, not references, so two separately parsed
            // copies of the same IP match.
            nextState = manager._SyncServerConnections[index].ClientIP.Equals(client.ClientIP) ? 776 : 780;
        }

        
        /// <summary>
        /// Opens a broadcast over live sync connections: takes their lock, then creates the
        /// enumerator that later steps advance. Holding the lock keeps other lock users from
        /// changing the list, since List&lt;T&gt; enumerators throw on changes made during
        /// enumeration.
        /// </summary>
        private static void YearNumberTokenTryGetValue(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, List<WalletTransactionHistory> transactions)
        {
            manager._LiveSyncClientConnectionsLock.WaitOne();
            enumerator = manager._LiveSyncClientConnections.GetEnumerator();
            nextState = 545;
        }

        
        /// <summary>
        /// Passes 5000 to the delayed trigger's SetDelay and reports exitCode 4.
        /// </summary>
        private static void IntersectGetRange(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, CommunicationManager manager)
        {
            manager._TriggerOnDelayCompleted.SetDelay(5000);
            exitCode = 4;
        }

        
        /// <summary>
        /// Unconditional jump to 195.
        /// </summary>
        private static void ReadOnlyCollectionBasecharBuffer(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<BrivevioDnsServerResponse>.Enumerator enumerator, ref BrivevioDnsServerResponse host, CommunicationManager manager, IPAddress address, eMessageType messageType)
        {
            nextState = 195;
        }

        
        /// <summary>
        /// Disposes the live sync enumerator and reports exitCode 1. Sibling steps dispose the same
        /// kind of enumerator but report 2, 3 or 4.
        /// </summary>
        private static void XNameFUNCNONVIRTUAL(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, MemberCategories categories)
        {
            enumerator.Dispose();
            exitCode = 1;
        }

        
        /// <summary>
        /// Opens a payment processor client from the host's fingerprint, IP and port, and returns
        /// that call's result with exitCode 0.
        /// </summary>
        private static bool InteropXmlElementEntryenableWorkerTracking(ref int nextState, ref int exitCode, ref int resumeState, ref eMessageType messageType, BrivevioDnsServerResponse host, CommunicationManager manager)
        {
            var result = manager.ConnectPaymentProccessorClient(host.FingerPrint, host.ClientIP, host.Port);
            exitCode = 0;
            return result;
        }

        
        /// <summary>
        /// Ends with exitCode 0 and nothing else.
        /// </summary>
        private static void ThrowOnUnmappableCharASSEMBLYFLAGSUNKNOWN(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, IntroduceeRegister register)
        {
            exitCode = 0;
        }

        
        /// <summary>
        /// Debug-logging branch for the mobile announce removal path: 309 when Debug is enabled,
        /// 312 otherwise.
        /// </summary>
        private static void AuthenticodelprgelemdescParam(ref int nextState, ref int exitCode, ref int resumeState, ref int index, CommunicationManager manager, ref MobileAnnounceClient client)
        {
            nextState = manager._Log.IsEnabled(LogLevel.Debug) ? 309 : 312;
        }

        
        /// <summary>
        /// Loop test over the network interface array: 139 while index is below interfaces.Length,
        /// 158 once every interface has been visited. An empty array goes straight to 158.
        /// </summary>
        private static bool getIsSerializableAllowLeadingSign(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref NetworkInterface[] interfaces, ref int index, ref NetworkInterface networkInterface, ref IEnumerator<UnicastIPAddressInformation> addressEnumerator, ref UnicastIPAddressInformation addressInfo, ref bool isLocal, CommunicationManager manager, BrivevioDnsServerResponse host)
        {
            nextState = index < interfaces.Length ? 139 : 158;
            return default;
        }

        
        /// <summary>
        /// Logs the announce at Information level, then opens a mobile announce client with the
        /// host's fingerprint, IP and port. The connect call's result is returned.
        /// </summary>
        private static bool BooleanArrayTypeInfoChannelData(ref int nextState, ref int exitCode, ref int resumeState, ref eMessageType messageType, BrivevioDnsServerResponse host, CommunicationManager manager)
        {
            manager._Log.LogInformation("Mobile announce received from IP: {ip}. No connection will be established as this message type is only used for mobile client discovery and does not require a persistent connection.", host.ClientIP);

            var result = manager.ConnectMobileAnnounceProccessorClient(host.FingerPrint, host.ClientIP, host.Port);
            exitCode = 0;
            return result;
        }

        
        /// <summary>
        /// Releases the live sync lock taken when a broadcast began and ends with exitCode 0.
        /// </summary>
        private static void FromFileTimeUtcPropertyAnalysis(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Target target)
        {
            manager._LiveSyncClientConnectionsLock.Release();
            exitCode = 0;
        }

        
        /// <summary>
        /// Disposes the live sync enumerator and reports exitCode 4.
        /// </summary>
        private static void CreateNodeMuiResourceTypeIdStringStringIdsSize(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Ammunition ammunition)
        {
            enumerator.Dispose();
            exitCode = 4;
        }

        
        /// <summary>
        /// Advances the host address index and tests it against _HostAddresses.Count. With 3
        /// addresses and index 2, it becomes 3, fails the test and goes to 216; with index 1 it
        /// becomes 2 and loops back to 209.
        /// </summary>
        private static void SoapDateEnumCategoriesFlags(ref int nextState, ref int exitCode, ref int resumeState, ref int index, ref eMessageType messageType, ref BrivevioDnsServerResponse host, CommunicationManager manager, BrivevioDnsServerResponse response)
        {
            index += 1;
            nextState = index < manager._HostAddresses.Count ? 209 : 216;
        }

        
        /// <summary>
        /// Opens a delta sync connection to the host's fingerprint, IP and port, and passes that
        /// call's result back with exitCode 0.
        /// </summary>
        private static bool ShiftDomainCompressedStack(ref int nextState, ref int exitCode, ref int resumeState, ref eMessageType messageType, BrivevioDnsServerResponse host, CommunicationManager manager)
        {
            var result = manager.ConnectDeltaSync(host.FingerPrint, host.ClientIP, host.Port);
            exitCode = 0;
            return result;
        }

        
        /// <summary>
        /// Ends with exitCode 0 and nothing else.
        /// </summary>
        private static void MaximumSizeflushEncoder(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Guid id)
        {
            exitCode = 0;
        }

        
        /// <summary>
        /// Unconditional jump to 397.
        /// </summary>
        private static void varkindLocalSiteString(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, DisplayAlertMessage message)
        {
            nextState = 397;
        }

        
        /// <summary>
        /// Ends with exitCode 0 and nothing else.
        /// </summary>
        private static void RectangularIConnectionPointContainer(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Wallet wallet)
        {
            exitCode = 0;
        }

        
        /// <summary>
        /// Reports exitCode 5 with resumeState 473.
        /// </summary>
        private static void UCOMITypeCompInAttribute(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Attendance attendance)
        {
            exitCode = 5;
            resumeState = 473;
        }

        
        /// <summary>
        /// Local-address check for an announced host: 81 when MatchLocalAddress accepts the host,
        /// 80 when it does not.
        /// </summary>
        private static void EphemeralKeySetArgumentWithParameter(ref int nextState, ref int exitCode, ref int resumeState, CommunicationManager manager, BrivevioDnsServerResponse host)
        {
            nextState = manager.MatchLocalAddress(host) ? 81 : 80;
        }

        
        /// <summary>
        /// Tests whether the unicast address enumerator exists: 154 when non-null, 155 when null.
        /// </summary>
        private static bool PlatformNULLPUBLICKEY(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref NetworkInterface[] interfaces, ref int index, ref NetworkInterface networkInterface, ref IEnumerator<UnicastIPAddressInformation> addressEnumerator, ref UnicastIPAddressInformation addressInfo, ref bool isLocal, CommunicationManager manager, BrivevioDnsServerResponse host)
        {
            nextState = addressEnumerator is not null ? 154 : 155;
            return default;
        }

        
        /// <summary>
        /// Releases the live sync lock and ends with exitCode 0.
        /// </summary>
        private static void getCompanyBinaryCrossAppDomainAssembly(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, string value)
        {
            manager._LiveSyncClientConnectionsLock.Release();
            exitCode = 0;
        }

        
        /// <summary>
        /// Broadcast body: hands the sales history to the current live sync client, then advances,
        /// looping at 557 or leaving at 559. Current is only valid after an earlier MoveNext
        /// returned true.
        /// </summary>
        private static void TokenIntegrityLevelResponseXmlElementName(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, SalesDataHistory history)
        {
            enumerator.Current.SalesDataHistoryUpdated(history);

            int state = enumerator.MoveNext() ? 557 : 559;
            nextState = state;
        }

        
        /// <summary>
        /// Reports exitCode 4 with resumeState 301.
        /// </summary>
        private static void ParagraphSeparatorsetAuthenticated(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<MobileAnnounceClient>.Enumerator enumerator, ref MobileAnnounceClient client, CommunicationManager manager, IPAddress address)
        {
            exitCode = 4;
            resumeState = 301;
        }

        
        /// <summary>
        /// Branches on the host's DeltaSyncStatus: 121 when it still holds its default value, 117
        /// for any other value.
        /// </summary>
        private static bool IntrospectiveSortUtilitiesConvertPermissionSet(ref int nextState, ref int exitCode, ref int resumeState, ref CommunicationManager.bxe lookup, ref BrivevioDnsServerResponse host, CommunicationManager manager, IPAddress clientIP, Guid fingerPrint, int port)
        {
            nextState = host.DeltaSyncStatus == default ? 121 : 117;
            return default;
        }

        
        /// <summary>
        /// Starts removing discovered clients for an IP: logs the request, then keeps an enumerator
        /// over the hosts GetDiscoveredClients returns for that address, and goes to 202.
        /// </summary>
        private static void FirstFourDayWeekBidiCategory(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<BrivevioDnsServerResponse>.Enumerator enumerator, ref BrivevioDnsServerResponse host, CommunicationManager manager, IPAddress address)
        {
            manager._Log.LogInformation("Requested to remove the discovered clients with the ip: {ip}", address);
            var dsvhosts = manager.GetDiscoveredClients(address);
            var enm = dsvhosts.GetEnumerator();
            // The enumerator is stored through ref so later steps can walk the list this step
            // fetched.
            enumerator = enm;
            nextState = 202;
        }

        
        /// <summary>
        /// Reports exitCode 5 with resumeState 561.
        /// </summary>
        private static void ReadToEndAsyncStateManagerRunningState(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, SalesDataHistory history)
        {
            exitCode = 5;
            resumeState = 561;
        }

        
        /// <summary>
        /// Builds a host record from the connect message: 64 when From returns null, 65 otherwise.
        /// The record is written back through ref, so later steps see it even on the null branch.
        /// </summary>
        private static bool getManifestFlagsMonthDatesep(ref int nextState, ref int exitCode, ref int resumeState, ref BrivevioDnsServerResponse host, ref eMessageType messageType, ClientConnectBase connect, CommunicationManager manager)
        {
            var res = BrivevioDnsServerResponse.From(connect);
            host = res;
            nextState = host is null ? 64 : 65;
            return default;
        }

        
        /// <summary>
        /// Advances the host enumerator: 807 for the next element, 810 when the list is used up.
        /// </summary>
        private static void EncoderExceptionFallbackgetKeepAlive(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<BrivevioDnsServerResponse>.Enumerator enumerator, ref BrivevioDnsServerResponse host, ref Guid fingerPrint, ref DateTime lastSeen, CommunicationManager manager, BrivevioDnsServerResponse response)
        {
            int state = enumerator.MoveNext() ? 807 : 810;
            nextState = state;
        }

        
        /// <summary>
        /// Broadcast body: sends the ammunition categories to the current live sync client, then
        /// loops to 513 or exits to 515.
        /// </summary>
        private static void getHostContextTypeLibTypeFlags(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, AmmunitionCategories categories)
        {
            enumerator.Current.AmmunitionCategories(categories);

            int state = enumerator.MoveNext() ? 513 : 515;
            nextState = state;
        }

        
        /// <summary>
        /// Releases the live sync lock and ends with exitCode 0.
        /// </summary>
        private static void SetSecurityDescriptorBinaryFormAtan(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, CanteenItems items)
        {
            manager._LiveSyncClientConnectionsLock.Release();
            exitCode = 0;
        }

        
        /// <summary>
        /// Broadcast body: forwards the alert message to the current live sync client, then
        /// continues at 396 or stops at 398.
        /// </summary>
        private static void TypeFilterLevelCos(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, DisplayAlertMessage message)
        {
            enumerator.Current.GunCageDisplayAlertMesssage(message);

            int state = enumerator.MoveNext() ? 396 : 398;
            nextState = state;
        }

        
        /// <summary>
        /// Opens another live sync broadcast: takes the lock and creates the enumerator before
        /// going to 384.
        /// </summary>
        private static void ContractArgumentValidatorAttributeResourceTypeIdIntSize(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, MolliePaymentUpdate update)
        {
            manager._LiveSyncClientConnectionsLock.WaitOne();
            enumerator = manager._LiveSyncClientConnections.GetEnumerator();
            nextState = 384;
        }

        
        /// <summary>
        /// Releases the live sync lock and ends with exitCode 0.
        /// </summary>
        private static void NativeNationalResourceTypeIdIntSize(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, UserSettings settings)
        {
            manager._LiveSyncClientConnectionsLock.Release();
            exitCode = 0;
        }

        
        /// <summary>
        /// Branches on whether the engine runs stand-alone: 413 if so, 414 otherwise.
        /// </summary>
        private static void GetUserStoreSecond(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, SytarexResults results)
        {
            nextState = App.Engine.IsStandAlone ? 413 : 414;
        }

        
        /// <summary>
        /// Broadcast body: sends the caliber types to the current live sync client, then loops to
        /// 579 or exits to 581.
        /// </summary>
        private static void MakeByRefTypeCanTransformMultipleBlocks(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, CaliberTypes caliberTypes)
        {
            enumerator.Current.CaliberTypesUpdated(caliberTypes);

            int state = enumerator.MoveNext() ? 579 : 581;
            nextState = state;
        }

        
        /// <summary>
        /// Unconditional jump to 733.
        /// </summary>
        private static void UseUserOverrideCharSetAnsi(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<PaymentProcessorClient>.Enumerator enumerator, CommunicationManager manager, SalesDataHistory history)
        {
            nextState = 733;
        }

        
        /// <summary>
        /// Broadcast body: sends the weapon id to the current live sync client, then loops to 363
        /// or exits to 365.
        /// </summary>
        private static void getLargestWindowHeightFormIdnaDisallowUnassigned(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Guid weaponId)
        {
            enumerator.Current.GunCageDisplayWeaponData(weaponId);

            int state = enumerator.MoveNext() ? 363 : 365;
            nextState = state;
        }

        /// <summary>
        /// Debug-logging branch: 707 when Debug is enabled, 712 otherwise.
        /// </summary>
        private static void getEncodingNamegetTaskScheduler(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<PaymentProcessorClient>.Enumerator enumerator, CommunicationManager manager, List<WalletTransactionHistory> transactions)
        {
            nextState = manager._Log.IsEnabled(LogLevel.Debug) ? 707 : 712;
        }

        
        /// <summary>
        /// Disposes the live sync enumerator and reports exitCode 3.
        /// </summary>
        private static void setResourceManagerControlgetIsOutputRedirected(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, WeaponCategory category)
        {
            enumerator.Dispose();
            exitCode = 3;
        }

        
        /// <summary>
        /// Turns on delta sync server advertising when a DNS responder exists; without one it only
        /// ends with exitCode 0.
        /// </summary>
        private static void ApplicationBaseGetCurrent(ref int nextState, ref int exitCode, ref int resumeState, CommunicationManager manager)
        {
            // The field is read once into a local, so if another step sets it to null after the
            // check, the call still uses the instance that was tested.
            var dns = manager._BrivevioDnsResponder;
            if (dns is null)
            {
                exitCode = 0;
                return;
            }

            dns.AdvertiseDeltaSyncServer(true);
            exitCode = 0;
            return;
        }

        
        /// <summary>
        /// Unconditional jump to 679.
        /// </summary>
        private static void IsWellKnowngetXmlFieldOrder(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, UserSettings settings)
        {
            nextState = 679;
        }

        
        /// <summary>
        /// Adds a delta sync client to the connection list under its lock, then refreshes the
        /// counters.
        /// </summary>
        private static void PermissionSetEntryappendNewLine(ref int nextState, ref int exitCode, ref int resumeState, CommunicationManager manager, DeltaSyncClient client)
        {
            manager._DeltaSyncClientConnectionsLock.WaitOne();
            manager._DeltaSyncClientConnections.Add(client);
            // The lock is released before UpdateCounters, so the refresh runs without holding this
            // list's lock.
            manager._DeltaSyncClientConnectionsLock.Release();
            manager.UpdateCounters();
            exitCode = 0;
            return;
        }

        
        /// <summary>
        /// Ends with exitCode 0 and nothing else.
        /// </summary>
        private static void DefaultEncoderTKINDCOCLASS(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, SalesDataHistory history)
        {
            exitCode = 0;
        }

        
        /// <summary>
        /// Ends with exitCode 0 and nothing else.
        /// </summary>
        private static void EnvironmentWaitCallback(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager)
        {
            exitCode = 0;
        }

        
        /// <summary>
        /// Ends with exitCode 0 and nothing else.
        /// </summary>
        private static void CreateDecryptorDefineSequencePoints(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Guid id)
        {
            exitCode = 0;
        }

        
        /// <summary>
        /// Releases the live sync lock and ends with exitCode 0.
        /// </summary>
        private static void BaseCodePageEncodingDefineResource(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Weapons weapons)
        {
            manager._LiveSyncClientConnectionsLock.Release();
            exitCode = 0;
        }

        
        /// <summary>
        /// Ends with exitCode 0; the lookup, enumerator and fingerprint are not read.
        /// </summary>
        private static void HexPEPlus(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref CommunicationManager.bwx lookup, ref List<PaymentProcessorClient>.Enumerator enumerator, Guid fingerPrint, CommunicationManager manager)
        {
            exitCode = 0;
        }

        
        /// <summary>
        /// Ends with exitCode 0; the lookup and value are not read.
        /// </summary>
        private static void setWriteCreatePageFile(ref int nextState, ref int exitCode, ref int resumeState, ref CommunicationManager.bxb lookup, string value, CommunicationManager manager)
        {
            exitCode = 0;
        }

        
        /// <summary>
        /// Disposes the live sync enumerator and reports exitCode 2.
        /// </summary>
        private static void AcosGetGenericArguments(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Target target)
        {
            enumerator.Dispose();
            exitCode = 2;
        }

        
        /// <summary>
        /// Starts the connect state's vtb on the thread pool without awaiting it, so the step
        /// returns while that work runs. It then branches on Information logging: 135 when enabled,
        /// 136 otherwise.
        /// </summary>
        private static bool CompletedIRunningObjectTable(ref int nextState, ref int exitCode, ref int resumeState, ref CommunicationManager.bxg connectState, CommunicationManager manager, IPAddress clientIP, Guid fingerPrint, int port)
        {
            Task.Run(connectState.vtb);
            nextState = manager._Log.IsEnabled(LogLevel.Information) ? 135 : 136;
            return default;
        }

        
        /// <summary>
        /// Branches on whether a delta sync connection already exists for the lookup's client IP:
        /// 124 if one does, 125 if not. The IP comes from the lookup object, not the clientIP
        /// parameter, so an earlier step must have filled it in.
        /// </summary>
        private static bool TraceSynchronousWorkStartSurrogateEncoder(ref int nextState, ref int exitCode, ref int resumeState, ref CommunicationManager.bxe lookup, ref BrivevioDnsServerResponse host, CommunicationManager manager, IPAddress clientIP, Guid fingerPrint, int port)
        {
            nextState = manager.DeltaSyncClientConnectionExists(lookup.clientIP) ? 124 : 125;
            return default;
        }

        
        /// <summary>
        /// Unconditional jump to 547.
        /// </summary>
        private static void OfflineInlineI(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, List<WalletTransactionHistory> transactions)
        {
            nextState = 547;
        }

        
        /// <summary>
        /// Disposes the live sync enumerator and reports exitCode 3.
        /// </summary>
        private static void ResourceSetAddOpcode(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, SalesDataHistory history)
        {
            enumerator.Dispose();
            exitCode = 3;
        }

        
        /// <summary>
        /// Drops the manager's DNS responder and reader references; afterwards the advertising step
        /// finds no responder and ends without calling it.
        /// </summary>
        private static void NoKeyDeploymentId(ref int nextState, ref int exitCode, ref int resumeState, CommunicationManager manager)
        {
            manager._BrivevioDnsResponder = null;
            manager._DnsReader = null;
            exitCode = 0;
        }

        
        /// <summary>
        /// Ends with exitCode 0 and nothing else.
        /// </summary>
        private static void AddKeywordPOLICYLOOKUPNAMES(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<LiveSyncClient>.Enumerator enumerator, CommunicationManager manager, Target target)
        {
            exitCode = 0;
            return;
        }

        
        /// <summary>
        /// Branches on the engine's hub role: 87 for a hub processor, 99 otherwise.
        /// </summary>
        private static bool EnterprisePolicyLevelTaskWaitContinuationComplete(ref int nextState, ref int exitCode, ref int resumeState, ref eMessageType messageType, BrivevioDnsServerResponse host, CommunicationManager manager)
        {
            nextState = App.Engine.IsHubProcessor ? 87 : 99;
            return default;
        }

        
        /// <summary>
        /// Loop body over matching hosts: copies the host's last-seen time, logs it, then advances
        /// to 166 for the next host or 169 at the end.
        /// </summary>
        private static void RemoveChildPOLICYLOOKUPNAMES(ref int nextState, ref int exitCode, ref int resumeState, Exception exception, ref List<BrivevioDnsServerResponse> hosts, ref DateTime now, ref DateTime lastSeen, ref List<BrivevioDnsServerResponse>.Enumerator enumerator, ref BrivevioDnsServerResponse host, CommunicationManager manager, IPAddress address, eMessageType messageType)
        {
            lastSeen = host.LastSeen;
            // The time is written as year-month-day with a 24-hour clock and seconds; the IP is
            // turned to a string before logging.
            manager._Log.LogDebug("Connection updated: {hostName} ( {ip} ). Last seen: {lastseen}", host.HostName, host.ClientIP.ToString(), lastSeen.ToString("yyyy-MM-dd HH:mm:ss"));
            int state = enumerator.MoveNext() ? 166 : 169;
            nextState = state;
        }

        
        /// <summary>
        /// Advances the delta sync scan index: 258 while it is below the connection count, 264 once
        /// it passes the end. With 2 connections and index 1, index becomes 2 and the scan ends at
        /// 264.
        /// </summary>
        private static void MoveFileSourceLength(ref int nextState, ref int exitCode, ref int resumeState, ref int index, CommunicationManager manager, ref DeltaSyncClient client)
        {
            index += 1;
            nextState = index < manager._DeltaSyncClientConnections.Count ? 258 : 264;
        }
    }
}
