/*
 * Runs one device's sync session over a TCP connection and, separately, builds per-member change
 * timestamps from the local database. HandleClientAsync reads a handshake and rejects bad headers,
 * duplicate device names and invalid tokens. It then registers the client and walks through fixed
 * phases: accept or version rejection, sequence-number setup, device time, an optional
 * client-to-server pull, an optional server-to-client push, and a final Completed notice. Each
 * phase goes through the local RequestClientAsync, which writes under the client's semaphore and
 * then waits on a waiter stored in _pendingRequests by device name. Only one request per device
 * may be outstanding, so each phase awaits its reply before the next starts. GetServerData pairs
 * each shooter with the newest LastWriteTime found across four related tables.
 */
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Interfaces;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        private async Task HandleClientAsync(TcpClient client)
        {
            // A default token equals CancellationToken.None, so the semaphore waits and
            // cancellation registrations in RequestClientAsync never fire from it; each request
            // waits until its waiter is completed.
            CancellationToken localCt = default;
            try
            {
                using var stream = client.GetStream();
                // A null result from ReadAsync is handled the same way as a wrong header below:
                // the method logs and returns without replying.
                var handshake = await TcpMessage.ReadAsync(stream);

                if (handshake == null || handshake.Header != "CCDTAS")
                {
                    _Log.LogWarning("Client invalid handshake");
                    return;
                }

                // The handshake body is UTF-8 JSON read with the shared Configuration.jso options;
                // malformed JSON throws and lands in the outer catch, while a JSON null yields
                // null and is rejected here.
                RequestDeltaSyncClientConnect? args = JsonSerializer.Deserialize<RequestDeltaSyncClientConnect>(Encoding.UTF8.GetString(handshake.Body), Configuration.jso);
                if (args is null)
                {
                    _Log.LogWarning("Client invalid handshake");
                    return;
                }

                // Device names must be unique among connected clients; a second connection with a
                // name already present gets no reply and leaves the existing entry untouched.
                if (_connectedClients.ContainsKey(args.DeviceName))
                {
                    _Log.LogWarning($"Client Duplicated handshake\ninput: {args.DeviceName}");
                    return;
                }

                if (_Log.IsEnabled(LogLevel.Information))
                { _Log.LogInformation($"Client {args.DeviceName} handshake received"); }

                string token = args.Token;
                string deviceName = args.DeviceName;
                string nonce = args.Nonce;
                string nonceSignKey = args.NonceSignKey;
                // A failed token check is the only rejection before registration that writes a
                // response, carrying false and the reason text, so the client learns why it was
                // refused.
                if (!ValidateToken(token))
                {
                    var denied = new TcpMessage(new ResponseDeltaSyncClientConnect(false, "", "", "Token not Valid", false));
                    await TcpMessage.WriteAsync(stream, denied);
                    _Log.LogWarning("Client invalid handshake");
                    return;
                }
                else if (_Log.IsEnabled(LogLevel.Information)) { _Log.LogInformation("Client Valid handshake"); }

                // One-slot semaphore that serializes writes to this client's stream; it is stored
                // with the client so any code going through _connectedClients uses the same lock.
                SemaphoreSlim sem = new(1, 1);
                // Registration happens only after the token passed, so rejected handshakes never
                // appear in _connectedClients.
                _connectedClients[deviceName] = new ConnectedClient(client, sem);

                // Hash of nonce concatenated with token, keyed by the client-supplied
                // nonceSignKey; it is returned to the client in the accept response built below.
                string tokenNonceSignKey = Cryptography.CalculateHash(nonce + token, nonceSignKey); // calculate the TokenNonce for BrivevioAttendance

                // Sends an optional request and waits for the matching reply, which arrives by
                // completing the waiter stored in _pendingRequests rather than by reading the
                // stream here. A null request writes nothing but still waits for a reply.
                async Task<TcpMessage?> RequestClientAsync(TcpMessage? request, CancellationToken ct)
                {
                    // Register a one-shot waiter before sending, so we never miss the reply.
                    var waiter = new TaskCompletionSource<TcpMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
                    // TryAdd fails while another request for the same device is waiting; the
                    // exception propagates to the outer catch and ends the session.
                    if (!_pendingRequests.TryAdd(deviceName, waiter))
                        throw new InvalidOperationException($"Client {deviceName} already has a pending request");

                    try
                    {
                        // The semaphore is held only for the write and released before waiting, so
                        // other writers can use the stream while this reply is outstanding.
                        await sem.WaitAsync(ct);
                        if (request is not null)
                        {
                            await TcpMessage.WriteAsync(stream, request);
                            _Log.LogInformation($"{DateTime.Now:dd-MM-yyyy HH:mm:ss} Send: {request.Header}");
                        }
                        sem.Release();

                        // If ct is cancelled, the waiter becomes cancelled and the await throws;
                        // the registration is disposed when the function returns.
                        using var reg = ct.Register(() => waiter.TrySetCanceled(ct));

                        return await waiter.Task;
                    }
                    finally
                    {
                        // Removing the entry in finally, on success, exception or cancellation,
                        // lets the next request for this device register its own waiter.
                        _pendingRequests.TryRemove(deviceName, out _);
                    }
                }

                string command;
                TcpMessage? response;

                #region SETUP
                {

                    // On an API version mismatch, an admin message is started without awaiting, a
                    // rejection carrying the expected version and reason is written, and the
                    // session ends before any setup.
                    if (args.ApiVersion != Configuration._ApiVersion)
                    {
                        _ = SendToDeviceAsync(args.DeviceName, new TcpMessage(new AdminMessage($"Server API version mismatch: expected {Configuration._ApiVersion}, got {args.ApiVersion}."))).ConfigureAwait(false);
                        TcpMessage successAccept = new(new ResponseDeltaSyncClientConnect(false, _AttendancePublicKey, Configuration._ApiVersion, $"Server API version mismatch: expected {Configuration._ApiVersion}, got {args.ApiVersion}.", false));
                        await TcpMessage.WriteAsync(stream, successAccept);
                        return;
                    }

                    // The accept response carries the attendance public key, the server API
                    // version and the computed tokenNonceSignKey.
                    TcpMessage connectAccepted = new(new ResponseDeltaSyncClientConnect(true, _AttendancePublicKey, Configuration._ApiVersion, tokenNonceSignKey, false));
                    await TcpMessage.WriteAsync(stream, connectAccepted);

                    //
                    //  SETUP
                    //
                    {
                        var firstSequenceTransaction = new IntegrationSyncModel(deviceName);
                        // True when the client's first sequence transaction does not exceed the
                        // server's number: client 40 with server 55 gives true, client 60 with
                        // server 55 gives false.
                        firstSequenceTransaction.SetupStatus.IsServerSequenceNumberStillHighest = (int)args.FirstSequenceTransaction <= _ServerSequenceNumber;
                        firstSequenceTransaction.SetupStatus.ResetSyncRestartTransactions();
                        TcpMessage firstSequenceTransactionMessage = new(firstSequenceTransaction);

                        command = "SetServerSequenceNumber";
                        // A null reply is reported without a response object; otherwise its header
                        // is parsed as a DeltaSyncClientResponseTypes value.
                        response = await RequestClientAsync(firstSequenceTransactionMessage, localCt);
                        if ((response is null)) HandelErrorsClient(command);
                        else
                        {
                            // Only SuccessSPN counts as success; every listed error code and any
                            // other parsed value goes to HandelErrorsClient. A header that does
                            // not parse skips the switch entirely.
                            if (Enum.TryParse<DeltaSyncClientResponseTypes>(response?.Header, out var responseCode)) switch (responseCode)
                                {
                                    case DeltaSyncClientResponseTypes.SuccessSPN: if (_Log.IsEnabled(LogLevel.Information)) { _Log.LogInformation($"Client {deviceName} Success: {responseCode}"); } break;
                                    case DeltaSyncClientResponseTypes.ClientProcessError:
                                    case DeltaSyncClientResponseTypes.DatabaseUploadAlreadyInProgress:
                                    case DeltaSyncClientResponseTypes.ApplicationSettingsNotLoaded:
                                    case DeltaSyncClientResponseTypes.ApplicationIntegrationCodeNotSet:
                                    case DeltaSyncClientResponseTypes.SaltKeyContainerUndefined:
                                    case DeltaSyncClientResponseTypes.SaltKeyContainerNotContainSaltKey:
                                    case DeltaSyncClientResponseTypes.SaltKeyContainerNotContainSaltChecksumValue:
                                    case DeltaSyncClientResponseTypes.ApplicationNotConfigured:
                                    default: HandelErrorsClient(command, response); break;
                                }
                        }
                    }

                    //
                    //  GetDeviceDatetime
                    //
                    {
                        // Asks the device for its clock; deviceTime stays DateTime.MinValue when
                        // the reply is missing, has another header, or deserializes to null.
                        command = "DEVTME";
                        response = await RequestClientAsync(new TcpMessage(new GetDeviceTimeIntegrationModel(deviceName)), localCt);
                        DateTime deviceTime = DateTime.MinValue;
                        if (response is null || response.Header != nameof(DeltaSyncClientResponseTypes.SuccessDTME)) HandelErrorsClient(command, response);
                        else
                        {
                            var responseDeviceTime = JsonSerializer.Deserialize< GetDeviceTimeIntegrationModel>(Encoding.UTF8.GetString(response.Body), Configuration.jso);
                            if (responseDeviceTime is not null)
                            {
                                deviceTime = responseDeviceTime.DeviceTime;
                                if (_Log.IsEnabled(LogLevel.Information)) { _Log.LogInformation($"Client {deviceName} DateTime received: {deviceTime:yyyy-MM-dd HH:mm:ss}"); }
                            }
                            else HandelErrorsClient(command, response);
                        }
                        // Called whether or not the device time was obtained, so the last-sync
                        // record may receive DateTime.MinValue.
                        HandelLastSync(deviceName, deviceTime, args.Name, args.AssignedToPoliceStation);
                    }
                }
                #endregion

                #region CLIENT_TO_SERVER
                // Selected DeliverTransferResultType(s) are accepted from the starting transaction from client

                if (args != null && args.AcceptSavingSelectionDataFromDevice)
                {

                    //
                    //  InformationSupplied
                    //
                    {
                        command = "ClientSupplyInformation";
                        // Offered only when the handshake allowed saving data from the device; the
                        // client's reply code decides whether its data is pulled.
                        response = await RequestClientAsync(new TcpMessage(new InformationSupplied(deviceName, DeviceDataTransferResultType.Information)), localCt);
                        if ((response is null)) HandelErrorsClient(command);
                        else
                        {
                            if (Enum.TryParse<DeltaSyncClientResponseTypes>(response?.Header, out var responseCode)) switch (responseCode)
                                {
                                    // ApplicationSyncDataAvailable is the only code that triggers
                                    // the pull through GetClientSyncData; Completed just logs, and
                                    // all others are reported as errors.
                                    case DeltaSyncClientResponseTypes.ApplicationSyncDataAvailable: await GetClientSyncData(command, args, response, localCt); break;
                                    case DeltaSyncClientResponseTypes.Completed: if (_Log.IsEnabled(LogLevel.Information)) { _Log.LogInformation($"Client {deviceName} Completed {responseCode}"); } break;
                                    case DeltaSyncClientResponseTypes.NotApplicationCompleted:
                                    case DeltaSyncClientResponseTypes.DatabaseUploadAlreadyInProgress:
                                    case DeltaSyncClientResponseTypes.ApplicationSettingsNotLoaded:
                                    case DeltaSyncClientResponseTypes.ApplicationIntegrationCodeNotSet:
                                    case DeltaSyncClientResponseTypes.SaltKeyContainerUndefined:
                                    case DeltaSyncClientResponseTypes.SaltKeyContainerNotContainSaltKey:
                                    case DeltaSyncClientResponseTypes.SaltKeyContainerNotContainSaltChecksumValue:
                                    case DeltaSyncClientResponseTypes.ApplicationNotConfigured:
                                    default: HandelErrorsClient(command, response); break;
                                }
                        }
                    }
                }
                #endregion

                #region SERVER_TO_CLIENT

                //
                //  ServerSupplyStaticData
                //
                if (_Communication == CommunicationModel.All || _Communication == CommunicationModel.ToClient) // AccessControlUnit devices will only receive this data
                {
                    {
                        // This push phase runs only when the server is configured for All or
                        // ToClient communication.
                        command = "ServerSupplyInformation";
                        response = await RequestClientAsync(new TcpMessage(new InformationSupplied(deviceName, DeviceDataTransferResultType.Information)), localCt);
                        if (response is null) HandelErrorsClient(command);
                        else
                        {
                            DeltaSyncClientResponseTypes responseCode = DeltaSyncClientResponseTypes.UndefinedCode;
                            // A header that does not parse is reported without the response
                            // object; any parsed code other than ServerSyncDataAvailable is
                            // reported with it.
                            if ((!Enum.TryParse(response?.Header, out responseCode))) HandelErrorsClient(command);
                            else
                            {
                                if (responseCode == DeltaSyncClientResponseTypes.ServerSyncDataAvailable) await SendServerSyncData(command, args, response, localCt);
                                else HandelErrorsClient(command, response);
                            }
                        }
                    }
                }
                #endregion

                // When Information logging is disabled, the finish line goes to the console
                // instead, so it is always recorded somewhere.
                if (_Log.IsEnabled(LogLevel.Information)) { _Log.LogInformation($"{DateTime.Now:dd-MM-yyyy HH:mm:ss} Device  {deviceName}   Finished Sync - {args.Action}"); }
                else Console.WriteLine($"{DateTime.Now:dd-MM-yyyy HH:mm:ss} Device  {deviceName}   Finished Sync - {args.Action}");
                // The Completed notice closes the session; a missing reply is only logged and does
                // not throw.
                TcpMessage? endResponse = await RequestClientAsync(new TcpMessage(new InformationSupplied(deviceName, DeviceDataTransferResultType.Completed)), localCt);
                if (endResponse is null) { if (_Log.IsEnabled(LogLevel.Error)) _Log.LogError($"{DateTime.Now:dd-MM-yyyy HH:mm:ss} Device {deviceName} Sync end indication Failed"); }
                
            }
            catch (Exception ex)
            {
                // Any exception from any phase, including a duplicate pending request or malformed
                // handshake JSON, is logged here and ends the session.
                _Log.LogError(ex, "Delta server: client error");
            }
        }

        /// <summary>
        /// Returns one MemberChangedDateResponse per distinct shooter. The optional
        /// shooterDataModel is placed first and is the only shooter whose personal fields are
        /// encrypted, and CommonLastWriteTimesResponses only affects which shooters get logged.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "v")]
        async Task<List<MemberChangedDateResponse>?> GetServerData(CancellationToken localCt, 
    
            ShooterDataModel? shooterDataModel, // get shooter data as the last data
            List<MemberChangedDateResponse>? CommonLastWriteTimesResponses = null)
        {
            //
            //  Get ALL server data
            //
            List<ShooterDataModel> shooters = [];
            var serverWriteTimesResponses = new List<MemberChangedDateResponse>();

            // Each table is awaited in turn before the next is loaded.
            List<AttendanceStatusType> attendancestatustypes = await _localDbContext.AttendanceStatusTypes.ConfigureAwait(false);
            List<MemberCategories> membercategories = await _localDbContext.MemberCategories.ConfigureAwait(false);
            List<Target> targets = await _localDbContext.Targets.ConfigureAwait(false);
            List<UserRoles> userroles = await _localDbContext.UserRoles.ConfigureAwait(false);
            List<WeaponCategory> weaponcategories = await _localDbContext.WeaponCategory.ConfigureAwait(false);
            List<SytarexResults> iccresults = await _localDbContext.SytarexResults.ConfigureAwait(false);
            List<WeaponTypes> weapontypes = await _localDbContext.WeaponTypes.ConfigureAwait(false);

            List<UserTagTypes> usertagtypes = await _localDbContext.UserTagTypes.ConfigureAwait(false);
            List<UserTags> usertags = await _localDbContext.UserTags.ConfigureAwait(false);
            List<Weapons> weapons = await _localDbContext.Weapons.ConfigureAwait(false);

            List<CanteenItems> canteenitems = await _localDbContext.CanteenItems.ConfigureAwait(false);
            List<IntroduceeRegister> introduceeregisters = await _localDbContext.IntroduceeRegisters.ConfigureAwait(false);
            List<WeaponsHandoutHistory> weaponshandouthistories = await _localDbContext.WeaponsHandoutHistories.ConfigureAwait(false);

            List<SytarexTypes> icctypes = await _localDbContext.SytarexTypes.ConfigureAwait(false);
            List<SytarexCards> icccards = await _localDbContext.SytarexCards.ConfigureAwait(false);
            List<Setting> settings = await _localDbContext.Settings.ToListAsync().ConfigureAwait(false);
            // The culture passed to the field encryptors comes from the "Culture String" setting,
            // falling back to "nl" when the setting is absent or its value is null.
            string cultureString = settings.FirstOrDefault(s => s.Description == "Culture String")?.Value ?? "nl";
            //
            //  Get the shooters data
            //
            if (shooterDataModel is not null) shooters.Add(shooterDataModel); // add the last transaction from the server if shooterDataModel is not null
            // The database shooters are appended after the optional caller-supplied one, so the
            // same Id can appear twice.
            shooters.AddRange(await _localDbContext.ShooterDataModels.ConfigureAwait(false));
            {
                // DistinctBy keeps the first occurrence per Id, so the caller-supplied instance,
                // not its database copy, is processed and encrypted.
                foreach (ShooterDataModel shooter in shooters.DistinctBy(s => s.Id))
                {

                    // Get the latest modification time from all dependent tables, excluding redundant synced tables
                    DateTime latestModified = (await Task.WhenAll(new[]
                    {
                                _localDbContext.Attendances
                                    .Where(a => a.Shooter == shooter.Id)
                                    .MaxAsync(a => (DateTime?)a.LastWriteTime),

                                _localDbContext.CashRegister
                                    .Where(c => c.ShooterId == shooter.Id)
                                    .MaxAsync(c => (DateTime?)c.LastWriteTime),

                                _localDbContext.walletTransactionHistories
                                    .Where(w => w.ShooterId == shooter.Id)
                                    .MaxAsync(w => (DateTime?)w.LastWriteTime),

                                _localDbContext.SalesDataHistories
                                    .Where(s => s.PurchaserShooterId == shooter.Id)
                                    .MaxAsync(s => (DateTime?)s.LastWriteTime)
                            }))
                            .Where(d => d.HasValue)
                            .Select(d => d!.Value)
                            .DefaultIfEmpty(DateTime.MinValue)
                            .Max();

                    // latestModified is the newest of the four per-table maxima with nulls
                    // dropped: attendance 10:00, cash register none, wallet 12:30 and sales none
                    // give 12:30. With no rows in any table it is DateTime.MinValue.
                    var memberChangedDateResponse = new MemberChangedDateResponse(shooter.Id, latestModified);
                    serverWriteTimesResponses.Add(memberChangedDateResponse);
                    // Comparing with a null shooterDataModel Id is false, so no shooter is
                    // encrypted when none was supplied; when one was, that instance is overwritten
                    // in place with encrypted values.
                    if (shooter.Id.Equals(shooterDataModel?.Id))
                    {
                        shooter.FirstName = await shooter.FirstNameEncrypt(shooter, cultureString);
                        shooter.LastName = await shooter.LastNameEncrypt(shooter, cultureString);
                        shooter.Initials = await shooter.InitialsEncrypt(shooter, cultureString);
                        shooter.MiddleName = await shooter.MiddleNameEncrypt(shooter, cultureString);
                        shooter.PictureUrl = await shooter.PictureUrlEncrypt(shooter, cultureString);
                        shooter.FullName = await shooter.FullNameEncrypt(shooter, cultureString);
                        shooter.MemberId = await shooter.MemberIdEncrypt(shooter, cultureString);
                        shooter.ShooterIdNumber = await shooter.ShooterIdNumberEncrypt(shooter, cultureString);
                        shooter.LegitimationIdNr = await shooter.LegitimationIdNrEncrypt(shooter, cultureString);
                        shooter.Email = await shooter.EmailEncrypt(shooter, cultureString);
                        shooter.InternalEmail = await shooter.InternalEmailEncrypt(shooter, cultureString);
                        shooter.Address = await shooter.AddressEncrypt(shooter, cultureString);
                        shooter.ZipCode = await shooter.ZipCodeEncrypt(shooter, cultureString);
                        shooter.City = await shooter.CityEncrypt(shooter, cultureString);
                        shooter.Phone = await shooter.PhoneEncrypt(shooter, cultureString);
                        shooter.MobilePhone = await shooter.MobilePhoneEncrypt(shooter, cultureString);
                    }

                    // Get the latest modification time
                    if (CommonLastWriteTimesResponses is not null && _Log.IsEnabled(LogLevel.Information) && CommonLastWriteTimesResponses is not null && !CommonLastWriteTimesResponses.Any(v => v.MemberId == shooter.Id))
                    {
                        // Logged only when a common list was supplied, Information is enabled, and
                        // this shooter's Id is not already in that list.
                        _Log.LogInformation($"{shooter.Id} {shooter.FullName} changedDate: {latestModified.ToString("yyyy-MM-dd HH:mm:ss")}");
                    }
                }

                
            }

            // Non-null in every case: the computed list for All or ToClient, otherwise an empty
            // list, even though all timestamps were computed.
            List<MemberChangedDateResponse>? list = _Communication == CommunicationModel.All || _Communication == CommunicationModel.ToClient ? serverWriteTimesResponses : [];

            return list;
        }
    }
}
