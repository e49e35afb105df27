/*
 * Describes one station's DNS responder announcement: its name, host name, address, app version,
 * device name, an identifier, a list of ports and a one-byte feature mask in which each bit marks
 * a role. Role properties and Is… methods read single bits of Features, and SetFeature sets or
 * clears them, so all role state lives in that one byte. Static GetMessageType maps a SyncClient
 * subtype to an eMessageType, and GetPort maps that value to a port from CommunicationPorts. A
 * second set of static helpers takes next, status and context by reference. Their getters and
 * setters reach the private fields directly and set status to 0, while their branch helpers write
 * a target number into next.
 */
using System;
using System.Collections.Generic;
using PrinoVex.Communication;

namespace PrinoVex.Communication.Models
{
    internal partial class DnsResponderAnnounce
    {
        /// <summary>
        /// Values 1 to 4 match the four client types tested in GetMessageType. not_defined is 0,
        /// the default of the enum, and GetPort turns it into port 0.
        /// </summary>
        public enum eMessageType
        {
            not_defined = 0,
            delta_sync_port = 1,
            live_sync_port = 2,
            payment_processor_port = 3,
            mobile_announce_port = 4,
        };
        /// <summary>
        /// _name, _hostName, _address and _deviceName have no public property here, so only the
        /// static Get/Set helpers below reach them. _version is also reached through AppVersion.
        /// </summary>
        private string _name;
        private string _hostName;
        private string _address;
        private string _version;
        private string _deviceName;
        /// <summary>
        /// A public field rather than a property, so it stays Guid.Empty until a caller assigns it.
        /// </summary>
        public Guid CID;
        /// <summary>
        /// Backing byte for Features. SetFeatureByte writes it directly and bypasses the property,
        /// with the same effect.
        /// </summary>
        private byte _featureByte;
        /// <summary>
        /// This field can be null. Ports creates an empty list on first read, but GetPortList reads
        /// the field directly, so it returns null if Ports was never read or was last set to null.
        /// </summary>
        private List<int> _portList;
        private static nint[] _handles;
        static DnsResponderAnnounce() { AllowDecimalPointTypeCode(); }

        private static void AllowDecimalPointTypeCode() { }

        // One bit of Features per role the announcing station offers.
        private const byte DeltaSyncServerBit = 1, LiveSyncServerBit = 2, HubProcessorBit = 4, PaymentProcessorBit = 8, MobileAnnounceProcessorBit = 16;

        /// <summary>
        /// A true value ORs the bit in, and a false value ANDs with its complement, keeping all
        /// other bits. For example, Features 5 with bit 4 and false gives 5 &amp; ~4 = 1, and
        /// Features 5 with bit 2 and true gives 5 | 2 = 7.
        /// </summary>
        private void SetFeature(byte bit, bool value) => Features = (byte)(value ? Features | bit : Features & ~bit);

        public byte Features { get => _featureByte; set => _featureByte = value; }

        /// <summary>
        /// Reading never yields null, because ??= stores a new empty list whenever _portList is
        /// null. The first read therefore also sets the field.
        /// </summary>
        public List<int> Ports { get => _portList ??= new List<int>(); set => _portList = value; }

        public string AppVersion { get => _version; set => _version = value; }

        /// <summary>
        /// Each role property reads through its Is… method (HubProcessor tests its bit inline) and
        /// writes through SetFeature. Setting one role therefore leaves the bits of the other roles
        /// unchanged.
        /// </summary>
        public bool DeltaSyncServer { get => IsDeltaSyncServer(); set => SetFeature(DeltaSyncServerBit, value); }

        public bool LveSyncServer { get => IsLiveSyncServer(); set => SetFeature(LiveSyncServerBit, value); }

        public bool HubProcessor { get => (Features & HubProcessorBit) != 0; set => SetFeature(HubProcessorBit, value); }

        public bool PaymentProcessor { get => IsPaymentProcessor(); set => SetFeature(PaymentProcessorBit, value); }

        public bool MobileAnnounceProcessor { get => IsMobileAnnounceProcessor(); set => SetFeature(MobileAnnounceProcessorBit, value); }

        public bool IsDeltaSyncServer() => (Features & DeltaSyncServerBit) != 0;

        public bool IsLiveSyncServer() => (Features & LiveSyncServerBit) != 0;

        public bool IsPaymentProcessor() => (Features & PaymentProcessorBit) != 0;

        public bool IsMobileAnnounceProcessor() => (Features & MobileAnnounceProcessorBit) != 0;

        /// <summary>
        /// These port getters return values from CommunicationPorts. They give the same result for
        /// every instance, whatever its Ports or Features hold.
        /// </summary>
        public int GetDeltaSyncPort() => CommunicationPorts.DeltaSyncPort;

        public int GetLiveSyncPort() => CommunicationPorts.LiveSyncPort;

        public int GetPaymentProcessorPort() => CommunicationPorts.PaymentProcessorPort;

        public int GetMobileAnnouncePort() => CommunicationPorts.MobileAnnouncePort;

        /// <summary>
        /// The service a client of this type talks to.
        /// </summary>
        public static eMessageType GetMessageType(SyncClient client) => client switch
        {
            DeltaSyncClient => eMessageType.delta_sync_port,
            LiveSyncClient => eMessageType.live_sync_port,
            PaymentProcessorClient => eMessageType.payment_processor_port,
            MobileAnnounceClient => eMessageType.mobile_announce_port,
            _ => eMessageType.not_defined,
        };

        /// <summary>
        /// The port of the service a client of this type talks to; 0 when none applies.
        /// </summary>
        public static int GetPort(SyncClient client) => GetMessageType(client) switch
        {
            eMessageType.delta_sync_port => CommunicationPorts.DeltaSyncPort,
            eMessageType.live_sync_port => CommunicationPorts.LiveSyncPort,
            eMessageType.payment_processor_port => CommunicationPorts.PaymentProcessorPort,
            eMessageType.mobile_announce_port => CommunicationPorts.MobileAnnouncePort,
            _ => 0,
        };
        /// <summary>
        /// Reads Ports[0] through the lazy property. On an empty list the List indexer throws
        /// ArgumentOutOfRangeException, so a caller needs Count &gt; 0 first, which is what
        /// BranchOnHasPorts tests.
        /// </summary>
        private static Int32 GetFirstPort(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { int port = announce.Ports[0]; status = 0; return port; }
        /// <summary>
        /// Sets next to 50 when Ports has at least one entry, or 49 when it is empty, and leaves
        /// status unchanged. Here a true test maps to the higher number, the reverse of the
        /// BranchOnCondition helpers, where true gives the base.
        /// </summary>
        private static Int32 BranchOnHasPorts(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { next = ((announce.Ports.Count > 0) ? 1 : 0) * 1 + 49; return 0; }
        /// <summary>
        /// Clears bit 2 (LiveSyncServerBit) with 253, the byte complement of 2, so Features 7
        /// becomes 5. Every Clear helper uses 255 minus its bit as the mask.
        /// </summary>
        private static void ClearFeature2(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features & 253); status = 0; }
        private static String GetAddress(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { String value = announce._address; status = 0; return value; }
        /// <summary>
        /// Replaces the whole mask at once, so every role takes its bit from value. For example,
        /// value 12 turns on HubProcessor and PaymentProcessor (4 + 8) and turns every other bit
        /// off.
        /// </summary>
        private static void SetFeatureByte(ref int next, ref int status, ref int context, DnsResponderAnnounce announce, Byte value) { announce._featureByte = value; status = 0; }
        /// <summary>
        /// Bit 4 is HubProcessorBit. ORing it in keeps all other bits.
        /// </summary>
        private static void SetFeature4(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features | 4); status = 0; }
        /// <summary>
        /// A payment processor gives next 58, and anything else gives 61. Unlike the one-step
        /// branches, this helper steps by 3.
        /// </summary>
        private static Int32 BranchOnPaymentProcessor(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { int branch = announce.IsPaymentProcessor() ? 0 : 1; next = branch * 3 + 58; return 0; }
        private static String GetHostName(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { String value = announce._hostName; status = 0; return value; }
        /// <summary>
        /// next becomes 65 when Ports holds two or more entries, otherwise 64. Reading Ports here
        /// creates the list if the field was null.
        /// </summary>
        private static Int32 BranchOnMultiplePorts64(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { next = ((announce.Ports.Count > 1) ? 1 : 0) * 1 + 64; return 0; }
        private static void ClearFeature64(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features & 191); status = 0; }
        /// <summary>
        /// A PaymentProcessorClient, including any subclass, gives next 81. Any other client,
        /// including null, gives 82, because is returns false for null.
        /// </summary>
        private static Int32 BranchOnPaymentProcessorClient81(ref int next, ref int status, ref int context, SyncClient client) { int branch = (client is PaymentProcessorClient) ? 0 : 1; next = branch * 1 + 81; return 0; }
        /// <summary>
        /// Needs Ports.Count of at least 4, or the indexer throws. The BranchOnMultiplePorts
        /// helpers only test Count &gt; 1, which covers GetSecondPort but not this read.
        /// </summary>
        private static Int32 GetFourthPort(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { int port = announce.Ports[3]; status = 0; return port; }
        private static DnsResponderAnnounce.eMessageType GetLiveSyncMessageType(ref int next, ref int status, ref int context, SyncClient client) { status = 0; return eMessageType.live_sync_port; }
        /// <summary>
        /// The same bit HubProcessor tests. For a single-bit mask, comparing with == 4 gives the
        /// same answer as comparing with != 0.
        /// </summary>
        private static Boolean HasFeature4(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { Boolean result = (announce.Features & 4) == 4; status = 0; return result; }
        /// <summary>
        /// Bits 32, 64 and 128 have no named constant or property in this class. The HasFeature,
        /// SetFeature and ClearFeature helpers numbered 32, 64 and 128 are the only members here
        /// that act on those bits one at a time.
        /// </summary>
        private static Boolean HasFeature32(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { Boolean result = (announce.Features & 32) == 32; status = 0; return result; }
        /// <summary>
        /// The NoResult helpers and NoClientResult only report success. Each sets status to 0 and
        /// returns 0, leaving next as it was.
        /// </summary>
        private static Int32 NoResult1(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { status = 0; return 0; }
        private static Boolean HasFeature16(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { Boolean result = (announce.Features & 16) == 16; status = 0; return result; }
        /// <summary>
        /// Unlike Ports, this reads the field itself, so it can return null.
        /// </summary>
        private static List<int> GetPortList(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { List<int> value = announce._portList; status = 0; return value; }
        /// <summary>
        /// Each BranchOnCondition helper maps true to its base number and false to base + 1, here
        /// 32 or 33. Unlike the getters and setters, these helpers leave status as it was.
        /// </summary>
        private static void BranchOnCondition32(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { int branch = condition ? 0 : 1; next = branch * 1 + 32; }
        /// <summary>
        /// Like every other getter here, this one sets status to 0, so a caller that tests status
        /// will treat a name read the same as the other reads.
        /// </summary>
        private static String GetName(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { String value = announce._name; status = 0; return value; }
        /// <summary>
        /// The port is read into a ushort local, so it lies in 0–65535 before being widened to
        /// Int32. The result is the same for every client passed in.
        /// </summary>
        private static Int32 GetDeltaSyncPort(ref int next, ref int status, ref int context, SyncClient client) { ushort port = CommunicationPorts.DeltaSyncPort; status = 0; return port; }
        private static void SetAddress(ref int next, ref int status, ref int context, DnsResponderAnnounce announce, String value) { announce._address = value; status = 0; }
        /// <summary>
        /// Tests the same bit as IsPaymentProcessor.
        /// </summary>
        private static Boolean HasFeature8(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { Boolean result = (announce.Features & 8) == 8; status = 0; return result; }
        private static void SetFeature32(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features | 32); status = 0; }
        private static void SetFeature8(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features | 8); status = 0; }
        private static Int32 NoResult2(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { status = 0; return 0; }
        private static void SetFeature16(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features | 16); status = 0; }
        /// <summary>
        /// A MobileAnnounceClient gives next 83, and anything else gives 84.
        /// </summary>
        private static Int32 BranchOnMobileAnnounceClient83(ref int next, ref int status, ref int context, SyncClient client) { int branch = (client is MobileAnnounceClient) ? 0 : 1; next = branch * 1 + 83; return 0; }
        private static String GetDeviceName(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { String value = announce._deviceName; status = 0; return value; }
        private static Boolean HasFeature1(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { Boolean result = (announce.Features & 1) == 1; status = 0; return result; }
        private static void BranchOnCondition40(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { int branch = condition ? 0 : 1; next = branch * 1 + 40; }
        /// <summary>
        /// A mobile announce processor gives next 63, and anything else gives 66, stepping by 3
        /// like the other role branches.
        /// </summary>
        private static Int32 BranchOnMobileAnnounceProcessor(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { int branch = announce.IsMobileAnnounceProcessor() ? 0 : 1; next = branch * 3 + 63; return 0; }
        private static Int32 GetMobileAnnouncePort(ref int next, ref int status, ref int context, SyncClient client) { ushort port = CommunicationPorts.MobileAnnouncePort; status = 0; return port; }
        /// <summary>
        /// Reads the field directly and gives the same value as Features.
        /// </summary>
        private static Byte GetFeatureByte(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { Byte value = announce._featureByte; status = 0; return value; }
        /// <summary>
        /// 254 keeps every bit except 1 (DeltaSyncServerBit), so Features 3 becomes 2.
        /// </summary>
        private static void ClearFeature1(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features & 254); status = 0; }
        private static void ClearFeature4(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features & 251); status = 0; }
        private static Int32 NoResult3(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { status = 0; return 0; }
        private static DnsResponderAnnounce.eMessageType GetDeltaSyncMessageType(ref int next, ref int status, ref int context, SyncClient client) { status = 0; return eMessageType.delta_sync_port; }
        /// <summary>
        /// Count &gt; 1 gives next 60, otherwise 59.
        /// </summary>
        private static Int32 BranchOnMultiplePorts59(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { next = ((announce.Ports.Count > 1) ? 1 : 0) * 1 + 59; return 0; }
        private static Int32 NoResult4(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { status = 0; return 0; }
        private static void SetDeviceName(ref int next, ref int status, ref int context, DnsResponderAnnounce announce, String value) { announce._deviceName = value; status = 0; }
        /// <summary>
        /// 239 is 255 − 16, so only MobileAnnounceProcessorBit is cleared.
        /// </summary>
        private static void ClearFeature16(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features & 239); status = 0; }
        private static void SetFeature2(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features | 2); status = 0; }
        /// <summary>
        /// Needs Ports.Count of at least 2, which is what the BranchOnMultiplePorts helpers test.
        /// </summary>
        private static Int32 GetSecondPort(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { int port = announce.Ports[1]; status = 0; return port; }
        /// <summary>
        /// Returns not_defined for every client, because the type test only chooses next: 68 for a
        /// LiveSyncClient and 69 otherwise. The message type itself comes only from the
        /// Get…MessageType helpers.
        /// </summary>
        private static DnsResponderAnnounce.eMessageType BranchOnLiveSyncClient68(ref int next, ref int status, ref int context, SyncClient client) { int branch = (client is LiveSyncClient) ? 0 : 1; next = branch * 1 + 68; return eMessageType.not_defined; }
        private static Int32 GetThirdPort(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { int port = announce.Ports[2]; status = 0; return port; }
        private static Boolean HasFeature2(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { Boolean result = (announce.Features & 2) == 2; status = 0; return result; }
        private static String GetVersion(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { String value = announce._version; status = 0; return value; }
        private static void SetHostName(ref int next, ref int status, ref int context, DnsResponderAnnounce announce, String value) { announce._hostName = value; status = 0; }
        /// <summary>
        /// A delta sync server gives next 53, and anything else gives 56.
        /// </summary>
        private static Int32 BranchOnDeltaSyncServer(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { int branch = announce.IsDeltaSyncServer() ? 0 : 1; next = branch * 3 + 53; return 0; }
        private static void SetFeature64(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features | 64); status = 0; }
        private static void SetFeature1(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features | 1); status = 0; }
        private static Int32 NoResult5(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { status = 0; return 0; }
        private static void BranchOnCondition28(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { int branch = condition ? 0 : 1; next = branch * 1 + 28; }
        /// <summary>
        /// Gives next 70 for a DeltaSyncClient and 71 otherwise. Like the other branch helpers that
        /// return eMessageType, it always returns not_defined.
        /// </summary>
        private static DnsResponderAnnounce.eMessageType BranchOnDeltaSyncClient70(ref int next, ref int status, ref int context, SyncClient client) { int branch = (client is DeltaSyncClient) ? 0 : 1; next = branch * 1 + 70; return eMessageType.not_defined; }
        private static Boolean HasFeature64(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { Boolean result = (announce.Features & 64) == 64; status = 0; return result; }
        /// <summary>
        /// 223 is 255 − 32, so only bit 32 is cleared.
        /// </summary>
        private static void ClearFeature32(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features & 223); status = 0; }
        private static DnsResponderAnnounce.eMessageType GetPaymentProcessorMessageType(ref int next, ref int status, ref int context, SyncClient client) { status = 0; return eMessageType.payment_processor_port; }
        private static Int32 GetPaymentProcessorPort(ref int next, ref int status, ref int context, SyncClient client) { ushort port = CommunicationPorts.PaymentProcessorPort; status = 0; return port; }
        private static DnsResponderAnnounce.eMessageType GetMobileAnnounceMessageType(ref int next, ref int status, ref int context, SyncClient client) { status = 0; return eMessageType.mobile_announce_port; }
        private static Int32 NoResult6(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { status = 0; return 0; }
        private static void BranchOnCondition20(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { int branch = condition ? 0 : 1; next = branch * 1 + 20; }
        private static void BranchOnCondition24(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { int branch = condition ? 0 : 1; next = branch * 1 + 24; }
        private static Int32 NoResult7(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { status = 0; return 0; }
        private static DnsResponderAnnounce.eMessageType BranchOnPaymentProcessorClient72(ref int next, ref int status, ref int context, SyncClient client) { int branch = (client is PaymentProcessorClient) ? 0 : 1; next = branch * 1 + 72; return eMessageType.not_defined; }
        private static Int32 NoResult8(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { status = 0; return 0; }
        private static void BranchOnCondition16(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { int branch = condition ? 0 : 1; next = branch * 1 + 16; }
        private static Int32 NoClientResult(ref int next, ref int status, ref int context, SyncClient client) { status = 0; return 0; }
        /// <summary>
        /// Gives next 77 for a LiveSyncClient and 78 otherwise. The Int32 type branches at 77, 79,
        /// 81 and 83 cover the same four client types as the eMessageType branches at 68, 70, 72
        /// and 74.
        /// </summary>
        private static Int32 BranchOnLiveSyncClient77(ref int next, ref int status, ref int context, SyncClient client) { int branch = (client is LiveSyncClient) ? 0 : 1; next = branch * 1 + 77; return 0; }
        /// <summary>
        /// Storing null here is allowed. The next Ports read then replaces it with a new empty
        /// list.
        /// </summary>
        private static void SetPortList(ref int next, ref int status, ref int context, DnsResponderAnnounce announce, List<int> value) { announce._portList = value; status = 0; }
        private static DnsResponderAnnounce.eMessageType BranchOnMobileAnnounceClient74(ref int next, ref int status, ref int context, SyncClient client) { int branch = (client is MobileAnnounceClient) ? 0 : 1; next = branch * 1 + 74; return eMessageType.not_defined; }
        /// <summary>
        /// Count &gt; 1 gives next 55, otherwise 54.
        /// </summary>
        private static Int32 BranchOnMultiplePorts54(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { next = ((announce.Ports.Count > 1) ? 1 : 0) * 1 + 54; return 0; }
        private static Boolean HasFeature128(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { Boolean result = (announce.Features & 128) == 128; status = 0; return result; }
        private static void SetVersion(ref int next, ref int status, ref int context, DnsResponderAnnounce announce, String value) { announce._version = value; status = 0; }
        private static void SetFeature128(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features | 128); status = 0; }
        /// <summary>
        /// 127 clears only the top bit, so Features 200 becomes 72.
        /// </summary>
        private static void ClearFeature128(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features & 127); status = 0; }
        /// <summary>
        /// Gives the same result as the discard arm of GetMessageType.
        /// </summary>
        private static DnsResponderAnnounce.eMessageType GetUndefinedMessageType(ref int next, ref int status, ref int context, SyncClient client) { status = 0; return eMessageType.not_defined; }
        private static void BranchOnCondition36(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { int branch = condition ? 0 : 1; next = branch * 1 + 36; }
        private static void ClearFeature8(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { announce.Features = (Byte)(announce.Features & 247); status = 0; }
        private static Int32 GetLiveSyncPort(ref int next, ref int status, ref int context, SyncClient client) { ushort port = CommunicationPorts.LiveSyncPort; status = 0; return port; }
        private static void BranchOnCondition44(ref int next, ref int status, ref int context, Boolean condition, DnsResponderAnnounce announce) { int branch = condition ? 0 : 1; next = branch * 1 + 44; }
        /// <summary>
        /// A live sync server gives next 48, and anything else gives 51.
        /// </summary>
        private static Int32 BranchOnLiveSyncServer(ref int next, ref int status, ref int context, DnsResponderAnnounce announce) { int branch = announce.IsLiveSyncServer() ? 0 : 1; next = branch * 3 + 48; return 0; }
        private static Int32 BranchOnDeltaSyncClient79(ref int next, ref int status, ref int context, SyncClient client) { int branch = (client is DeltaSyncClient) ? 0 : 1; next = branch * 1 + 79; return 0; }
        /// <summary>
        /// Like the other field setters, this assigns the value without checks, so null or an empty
        /// string is stored as given, and it sets status to 0.
        /// </summary>
        private static void SetName(ref int next, ref int status, ref int context, DnsResponderAnnounce announce, String value) { announce._name = value; status = 0; }
    }
}
