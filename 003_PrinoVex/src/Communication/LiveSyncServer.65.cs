/*
 * Receives framed JSON requests from a sync peer over TCP and applies them to the local data
 * through the Sync methods. ReceiveFramedRequestUntilTerminator drains a NetworkStream until
 * LiveSyncClient.MessagePackTerminator appears. On the way it acknowledges weapon-handout chunks,
 * and on timeout it falls back to looser decoding. processRequest resolves the peer's exchange
 * port and passes the text to its overload. Start deserializes a ClientServerRequest and
 * dispatches on its Type: it runs add, edit or delete handlers, answers handout requests on the
 * same client, pushes generated PDFs back over a new socket, and handles socket key exchange.
 * After most request types it starts a change check and a timestamped live-shooting database copy.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Services;
using PrinoVex.Methods.Payment;
using PrinoVex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Every catch block in this file calls this with a short operation tag and the caught
        /// exception. The body only discards both values, so nothing is recorded and control
        /// returns straight to the caller.
        /// </summary>
        private static void LogSyncException(string operation, Exception? ex)
        {
            _ = operation;
            _ = ex;
        }

        /// <summary>Bij langzame payloads: wachten < Communication.SyncPayloadWaitCapSeconds (CommunicationSync.xaml) en verbinding open houden — geen snelle retry na timeout.</summary>
        private const int ProcessRequestSocketWaitMs = 3_600_000;
        /// <summary>Inkomende pakketten op volgorde verwerken zodat opeenvolgende Send-calls op Android/kwetsbare stacks niet door elkaar lopen.</summary>
        private static readonly object ProcessRequestSendLock = new();

        private TcpListener tcpListener;
        private IPAddress ipAddress;
        private int portNumber;
        private bool isRunning;
        private Task runningTask;
        public int SyncSocket { get; set; }
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>Per IPv4: voorkomt dat elke TCP-verbinding een extra volledig <see cref="Sync"/> start terwijl naam/versie nog niet in DB staan — cascade EF↔SQLite (MIUI/Xiaomi).</summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> SyncConnectionLocks = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the one semaphore kept for a remote address, keyed by its string form. GetOrAdd
        /// stores a single SemaphoreSlim(1, 1) per key, so every connection from the same address
        /// shares one gate that admits one holder at a time. The case-insensitive comparer makes
        /// IPv6 text that differs only in hex letter case map to the same entry. No shown code
        /// removes entries, so each distinct address keeps its semaphore for the life of the
        /// process.
        /// </summary>
        private static SemaphoreSlim SyncConnectionLockFor(IPAddress remote)
        {
            var key = remote.ToString();
            return SyncConnectionLocks.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        }

        /// <summary>
        /// Removes the transport framing from a received string. It first cuts everything from the
        /// first terminator onward, then drops one leading prefix. Because the cut happens first, a
        /// prefix that follows the terminator (as in the ack frames built below: body + terminator
        /// + prefix) is discarded with the tail, and "prefix + body + terminator + prefix" becomes
        /// "body". Null or empty input is returned unchanged.
        /// </summary>
        private static string StripMessagePackFrame(string stream)
        {
            if (string.IsNullOrEmpty(stream))
                return stream;
            // Both markers are constants on LiveSyncClient, so the sender and this parser always
            // agree on the same framing strings.
            const string term = Communication.LiveSyncClient.MessagePackTerminator;
            var termIdx = stream.IndexOf(term, StringComparison.Ordinal);
            if (termIdx >= 0)
                stream = stream.Substring(0, termIdx);
            const string prefix = Communication.LiveSyncClient.MessagePackPrefix;
            if (stream.StartsWith(prefix, StringComparison.Ordinal))
                stream = stream.Substring(prefix.Length);
            return stream;
        }

        /// <summary>
        /// Volledige ontvangst voor één client (protocol <see cref="Communication.LiveSyncClient.MessagePackTerminator"/>).
        /// Eerst JSON-blok proberen (sluit NUL-filter dat grote payloads kan afkappen). Herhaalde <see cref="NetworkStream.Read"/>
        /// met timeout zodat we blijven aftappen tot na terminator of einde gracietijd.
        /// </summary>
        private static (string message, string? weaponHandoutRequestId) ReceiveFramedRequestUntilTerminator(
            System.Net.Sockets.NetworkStream stream,
            int readTimeoutMs,
            ILiveSyncLog? logContext)
        {
            const int maxTotalBytes = 64 * 1024 * 1024;
            // Accumulates every chunk read from the socket. The loop decodes the whole buffer
            // again after each read, so terminator and request-id checks always see the complete
            // message so far and not only the latest chunk.
            var total = new ByteBuffer(1024);
            // Fixed 64 KiB read buffer reused for every Read call; only the first n bytes of each
            // read are appended.
            var chunk = new byte[65536];
            // Overall read deadline, which starts at readTimeoutMs. Each successful read moves it
            // to SocketTimeoutMs from that moment (see below), so after the first byte it acts as
            // an idle timeout and not a total one.
            var deadline = DateTime.UtcNow.AddMilliseconds(readTimeoutMs);
            // Na Flush() blijft één ChunkSend soms even niet leesbaar; eerst vaste minimum, daarna verlenging i.v.m. trage verbindingen / grote payloads.
            var minPostFlushDeadline = DateTime.UtcNow.Add(TimeSpan.FromSeconds(120));
            // Stays false until the first bytes arrive. It then shortens the idle poll from 100 ms
            // to 25 ms, so that once a transfer has started the following chunks are picked up
            // sooner.
            var multiChunk = false;
            while (DateTime.UtcNow < deadline)
            {
                // With nothing readable, buffered data is checked for completion. The loop ends
                // early when the decoded text already contains the terminator, or when the fixed
                // 120-second minimum set at entry has passed. That minimum is never extended,
                // unlike deadline.
                if (!stream.DataAvailable)
                {
                    if (total.Length > 0)
                    {
                        // A completed handout chunk is decoded from all buffered bytes. Otherwise
                        // only the JSON portion returned by ReadJsonDataOnly is decoded for the
                        // terminator test.
                        var partial = total.WeaponHandoutChunkComplete()
                            ? Encoding.UTF8.GetString(total.Read(total.Length))
                            : Encoding.UTF8.GetString(total.ReadJsonDataOnly());
                        if (
                            partial.Contains(Communication.LiveSyncClient.MessagePackTerminator, StringComparison.Ordinal)
                            || DateTime.UtcNow >= minPostFlushDeadline
                        )
                            break;
                    }
                    // Polling sleep. It blocks the calling thread, so each pending receive holds a
                    // thread until data arrives or a deadline passes.
                    Thread.Sleep(multiChunk ? 25 : 100);
                    continue;
                }

                // DataAvailable was true, so Read returns the bytes already queued. A result of
                // zero means the peer closed the connection, which ends the loop and goes to the
                // fallback handling below.
                var n = stream.Read(chunk, 0, chunk.Length);
                if (n <= 0)
                    break;
                total.Send(chunk.AsSpan(0, n));
                multiChunk = true;
                // Worked example: if data arrives at t = 10 s, the loop now runs until 10 s +
                // SocketTimeoutMs, whatever readTimeoutMs was at entry.
                deadline = DateTime.UtcNow.AddMilliseconds(Communication.LiveSyncClient.SocketTimeoutMs);

                // The full text so far is stored on the log context (when one is given) before any
                // parsing, so the last received message is visible even if later steps fail.
                var raw = Encoding.UTF8.GetString(total.Read(total.Length));
                if (logContext != null)
                    logContext.LastReceivedMessage = raw;
                // A request id marks a weapon-handout message. Without one, the message is an
                // ordinary request: it is returned raw, framing included, as soon as the
                // terminator has arrived, and otherwise reading continues.
                var reqId = WeaponHandoutChunkHelper.TryGetRequestIdFromJson(raw);
                var requestComplete = raw.Contains(Communication.LiveSyncClient.MessagePackTerminator, StringComparison.Ordinal);
                if (string.IsNullOrEmpty(reqId))
                {
                    if (requestComplete)
                        return (raw, null);
                    continue;
                }

                // Chunked handout path. When receive-phase acks are on, each chunk except the
                // final complete chunk is answered with an ack frame built as ack body +
                // terminator + prefix. The write and Flush happen inline on the same stream before
                // the next read.
                if (WeaponHandoutChunkHelper.IsChunk(raw))
                {
                    if (WeaponHandoutChunkHelper.IsReceivePhaseAckEnabled() && !WeaponHandoutChunkHelper.IsReceivePhaseCompleteChunk(raw))
                    {
                        var ackBytes = Encoding.UTF8.GetBytes(
                            WeaponHandoutChunkHelper.BuildReceivePhaseAckChunk(reqId)
                                + LiveSyncClient.MessagePackTerminator
                                + LiveSyncClient.MessagePackPrefix);
                        stream.Write(ackBytes, 0, ackBytes.Length);
                        stream.Flush();
                    }
                    if (requestComplete)
                        return (total.Read(total.Length).ToText() ?? "", reqId);
                    continue;
                }

                // Geen .dsvchunk in stream (o.a. iOS/grote payload) — wacht op alle TCP-reads en geef ruwe UTF-8 terug aan processRequest.
                if (requestComplete)
                    return (total.Read(total.Length).ToText() ?? "", reqId);
            }

            // This point is reached by the deadline, the 120-second minimum or a closed
            // connection. With nothing buffered, a warning is logged and an empty message is
            // returned, which processRequest ignores because of its empty-string guard.
            if (total.Length == 0)
            {
                logContext?.Warning("ReceiveFramedRequestUntilTerminator: timeout zonder data (bron IP " + logContext.SourceIp + ").");
                return (string.Empty, null);
            }

            // Late check for a handout chunk that completed just as the loop ended. It is returned
            // only if its text holds both the terminator and a request id.
            if (total.WeaponHandoutChunkComplete())
            {
                var full = Encoding.UTF8.GetString(total.Read(total.Length));
                if (full.Contains(Communication.LiveSyncClient.MessagePackTerminator, StringComparison.Ordinal))
                {
                    var reqIdLate = WeaponHandoutChunkHelper.TryGetRequestIdFromJson(full);
                    if (!string.IsNullOrEmpty(reqIdLate))
                        return (full, reqIdLate);
                }
            }

            // Second fallback: only the JSON portion, with framing stripped, is returned. It is
            // returned only when that portion contains the terminator and something is left after
            // stripping, so a bare frame with an empty body falls through.
            var onlyJson = Encoding.UTF8.GetString(total.ReadJsonDataOnly());
            var cleaned = StripMessagePackFrame(onlyJson);
            if (onlyJson.Contains(Communication.LiveSyncClient.MessagePackTerminator, StringComparison.Ordinal) && !string.IsNullOrEmpty(cleaned))
                return (cleaned, null);

            // Last resort: all buffered bytes are decoded without any terminator check, after a
            // warning that records the byte count and source.
            var rawUtf = Encoding.UTF8.GetString(total.Read(total.Length));
            logContext?.Warning("ReceiveFramedRequestUntilTerminator: geen terminator na read-loop; bytes=" + total.Length + " (bron " + (logContext?.SourceIp ?? "?") + ").");

            // A chunk that never got its terminator is still acknowledged (when acks are on and it
            // is not the final chunk) and returned with whatever request id it carries. That id
            // may be null if the JSON holds none.
            if (WeaponHandoutChunkHelper.IsChunk(rawUtf))
            {
                if (WeaponHandoutChunkHelper.IsReceivePhaseAckEnabled() && !WeaponHandoutChunkHelper.IsReceivePhaseCompleteChunk(rawUtf))
                {
                    var reqIdAck = WeaponHandoutChunkHelper.TryGetRequestIdFromJson(rawUtf);
                    if (!string.IsNullOrEmpty(reqIdAck))
                    {
                        var ackBytes = Encoding.UTF8.GetBytes(
                            WeaponHandoutChunkHelper.BuildReceivePhaseAckChunk(reqIdAck)
                                + LiveSyncClient.MessagePackTerminator
                                + LiveSyncClient.MessagePackPrefix);
                        stream.Write(ackBytes, 0, ackBytes.Length);
                        stream.Flush();
                    }
                }

                return (rawUtf, WeaponHandoutChunkHelper.TryGetRequestIdFromJson(rawUtf));
            }

            // Anything else is handed back as raw text with no request id, so the caller treats it
            // as an ordinary request.
            return (rawUtf, null);
        }

        /// <param name="remoteEndIP">Bekend eindepunt van deze ontvangst (callback van StartListening).</param>
        private static void processRequest(TcpClient client, string msg, IPAddress? remoteEndIP)
        {
            // A null client or an empty message (for example, the timeout result above) ends
            // processing here without touching the stream.
            if (client == null || string.IsNullOrEmpty(msg))
            {
                return;
            }

            // The port is resolved before the stream is fetched. The client is passed by ref to
            // the overload, whose return value is discarded.
            ushort identifyPort = ResolveExchangePortForSync(client, remoteEndIP);
            NetworkStream tcpStream = client.GetStream();
            _ = processRequest(tcpStream, ref client, msg, identifyPort);
        }

        /// <summary>
        /// Picks the port used to identify the peer. The default is
        /// LiveSyncClient.ExchangeServerPort. The client's live remote port takes priority whenever
        /// it is greater than zero. Only when no such endpoint exists is the port stored in
        /// Preferences for a non-loopback address used. For example, remote port 50123 gives 50123
        /// whatever is stored; no endpoint plus a stored 5050 gives 5050.
        /// </summary>
        private static ushort ResolveExchangePortForSync(TcpClient client, IPAddress? remoteEndIP)
        {
            var identifyPort = (ushort)Communication.LiveSyncClient.ExchangeServerPort;
            if (client.Client.RemoteEndPoint is IPEndPoint ep && ep.Port > 0)
                identifyPort = (ushort)ep.Port;
            else if (remoteEndIP != null && !IPAddress.IsLoopback(remoteEndIP))
                identifyPort = (ushort)Preferences.GetSharedClientServerSocket(remoteEndIP);
            return identifyPort;
        }

        /// <summary>
        /// Builds a LiveSyncClient toward the peer. The third argument is true only when clientType
        /// equals LiveSyncClientType.Server, and a null type gives false.
        /// </summary>
        private static LiveSyncClient GetLiveSyncClientSendForPeer(IPAddress peerIp, ushort identifyPort, LiveSyncClientType? clientType) =>
            new LiveSyncClient(peerIp, identifyPort, clientType == LiveSyncClientType.Server);

        /// <summary>Synthetische <see cref="TcpClient"/> voor <see cref="Sync.ClientSendChanges"/> bij server-push; LAN ziet reeds het eindepunt van de actieve sessie.</summary>
        private static TcpClient? TryCreateClientSocketTowardPeer(IPAddress? remoteIp, ushort identifyPort)
        {
            // Null and loopback addresses return null at once, so push-backs are never made to the
            // local machine. Inside, a first connection to the peer port is opened and closed
            // straight away, and only a second connection is returned. The local IP endpoint only
            // supplies the address family for that second client. Any failure, including a refused
            // connection, returns null, and the caller owns the returned TcpClient.
            if (remoteIp == null || IPAddress.IsLoopback(remoteIp))
                return null;
            try
            {
                var epClient = new IPEndPoint(NetworkHelper.GetIpAddress(), 0);
                var epDaemon = new IPEndPoint(remoteIp, identifyPort);
                var d = new TcpClient(epDaemon.AddressFamily);
                d.Client.Connect(epDaemon);
                d.Close();
                var c = new TcpClient(epClient.AddressFamily);
                c.Client.Connect(epDaemon);
                return c;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Entry point for one decoded request. It is async void, so callers cannot await it or see
        /// its exceptions. Everything runs inside one try, so a bad payload, an invalid RecordID
        /// (new Guid throws) or a null request is only passed to LogSyncException. Such a failure
        /// also skips the change check and database copy at the end.
        /// </summary>
        public static async void Start(TcpClient client, string StreamMessage, bool isStartRequest)
        {
            try
            {            
            // A message that deserializes to null makes the switch below throw, which the outer
            // catch absorbs.
            var wcr = JsonConvert.DeserializeObject<ClientServerRequest>(StreamMessage);
            // Request types with no matching case do nothing here but still reach the change check
            // and database copy after the switch.
            switch (wcr.Type)
            {
                // The shooter-name push is applied only when isStartRequest is true. For any other
                // call the payload is parsed and then ignored.
                case RequestLiveSyncClientConnect.SERVERUPDATESHOOTERNAME: // Naam continue bijwerken bij server wanneer client de naam wijzigd, of bij server-push.
                    var shooterPush = JsonConvert.DeserializeObject<ShooterDataModel>(wcr.Data);
                    if (shooterPush != null && isStartRequest)
                        await Sync.ServerReceiveUpdatedShooterNameAsync(shooterPush, null);
                    break;
                case RequestLiveSyncClientConnect.SERVERRECZEIVEADDNEWATTENDANCEREGISTRATION:
                    var DataAttendance = JsonConvert.DeserializeObject<Attendance>(wcr.Data);
                    // LastUpdated is read as a tick count for the DateTime constructor. A value
                    // outside the valid tick range throws and is caught by the outer handler.
                    await Sync.ServerAddAttendanceRegistrationAsync(new Guid(wcr.RecordID), DataAttendance, new DateTime(wcr.LastUpdated));
                    break;

                // The cases from here on share one pattern. wcr.Data is deserialized into the
                // entity type, and it is passed with wcr.RecordID parsed as a Guid to the matching
                // Sync add, edit or delete method. A null entity from empty Data is passed on
                // unchanged.
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWWEAPONCATEGORY:
                    var dataWeaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(wcr.Data);
                    await Sync.ServerAddWeaponCategoryAsync(new Guid(wcr.RecordID), dataWeaponCategory);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITWEAPONCATEGORY:
                    var dataEditWeaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(wcr.Data);
                    await Sync.ServerEditWeaponCategoryAsync(new Guid(wcr.RecordID), dataEditWeaponCategory);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEWEAPONCATEGORY:
                    var dataDeleteWeaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(wcr.Data);
                    await Sync.ServerDeleteWeaponCategoryAsync(new Guid(wcr.RecordID), dataDeleteWeaponCategory);
                    break;

                // The caliber-type cases here and the singular-named ones further down call the
                // same three Sync methods, so either request type has the same effect.
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWCALIBERTYPES:
                    var dataCaliberTypes = JsonConvert.DeserializeObject<CaliberTypes>(wcr.Data);
                    await Sync.ServerAddCaliberTypesAsync(new Guid(wcr.RecordID), dataCaliberTypes);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITCALIBERTYPES:
                    var dataEditCaliberTypes = JsonConvert.DeserializeObject<CaliberTypes>(wcr.Data);
                    await Sync.ServerEditCaliberTypesAsync(new Guid(wcr.RecordID), dataEditCaliberTypes);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETECALIBERTYPES:
                    var dataDeleteCaliberTypes = JsonConvert.DeserializeObject<CaliberTypes>(wcr.Data);
                    await Sync.ServerDeleteCaliberTypesAsync(new Guid(wcr.RecordID), dataDeleteCaliberTypes);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWCALIBER:
                    var dataCaliber = JsonConvert.DeserializeObject<Caliber>(wcr.Data);
                    await Sync.ServerAddCaliberAsync(new Guid(wcr.RecordID), dataCaliber);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITCALIBER:
                    var dataEditCaliber = JsonConvert.DeserializeObject<Caliber>(wcr.Data);
                    await Sync.ServerEditCaliberAsync(new Guid(wcr.RecordID), dataEditCaliber);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETECALIBER:
                    var dataDeleteCaliber = JsonConvert.DeserializeObject<Caliber>(wcr.Data);
                    await Sync.ServerDeleteCaliberAsync(new Guid(wcr.RecordID), dataDeleteCaliber);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWWEAPON:
                    var dataWeapon = JsonConvert.DeserializeObject<SaveWeaponResponse>(wcr.Data);
                    await Sync.ServerAddWeaponAsync(new Guid(wcr.RecordID), dataWeapon);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITWEAPON:
                    var dataEditWeapon = JsonConvert.DeserializeObject<SaveWeaponResponse>(wcr.Data);
                    await Sync.ServerEditWeaponAsync(new Guid(wcr.RecordID), dataEditWeapon);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEWEAPON:
                    var dataDeleteWeapon = JsonConvert.DeserializeObject<SaveWeaponResponse>(wcr.Data);
                    await Sync.ServerDeleteWeaponAsync(new Guid(wcr.RecordID), dataDeleteWeapon);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWAMMUNITIONCATEGORIES:
                    var dataAmmunitionCategories = JsonConvert.DeserializeObject<AmmunitionCategories>(wcr.Data);
                    await Sync.ServerAddAmmunitionCategoriesAsync(new Guid(wcr.RecordID), dataAmmunitionCategories);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITAMMUNITIONCATEGORIES:
                    var dataEditAmmunitionCategories = JsonConvert.DeserializeObject<AmmunitionCategories>(wcr.Data);
                    await Sync.ServerEditAmmunitionCategoriesAsync(new Guid(wcr.RecordID), dataEditAmmunitionCategories);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEAMMUNITIONCATEGORIES:
                    var dataDeleteAmmunitionCategories = JsonConvert.DeserializeObject<AmmunitionCategories>(wcr.Data);
                    await Sync.ServerDeleteAmmunitionCategoriesAsync(new Guid(wcr.RecordID), dataDeleteAmmunitionCategories);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWAMMUNITION:
                    var dataAmmunition = JsonConvert.DeserializeObject<Ammunition>(wcr.Data);
                    await Sync.ServerAddAmmunitionAsync(new Guid(wcr.RecordID), dataAmmunition);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITAMMUNITION:
                    var dataEditAmmunition = JsonConvert.DeserializeObject<Ammunition>(wcr.Data);
                    await Sync.ServerEditAmmunitionAsync(new Guid(wcr.RecordID), dataEditAmmunition);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEAMMUNITION:
                    var dataDeleteAmmunition = JsonConvert.DeserializeObject<Ammunition>(wcr.Data);
                    await Sync.ServerDeleteAmmunitionAsync(new Guid(wcr.RecordID), dataDeleteAmmunition);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWTARGET:
                    var dataTarget = JsonConvert.DeserializeObject<Target>(wcr.Data);
                    await Sync.ServerAddTargetAsync(new Guid(wcr.RecordID), dataTarget);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITTARGET:
                    var dataEditTarget = JsonConvert.DeserializeObject<Target>(wcr.Data);
                    await Sync.ServerEditTargetAsync(new Guid(wcr.RecordID), dataEditTarget);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETETARGET:
                    var dataDeleteTarget = JsonConvert.DeserializeObject<Target>(wcr.Data);
                    await Sync.ServerDeleteTargetAsync(new Guid(wcr.RecordID), dataDeleteTarget);
                    break;

                // List payloads are checked for null before the call, so an empty or "null" Data
                // string skips the insert. An empty list is still passed on.
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWWALLETTRANSACTIONHISTORY:
                    var dataWalletransactionHistory = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(wcr.Data);
                    if (dataWalletransactionHistory != null)
                        await Sync.ServerAddWalletTransactionHistoryAsync(new Guid(wcr.RecordID), dataWalletransactionHistory);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWATTENDANCEHISTORY:
                    var dataAttendanceHistory = JsonConvert.DeserializeObject<List<AttendanceHistory>>(wcr.Data);
                    if (dataAttendanceHistory != null)
                        await Sync.ServerAddAttendanceHistoryAsync(new Guid(wcr.RecordID), dataAttendanceHistory);
                    break;

                // The sales history is a single SalesDataHistory object, not a list, and is passed
                // on without a null check.
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWSALESHISTORY:
                    var dataSalesHistory = JsonConvert.DeserializeObject<SalesDataHistory>(wcr.Data);
                    await Sync.ServerAddSalesHistoryAsync(new Guid(wcr.RecordID), dataSalesHistory);
                    break;

                // Same handlers as the caliber-type cases above.
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWCALIBERTYPE:
                    var dataAddCalT = JsonConvert.DeserializeObject<CaliberTypes>(wcr.Data);
                    await Sync.ServerAddCaliberTypesAsync(new Guid(wcr.RecordID), dataAddCalT);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITCALIBERTYPE:
                    var dataEditCalT = JsonConvert.DeserializeObject<CaliberTypes>(wcr.Data);
                    await Sync.ServerEditCaliberTypesAsync(new Guid(wcr.RecordID), dataEditCalT);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETECALIBERTYPE:
                    var dataDelCalT = JsonConvert.DeserializeObject<CaliberTypes>(wcr.Data);
                    await Sync.ServerDeleteCaliberTypesAsync(new Guid(wcr.RecordID), dataDelCalT);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWWEAPONTYPE:
                    var dataAddWeaponT = JsonConvert.DeserializeObject<WeaponTypes>(wcr.Data);
                    await Sync.ServerAddWeaponTypeAsync(new Guid(wcr.RecordID), dataAddWeaponT);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITWEAPONTYPE:
                    var dataEditWeaponT = JsonConvert.DeserializeObject<WeaponTypes>(wcr.Data);
                    await Sync.ServerEditWeaponTypeAsync(new Guid(wcr.RecordID), dataEditWeaponT);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEWEAPONTYPE:
                    var dataDelWeaponT = JsonConvert.DeserializeObject<WeaponTypes>(wcr.Data);
                    await Sync.ServerDeleteWeaponTypesAsync(new Guid(wcr.RecordID), dataDelWeaponT);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWATTENDANCESTATUSTYPE:
                    var dataAddAttendance = JsonConvert.DeserializeObject<AttendanceStatusType>(wcr.Data);
                    await Sync.ServerAddAttendanceStatusTypeAsync(new Guid(wcr.RecordID), dataAddAttendance);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITATTENDANCESTATUSTYPE:
                    var dataEditAttendance = JsonConvert.DeserializeObject<AttendanceStatusType>(wcr.Data);
                    await Sync.ServerEditAttendanceStatusTypeAsync(new Guid(wcr.RecordID), dataEditAttendance);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEATTENDANCESTATUSTYPE:
                    var dataDelAttendance = JsonConvert.DeserializeObject<AttendanceStatusType>(wcr.Data);
                    await Sync.ServerDeleteAttendanceStatusTypesAsync(new Guid(wcr.RecordID), dataDelAttendance);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWMEMBERCATEGORIE:
                    var dataAddMemberCategories = JsonConvert.DeserializeObject<MemberCategories>(wcr.Data);
                    await Sync.ServerAddMemberCategorieAsync(new Guid(wcr.RecordID), dataAddMemberCategories);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITMEMBERCATEGORIE:
                    var dataEditMemberCategories = JsonConvert.DeserializeObject<MemberCategories>(wcr.Data);
                    await Sync.ServerEditMemberCategorieAsync(new Guid(wcr.RecordID), dataEditMemberCategories);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEMEMBERCATEGORIE:
                    var dataDelMemberCategories = JsonConvert.DeserializeObject<MemberCategories>(wcr.Data);
                    await Sync.ServerDeleteMemberCategorieAsync(new Guid(wcr.RecordID), dataDelMemberCategories);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWUSERROLES:
                    var dataAddUserRoles = JsonConvert.DeserializeObject<UserRoles>(wcr.Data);
                    await Sync.ServerAddUserRolesAsync(new Guid(wcr.RecordID), dataAddUserRoles);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITUSERROLES:
                    var dataEditUserRoles = JsonConvert.DeserializeObject<UserRoles>(wcr.Data);
                    await Sync.ServerEditUserRolesAsync(new Guid(wcr.RecordID), dataEditUserRoles);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEUSERROLES:
                    var dataDelUserRoles = JsonConvert.DeserializeObject<UserRoles>(wcr.Data);
                    await Sync.ServerDeleteUserRolesAsync(new Guid(wcr.RecordID), dataDelUserRoles);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWCANTEENITEMS:
                    var dataAddCanteenItems = JsonConvert.DeserializeObject<CanteenItems>(wcr.Data);
                    await Sync.ServerAddCanteenItemsAsync(new Guid(wcr.RecordID), dataAddCanteenItems);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITCANTEENITEMS:
                    var dataEditCanteenItems = JsonConvert.DeserializeObject<CanteenItems>(wcr.Data);
                    await Sync.ServerEditCanteenItemsAsync(new Guid(wcr.RecordID), dataEditCanteenItems);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETECANTEENITEMS:
                    var dataDelCanteenItems = JsonConvert.DeserializeObject<CanteenItems>(wcr.Data);
                    await Sync.ServerDeleteCanteenItemsAsync(new Guid(wcr.RecordID), dataDelCanteenItems);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWWALLEY:
                    var dataAddWalley = JsonConvert.DeserializeObject<Wallet>(wcr.Data);
                    await Sync.ServerAddWalletAsync(new Guid(wcr.RecordID), dataAddWalley);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITWALLET:
                    var dataEditWalley = JsonConvert.DeserializeObject<Wallet>(wcr.Data);
                    await Sync.ServerEditWalletAsync(new Guid(wcr.RecordID), dataEditWalley);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEWALLET:
                    var dataDelWalley = JsonConvert.DeserializeObject<Wallet>(wcr.Data);
                    await Sync.ServerDeleteWalletAsync(new Guid(wcr.RecordID), dataDelWalley);
                    break;


                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWINTODUCEEREGISTER:
                    var dataAddIntroduceeRegisterCanteenItems = JsonConvert.DeserializeObject<IntroduceeRegister>(wcr.Data);
                    await Sync.ServerAddIntroduceeRegisterAsync(new Guid(wcr.RecordID), dataAddIntroduceeRegisterCanteenItems);
                    break;

                // Handout add. The payload is parsed with access to the client, so
                // ParseWeaponHandoutClientPayload can work with the connection. A null result
                // skips the handler, but the change check after the switch still runs. The reply
                // uses the ForNewHandout variant, which also receives the submitted record.
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWWEAPONHANDOUTHISTORY:
                    {
                        var hit = ParseWeaponHandoutClientPayload(client, wcr.Data);
                        if (hit is null)
                            break;

                        var dataAddWeaponHandoutHistory = hit;
                        var respAddWeapon = await Sync.ServerAddWeaponHandoutHistoryAsync(new Guid(wcr.RecordID), dataAddWeaponHandoutHistory);
                        SendWeaponHandoutServerResponseAfterReceiveAckForNewHandout(client, respAddWeapon, dataAddWeaponHandoutHistory);
                    }
                    break;

                // Handout return. The parsed record is marked IsReturned = 1 before it goes to the
                // edit handler, so a return is stored as an edit of the existing history row.
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWWEAPONHANDOUTRETURNED:
                    {
                        var hrt = ParseWeaponHandoutClientPayload(client, wcr.Data);
                        if (hrt is null)
                            break;

                        var dataReturned = hrt;
                        dataReturned.IsReturned = 1;
                        var respReturned = await Sync.ServerEditWeaponHandoutHistoryAsync(new Guid(wcr.RecordID), dataReturned);

                        // A required signature or an error code of 10 or more first answers the
                        // waiting client. It then asks Sync for a follow-up request, using an
                        // empty SaveWeaponHandoutHistoryResponse when Result is null. Lower codes
                        // without a signature only get the reply in the else branch.
                        if (respReturned.RequiresSignature || respReturned.SaveErrcode >= 10)
                        {
                            SendWeaponHandoutServerResponseAfterReceiveAck(client, respReturned);
                            var retryClient =
                                await Sync.ClientSendServerEditWeaponHandoutHistoryAsync(
                                    client,
                                    respReturned.Result ?? new SaveWeaponHandoutHistoryResponse(),
                                    dataReturned);

                            if (retryClient != null)
                            {
                                // The follow-up is framed like every outgoing message: compact
                                // JSON + terminator + prefix, then encrypted. A null encryption
                                // result becomes an empty payload.
                                var jsCode = JsonConvert.SerializeObject(retryClient, Formatting.None);
                                var enc = Encryption.EncryptString(
                                    jsCode
                                        + LiveSyncClient.MessagePackTerminator
                                        + LiveSyncClient.MessagePackPrefix);
                                var dataStreamA = Encoding.UTF8.GetBytes(enc ?? "");

                                // Port priority for the push: the default exchange port, then the
                                // client's remote port, then the port stored for a non-loopback
                                // address when it is nonzero. For example, remote port 50123 with
                                // a stored 5050 gives 5050; with a stored 0 it stays 50123.
                                var identifyPortA = (ushort)Communication.LiveSyncClient.ExchangeServerPort;

                                var RemoteEndPort = (IPEndPoint)client.Client.RemoteEndPoint;

                                if (RemoteEndPort.Port != null)
                                    identifyPortA = (ushort)RemoteEndPort.Port;

                                var heightReturned = Preferences.GetSharedClientServerSocket(RemoteEndPort.Address);

                                if (!IPAddress.IsLoopback(RemoteEndPort.Address) && heightReturned != 0)
                                    identifyPortA = (ushort)heightReturned;

                                // The send target's server flag comes from the follow-up request's
                                // Type, not from the original request.
                                var LCServerA = GetLiveSyncClientSendForPeer(RemoteEndPort.Address, identifyPortA, retryClient.Type);

                                // The push is attempted only when a port is stored for this
                                // address. With none stored, the follow-up is built but never
                                // sent.
                                if (heightReturned != 0)
                                {
                                    TcpClient? clientSendA = null;
                                    try
                                    {
                                        // A null socket (loopback or an unreachable peer) skips
                                        // the send silently. Exceptions thrown while starting the
                                        // send are logged under the return-retry tag.
                                        clientSendA = TryCreateClientSocketTowardPeer(RemoteEndPort.Address, identifyPortA);
                                        if (clientSendA != null)
                                            Sync.ClientSendChanges(LCServerA, dataStreamA, clientSendA);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogSyncException("ClientSendChangesUnreachableRetryReturn", ex);
                                    }
                                }
                            }
                        }
                        else
                            SendWeaponHandoutServerResponseAfterReceiveAck(client, respReturned);

                        break;
                    }

                // Handout edit and delete follow the add path. They parse with the client, skip on
                // null, call the Sync handler and reply with the plain receive-ack sender.
                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITWEAPONHANDOUTHISTORY:
                    {
                        var hit = ParseWeaponHandoutClientPayload(client, wcr.Data);
                        if (hit is null)
                            break;

                        var dataEditWeaponHandoutHistory = hit;
                        var respEditWeapon = await Sync.ServerEditWeaponHandoutHistoryAsync(new Guid(wcr.RecordID), dataEditWeaponHandoutHistory);
                        SendWeaponHandoutServerResponseAfterReceiveAck(client, respEditWeapon);
                    }
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEWEAPONHANDOUTHISTORY:
                    {
                        var hit = ParseWeaponHandoutClientPayload(client, wcr.Data);
                        if (hit is null)
                            break;

                        var dataDelWeaponHandoutHistory = hit;
                        var respDelWeapon = await Sync.ServerDeleteWeaponHandoutHistoryAsync(new Guid(wcr.RecordID), dataDelWeaponHandoutHistory);
                        SendWeaponHandoutServerResponseAfterReceiveAck(client, respDelWeapon);
                    }
                    break;

                // Training-type, result, card, user-tag and setting cases use the same
                // deserialize-and-dispatch pattern as the CRUD cases above.
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWICCTRAININGTYPE:
                    var dataAddSytarexTrainingType = JsonConvert.DeserializeObject<SytarexTypes>(wcr.Data);
                    await Sync.ServerAddSytarexTypeAsync(new Guid(wcr.RecordID), dataAddSytarexTrainingType);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITICCTRAININGTYPE:
                    var dataEditSytarexTrainingType = JsonConvert.DeserializeObject<SytarexTypes>(wcr.Data);
                    await Sync.ServerEditSytarexTypeAsync(new Guid(wcr.RecordID), dataEditSytarexTrainingType);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEICCTRAININGTYPE:
                    var dataDelSytarexTrainingType = JsonConvert.DeserializeObject<SytarexTypes>(wcr.Data);
                    await Sync.ServerDeleteSytarexTypeAsync(new Guid(wcr.RecordID), dataDelSytarexTrainingType);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWICCTRAINING:
                    var dataAddSytarexTraining = JsonConvert.DeserializeObject<SytarexResults>(wcr.Data);
                    await Sync.ServerAddSytarexResultAsync(new Guid(wcr.RecordID), dataAddSytarexTraining);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITICCTRAINING:
                    var dataEditSytarexTraining = JsonConvert.DeserializeObject<SytarexResults>(wcr.Data);
                    await Sync.ServerEditSytarexResultAsync(new Guid(wcr.RecordID), dataEditSytarexTraining);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEICCTRAINING:
                    var dataDelSytarexTraining = JsonConvert.DeserializeObject<SytarexResults>(wcr.Data);
                    await Sync.ServerDeleteSytarexResultAsync(new Guid(wcr.RecordID), dataDelSytarexTraining);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWICCCARDS:
                    var dataAddSytarexCards = JsonConvert.DeserializeObject<SytarexCards>(wcr.Data);
                    await Sync.ServerAddSytarexCardsAsync(new Guid(wcr.RecordID), dataAddSytarexCards);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITICCCARDS:
                    var dataEditSytarexCards = JsonConvert.DeserializeObject<SytarexCards>(wcr.Data);
                    await Sync.ServerEditSytarexCardsAsync(new Guid(wcr.RecordID), dataEditSytarexCards);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEICCCARDS:
                    var dataDelSytarexCards = JsonConvert.DeserializeObject<SytarexCards>(wcr.Data);
                    await Sync.ServerDeleteSytarexCardsAsync(new Guid(wcr.RecordID), dataDelSytarexCards);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWUSERTAGTYPE:
                    var dataAddUserTagType = JsonConvert.DeserializeObject<UserTagTypes>(wcr.Data);
                    await Sync.ServerAddUserTagTypeAsync(new Guid(wcr.RecordID), dataAddUserTagType);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITUSERTAGTYPE:
                    var dataEditUserTagType = JsonConvert.DeserializeObject<UserTagTypes>(wcr.Data);
                    await Sync.ServerEditUserTagTypeAsync(new Guid(wcr.RecordID), dataEditUserTagType);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEUSERTAGTYPE:
                    var dataDelUserTagType = JsonConvert.DeserializeObject<UserTagTypes>(wcr.Data);
                    await Sync.ServerDeleteUserTagTypeAsync(new Guid(wcr.RecordID), dataDelUserTagType);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWUSERTAG:
                    var dataAddUserTag = JsonConvert.DeserializeObject<UserTags>(wcr.Data);
                    await Sync.ServerAddUserTagsAsync(new Guid(wcr.RecordID), dataAddUserTag);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITUSERTAG:
                    var dataEditUserTag = JsonConvert.DeserializeObject<UserTags>(wcr.Data);
                    await Sync.ServerEditUserTagsAsync(new Guid(wcr.RecordID), dataEditUserTag);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETEUSERTAG:
                    var dataDelUserTag = JsonConvert.DeserializeObject<UserTags>(wcr.Data);
                    await Sync.ServerDeleteUserTagsAsync(new Guid(wcr.RecordID), dataDelUserTag);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWSETTING:
                    var dataAddSetting = JsonConvert.DeserializeObject<Setting>(wcr.Data);
                    await Sync.ServerAddSettingAsync(new Guid(wcr.RecordID), dataAddSetting);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITSETTING:
                    var dataEditSetting = JsonConvert.DeserializeObject<Setting>(wcr.Data);
                    await Sync.ServerEditSettingAsync(new Guid(wcr.RecordID), dataEditSetting);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEDELETESETTING:
                    var dataDelSetting = JsonConvert.DeserializeObject<Setting>(wcr.Data);
                    await Sync.ServerDeleteSettingAsync(new Guid(wcr.RecordID), dataDelSetting);
                    break;

                case RequestLiveSyncClientConnect.SERVERRECEIVEADDNEWUSERSETTING:
                    var dataAddUserSetting = JsonConvert.DeserializeObject<UserSettings>(wcr.Data);
                    await Sync.ServerAddUserSettingAsync(new Guid(wcr.RecordID), dataAddUserSetting);
                    break;
                    
                case RequestLiveSyncClientConnect.SERVERRECEIVEEDITUSERSETTING:
                    var dataEditUserSetting = JsonConvert.DeserializeObject<UserSettings>(wcr.Data);
                    await Sync.ServerEditUserSettingAsync(new Guid(wcr.RecordID), dataEditUserSetting);
                    break;
                // PDF request. The remote endpoint is captured before any await, and the temporary
                // file name is built from the local IP. The request type is also excluded from the
                // change check after the switch.
                case RequestLiveSyncClientConnect.SERVERSETFILETPDBSERVERNAME:
                    IPEndPoint? RemoteEP = (IPEndPoint?)client.Client.RemoteEndPoint;
                    var FilePath = "SyncFilesTemp/" + NetworkHelper.GetIpAddress() + "_liveshooting.db";
                    var PdfResult = JsonConvert.DeserializeObject<PdfResult>(wcr.Data);
                    // With no handout history, an empty transaction list and a demo transaction
                    // are used. Otherwise the shooter is loaded by member id, and a demo
                    // transaction stamped with the current ticks and that member id is passed
                    // along with the shooter.
                    if (string.IsNullOrEmpty(PdfResult.ShooterHandoutHistory))
                        PdfResult = await Printing.GeneratePDFAsync([], FilePath, new WalletTransactionHistory { IsDemo = 1 }, PdfResult, false, true);
                    else
                    {
                        var shooter = await ShooterDataService.GetShooterDatabyMemberID(PdfResult.ShooterMemberID);
                        PdfResult = await Printing.GeneratePDFAsync(new List<WalletTransactionHistory>(), FilePath, new WalletTransactionHistory { IsDemo = 1, TransactionDateLong = DateTime.Now.Ticks, ShooterMemberID = PdfResult.ShooterMemberID }, PdfResult, false, true, true, shooter);
                    }

                    // The generated file is read fully into memory and deleted straight away, so
                    // the response carries the bytes and their count (Size) and no file is left
                    // behind.
                    byte[] data = File.ReadAllBytes(FilePath);
                    PdfResult.Bytes = data;
                    PdfResult.Size = data.Length;
                    File.Delete(FilePath);
                    var js = JsonConvert.SerializeObject(PdfResult, Formatting.Indented);
                    // Framed as indented JSON + terminator + prefix before encryption, the same
                    // framing the receive loop looks for on the other side.
                    var st = Encryption.EncryptString(js + LiveSyncClient.MessagePackTerminator + LiveSyncClient.MessagePackPrefix) ?? string.Empty;
                    var dataStream = Encoding.UTF8.GetBytes(st);
                    var identifyPort = (ushort)Communication.LiveSyncClient.ExchangeServerPort;
                    // The pattern match accepts only a positive remote port. The stored port for a
                    // non-loopback address then overrides it when nonzero, as in the return case.
                    if (RemoteEP?.Port is int p && p > 0)
                        identifyPort = (ushort)p;

                    var heightA = Preferences.GetSharedClientServerSocket(RemoteEP.Address);
                    if (!IPAddress.IsLoopback(RemoteEP.Address) && heightA != 0)
                        identifyPort = (ushort)heightA;

                    var LCServer = GetLiveSyncClientSendForPeer(RemoteEP.Address, identifyPort, wcr.Type);
                    TcpClient? clientSend = null;
                    try
                    {
                        // A null socket skips the send. The send task is awaited on a thread-pool
                        // task, so Start finishes without waiting for delivery while send
                        // exceptions are still observed and logged.
                        clientSend = TryCreateClientSocketTowardPeer(RemoteEP.Address, identifyPort);
                        if (clientSend != null)
                        {
                            var postTask = Sync.ClientSendChanges(LCServer, dataStream, clientSend);
                            _ = Task.Run(async () =>
                            {
                                try
                                {
                                    await postTask;
                                }
                                catch (Exception ex)
                                {
                                    LogSyncException("ClientSendChangesUnreachablePost", ex);
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        LogSyncException("ClientSendChangesUnreachable", ex);
                    }
                    break;

                // Key exchange. An endpoint with empty text ends the case. New socket numbers are
                // used only when both server and client values are nonzero.
                case RequestLiveSyncClientConnect.SERVERSEKEYEXCHANGE:
                    var RemoteEndIP = (IPEndPoint)client.Client.RemoteEndPoint;
                    if (string.IsNullOrEmpty(RemoteEndIP.ToString()))
                        break;
                    var newSocket = GetSocketNumbers();
                    if (newSocket.Server == 0 || newSocket.Client == 0)
                        break;
                    // The same socket pair is passed as both NewSocket and OldSocket, and the peer
                    // address is paired with the new server port. The returned value is discarded,
                    // and Sync.Server is cleared right after the update starts, without waiting
                    // for it.
                    _ = Sync.ClientUpdateSocketConnectValues(new ClientServerRequest() { NewSocket = newSocket, OldSocket = newSocket }, new IPEndPoint(RemoteEndIP.Address, (ushort)newSocket.Server), newSocket.Client);
                    Sync.Server = null;
                    break;
            }

            // Runs for every type except key exchange and PDF, including unknown types and handout
            // cases that broke early on a null payload. The change check is started without being
            // awaited.
            if (wcr.Type != RequestLiveSyncClientConnect.SERVERSEKEYEXCHANGE && wcr.Type != RequestLiveSyncClientConnect.SERVERSETFILETPDBSERVERNAME)
            {
                _ = Sync.ServerCheckForChanges();

                var Ip = (IPEndPoint)client.Client.RemoteEndPoint;
                var SrcIp = NetworkHelper.GetIpAddress();
                // The peer's stored port becomes a file-name segment. A stored 5050 gives "_5050",
                // and a stored 0 gives "_0", which is then cleared so the name has no port part.
                var Port = string.Format("_{0}", Preferences.GetSharedClientServerSocket(IPAddress.Parse(Ip.Address.ToString())));
                if (Port == "_0")
                    Port = "";

                // The date segment adds the current milliseconds to the formatted timestamp, so
                // two copies made within the same second still get different names.
                var Date = string.Format("_{0}_{1}", DateTime.Now.ToString(DateTimes.BackupDateTimeFormatAllowFileNaming), DateTime.Now.Millisecond.ToString());

                // Resulting pattern: SyncFilesTemp/{local
                // ip}_liveshooting{_port}{_date_ms}_2-1.db, placed in the same folder the PDF case
                // uses for its temporary file.
                var shootDB = string.Format("SyncFilesTemp/{0}_liveshooting{1}{2}_2-1.db", SrcIp, Port, Date);

                // The copy is started with the local data path, the full file name and its parts.
                // Its result is discarded, so Start does not wait for the copy to finish.
                _ = DatabaseService.CreateLiveShootingCopy(DatabaseFileAccessHelper.LocalDataPath, shootDB, SrcIp, Port, Date);
            }
            }
            catch (Exception ex)
            {
                // Any exception in dispatch, a handler or the post-switch block ends up here, and
                // nothing is sent back to the peer from this path.
                LogSyncException("Start", ex);
            }
        }
    }
}
