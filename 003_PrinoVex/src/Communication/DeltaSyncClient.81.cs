/*
 * Runs one delta synchronisation session as the TCP client of a sync server. It connects, sends a
 * wait command, and goes on only if the server answers with the ready token. The session then
 * moves through four phases in a fixed order: push the member changed-date rows, merge the
 * server's rows for that table, push every enabled table filtered by user and tablet, then receive
 * tables until the server signals finish. Every phase shares the inherited client and stream
 * fields, so the calls must keep this order. Errors are logged rather than rethrown, and Dispose
 * always runs at the end.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Adds the session sequence on top of SyncClient, which supplies the client, stream and
    /// endpoint fields and the SendHasChanged, SendReady, SendList, ReceiveList,
    /// AssignWithStatusBar and event helpers used throughout.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// The address must be a literal IP, because IPAddress.Parse throws on a host name. That
        /// exception, like any later failure in the session, is caught below, logged by message
        /// only, and followed by Dispose, so callers never see it. The returned task completes
        /// normally even when the sync failed.
        /// </summary>
        public async Task StartCommunication(string ipAddress, int port)
        {
            try
            {
                // A new TcpClient is assigned to the inherited field on every call, so whatever
                // this field held before is replaced, not reused.
                client = new TcpClient();

                // Awaiting the connect means no byte is written until the TCP connection is open.
                // A refused or unreachable endpoint throws here and skips straight to the catch.
                await client.ConnectAsync(IPAddress.Parse(ipAddress), port);

                // RemoteEndPoint is the server just connected to, so these two inherited string
                // fields hold the server's address and port. Both are kept as text, not as an
                // IPEndPoint.
                clientAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                clientPort = ((IPEndPoint)client.Client.RemoteEndPoint).Port.ToString();

                // The one NetworkStream taken here is shared by every later read and write in this
                // class, including SendData, ReceiveData and the base-class helpers.
                stream = client.GetStream();

                // If the stream cannot both read and write, the else branch throws. The catch logs
                // the message and nothing at all is sent to the server.
                if (stream.CanRead && stream.CanWrite)
                {
                    // We do not need to check permissions between client
                    // and server, so go right away to the syncing.
                    // But to start the syncing, we must send a wait command

                    var writeBuffer = Encoding.UTF8.GetBytes(SyncValue.WAIT);
                    // The wait command must go out before anything else. The server's reply to it
                    // decides below whether the rest of the session runs.
                    await stream.WriteAsync(writeBuffer);

                    // Only two bytes are read for the reply, so a server token longer than two
                    // UTF-8 bytes could never match a case. Such a reply would be truncated and
                    // would land in the default branch.
                    var readBuffer = new byte[2];
                    int bytesRead = await stream.ReadAsync(readBuffer, 0, readBuffer.Length);

                    var receivedData = Encoding.UTF8.GetString(readBuffer, 0, bytesRead);

                    // The reply is compared as a whole string against the SyncValue constants.
                    // Anything other than the two named tokens, including an empty or partial
                    // read, is handled by default.
                    switch (receivedData)
                    {
                        // Only on the ready token does the full exchange run: member changed-dates
                        // out, the server's member changes in, local tables out, then server
                        // tables in. Each step waits for the previous one because they share the
                        // same stream.
                        case SyncValue.READY_SYNC:

                            // Everything is correct, start by sending our own changes to the server...
                            await SendHasChanged(SyncDatabase.TABLE_MEMBER_CHANGED_DATE, 0, OnMemberChangedDate, stream);

                            // The server's copy of the member changed-date table is merged locally
                            // before any bulk data is sent. Local rows are therefore reconciled
                            // first, and SendReady tells the server this phase is done.
                            await ReceiveClientChanges(SyncDatabase.TABLE_MEMBER_CHANGED_DATE);

                            // The user and tablet ids from Settings.Presentator select which local
                            // rows are pushed; every table in SendData is filtered by this same
                            // pair.
                            await SendData(Settings.Presentator.UserId, Settings.Presentator.TabletId);

                            // Receiving starts only after every enabled table has been sent. From
                            // here on the server decides which tables arrive and when the session
                            // ends.
                            await ReceiveData();

                            break;

                        // On not-ready the client answers with SYNC_NOT_READY and sends nothing
                        // more; the finally block then closes the connection.
                        case SyncValue.NOT_READY:
                            {
                                // The response buffer is scoped inside braces so that the default
                                // branch below can reuse the same variable name.
                                var responseBuffer = Encoding.UTF8.GetBytes(SyncValue.SYNC_NOT_READY);
                                await stream.WriteAsync(responseBuffer);
                            }
                            break;

                        // Any unexpected reply is treated exactly like not-ready: the same
                        // SYNC_NOT_READY token is written back before disposal.
                        default:
                            {
                                var responseBuffer = Encoding.UTF8.GetBytes(SyncValue.SYNC_NOT_READY);
                                await stream.WriteAsync(responseBuffer);
                            }
                            break;
                    }
                }
                else
                    throw new Exception("Cannot read from and/or write to data stream");
            }
            catch (Exception ex)
            {
                // Only the exception message is stored, with this method's name as the source, so
                // the stack trace and exception type are not kept.
                DatabaseFunctions.LogError(nameof(StartCommunication), ex.Message);
            }
            finally
            {
                // Close everything
                Dispose();
            }
        }

        /// <summary>
        /// Receives the server's rows for the given table and merges them one by one. A row whose
        /// record does not exist locally is inserted, and a row that exists and reports
        /// HasBeenUpdated is updated. Any other row is left untouched. For three received rows (one
        /// missing locally, one newer, one not newer), the result is one insert, one update and one
        /// skip. SendReady is written even when the list is empty, so the server always gets its
        /// confirmation.
        /// </summary>
        public async Task ReceiveClientChanges(string table)
        {
            // The received items are typed as MemberChangedDateResponse regardless of the table
            // argument, so this path is only suited to tables whose rows have that shape.
            var receivedData = await ReceiveList<MemberChangedDateResponse>(table);

            foreach (var item in receivedData)
            {
                // First check if there is an item with the requested Guid
                var holder = await client.IsNewerRecord(table, item);

                // DoesRecordExist and HasBeenUpdated both come from the same IsNewerRecord lookup,
                // so one query per row decides between insert, update or skip.
                if (!holder.DoesRecordExist)
                {
                    // If it does not exist, just insert it
                    await client.InsertItem(item, table);
                }
                else
                {
                    // If it already exist, check the datetime where the last change was done
                    if (holder.HasBeenUpdated)
                        client.UpdateItem(item, table);
                }
            }

            // Confirm that we are finished with the sync
            await SendReady(table);
        }

        /// <summary>
        /// Pushes local rows to the server one table at a time. Attendance is always sent, and
        /// every other group is gated by its own Settings.Application flag. Each table follows the
        /// same steps: raise a status message, load the rows for this user and tablet, pass them
        /// through AssignWithStatusBar, then SendList. Because every SendList writes to the shared
        /// stream, the order of the blocks below is the order in which tables go out, and the
        /// server side reads them in that sequence.
        /// </summary>
        private async Task SendData(string userId, string tabletId)
        {
            // See what the activity is
            OnTableStatusMessage("Inraad", SyncDatabase.TABLE_ATTENDANCE);

            // The rows are loaded first and then handed to AssignWithStatusBar with the same label
            // and table as the status message; its return value, not the raw query result, is what
            // gets sent.
            var dataToSend = AssignWithStatusBar<Attendance>(
                "Inraad",
                SyncDatabase.TABLE_ATTENDANCE,
                await client.GetAllFromUserAndTablet<Attendance>(userId, tabletId, SyncDatabase.TABLE_ATTENDANCE));

            // Attendance is sent unconditionally, even when every optional sync flag is off.
            await SendList(SyncDatabase.TABLE_ATTENDANCE, dataToSend);

            // Now see if we should send also other items
            if (Settings.Application.SyncShooters)
            {
                // The shooters flag covers four tables sent in a fixed order: calibers, caliber
                // types, ammunition categories, then ammunition.
                OnTableStatusMessage("Kalibers", SyncDatabase.TABLE_CALIBER);

                var calibers = AssignWithStatusBar<Caliber>(
                    "Kalibers",
                    SyncDatabase.TABLE_CALIBER,
                    await client.GetAllFromUserAndTablet<Caliber>(userId, tabletId, SyncDatabase.TABLE_CALIBER));

                // Send both
                await SendList(SyncDatabase.TABLE_CALIBER, calibers);

                OnTableStatusMessage("Kaliber typen", SyncDatabase.TABLE_CALIBER_TYPES);

                var calibertypes = AssignWithStatusBar<CaliberTypes>(
                    "Kaliber typen",
                    SyncDatabase.TABLE_CALIBER_TYPES,
                    await client.GetAllFromUserAndTablet<CaliberTypes>(userId, tabletId, SyncDatabase.TABLE_CALIBER_TYPES));

                // Caliber types follow calibers on the same stream; moving either block changes
                // the order in which the server receives them.
                await SendList(SyncDatabase.TABLE_CALIBER_TYPES, calibertypes);

                OnTableStatusMessage("Munitie soorten", SyncDatabase.TABLE_AMMUNITION_CATEGORIES);

                var ammunitioncategories = AssignWithStatusBar<AmmunitionCategories>(
                    "Munitie soorten",
                    SyncDatabase.TABLE_AMMUNITION_CATEGORIES,
                    await client.GetAllFromUserAndTablet<AmmunitionCategories>(userId, tabletId, SyncDatabase.TABLE_AMMUNITION_CATEGORIES));

                await SendList(SyncDatabase.TABLE_AMMUNITION_CATEGORIES, ammunitioncategories);

                OnTableStatusMessage("Munitie typen", SyncDatabase.TABLE_AMMUNITION);

                var ammunition = AssignWithStatusBar<Ammunition>(
                    "Munitie typen",
                    SyncDatabase.TABLE_AMMUNITION,
                    await client.GetAllFromUserAndTablet<Ammunition>(userId, tabletId, SyncDatabase.TABLE_AMMUNITION));

                await SendList(SyncDatabase.TABLE_AMMUNITION, ammunition);
            }

            // The wallet flag also gates attendance history and attendance status types, so
            // turning it off stops those two tables from being sent as well.
            if (Settings.Application.SyncWallet)
            {
                OnTableStatusMessage("Wallet transactie geschiedenis", SyncDatabase.TABLE_WALLET_TRANSACTION_HISTORY);

                // Wallet transaction history and sales data history are sent as the raw query
                // result; unlike the other tables, they do not pass through AssignWithStatusBar.
                var wallethistory = await client.GetAllFromUserAndTablet<WalletTransactionHistory>(userId, tabletId, SyncDatabase.TABLE_WALLET_TRANSACTION_HISTORY);

                await SendList(SyncDatabase.TABLE_WALLET_TRANSACTION_HISTORY, wallethistory);

                OnTableStatusMessage("Verkoop geschiedenis", SyncDatabase.TABLE_SALES_DATA_HISTORY);

                var salesdatahistory = await client.GetAllFromUserAndTablet<SalesDataHistory>(userId, tabletId, SyncDatabase.TABLE_SALES_DATA_HISTORY);

                await SendList(SyncDatabase.TABLE_SALES_DATA_HISTORY, salesdatahistory);

                // Send the attendance history
                OnTableStatusMessage("Aanwezigheidsgeschiedenis", SyncDatabase.TABLE_ATTENDANCE_HISTORY);

                // From here on, the tables inside the wallet block return to the usual
                // AssignWithStatusBar path.
                var attendancehistory = AssignWithStatusBar<AttendanceHistory>(
                    "Aanwezigheidsgeschiedenis",
                    SyncDatabase.TABLE_ATTENDANCE_HISTORY,
                    await client.GetAllFromUserAndTablet<AttendanceHistory>(userId, tabletId, SyncDatabase.TABLE_ATTENDANCE_HISTORY));

                await SendList(SyncDatabase.TABLE_ATTENDANCE_HISTORY, attendancehistory);

                // Send attendance status types
                OnTableStatusMessage("Aanwezigheid statustypen", SyncDatabase.TABLE_ATTENDANCE_STATUS_TYPES);

                var attendancestatustypes = AssignWithStatusBar<AttendanceStatusType>(
                    "Aanwezigheid statustypen",
                    SyncDatabase.TABLE_ATTENDANCE_STATUS_TYPES,
                    await client.GetAllFromUserAndTablet<AttendanceStatusType>(userId, tabletId, SyncDatabase.TABLE_ATTENDANCE_STATUS_TYPES));

                await SendList(SyncDatabase.TABLE_ATTENDANCE_STATUS_TYPES, attendancestatustypes);
            }

            // Member categories form their own group with a single table.
            if (Settings.Application.SyncMemberCategories)
            {
                OnTableStatusMessage("Leden categorien", SyncDatabase.TABLE_MEMBER_CATEGORIES);

                var membercategories = AssignWithStatusBar<MemberCategories>(
                    "Leden categorien",
                    SyncDatabase.TABLE_MEMBER_CATEGORIES,
                    await client.GetAllFromUserAndTablet<MemberCategories>(userId, tabletId, SyncDatabase.TABLE_MEMBER_CATEGORIES));

                await SendList(SyncDatabase.TABLE_MEMBER_CATEGORIES, membercategories);
            }

            // Targets and user roles share one flag and are always sent together, targets first.
            if (Settings.Application.SyncTargetsAndUserAccess)
            {
                OnTableStatusMessage("Doelen", SyncDatabase.TABLE_TARGET);

                var targets = AssignWithStatusBar<Target>(
                    "Doelen",
                    SyncDatabase.TABLE_TARGET,
                    await client.GetAllFromUserAndTablet<Target>(userId, tabletId, SyncDatabase.TABLE_TARGET));

                await SendList(SyncDatabase.TABLE_TARGET, targets);

                OnTableStatusMessage("Benodigde roles", SyncDatabase.TABLE_USER_ROLES);

                var userroles = AssignWithStatusBar<UserRoles>(
                    "Benodigde roles",
                    SyncDatabase.TABLE_USER_ROLES,
                    await client.GetAllFromUserAndTablet<UserRoles>(userId, tabletId, SyncDatabase.TABLE_USER_ROLES));

                await SendList(SyncDatabase.TABLE_USER_ROLES, userroles);
            }

            // The weapons flag covers six tables: categories, types, user tag types, user tags,
            // weapons and handout history. Categories and types go before the weapons rows
            // themselves.
            if (Settings.Application.SyncWeapons)
            {
                OnTableStatusMessage("Wapen categorien", SyncDatabase.TABLE_WEAPON_CATEGORY);

                var weaponscategories = AssignWithStatusBar<WeaponCategory>(
                    "Wapen categorien",
                    SyncDatabase.TABLE_WEAPON_CATEGORY,
                    await client.GetAllFromUserAndTablet<WeaponCategory>(userId, tabletId, SyncDatabase.TABLE_WEAPON_CATEGORY));

                await SendList(SyncDatabase.TABLE_WEAPON_CATEGORY, weaponscategories);

                OnTableStatusMessage("Wapen types", SyncDatabase.TABLE_WEAPON_TYPES);

                var weaponstypes = AssignWithStatusBar<WeaponTypes>(
                    "Wapen types",
                    SyncDatabase.TABLE_WEAPON_TYPES,
                    await client.GetAllFromUserAndTablet<WeaponTypes>(userId, tabletId, SyncDatabase.TABLE_WEAPON_TYPES));

                await SendList(SyncDatabase.TABLE_WEAPON_TYPES, weaponstypes);

                OnTableStatusMessage("Wapen type gebruiker tags", SyncDatabase.TABLE_USER_TAG_TYPES);

                var usertagtypes = AssignWithStatusBar<UserTagTypes>(
                    "Wapen type gebruiker tags",
                    SyncDatabase.TABLE_USER_TAG_TYPES,
                    await client.GetAllFromUserAndTablet<UserTagTypes>(userId, tabletId, SyncDatabase.TABLE_USER_TAG_TYPES));

                await SendList(SyncDatabase.TABLE_USER_TAG_TYPES, usertagtypes);

                OnTableStatusMessage("Wapen gebruiker tags", SyncDatabase.TABLE_USER_TAGS);

                var usertags = AssignWithStatusBar<UserTags>(
                    "Wapen gebruiker tags",
                    SyncDatabase.TABLE_USER_TAGS,
                    await client.GetAllFromUserAndTablet<UserTags>(userId, tabletId, SyncDatabase.TABLE_USER_TAGS));

                await SendList(SyncDatabase.TABLE_USER_TAGS, usertags);

                OnTableStatusMessage("Wapens", SyncDatabase.TABLE_WEAPONS);

                var weapons = AssignWithStatusBar<Weapons>(
                    "Wapens",
                    SyncDatabase.TABLE_WEAPONS,
                    await client.GetAllFromUserAndTablet<Weapons>(userId, tabletId, SyncDatabase.TABLE_WEAPONS));

                // Weapons are sent after all their lookup tables within this block.
                await SendList(SyncDatabase.TABLE_WEAPONS, weapons);

                OnTableStatusMessage("Wapen uitgifte", SyncDatabase.TABLE_WEAPONS_HANDOUT_HISTORY);

                var weapons_handout_history = AssignWithStatusBar<WeaponsHandoutHistory>(
                    "Wapen uitgifte",
                    SyncDatabase.TABLE_WEAPONS_HANDOUT_HISTORY,
                    await client.GetAllFromUserAndTablet<WeaponsHandoutHistory>(userId, tabletId, SyncDatabase.TABLE_WEAPONS_HANDOUT_HISTORY));

                // Handout history is the last table in the weapons group, after the weapons
                // themselves.
                await SendList(SyncDatabase.TABLE_WEAPONS_HANDOUT_HISTORY, weapons_handout_history);
            }

            // Canteen items are a single-table group.
            if (Settings.Application.SyncCanteen)
            {
                OnTableStatusMessage("Kantine artikelen", SyncDatabase.TABLE_CANTEEN_ITEMS);

                var canteenitems = AssignWithStatusBar<CanteenItems>(
                    "Kantine artikelen",
                    SyncDatabase.TABLE_CANTEEN_ITEMS,
                    await client.GetAllFromUserAndTablet<CanteenItems>(userId, tabletId, SyncDatabase.TABLE_CANTEEN_ITEMS));

                await SendList(SyncDatabase.TABLE_CANTEEN_ITEMS, canteenitems);
            }

            // The introducee register is a single-table group.
            if (Settings.Application.SyncIntroducees)
            {
                OnTableStatusMessage("Introducee's", SyncDatabase.TABLE_INTRODUCEE_REGISTER);

                var introducees = AssignWithStatusBar<IntroduceeRegister>(
                    "Introducee's",
                    SyncDatabase.TABLE_INTRODUCEE_REGISTER,
                    await client.GetAllFromUserAndTablet<IntroduceeRegister>(userId, tabletId, SyncDatabase.TABLE_INTRODUCEE_REGISTER));

                await SendList(SyncDatabase.TABLE_INTRODUCEE_REGISTER, introducees);
            }

            // This flag covers three card tables, sent as types, then cards, then results.
            if (Settings.Application.SyncSytarexCards)
            {
                OnTableStatusMessage("SYTAREX types", SyncDatabase.TABLE_SYTAREX_TYPES);

                var icctypes = AssignWithStatusBar<SytarexTypes>(
                    "SYTAREX types",
                    SyncDatabase.TABLE_SYTAREX_TYPES,
                    await client.GetAllFromUserAndTablet<SytarexTypes>(userId, tabletId, SyncDatabase.TABLE_SYTAREX_TYPES));

                await SendList(SyncDatabase.TABLE_SYTAREX_TYPES, icctypes);

                OnTableStatusMessage("SYTAREX kaarten", SyncDatabase.TABLE_SYTAREX_CARDS);

                var iccdata = AssignWithStatusBar<SytarexCards>(
                    "SYTAREX kaarten",
                    SyncDatabase.TABLE_SYTAREX_CARDS,
                    await client.GetAllFromUserAndTablet<SytarexCards>(userId, tabletId, SyncDatabase.TABLE_SYTAREX_CARDS));

                await SendList(SyncDatabase.TABLE_SYTAREX_CARDS, iccdata);

                OnTableStatusMessage("SYTAREX resultaten", SyncDatabase.TABLE_SYTAREX_RESULTS);

                var iccresults = AssignWithStatusBar<SytarexResults>(
                    "SYTAREX resultaten",
                    SyncDatabase.TABLE_SYTAREX_RESULTS,
                    await client.GetAllFromUserAndTablet<SytarexResults>(userId, tabletId, SyncDatabase.TABLE_SYTAREX_RESULTS));

                await SendList(SyncDatabase.TABLE_SYTAREX_RESULTS, iccresults);
            }

            // The settings flag sends the general settings table and the user settings table, in
            // that order.
            if (Settings.Application.SyncSyncSettings)
            {
                OnTableStatusMessage("Instellingen", SyncDatabase.TABLE_SETTINGS);

                var cashregisterhardware = AssignWithStatusBar<Setting>(
                    "Instellingen",
                    SyncDatabase.TABLE_SETTINGS,
                    await client.GetAllFromUserAndTablet<Setting>(userId, tabletId, SyncDatabase.TABLE_SETTINGS));

                await SendList(SyncDatabase.TABLE_SETTINGS, cashregisterhardware);

                OnTableStatusMessage("Gebruikers instellingen", SyncDatabase.TABLE_USER_SETTINGS);

                // The label passed here is the text AssignWithStatusBar receives for this table.
                // It is given separately from the status message above, so the two strings are not
                // tied to each other.
                var userhardware = AssignWithStatusBar<UserSettings>(
                    "Gebruiker instellingen",
                    SyncDatabase.TABLE_USER_SETTINGS,
                    await client.GetAllFromUserAndTablet<UserSettings>(userId, tabletId, SyncDatabase.TABLE_USER_SETTINGS));

                await SendList(SyncDatabase.TABLE_USER_SETTINGS, userhardware);
            }
        }

        /// <summary>
        /// Server-driven receive loop. Each pass writes PROCEED, reads one table token, and, if it
        /// matches a case, receives that table's list and stores it. The loop ends only when
        /// SEND_FINISH arrives. A token that matches no case is ignored, and the next pass sends
        /// PROCEED again. Most tables are stored through DatabaseFunctions.SaveData; attendance,
        /// weapons and weapon handout history go through a client Handle step and a dedicated save
        /// call instead.
        /// </summary>
        private async Task ReceiveData()
        {
            // Keep receiving data until we have finished
            var finished = false;
            while (!finished)
            {
                // PROCEED is written at the top of every pass, including the first. It serves both
                // as the request for the first table and as the acknowledgement that the previous
                // table has been stored.
                var responseBuffer = Encoding.UTF8.GetBytes(SyncValue.PROCEED);
                await stream.WriteAsync(responseBuffer);

                // There are not many tables likely to be received,
                // so a buffer of 50 should be enough
                var readBuffer = new byte[50];
                // The table token must arrive within one read of at most 50 bytes. A longer or
                // split token would decode to a string that matches no case.
                int bytesRead = await stream.ReadAsync(readBuffer, 0, readBuffer.Length);

                var receivedData = Encoding.UTF8.GetString(readBuffer, 0, bytesRead);

                // Each case name is a SyncValue constant, and each maps to exactly one table
                // constant and model type. Adding a table needs a new case here as well as a
                // matching block in SendData.
                switch (receivedData)
                {
                    // Attendance is not stored with SaveData. The received list first goes through
                    // client.HandleReceivedAttendance, and that result is saved with SaveResult.
                    case SyncValue.ATTENDANCE:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Inraad",
                                SyncDatabase.TABLE_ATTENDANCE,
                                await ReceiveList<Attendance>(SyncDatabase.TABLE_ATTENDANCE));

                            // Save this
                            await DatabaseFunctions.SaveResult(await client.HandleReceivedAttendance(allInfo));
                        }
                        break;

                    // Calibers and the tables that follow take the common route: receive the typed
                    // list, pass it through AssignWithStatusBar, then store it with SaveData under
                    // the same table constant.
                    case SyncValue.CALIBERS:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Kalibers",
                                SyncDatabase.TABLE_CALIBER,
                                await ReceiveList<Caliber>(SyncDatabase.TABLE_CALIBER));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_CALIBER, allInfo);
                        }
                        break;

                    case SyncValue.CALIBER_TYPES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Kaliber typen",
                                SyncDatabase.TABLE_CALIBER_TYPES,
                                await ReceiveList<CaliberTypes>(SyncDatabase.TABLE_CALIBER_TYPES));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_CALIBER_TYPES, allInfo);
                        }
                        break;

                    case SyncValue.AMMUNITION_CATEGORIES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Munitie soorten",
                                SyncDatabase.TABLE_AMMUNITION_CATEGORIES,
                                await ReceiveList<AmmunitionCategories>(SyncDatabase.TABLE_AMMUNITION_CATEGORIES));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_AMMUNITION_CATEGORIES, allInfo);
                        }
                        break;

                    case SyncValue.AMMUNITION:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Munitie typen",
                                SyncDatabase.TABLE_AMMUNITION,
                                await ReceiveList<Ammunition>(SyncDatabase.TABLE_AMMUNITION));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_AMMUNITION, allInfo);
                        }
                        break;

                    // As on the send side, wallet transaction history is received and saved
                    // without AssignWithStatusBar.
                    case SyncValue.WALLET_TRANSACTION_HISTORY:
                        {
                            var allInfo = await ReceiveList<WalletTransactionHistory>(SyncDatabase.TABLE_WALLET_TRANSACTION_HISTORY);

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_WALLET_TRANSACTION_HISTORY, allInfo);
                        }
                        break;

                    // Sales data history is also saved straight from ReceiveList, with no
                    // AssignWithStatusBar step.
                    case SyncValue.SALES_DATA_HISTORY:
                        {
                            var allInfo = await ReceiveList<SalesDataHistory>(SyncDatabase.TABLE_SALES_DATA_HISTORY);

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_SALES_DATA_HISTORY, allInfo);
                        }
                        break;

                    // Attendance history is stored with plain SaveData. Only current attendance
                    // takes the special handling route.
                    case SyncValue.ATTENDANCE_HISTORY:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Aanwezigheidsgeschiedenis",
                                SyncDatabase.TABLE_ATTENDANCE_HISTORY,
                                await ReceiveList<AttendanceHistory>(SyncDatabase.TABLE_ATTENDANCE_HISTORY));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_ATTENDANCE_HISTORY, allInfo);
                        }
                        break;

                    case SyncValue.ATTENDANCE_STATUS_TYPES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Aanwezigheid statustypen",
                                SyncDatabase.TABLE_ATTENDANCE_STATUS_TYPES,
                                await ReceiveList<AttendanceStatusType>(SyncDatabase.TABLE_ATTENDANCE_STATUS_TYPES));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_ATTENDANCE_STATUS_TYPES, allInfo);
                        }
                        break;

                    case SyncValue.MEMBER_CATEGORIES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Leden categorien",
                                SyncDatabase.TABLE_MEMBER_CATEGORIES,
                                await ReceiveList<MemberCategories>(SyncDatabase.TABLE_MEMBER_CATEGORIES));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_MEMBER_CATEGORIES, allInfo);
                        }
                        break;

                    case SyncValue.TARGETS:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Doelen",
                                SyncDatabase.TABLE_TARGET,
                                await ReceiveList<Target>(SyncDatabase.TABLE_TARGET));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_TARGET, allInfo);
                        }
                        break;

                    case SyncValue.USER_ROLES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Benodigde roles",
                                SyncDatabase.TABLE_USER_ROLES,
                                await ReceiveList<UserRoles>(SyncDatabase.TABLE_USER_ROLES));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_USER_ROLES, allInfo);
                        }
                        break;

                    case SyncValue.WEAPON_CATEGORIES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Wapen categorien",
                                SyncDatabase.TABLE_WEAPON_CATEGORY,
                                await ReceiveList<WeaponCategory>(SyncDatabase.TABLE_WEAPON_CATEGORY));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_WEAPON_CATEGORY, allInfo);
                        }
                        break;

                    case SyncValue.WEAPON_TYPES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Wapen typen",
                                SyncDatabase.TABLE_WEAPON_TYPES,
                                await ReceiveList<WeaponTypes>(SyncDatabase.TABLE_WEAPON_TYPES));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_WEAPON_TYPES, allInfo);
                        }
                        break;

                    case SyncValue.WEAPON_USER_TAG_TYPES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Wapen type gebruiker tags",
                                SyncDatabase.TABLE_USER_TAG_TYPES,
                                await ReceiveList<UserTagTypes>(SyncDatabase.TABLE_USER_TAG_TYPES));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_USER_TAG_TYPES, allInfo);
                        }
                        break;

                    case SyncValue.WEAPON_USER_TAGS:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Wapen gebruiker tags",
                                SyncDatabase.TABLE_USER_TAGS,
                                await ReceiveList<UserTags>(SyncDatabase.TABLE_USER_TAGS));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_USER_TAGS, allInfo);
                        }
                        break;

                    // Weapons are first passed through client.HandleReceivedWeapons and then saved
                    // with SaveWeapons. The save returns a result carrying HasErrors and the
                    // per-weapon messages used below.
                    case SyncValue.WEAPONS:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Wapens",
                                SyncDatabase.TABLE_WEAPONS,
                                await ReceiveList<Weapons>(SyncDatabase.TABLE_WEAPONS));

                            // We have to handle this specially because the StockQuantity
                            // is a field that can be changed from multiple devices at once
                            var result = await DatabaseFunctions.SaveWeapons(await client.HandleReceivedWeapons(allInfo));

                            // When some weapons fail to save, the dialog lists each message on its
                            // own line under the header text. For example, messages A and B appear
                            // as the header, a blank line, then A and B on separate lines. The
                            // loop then carries on with the next table rather than stopping.
                            if (result.HasErrors)
                            {
                                // Inform the user that there seem to be issues
                                // with saving some weapons. Print the messages
                                OnNewDialog("Opslaan wapens mislukt", "Het wapens konden niet up-to-date worden gemaakt. Onderstaande wapens gaven problemen:\n\n" + string.Join("\n", result.WeaponMessages));
                            }
                        }
                        break;

                    // Handout history also goes through its own client Handle call and a dedicated
                    // save method instead of SaveData.
                    case SyncValue.WEAPONS_HANDOUT_HISTORY:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Wapen uitgifte",
                                SyncDatabase.TABLE_WEAPONS_HANDOUT_HISTORY,
                                await ReceiveList<WeaponsHandoutHistory>(SyncDatabase.TABLE_WEAPONS_HANDOUT_HISTORY));

                            // Also a special case, this is to guard against sync issues
                            var result = await DatabaseFunctions.SaveWeaponHandoutHistory(await client.HandleReceivedWeaponsHandoutHistory(allInfo));
                        }
                        break;

                    // Canteen items use the common receive-and-SaveData route.
                    case SyncValue.CANTEEN:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Kantine artikelen",
                                SyncDatabase.TABLE_CANTEEN_ITEMS,
                                await ReceiveList<CanteenItems>(SyncDatabase.TABLE_CANTEEN_ITEMS));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_CANTEEN_ITEMS, allInfo);
                        }
                        break;

                    case SyncValue.INTRODUCEES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Introducee's",
                                SyncDatabase.TABLE_INTRODUCEE_REGISTER,
                                await ReceiveList<IntroduceeRegister>(SyncDatabase.TABLE_INTRODUCEE_REGISTER));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_INTRODUCEE_REGISTER, allInfo);
                        }
                        break;

                    // The three card tables are received in whatever order the server sends them.
                    // Each is stored with SaveData on its own table constant.
                    case SyncValue.SYTAREX_TYPES:
                        {
                            var allInfo = AssignWithStatusBar(
                                "SYTAREX types",
                                SyncDatabase.TABLE_SYTAREX_TYPES,
                                await ReceiveList<SytarexTypes>(SyncDatabase.TABLE_SYTAREX_TYPES));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_SYTAREX_TYPES, allInfo);
                        }
                        break;

                    case SyncValue.SYTAREX_CARDS:
                        {
                            var allInfo = AssignWithStatusBar(
                                "SYTAREX kaarten",
                                SyncDatabase.TABLE_SYTAREX_CARDS,
                                await ReceiveList<SytarexCards>(SyncDatabase.TABLE_SYTAREX_CARDS));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_SYTAREX_CARDS, allInfo);
                        }
                        break;

                    case SyncValue.SYTAREX_RESULTS:
                        {
                            var allInfo = AssignWithStatusBar(
                                "SYTAREX resultaten",
                                SyncDatabase.TABLE_SYTAREX_RESULTS,
                                await ReceiveList<SytarexResults>(SyncDatabase.TABLE_SYTAREX_RESULTS));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_SYTAREX_RESULTS, allInfo);
                        }
                        break;

                    case SyncValue.SYNC_SETTINGS:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Instellingen",
                                SyncDatabase.TABLE_SETTINGS,
                                await ReceiveList<Setting>(SyncDatabase.TABLE_SETTINGS));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_SETTINGS, allInfo);
                        }
                        break;

                    // User settings use the common route, with the same label text that SendData
                    // passes for this table.
                    case SyncValue.USER_SETTINGS:
                        {
                            var allInfo = AssignWithStatusBar(
                                "Gebruiker instellingen",
                                SyncDatabase.TABLE_USER_SETTINGS,
                                await ReceiveList<UserSettings>(SyncDatabase.TABLE_USER_SETTINGS));

                            // Save this
                            await DatabaseFunctions.SaveData(SyncDatabase.TABLE_USER_SETTINGS, allInfo);
                        }
                        break;

                    // Finish is the only exit from the loop. No further PROCEED is written, and
                    // control returns to StartCommunication, whose finally block disposes the
                    // connection.
                    case SyncValue.SEND_FINISH:
                        {
                            // we are finished
                            finished = true;
                        }
                        break;
                }
            }
        }
    }
}
