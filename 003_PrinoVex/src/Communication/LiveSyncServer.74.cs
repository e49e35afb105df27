/*
 * Handles the server side of live sync for this program's database. A connect request is first
 * compared table by table with the stored last-modification values: each differing table is
 * reported to the device, then the device is registered and the change tracker is started. Each of
 * the other handlers takes one JSON record from a device (or a list, for wallet transactions),
 * stores it through the matching App.Database save call and answers Success or Error. All of them
 * deserialize with System.Text.Json and reject a null result. On an exception they write a log
 * line and send no reply. Only the connect handler gets the Socket; the others call ReplyToClient
 * with just the response value.
 */
using PrinoVex.Database.Models;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Text;


namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Answers a device's connect request. The message must deserialize to
        /// RequestLiveSyncClientConnect with a Guid unlike a default Guid's text and a non-blank
        /// DeviceName, or the device gets Error and is not registered. For each listed table whose
        /// stored value differs, an Updated reply names that table. The device is then registered
        /// and gets Success. A valid request therefore yields zero or more Updated replies followed
        /// by one Success. The fromLiveSyncGuid argument is not read; the request's own Guid
        /// identifies the device.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_RequestLiveSync(Guid fromLiveSyncGuid, string message, Socket socket)
        {
            // Any exception here lands in the catch, which only logs. This includes malformed JSON
            // and a failing query or registration. Updated replies sent before the failure stay
            // sent, but no final reply follows them.
            try
            {
                // JsonSerializer.Deserialize returns null only for the JSON literal null. An empty
                // or malformed message throws instead, so it never reaches the checks below.
                var request = System.Text.Json.JsonSerializer.Deserialize<Communication.Models.RequestLiveSyncClientConnect>(message);
                // request.Guid is a string, so it is compared with the text of a default Guid
                // rather than parsed. Any other string passes this check, including one that is
                // not a Guid at all.
                if (request == null ||
                    request.Guid == new Guid().ToString() ||
                    string.IsNullOrWhiteSpace(request.DeviceName))
                {
                    Logboek.WriteToLog("Error: Livesync request has empty field / is null.");
                    // The Error reply carries an empty payload, unlike the Updated replies, which
                    // carry a table name.
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error, string.Empty, socket);
                    // Returning here leaves the device out of the client list and does not touch
                    // the change tracker.
                    return;
                }
                // With an empty list no Updated replies are sent, so the device goes straight to
                // registration and Success.
                if (request.RequestedTables.Count == 0)
                {
                    // Everything from client must sync
                    // This means that this client never has synced with this device
                }
                else
                {
                    // Compare the databse tables versions from the client with our database versions
                    // If the client version differs from our version, report the table.
                    foreach (var clientVersion in request.RequestedTables)
                    {
                        // Maps each wire table name to the model type whose last-modification
                        // value is queried. Matching is exact and case-sensitive. Each case has a
                        // handler further down this file that deserializes and saves the same
                        // type.
                        switch (clientVersion.Tablename)
                        {
                            // The lookup is keyed by request.Guid, the requesting device's Guid,
                            // so each device is compared against the value stored for its own
                            // Guid.
                            case "ShooterData":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<ShooterDataModel>(request.Guid);
                                    // A null query result makes lastSync?.LastValue null, and null
                                    // counts as a difference unless the client's LastModified is
                                    // null too. When both sides hold the same value, nothing is
                                    // sent for this table.
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        // Uri.EscapeDataString percent-encodes the name, but these
                                        // plain names come out unchanged, e.g. ShooterData is sent
                                        // as ShooterData. Each reply is awaited before the next
                                        // table is checked, so Updated replies follow the order of
                                        // RequestedTables.
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_AttendanceChanges, which stores incoming
                            // Attendance rows.
                            case "Attendance":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<Attendance>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_WeaponCategoryChanges.
                            case "WeaponCategory":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<WeaponCategory>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_CaliberChanges.
                            case "Caliber":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<Caliber>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // The wire name Weapon is checked through the SaveWeaponResponse type,
                            // the same type Server_WeaponChanges deserializes and saves.
                            case "Weapon":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<SaveWeaponResponse>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_AmmunitionCategoriesChanges, whose save call is
                            // SaveAmmunitionCategory.
                            case "AmmunitionCategories":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<AmmunitionCategories>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_AmmunitionChanges.
                            case "Ammunition":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<Ammunition>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_TargetChanges.
                            case "Target":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<Target>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_WalletTransactionHistoryChanges, the only handler
                            // that takes a list and keeps the later LastChangeDate per row.
                            case "WalletTransactionHistory":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<WalletTransactionHistory>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_SalesDataHistoryChanges.
                            case "SalesDataHistory":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<SalesDataHistory>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_AttendanceHistoryChanges.
                            case "AttendanceHistory":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<AttendanceHistory>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_CaliberTypesChanges, which saves through
                            // SaveCaliberTypeAsync.
                            case "CaliberTypes":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<CaliberTypes>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_WeaponTypesChanges.
                            case "WeaponTypes":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<WeaponTypes>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_AttendanceStatusTypeChanges.
                            case "AttendanceStatusType":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<AttendanceStatusType>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_MemberCategoriesChanges.
                            case "MemberCategories":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<MemberCategories>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_UserRolesChanges, the one handler that also logs a
                            // successful save.
                            case "UserRoles":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<UserRoles>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // The table name CanteenItems pairs with
                            // Server_UpdateCanteenItemsChanges.
                            case "CanteenItems":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<CanteenItems>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_WalletChanges, which stores whole Wallet records
                            // as sent. It does not compare dates the way the wallet-transaction
                            // handler does.
                            case "Wallet":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<Wallet>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // The table name IntroduceeRegister pairs with
                            // Server_AttendedIntroducesChanges; the handler name does not follow
                            // the table name.
                            case "IntroduceeRegister":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<IntroduceeRegister>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Here the wire name is the type name itself; it pairs with
                            // Server_SaveWeaponHandoutHistoryResponseChanges.
                            case "SaveWeaponHandoutHistoryResponse":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<SaveWeaponHandoutHistoryResponse>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_SytarexTypesChanges.
                            case "SytarexTypes":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<SytarexTypes>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_SytarexResultsChanges.
                            case "SytarexResults":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<SytarexResults>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_SytarexCardsChanges.
                            case "SytarexCards":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<SytarexCards>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_UserTagTypesChanges.
                            case "UserTagTypes":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<UserTagTypes>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_UserTagsChanges.
                            case "UserTags":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<UserTags>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // The singular name Setting pairs with Server_SettingsChanges.
                            case "Setting":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<Setting>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Pairs with Server_UserSettingsChanges, whose save call is
                            // SaveUserSetting.
                            case "UserSettings":
                                {
                                    var lastSync = await App.Database.QueryValueTableLastModificationAsync<UserSettings>(request.Guid);
                                    if (lastSync?.LastValue != clientVersion.LastModified)
                                    {
                                        await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Updated, Uri.EscapeDataString(clientVersion.Tablename), socket);
                                    }
                                    break;
                                }
                            // Unknown names, including other casing, are skipped without any
                            // reply. The device still receives Success at the end.
                            default: break;

                        }
                    }
                }
                // Written only after every listed table has been compared. The address logged is
                // the IpAddress from the request body, not the socket's remote endpoint.
                Logboek.WriteToLog($"User requested livesync: {request.DeviceName} ({request.IpAddress} {request.Guid}).");

                // The socket is stored only when PersistentConnection is true; otherwise
                // PersistentConnectionSocket is null and the client record holds no socket.
                Models.LiveSyncClient newClient = new()
                {
                    LiveSyncGuid = request.Guid,
                    DeviceName = request.DeviceName,
                    IpAddress = request.IpAddress,
                    PersistentConnection = request.PersistentConnection,
                    PersistentConnectionSocket = request.PersistentConnection ? socket : null
                };
                // AddLiveSyncClient runs before the Success reply is sent, so registration has
                // already happened by the time the device reads Success.
                App.Engine.LiveSync.AddLiveSyncClient(newClient);
                // Success carries an empty payload and is the last reply a valid request gets from
                // this method.
                await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success, string.Empty, socket);



                // Start the change tracker to find changes to push to other devices
                if (App.Engine.LiveSync.IsChangeTrackerStarted == false)
                {
                    // Started only when the flag reports it is not running, so later connect
                    // requests leave a running tracker alone. This runs after Success is sent, so
                    // a failure here is only logged.
                    App.Engine.LiveSync.StartChangeTracker();
                }
                return;
            }
            catch (Exception ex)
            {
                // This log text is shared by every handler in this file. It is written for any
                // exception, and only ex.Message is logged.
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one ShooterDataModel pushed by a device and answers Success or Error according to
        /// the boolean the save returns. Most handlers below follow this same shape: deserialize,
        /// reject null, save with a second argument of false, reply. fromLiveSyncGuid appears only
        /// in the failure log line. When an exception is thrown, a log line is written and the
        /// device gets no reply.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_ShooterDataModelChanges(Guid fromLiveSyncGuid, string message)
        {
            // The try also covers deserialization, so malformed JSON is logged here instead of
            // being thrown to the caller.
            try
            {
                // Deserializes straight into the database model, so the JSON property names must
                // match the model's. By default System.Text.Json ignores JSON properties the model
                // does not have.
                ShooterDataModel? data = System.Text.Json.JsonSerializer.Deserialize<ShooterDataModel>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    // This Error and the one sent for a failed save carry the same empty payload,
                    // so the reply alone does not show which of the two happened.
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // The boolean result of the save alone decides the reply. The second argument is
                // false in every save call in this file.
                if (await App.Database.SaveShooterDataModelAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    // RowGuid comes from the deserialized row, so the log names the failing row
                    // even though the reply carries no detail.
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one Attendance row pushed by a device through SaveAttendanceAsync. It works like
        /// the ShooterDataModel handler. This method compares no change dates before saving.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_AttendanceChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A JSON array or other wrong-shaped value throws JsonException here, which the
                // catch below only logs.
                Attendance? data = System.Text.Json.JsonSerializer.Deserialize<Attendance>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // Success is sent only when SaveAttendanceAsync returns true; false leads to the
                // log line and Error below.
                if (await App.Database.SaveAttendanceAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one WeaponCategory pushed by a device. The flow is the same as the other
        /// single-record handlers: null payload or false save gives Error, true gives Success.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_WeaponCategoryChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The JSON object must describe a single WeaponCategory. A list throws and ends in
                // the catch without a reply.
                WeaponCategory? data = System.Text.Json.JsonSerializer.Deserialize<WeaponCategory>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // Saved through SaveWeaponCategoryAsync with false as the second argument.
                if (await App.Database.SaveWeaponCategoryAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one Caliber pushed by a device through SaveCaliberAsync and replies by its
        /// result. It is separate from Server_CaliberTypesChanges, which handles CaliberTypes.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_CaliberChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The literal JSON null gives a null here and is answered with Error below.
                Caliber? data = System.Text.Json.JsonSerializer.Deserialize<Caliber>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // Only this call's boolean decides between Success and Error; nothing else is
                // checked first.
                if (await App.Database.SaveCaliberAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles the table the connect check calls Weapon. The payload deserializes as
        /// SaveWeaponResponse and is stored through SaveWeaponAsync. Replies follow the same
        /// Success or Error rule as the other single-record handlers.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_WeaponChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The payload type is SaveWeaponResponse, the same type the Weapon case in the
                // connect handler uses for its last-modification lookup.
                SaveWeaponResponse? data = System.Text.Json.JsonSerializer.Deserialize<SaveWeaponResponse>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // SaveWeaponAsync takes the SaveWeaponResponse object directly, with false as the
                // second argument.
                if (await App.Database.SaveWeaponAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one AmmunitionCategories record. The save method here is SaveAmmunitionCategory,
        /// without the Async suffix, but it is still awaited for its boolean.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_AmmunitionCategoriesChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A null result from the literal JSON null gets Error; malformed text throws and
                // is only logged.
                AmmunitionCategories? data = System.Text.Json.JsonSerializer.Deserialize<AmmunitionCategories>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // A false result is logged with the record's RowGuid and answered with Error.
                if (await App.Database.SaveAmmunitionCategory(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one Ammunition record pushed by a device through SaveAmmunitionAsync and replies
        /// by its result. It is separate from the AmmunitionCategories handler above.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_AmmunitionChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // Deserialized as a single Ammunition object; any mismatch in shape throws and
                // goes to the catch.
                Ammunition? data = System.Text.Json.JsonSerializer.Deserialize<Ammunition>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // True gives Success and false gives Error after a log line naming the sender and
                // the row.
                if (await App.Database.SaveAmmunitionAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one Target record pushed by a device, with the same deserialize, null check, save
        /// and reply steps as the other single-record handlers.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_TargetChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The literal JSON null yields null and an Error reply; other bad input throws.
                Target? data = System.Text.Json.JsonSerializer.Deserialize<Target>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // SaveTargetAsync's boolean picks the reply.
                if (await App.Database.SaveTargetAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one takes a JSON array of WalletTransactionHistory rows
        /// and merges them one at a time, keeping whichever copy has the later LastChangeDate. The
        /// first failed save returns Error at once; rows saved before it stay saved. An empty array
        /// saves nothing and answers Success. A null element in the array throws when its RowGuid
        /// is read, which ends in the catch with no reply.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_WalletTransactionHistoryChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The message must be a JSON array. A single object throws JsonException and is
                // only logged.
                List<WalletTransactionHistory>? data = System.Text.Json.JsonSerializer.Deserialize<List<WalletTransactionHistory>>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                foreach (var item in data)
                {
                    // Reset for every row, so one row's decision never carries into the next.
                    bool addOrUpdate = false;
                    // Looks up the local copy by the incoming RowGuid. A null result means this
                    // database has no row with that RowGuid yet.
                    var localVersion = await App.Database.GetWalletTransactionHistoryAsync(item.RowGuid, true);
                    if (localVersion == null)
                    {
                        // A row unknown locally is always taken over, whatever its LastChangeDate.
                        addOrUpdate = true;
                    }
                    else
                    {
                        // Only take over a newer version
                        if (localVersion.LastChangeDate < item.LastChangeDate)
                        {
                            // Only a strictly later date counts. With local 10:00 and incoming
                            // 10:05 the row is saved; with incoming 10:05 or 10:00 against a local
                            // 10:05, the local row stays.
                            addOrUpdate = true;
                        }
                    }
                    // Skipped rows send no reply of their own; one final Success or one Error
                    // reports on the whole list.
                    if (addOrUpdate)
                    {
                        // Save to database
                        if (await App.Database.SaveWalletTransactionHistoryAsync(item, false))
                        {
                            // Moves on to the next row. The Success reply waits until every row
                            // has been handled.
                            continue;
                        }
                        else
                        {
                            // Logged with the failing row's RowGuid. Rows after it are not
                            // examined because the method returns right after the Error reply.
                            Logboek.WriteToLog($"Error: Server unable to save newer changes from {fromLiveSyncGuid} for {item.RowGuid} to database.");
                            await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                            return;
                        }
                    }
                }


                // Reached when every row was saved or skipped. For example, one unknown, one newer
                // and one older row give two saves and one Success.
                await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                return;


            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");


            }
        }

        /// <summary>
        /// Stores one SalesDataHistory record as sent, through SaveSalesDataHistoryAsync. Unlike
        /// the wallet-transaction handler it takes a single object and compares no dates here.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_SalesDataHistoryChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A single JSON object is expected; an array throws and the device gets no reply.
                SalesDataHistory? data = System.Text.Json.JsonSerializer.Deserialize<SalesDataHistory>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // True gives Success and false gives the logged Error below.
                if (await App.Database.SaveSalesDataHistoryAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one AttendanceHistory record pushed by a device and answers by the save result.
        /// It is separate from the Attendance handler.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_AttendanceHistoryChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The literal JSON null gives Error below; other malformed input goes to the
                // catch.
                AttendanceHistory? data = System.Text.Json.JsonSerializer.Deserialize<AttendanceHistory>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // SaveAttendanceHistoryAsync receives the record and false, like every other
                // single-record save here.
                if (await App.Database.SaveAttendanceHistoryAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one CaliberTypes record through SaveCaliberTypeAsync; the type name is plural and
        /// the save name singular. The reply follows the save's boolean.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_CaliberTypesChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // Deserialized as a single CaliberTypes object.
                CaliberTypes? data = System.Text.Json.JsonSerializer.Deserialize<CaliberTypes>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // False leads to a log line with the record's RowGuid and an Error reply.
                if (await App.Database.SaveCaliberTypeAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one WeaponTypes record through SaveWeaponTypeAsync, with the usual Success or
        /// Error reply.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_WeaponTypesChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A null result, from the literal JSON null, is answered with Error.
                WeaponTypes? data = System.Text.Json.JsonSerializer.Deserialize<WeaponTypes>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // The save's boolean is the only thing that decides the reply.
                if (await App.Database.SaveWeaponTypeAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one AttendanceStatusType record pushed by a device, following the shared
        /// single-record flow.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_AttendanceStatusTypeChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // Malformed JSON throws here and ends in the catch with only a log line.
                AttendanceStatusType? data = System.Text.Json.JsonSerializer.Deserialize<AttendanceStatusType>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // True gives Success; false is logged and gives Error.
                if (await App.Database.SaveAttendanceStatusTypeAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one MemberCategories record through SaveMemberCategoryAsync and replies by its
        /// result.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_MemberCategoriesChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A single object is expected; the literal null gets Error below.
                MemberCategories? data = System.Text.Json.JsonSerializer.Deserialize<MemberCategories>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // The type name is plural and the save name singular; false as the second argument
                // matches the other handlers.
                if (await App.Database.SaveMemberCategoryAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one UserRoles record through SaveUserRoleAsync. It is the only handler in this
        /// file that also logs a successful save.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_UserRolesChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // Deserialized as a single UserRoles object; the literal JSON null gives Error
                // below.
                UserRoles? data = System.Text.Json.JsonSerializer.Deserialize<UserRoles>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // On success the record's RowGuid and change date are logged before Success is
                // sent.
                if (await App.Database.SaveUserRoleAsync(data, false))
                {
                    // The yyyyMMdd format writes only the date part of LastChangeDate, so two
                    // changes on the same day produce the same log text.
                    Logboek.WriteToLog($"Succesfully updated / added: {data.RowGuid} ( change date: {data.LastChangeDate:yyyyMMdd})");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles the CanteenItems table, although its name reads Update rather than following the
        /// table name. One CanteenItems record is stored through SaveCanteenItemAsync.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_UpdateCanteenItemsChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A null result from the literal JSON null is answered with Error.
                CanteenItems? data = System.Text.Json.JsonSerializer.Deserialize<CanteenItems>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // The save's boolean selects Success or the logged Error.
                if (await App.Database.SaveCanteenItemAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one Wallet record as sent, through SaveWalletAsync. Unlike the wallet-transaction
        /// handler, it compares no dates here and takes a single object, not a list.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_WalletChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A JSON array throws here; only a single Wallet object is accepted.
                Wallet? data = System.Text.Json.JsonSerializer.Deserialize<Wallet>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // True gives Success; false is logged with the wallet's RowGuid and gives Error.
                if (await App.Database.SaveWalletAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles the IntroduceeRegister table under a differently named method. One
        /// IntroduceeRegister record is stored through SaveIntroduceeRegisterAsync and the reply
        /// follows the result.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_AttendedIntroducesChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The literal JSON null gives null and an Error reply; other bad input throws.
                IntroduceeRegister? data = System.Text.Json.JsonSerializer.Deserialize<IntroduceeRegister>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // The save's boolean decides between Success and Error.
                if (await App.Database.SaveIntroduceeRegisterAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one SaveWeaponHandoutHistoryResponse record, the type the connect handler checks
        /// under the same wire name, through SaveWeaponHandoutHistoryResponseAsync.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_SaveWeaponHandoutHistoryResponseChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // Deserialized as a single object of that type; malformed input throws and is only
                // logged.
                SaveWeaponHandoutHistoryResponse? data = System.Text.Json.JsonSerializer.Deserialize<SaveWeaponHandoutHistoryResponse>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // True gives Success; false is logged with the RowGuid and gives Error.
                if (await App.Database.SaveWeaponHandoutHistoryResponseAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one SytarexTypes record pushed by a device through SaveSytarexTypesAsync, with
        /// the shared Success or Error reply.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_SytarexTypesChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The literal JSON null is answered with Error below.
                SytarexTypes? data = System.Text.Json.JsonSerializer.Deserialize<SytarexTypes>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // Only the save's boolean is checked before replying.
                if (await App.Database.SaveSytarexTypesAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one SytarexResults record through SaveSytarexResultAsync, whose name is singular,
        /// and replies by its result.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_SytarexResultsChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A single object is expected; an array throws and gets no reply.
                SytarexResults? data = System.Text.Json.JsonSerializer.Deserialize<SytarexResults>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // False leads to a log line with the RowGuid and an Error reply.
                if (await App.Database.SaveSytarexResultAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one SytarexCards record through SaveSytarexCardAsync, following the same steps as
        /// the other single-record handlers.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_SytarexCardsChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The literal JSON null yields null and gets Error.
                SytarexCards? data = System.Text.Json.JsonSerializer.Deserialize<SytarexCards>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // True gives Success and false gives the logged Error.
                if (await App.Database.SaveSytarexCardAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one UserTagTypes record through SaveUserTagTypeAsync. It is separate from the
        /// UserTags handler below.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_UserTagTypesChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // Malformed JSON throws here and is only logged in the catch.
                UserTagTypes? data = System.Text.Json.JsonSerializer.Deserialize<UserTagTypes>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // The save's boolean selects the reply.
                if (await App.Database.SaveUserTagTypeAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one UserTags record through SaveUserTagAsync and replies by its result.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_UserTagsChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A null result, from the literal JSON null, gets Error below.
                UserTags? data = System.Text.Json.JsonSerializer.Deserialize<UserTags>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // False is logged with the tag's RowGuid and answered with Error.
                if (await App.Database.SaveUserTagAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles the table the connect check calls Setting. It stores one Setting record through
        /// SaveSettingAsync with the usual reply.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_SettingsChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // A single Setting object is expected; an array throws and gets no reply.
                Setting? data = System.Text.Json.JsonSerializer.Deserialize<Setting>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // True gives Success; false gives the logged Error.
                if (await App.Database.SaveSettingAsync(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores one UserSettings record. The save method is SaveUserSetting, without the Async
        /// suffix, and it is awaited for its boolean like the others.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_UserSettingsChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // The literal JSON null gives null and is answered with Error.
                UserSettings? data = System.Text.Json.JsonSerializer.Deserialize<UserSettings>(message);
                if (data == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // The result of this call alone decides between Success and Error.
                if (await App.Database.SaveUserSetting(data, false))
                {
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                    return;
                }
                else
                {
                    Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} for {data.RowGuid} to database.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

        /// <summary>
        /// Receives a generated print result from a device. Items whose Generated time is within
        /// the last two hours are stored. XML content is rendered to a PDF here and saved together
        /// with the file bytes; any other content is saved as sent. Older items are refused with
        /// Error. There is no GeneratedPdf case in the connect handler's table check.
        /// </summary>
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        [method: UnconditionalSuppressMessage("Trimming", "IL2026")]
        private async Task Server_GeneratedPdfChanges(Guid fromLiveSyncGuid, string message)
        {
            try
            {
                // Models.GeneratedPdf serves both as the incoming payload and, below, as the
                // record that is saved.
                var newPdfStructure = System.Text.Json.JsonSerializer.Deserialize<Models.GeneratedPdf>(message);
                if (newPdfStructure == null)
                {
                    Logboek.WriteToLog("Error: Json deserialized is null.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
                // Generated is compared as Unix seconds in UTC. For example, if now is 1,000,000 s
                // the cutoff is 992,800: Generated 992,801 is processed and 992,800 is refused.
                long createXmlFileFrom = DateTimeOffset.UtcNow.AddHours(-2).ToUnixTimeSeconds();
                // The comparison is strictly greater, so an item exactly two hours old falls into
                // the refusal branch.
                if (newPdfStructure.Generated > createXmlFileFrom)
                {
                    // Generated a xml file is maximum 2 hour ago;
                    if (newPdfStructure.Content.StartsWith("<?xml"))
                    {
                        // XML File
                        var xmlFileContent = newPdfStructure.Content;
                        // The render target is a new Guid plus .pdf in AppContext.BaseDirectory,
                        // so two requests get different file names. Site starts as the text 0 and
                        // is later passed through Convert.ToInt32.
                        Models.Pdf result = new()
                        {
                            FileName = System.IO.Path.Combine(AppContext.BaseDirectory, $"{Guid.NewGuid()}.pdf"),
                            Site = "0"
                        };
                        // Only XML carrying this exact type marker has its Site read from the
                        // content; for any other XML, Site stays 0. Contains is an ordinal,
                        // case-sensitive substring match.
                        if (xmlFileContent.Contains("<ZaldaVexAdmin Type=\"SubPageTestSytarex\">"))
                        {
                            // Whatever ExtractBetween returns becomes Site. It must parse as an
                            // integer for Convert.ToInt32 below, or the FormatException ends in
                            // the catch with no reply.
                            result.Site = await xmlFileContent.ExtractBetween("<Site>", "</Site>");
                        }

                        // The members of file and result read below, such as SettingsPage, Member,
                        // To and Signed, are used as they stand after Generate returns.
                        var file = new Models.PDFXMLtoExportPDF();
                        await file.Generate(xmlFileContent, result, 0);
                        // Rendering counts as successful only if a file now exists at
                        // result.FileName; if it does not, the else branch answers Error.
                        var fileinfo = new FileInfo(result.FileName);
                        if (fileinfo.Exists)
                        {
                            // The whole PDF is read into memory. These bytes are what is stored on
                            // the server below, and their length goes into the file link.
                            byte[] fileContent = await File.ReadAllBytesAsync(result.FileName);
                            // The checksum is built from the UTF-8 bytes of the XML text, not of
                            // the rendered PDF. Empty product category or type becomes null, and a
                            // blank Member becomes null. A non-numeric Member throws in
                            // Convert.ToInt32. ReSendByEmail is true whenever result.To is
                            // non-empty.
                            Models.GeneratedPdf newPdf = new()
                            {
                                Site = Convert.ToInt32(result.Site),
                                ReSendByEmail = string.IsNullOrEmpty(result.To) == false,
                                Checksum = Models.PdfStructure.CreateChecksum(System.Text.Encoding.UTF8.GetBytes(xmlFileContent)),
                                Paper = file.SettingsPage,
                                Headers = file.SettingsHeader,
                                Footers = file.SettingsFooter,
                                ResultsPerPage = file.SettingsResultPerPage,
                                PdfPrintResultEmail = file.SendEmailPrintResult,
                                EmailPrintResultFrom = file.SendEmailPrintResultFrom,
                                EmailPrintResultTo = file.SendEmailPrintResultTo,
                                Signed = result.Signed,
                                Title = newPdfStructure.Title,
                                Generated = newPdfStructure.Generated,
                                ProductCategoryId = file.ProductCategory == "" ? null : file.ProductCategory,
                                ProductTypeId = file.ProductType == "" ? null : file.ProductType,
                                MemberId = string.IsNullOrWhiteSpace(file.Member) ? null : Convert.ToInt32(file.Member),
                                ComputerId = file.Computer,
                                FilenameSaved = System.Web.HttpUtility.UrlEncode(Path.GetFileNameWithoutExtension(result.FileName))
                            };
                            if (newPdfStructure.CopyrightYearOfPrint != null)
                            {
                                newPdf.CopyrightYearOfPrint = Convert.ToInt32(newPdfStructure.CopyrightYearOfPrint);
                            }
                            else
                            {
                                newPdf.CopyrightYearOfPrint = System.DateTime.Now.Year;
                            }

                            // The record is saved and then read back by its RowGuid before any
                            // file is written, so the file link points at the stored model's
                            // RowGuid.
                            if (await App.Database.SaveGeneratedPdfAsync(newPdf))
                            {
                                // Get the model just saved
                                var model = await App.Database.GetPrintedPdf(newPdf.RowGuid.ToString());
                                // If the read-back returns null, no file is copied and no link is
                                // saved, yet the reply below is still Success.
                                if (model != null)
                                {
                                    // The stored copy gets a fresh Guid name, separate from the
                                    // render path, and keeps the .pdf extension of
                                    // result.FileName.
                                    string filename = $"{Guid.NewGuid()}{Path.GetExtension(result.FileName)}";
                                    // Written under PrintedExportPath/files. The link below
                                    // records the bare file name and the byte count; a 48,213-byte
                                    // PDF, for example, is linked with size 48213.
                                    await Models.PdfStructure.CreateFileOnServerAsync(fileContent, System.IO.Path.Combine(Data.PersistentStorage.PrintedExportPath, "files", filename));
                                    // The outcomes of this call and of the file write are not
                                    // checked, so Success follows either way.
                                    await App.Database.SaveGeneratedPdfFileLinkAsync(model.RowGuid, filename, fileContent.Length);
                                }
                                await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                                return;
                            }
                            else
                            {
                                // The rendered file stays in AppContext.BaseDirectory on this path
                                // while the device gets Error.
                                Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} of a GeneratedPdf at {newPdfStructure.Generated} to database.");
                                await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                                return;
                            }
                        }
                        else
                        {
                            // Reached when Generate left no file at result.FileName. Nothing is
                            // saved to the database on this path.
                            Logboek.WriteToLog($"Error: Server unable to create file {result.FileName} out of {fromLiveSyncGuid}.");
                            await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                            return;
                        }
                    }
                    else
                    {
                        // PDF File
                        var newPdf = new Models.GeneratedPdf()
                        {
                            Content = newPdfStructure.Content,
                            Checksum = Models.PdfStructure.CreateChecksum(System.Text.Encoding.UTF8.GetBytes(newPdfStructure.Content)),
                            Title = newPdfStructure.Title,
                            PdfPrintResultEmail = false,
                            EmailPrintResultFrom = null,
                            EmailPrintResultTo = null,
                            Site = 0, // File isn't generated here, so the site is unknown
                            FilenameSaved = string.Empty
                        };
                        // The same year rule as the XML path applies: the device's value if
                        // present, otherwise the server's current local year.
                        if (newPdfStructure.CopyrightYearOfPrint != null)
                        {
                            newPdf.CopyrightYearOfPrint = Convert.ToInt32(newPdfStructure.CopyrightYearOfPrint);
                        }
                        else
                        {
                            newPdf.CopyrightYearOfPrint = System.DateTime.Now.Year;
                        }
                        // This path stores Content as received and writes no file or file link,
                        // unlike the XML path.
                        if (await App.Database.SaveGeneratedPdfAsync(newPdf))
                        {
                            await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Success);
                            return;
                        }
                        else
                        {
                            Logboek.WriteToLog($"Error: Server unable to save changes from {fromLiveSyncGuid} of a GeneratedPdf at {newPdfStructure.Generated} to database.");
                            await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                            return;
                        }
                    }
                }
                else
                {
                    // A refused item is answered with Error, the same reply a failed save gets, so
                    // the device cannot tell the two apart from the reply alone.
                    Logboek.WriteToLog("Note: Received older version of a generated PDF, don't save copy.");
                    await ReplyToClient(Communication.Enumerators.LiveSyncServerResponse.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from rendering, file reads, Convert.ToInt32 or the database all end
                // here with only a log line and no reply.
                Logboek.WriteToLog($"Unable to sync database with version: {ex.Message}");
            }
        }

    }
}
