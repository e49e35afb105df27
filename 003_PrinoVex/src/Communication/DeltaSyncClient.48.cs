/*
 * Exchanges records between this device and a peer in delta steps, so that only records whose
 * change dates differ are passed along. SyncSelectedMembersDeltaAsync acts as the client: it finds
 * members the local database holds in a newer form than the peer's list, opens a listener
 * connection, and opens a second sender connection when there is something to send.
 * SyncAngularMembersDeltaAsync builds the member set to hand back, starts the server step and then
 * receives over the send port. SyncAdministrationDataAsync gives many tables' rows a fresh change
 * date before it connects on the administration ports. All three return early with a false status
 * unless both MySettingsTable and UserSettingsTable report SettingsLoaded, and they read their
 * ports and limits from MySettingsTable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Adds the delta variants of the sync steps on top of SyncClient and relies on the inherited
    /// StartClientAsync, StartServerAsync, StartReceiveAsync and send methods for each connection
    /// step; the methods here choose the records and chain those calls in order.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Asks the local database about each (CompareDate, MemberId) pair from the peer and
        /// collects the members the device holds in a newer form, each with the device's latest
        /// date. It then connects on ServerPort, and the LatestChangedMembers list is kept only if
        /// that succeeds. A second connection on ServerSendPort is made only if the first succeeded
        /// and at least one member was collected; StartSendDeltaSyncAsync then sends the collected
        /// list. The returned Status and Message come from the last connection made, while the list
        /// comes from the first connection or is empty.
        /// </summary>
        public async Task<(bool Status, string Message, List<MemberChangedDateResponse> LatestChangedMembers)> SyncSelectedMembersDeltaAsync(byte[] deviceId, byte[] installationKey, List<(DateTime CompareDate, Guid MemberId)> serverMembers, IProgress<TaskProgressState> progress, CancellationToken cancellationToken)
        {
            // Both settings tables must be loaded, because the ports used below are read from
            // MySettingsTable; otherwise the method skips the database and the connections and
            // returns (false, empty message, empty list).
            if (MySettingsTable.SettingsLoaded && UserSettingsTable.SettingsLoaded)
            {
                // Holds the members whose local copy is newer; each entry carries the date found
                // on the device, not the peer's CompareDate.
                var sendMembers = new List<MemberChangedDateResponse>();
                foreach (var serverMember in serverMembers)
                {
                    try
                    {
                        // Checked once per member, so a cancellation stops the scan between
                        // database calls; the exception is caught below and ends only this loop,
                        // and the connection steps still run with the same token.
                        cancellationToken.ThrowIfCancellationRequested();

                        // CheckIsNewerRecordInDbAsync reports whether the stored record is newer
                        // than the given CompareDate and also gives the latest stored date; the
                        // MessageMember exists only to carry the pair into that call.
                        var isNewer = await MemberTable.CheckIsNewerRecordInDbAsync(messageMember: new Models.MessageMember { CompareDate = serverMember.CompareDate, MemberId = serverMember.MemberId }, cancellationToken);
                        var latestDateOnDevice = isNewer.LatestDateInDb;

                        if (isNewer.IsNewer)
                        {
                            // Example: if the check reports IsNewer with LatestDateInDb 10:05 for
                            // member M, whose peer CompareDate was 10:00, the entry added is
                            // (10:05, M) rather than (10:00, M).
                            sendMembers.Add(new MemberChangedDateResponse { CompareDate = latestDateOnDevice, MemberId = serverMember.MemberId });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Leaves the loop with the members collected so far; those entries are
                        // still sent if both connections succeed.
                        break;
                    }
                    catch
                    {
                        // Any other failure for one member is only written to the debug output,
                        // and the loop moves on with that member left out of sendMembers.
                        Debug.WriteLine("SyncSelectedMembersDeltaAsync - ERROR (Member)");
                    }
                }

                // Start server (listener)
                var response = await StartClientAsync(serverPort: MySettingsTable.ServerPort, deviceId, installationKey, progress, cancellationToken: cancellationToken);
                // Status and Message start out as the listener connection's values and are
                // replaced below if the sender connection is attempted.
                var status = response.Status;
                var message = response.Message;
                // Stays an empty list when the first connection fails.
                var latestChangedMembers = new List<MemberChangedDateResponse>();

                if (response.Status)
                {
                    latestChangedMembers = response.LatestChangedMembers;
                }

                // The sender connection is skipped when the listener failed or when no member was
                // newer locally; in both cases the listener's status and message are returned.
                if (response.Status && sendMembers.Count > 0)
                {
                    // Start server (sender)
                    response = await StartClientAsync(serverPort: MySettingsTable.ServerSendPort, deviceId, installationKey, progress, cancellationToken: cancellationToken);
                    
                    status = response.Status;
                    message = response.Message;

                    if (response.Status)
                    {
                        // Runs only after the sender connection reports success; any value the
                        // send returns is not used here, so the status returned reflects the
                        // sender connection rather than the send itself.
                        await StartSendDeltaSyncAsync(sendMembers, progress, cancellationToken);
                    }
                }

                // latestChangedMembers is the listener connection's list even when the sender
                // connection later failed.
                return (status, message, latestChangedMembers);
            }

            // Reached only when either settings table is not loaded.
            return (false, string.Empty, new List<MemberChangedDateResponse>());
        }

        /// <summary>
        /// Builds the list of local members to hand to the peer, starts the server step and, on
        /// success, receives over ServerSendPort while passing that list along. Only active members
        /// last edited by someone other than userId, with a non-empty editor id and no
        /// LinkedUserId, are candidates; the peer's receivedMemberResponse then reorders or extends
        /// that list. The returned list holds the (CompareDate, MemberId) pairs from the server
        /// response and stays empty when the server step failed.
        /// </summary>
        public async Task<(bool Status, string Message, List<(DateTime CompareDate, Guid MemberId)> MessageMembers)> SyncAngularMembersDeltaAsync(byte[] deviceId, byte[] installationKey, Guid userId, List<MemberChangedDateResponse>? receivedMemberResponse, IProgress<TaskProgressState> progress, CancellationToken cancellationToken)
        {
            if (MySettingsTable.SettingsLoaded && UserSettingsTable.SettingsLoaded)
            {
                // Check Members only
                var members = await MemberTable.GetActiveEntitiesAsync(cancellationToken);
                // Drops members that the current user edited and members with no recorded editor
                // (Guid.Empty), keeping only edits made by other users.
                members = members.Where(w => w.LastEditedByUserId != userId && w.LastEditedByUserId != Guid.Empty).ToList();
                // Also drops members tied to a user account through LinkedUserId.
                members = members.Where(w => w.LinkedUserId.HasValue == false).ToList();

                // A null receivedMemberResponse is treated as an empty list, so the filtered
                // members go out in their original order.
                foreach (var receivedMember in receivedMemberResponse ?? new List<MemberChangedDateResponse>())
                {
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Searches only the filtered list, so a member last edited by userId
                        // counts as not found here and falls through to the deactivated lookup.
                        var localMember = members.FirstOrDefault(f => f.Id == receivedMember.MemberId);

                        if (localMember != null)
                        {
                            // Only a strictly later local date counts; when the dates are equal,
                            // the member keeps its place.
                            if (localMember.ChangedDate > receivedMember.CompareDate)
                            {
                                // Remove followed by Add moves the member to the end of the list.
                                // Example: with A, B, C, where the peer sends B with a CompareDate
                                // earlier than B's ChangedDate, the list becomes A, C, B.
                                members.Remove(localMember);
                                members.Add(localMember);
                            }
                        }
                        else
                        {
                            // An id that is not in the filtered list is looked up among
                            // deactivated records, so a deactivation made after the peer's copy is
                            // also passed on.
                            var deactivateLocalMember = await MemberTable.GetDeactivatedEntityAsync(receivedMember.MemberId, cancellationToken);
                            if (deactivateLocalMember != null)
                            {
                                if (deactivateLocalMember.ChangedDate > receivedMember.CompareDate)
                                {
                                    // Remove drops any item equal to the deactivated record and
                                    // Add appends it; for example, A, C, B plus a newer
                                    // deactivated D gives A, C, B, D.
                                    members.Remove(deactivateLocalMember);
                                    members.Add(deactivateLocalMember);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation ends only this loop; the check just before StartServerAsync
                        // then throws it to the caller instead of returning a tuple.
                        break;
                    }
                    catch
                    {
                        // Any other failure for one received entry is logged and skipped, and the
                        // list stays as it was for that entry.
                        Debug.WriteLine("SyncAngularDeltaAsync - ERROR (Member)");
                    }
                }

                // Start server
                cancellationToken.ThrowIfCancellationRequested();

                // The returned Status and Message come only from this server step; the outcome of
                // StartReceiveAsync below does not change them.
                var response = await StartServerAsync(deviceId, installationKey, progress, cancellationToken);
                var status = response.Status;
                var message = response.Message;
                var serverMembers = new List<(DateTime CompareDate, Guid MemberId)>();

                if (response.Status == true)
                {
                    serverMembers = response.MessageMembers;
                }

                if (status)
                {
                    // Receives from the first entry of serverIpAdresses on ServerSendPort and
                    // passes the filtered and reordered member list as serverMembers.
                    await StartReceiveAsync(serverIpAddress: serverIpAdresses.First(),
                                            serverPort: MySettingsTable.ServerSendPort,
                                            serverMembers: members,
                                            deviceId, installationKey, progress, cancellationToken);
                }

                // serverMembers is empty unless the server step succeeded.
                return (status, message, serverMembers);
            }

            return (false, string.Empty, new List<(DateTime, Guid)>());
        }

        /// <summary>
        /// Prepares administration data and then runs two client connections on the administration
        /// ports. It first walks up to MaxProcessAttendanceCount entries of the peer's list against
        /// the active attendances. Then, table by table, it gives each active row last edited by
        /// activeUserId a fresh UTC ChangedDate and saves it. After that it connects on
        /// ServerAdministrationPort and, on success, on ServerAdministrationSendPort, where
        /// StartSendAdministrationDataAsync runs under the SyncTimeout limit. Unlike the member
        /// methods, a failure outside the per-row catches ends the whole call with an exception.
        /// </summary>
        public async Task<(bool Status, string Message, List<MemberChangedDateResponse>? AngularMembers)> SyncAdministrationDataAsync(byte[] deviceId, byte[] installationKey, Guid activeUserId, List<MemberChangedDateResponse>? serverMember, IProgress<TaskProgressState> progress, CancellationToken cancellationToken)
        {
            // Without both settings loaded, no table is read or written, and (false, empty
            // message, null) is returned.
            if (MySettingsTable.SettingsLoaded && UserSettingsTable.SettingsLoaded)
            {
                try
                {
                    // Check Attendances
                    var attendances = await AttendanceTable.GetActiveEntriesAsync(cancellationToken);

                    // Counts the processed entries of serverMember, including entries whose
                    // processing failed, because the increment sits after the try/catch; a
                    // cancelled entry is not counted because break leaves the loop first.
                    var receiveAttendanceCount = 0;

                    // A null serverMember is treated as an empty list, so this loop does nothing
                    // and the table steps still run.
                    foreach (var member in serverMember ?? new List<MemberChangedDateResponse>())
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // Caps the work at MaxProcessAttendanceCount entries. Example: with a
                            // limit of 3 and 5 entries, entries 1 to 3 run and the loop stops
                            // before the 4th; with a limit of 0, none run.
                            if (receiveAttendanceCount >= MySettingsTable.MaxProcessAttendanceCount)
                            {
                                break;
                            }

                            // Matches the peer's MemberId against attendance ids, so in this
                            // method the entries of serverMember stand for attendance records.
                            var localMember = attendances.FirstOrDefault(f => f.Id == member.MemberId);

                            if (localMember != null)
                            {
                                if (localMember.ChangedDate > member.CompareDate)
                                {
                                    // As in the member method, an attendance changed locally after
                                    // the peer's CompareDate is moved to the end of attendances.
                                    attendances.Remove(localMember);
                                    attendances.Add(localMember);
                                }
                            }
                            else
                            {
                                // An id with no active attendance is looked up among deactivated
                                // attendances and appended when its change date is later than the
                                // peer's.
                                var deactivateLocalMember = await AttendanceTable.GetDeactivatedEntityAsync(member.MemberId, cancellationToken);
                                if (deactivateLocalMember != null)
                                {
                                    if (deactivateLocalMember.ChangedDate > member.CompareDate)
                                    {
                                        attendances.Remove(deactivateLocalMember);
                                        attendances.Add(deactivateLocalMember);
                                    }
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            // A failing entry is logged and still counts toward the limit.
                            Debug.WriteLine("SyncAdministrationData - ERROR (Attendance)");
                        }

                        receiveAttendanceCount += 1;
                    }

                    // Check Calibers
                    var calibers = await CaliberTable.GetActiveEntriesAsync(cancellationToken);

                    // The table loops that follow share one pattern: cancellation ends only the
                    // current loop, a failure on one row is logged and the loop continues, and
                    // only rows whose LastEditedByUserId equals activeUserId are changed.
                    foreach (var caliber in calibers)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (caliber.LastEditedByUserId == activeUserId)
                            {
                                // The row takes the current UTC time as its ChangedDate, so it
                                // carries the time of this sync as its change date;
                                // LastEditedByUserId is assigned the value it already holds.
                                caliber.ChangedDate = DateTime.UtcNow;
                                caliber.LastEditedByUserId = activeUserId;

                                // Each row is saved on its own, so a save that throws affects only
                                // that row and the remaining calibers are still processed.
                                await CaliberTable.SaveItemAsync(caliber, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Breaks out of the caliber loop only; the following tables are still
                            // queried, and while the token stays cancelled each later loop stops
                            // at its first row's check.
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (Caliber)");
                        }
                    }

                    // Check CaliberTypes
                    var caliberTypes = await CaliberTypeTable.GetActiveEntriesAsync(cancellationToken);

                    // Caliber types get the same restamp-and-save step, which runs only after the
                    // caliber loop has finished or stopped.
                    foreach (var caliberType in caliberTypes)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (caliberType.LastEditedByUserId == activeUserId)
                            {
                                caliberType.ChangedDate = DateTime.UtcNow;
                                caliberType.LastEditedByUserId = activeUserId;

                                await CaliberTypeTable.SaveItemAsync(caliberType, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (CaliberType)");
                        }
                    }

                    // Check AmmunitionCategories
                    var ammunitionCategories = await AmmunitionCategoryTable.GetActiveEntriesAsync(cancellationToken);

                    // Ammunition categories are restamped before the ammunition rows themselves.
                    foreach (var ammunitionCategory in ammunitionCategories)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (ammunitionCategory.LastEditedByUserId == activeUserId)
                            {
                                ammunitionCategory.ChangedDate = DateTime.UtcNow;
                                ammunitionCategory.LastEditedByUserId = activeUserId;

                                await AmmunitionCategoryTable.SaveItemAsync(ammunitionCategory, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (AmmunitionCategory)");
                        }
                    }

                    // Check Ammunition
                    var ammunition = await AmmunitionTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var ammo in ammunition)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (ammo.LastEditedByUserId == activeUserId)
                            {
                                ammo.ChangedDate = DateTime.UtcNow;
                                ammo.LastEditedByUserId = activeUserId;

                                await AmmunitionTable.SaveItemAsync(ammo, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (Ammunition)");
                        }
                    }

                    // Check WalletTransactionData
                    var walletTransactionHistories = await WalletTransactionHistoryTable.GetActiveEntriesAsync(cancellationToken);

                    // Wallet transaction history rows edited by the active user are restamped as
                    // well, like the lookup tables.
                    foreach (var walletTransactionHistory in walletTransactionHistories)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (walletTransactionHistory.LastEditedByUserId == activeUserId)
                            {
                                walletTransactionHistory.ChangedDate = DateTime.UtcNow;
                                walletTransactionHistory.LastEditedByUserId = activeUserId;

                                await WalletTransactionHistoryTable.SaveItemAsync(walletTransactionHistory, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (WalletTransactionHistory)");
                        }
                    }

                    // Check SalesDatasData
                    var salesDataHistories = await SalesDataHistoryTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var salesDataHistory in salesDataHistories)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (salesDataHistory.LastEditedByUserId == activeUserId)
                            {
                                salesDataHistory.ChangedDate = DateTime.UtcNow;
                                salesDataHistory.LastEditedByUserId = activeUserId;

                                await SalesDataHistoryTable.SaveItemAsync(salesDataHistory, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (SalesDataHistory)");
                        }
                    }
                    
                    // Check Attendance Histories
                    var attendanceHistories = await AttendanceHistoryTable.GetActiveEntriesAsync(cancellationToken);

                    // Attendance history rows are saved through AttendanceHistoryTable, separately
                    // from the attendance entries walked at the start of the method.
                    foreach (var attendanceHistory in attendanceHistories)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (attendanceHistory.LastEditedByUserId == activeUserId)
                            {
                                attendanceHistory.ChangedDate = DateTime.UtcNow;
                                attendanceHistory.LastEditedByUserId = activeUserId;

                                await AttendanceHistoryTable.SaveItemAsync(attendanceHistory, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (AttendanceHistory)");
                        }
                    }

                    // Check AttendanceStatusTypes
                    var attendanceStatusTypes = await AttendanceStatusTypeTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var attendanceStatusType in attendanceStatusTypes)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (attendanceStatusType.LastEditedByUserId == activeUserId)
                            {
                                attendanceStatusType.ChangedDate = DateTime.UtcNow;
                                attendanceStatusType.LastEditedByUserId = activeUserId;

                                await AttendanceStatusTypeTable.SaveItemAsync(attendanceStatusType, cancellationToken);                                
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (AttendanceStatusType)");
                        }
                    }

                    // Check MemberCategories
                    var memberCategories = await MemberCategoryTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var memberCategory in memberCategories)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (memberCategory.LastEditedByUserId == activeUserId)
                            {
                                memberCategory.ChangedDate = DateTime.UtcNow;
                                memberCategory.LastEditedByUserId = activeUserId;

                                await MemberCategoryTable.SaveItemAsync(memberCategory, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (MemberCategory)");
                        }
                    }

                    // Check Target
                    var targets = await TargetTable.GetActiveEntriesAsync(cancellationToken);

                    // Target rows follow the same rule; rows last edited by anyone else keep their
                    // existing ChangedDate.
                    foreach (var target in targets)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (target.LastEditedByUserId == activeUserId)
                            {
                                target.ChangedDate = DateTime.UtcNow;
                                target.LastEditedByUserId = activeUserId;

                                await TargetTable.SaveItemAsync(target, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (Target)");
                        }
                    }

                    // Check UserRoles
                    var userRoles = await UserRoleTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var userRole in userRoles)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (userRole.LastEditedByUserId == activeUserId)
                            {
                                userRole.ChangedDate = DateTime.UtcNow;
                                userRole.LastEditedByUserId = activeUserId;

                                await UserRoleTable.SaveItemAsync(userRole, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (UserRole)");
                        }
                    }

                    // Check WeaponCategories
                    var weaponCategories = await WeaponCategoryTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var weaponCategory in weaponCategories)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (weaponCategory.LastEditedByUserId == activeUserId)
                            {
                                weaponCategory.ChangedDate = DateTime.UtcNow;
                                weaponCategory.LastEditedByUserId = activeUserId;
                                
                                await WeaponCategoryTable.SaveItemAsync(weaponCategory, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (WeaponCategories)");
                        }
                    }

                    // Check WeaponTypes
                    var weaponTypes = await WeaponTypeTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var weaponType in weaponTypes)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (weaponType.LastEditedByUserId == activeUserId)
                            {
                                weaponType.ChangedDate = DateTime.UtcNow;
                                weaponType.LastEditedByUserId = activeUserId;

                                await WeaponTypeTable.SaveItemAsync(weaponType, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (WeaponTypes)");
                        }
                    }

                    // Check UserTagTypes
                    var userTagTypes = await UserTagTypeTable.GetActiveEntriesAsync(cancellationToken);

                    // User tag types are restamped before the user tags in the next loop.
                    foreach (var userTagType in userTagTypes)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (userTagType.LastEditedByUserId == activeUserId)
                            {
                                userTagType.ChangedDate = DateTime.UtcNow;
                                userTagType.LastEditedByUserId = activeUserId;

                                await UserTagTypeTable.SaveItemAsync(userTagType, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (UserTagTypes)");
                        }

                    }

                    // Check UserTags
                    var userTags = await UserTagTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var userTag in userTags)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (userTag.LastEditedByUserId == activeUserId)
                            {
                                userTag.ChangedDate = DateTime.UtcNow;
                                userTag.LastEditedByUserId = activeUserId;

                                await UserTagTable.SaveItemAsync(userTag, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (UserTags)");
                        }

                    }

                    // Check Weapons
                    var weapons = await WeaponTable.GetActiveEntriesAsync(cancellationToken);

                    // Weapons are saved through _weaponglobalTable.SaveWeaponAsync rather than
                    // WeaponTable. The call passes the weapon's added images and deleted image
                    // name, with destroyPersonalDamage set to false, and takes no cancellation
                    // token.
                    foreach (var weapon in weapons)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (weapon.LastEditedByUserId == activeUserId)
                            {
                                weapon.ChangedDate = DateTime.UtcNow;
                                weapon.LastEditedByUserId = activeUserId;
                                var row = await _weaponglobalTable.SaveWeaponAsync(item: weapon,
                                                                                   addImages: weapon.AddedAdditionalImages,
                                                                                   deleteImage: weapon.DeletedAdditionalImageName,
                                                                                   userId: weapon.LastEditedByUserId,
                                                                                   destroyPersonalDamage: false);
                                // A save that reports Status false does not throw, so its
                                // ErrorMessage is written to the debug output and the loop goes on
                                // to the next weapon.
                                if (row.Status == false)
                                {
                                    Debug.WriteLine("Weapon KO");
                                    Debug.WriteLine(string.Format("Error: \r\n{0}", row.ErrorMessage));
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Unlike most other loops, this one also logs the exception message.
                            Debug.WriteLine("SyncAdministrationData - ERROR (Weapons)");
                            Debug.WriteLine(string.Format("Error Message: \r\n{0}", ex?.Message));
                        }
                    }

                    // Check CanteenItems
                    var canteenItems = await CanteenItemTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var canteenItem in canteenItems)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (canteenItem.LastEditedByUserId == activeUserId)
                            {
                                canteenItem.ChangedDate = DateTime.UtcNow;
                                canteenItem.LastEditedByUserId = activeUserId;

                                await CanteenItemTable.SaveItemAsync(canteenItem, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (CanteenItems)");
                        }
                    }

                    // Check WeaponHandoutHistory
                    var weaponsHandoutHistories = await WeaponsHandoutHistoryTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var weaponsHandoutHistory in weaponsHandoutHistories)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (weaponsHandoutHistory.LastEditedByUserId == activeUserId)
                            {
                                weaponsHandoutHistory.ChangedDate = DateTime.UtcNow;
                                weaponsHandoutHistory.LastEditedByUserId = activeUserId;

                                // Handout history rows are saved through
                                // _weaponHandoutHistoryglobalTable and report failure through
                                // row.Status; this call gets no token, so a cancellation takes
                                // effect only at the next row's check.
                                var row = await _weaponHandoutHistoryglobalTable.SaveWeaponHandoutHistoryAsync(weaponsHandoutHistory);

                                if (row.Status == false)
                                {
                                    Debug.WriteLine("WeaponHandoutHistory KO");
                                    Debug.WriteLine(string.Format("Error: \r\n{0}", row.ErrorMessage));
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (WeaponHandoutHistory)");
                        }
                    }

                    // Check IntroduceeRegisters
                    var introduceeRegisters = await IntroduceeRegisterTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var introduceeRegister in introduceeRegisters)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (introduceeRegister.LastEditedByUserId == activeUserId)
                            {
                                introduceeRegister.ChangedDate = DateTime.UtcNow;
                                introduceeRegister.LastEditedByUserId = activeUserId;

                                await IntroduceeRegisterTable.SaveItemAsync(introduceeRegister, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (IntroduceeRegisters)");
                        }
                    }

                    // Check SytarexTypes
                    var sytarexTypes = await SytarexTypeTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var sytarexType in sytarexTypes)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (sytarexType.LastEditedByUserId == activeUserId)
                            {
                                sytarexType.ChangedDate = DateTime.UtcNow;
                                sytarexType.LastEditedByUserId = activeUserId;

                                await SytarexTypeTable.SaveItemAsync(sytarexType, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (SytarexTypes)");
                        }
                    }

                    // Check SytarexCards
                    var sytarexCards = await SytarexCardTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var sytarexCard in sytarexCards)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (sytarexCard.LastEditedByUserId == activeUserId)
                            {
                                sytarexCard.ChangedDate = DateTime.UtcNow;
                                sytarexCard.LastEditedByUserId = activeUserId;

                                await SytarexCardTable.SaveItemAsync(sytarexCard, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (SytarexCards)");
                        }
                    }

                    // Check SytarexResults
                    var sytarexResults = await SytarexResultTable.GetActiveEntriesAsync(cancellationToken);

                    foreach (var sytarexResult in sytarexResults)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (sytarexResult.LastEditedByUserId == activeUserId)
                            {
                                sytarexResult.ChangedDate = DateTime.UtcNow;
                                sytarexResult.LastEditedByUserId = activeUserId;

                                await SytarexResultTable.SaveItemAsync(sytarexResult, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (SytarexResults)");
                        }
                    }

                    // Check Settings
                    var settings = await SettingsTable.GetActiveEntriesAsync(cancellationToken);

                    // Settings rows are restamped after all the data tables.
                    foreach (var setting in settings)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (setting.LastEditedByUserId == activeUserId)
                            {
                                setting.ChangedDate = DateTime.UtcNow;
                                setting.LastEditedByUserId = activeUserId;

                                await SettingsTable.SaveItemAsync(setting, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (Settings)");
                        }
                    }

                    // Check UserSettings
                    var userSettings = await UserSettingsTable.GetActiveEntriesAsync(cancellationToken);

                    // UserSettingsTable is the same table whose SettingsLoaded flag gates this
                    // method; its rows go through the same restamp.
                    foreach (var userSetting in userSettings)
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (userSetting.LastEditedByUserId == activeUserId)
                            {
                                userSetting.ChangedDate = DateTime.UtcNow;
                                userSetting.LastEditedByUserId = activeUserId;

                                await UserSettingsTable.SaveItemAsync(userSetting, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Debug.WriteLine("SyncAdministrationData - ERROR (UserSettings)");
                        }
                    }

                    // Start server (receive)
                    cancellationToken.ThrowIfCancellationRequested();

                    // First administration connection; LatestChangedMembers is kept only if it
                    // succeeds, and its Status and Message are returned unless the send connection
                    // is attempted.
                    var response = await StartClientAsync(serverPort: MySettingsTable.ServerAdministrationPort, deviceId, installationKey, progress, cancellationToken);
                    var status = response.Status;
                    var message = response.Message;
                    var latestChangedMembers = new List<MemberChangedDateResponse>();

                    if (response.Status)
                    {
                        latestChangedMembers = response.LatestChangedMembers;
                    }

                    // Start send server
                    cancellationToken.ThrowIfCancellationRequested();

                    if (response.Status)
                    {
                        // Attempted only after the first connection succeeded; its status and
                        // message then replace the first connection's values.
                        response = await StartClientAsync(serverPort: MySettingsTable.ServerAdministrationSendPort, deviceId, installationKey, progress, cancellationToken);
                        status = response.Status;
                        message = response.Message;

                        if (response.Status)
                        {
                            // Runs the send on a pool thread through Task.Run; WaitAsync makes the
                            // wrapped task end as cancelled once the token fires, even if the send
                            // itself is still running.
                            var DeltaSyncAsync = Task.Run(() => StartSendAdministrationDataAsync(progress, cancellationToken).WaitAsync(cancellationToken));
                            // Races the send against a delay of SyncTimeout under the same token.
                            // If the delay ends or is cancelled first, the send is left running
                            // and the method returns at once. If the send task completes first,
                            // even as faulted or cancelled, WhenAny only returns it and its
                            // outcome is not awaited, so nothing from it reaches the caller.
                            if (await Task.WhenAny(DeltaSyncAsync, Task.Delay(MySettingsTable.SyncTimeout, cancellationToken)) != DeltaSyncAsync)
                            {
                                // The timeout result reports success with an informational message
                                // and a null list in place of latestChangedMembers.
                                return (Status: true, Message: "Info - All persons are on the latest version & SendDelta Timeout", null);
                            }
                        }
                    }

                    // Status and Message come from the last connection attempted; the list comes
                    // from the first connection or is empty.
                    return (status, message, latestChangedMembers);
                }
                catch (OperationCanceledException)
                {
                    // Rethrows only when this method's token is cancelled; an
                    // OperationCanceledException raised for any other reason is swallowed, and the
                    // method falls through to return (false, empty message, null).
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("SyncAdministrationDataAsync - ERROR");
                    // Any other failure is rethrown as a plain Exception carrying only the
                    // original message, so callers cannot catch it by its original type.
                    throw new Exception(ex.Message);
                }
            }

            // Reached when settings are not loaded, or after an OperationCanceledException whose
            // token check did not throw.
            return (false, string.Empty, null);
        }
    }
}
