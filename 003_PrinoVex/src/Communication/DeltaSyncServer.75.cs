/*
 * Receives client messages for the delta-sync server and answers sync-connect requests.
 * AsyncAwaitResponse polls BaseServer.Connections while IsAcceptingConnections holds and claims
 * each connection in busyConnections. For each claimed connection it starts one background task
 * that awaits a single message, routes it by its command_id, and releases the claim in a finally
 * block. A SyncClientConnect request is checked by username, falling back to email. On success the
 * reply is an accept packet, then table after table of a count packet and per-record hash packets,
 * all filtered by the request's SyncDateTime. A connection found disconnected is instead removed
 * from ConnectionId_UserId_Dictionary.
 */
#nullable disable
using PrinoVex.Business;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Buffers;
using System.Net.Sockets;
using System.Text.Json;

namespace PrinoVex.Communication
{
    partial class DeltaSyncServer
    {
        // Connections that currently have a receive task in progress
        private readonly HashSet<SocketConnection> busyConnections = new HashSet<SocketConnection>();

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions; anything run
        /// inside its loop has to catch its own errors, which the catch below does for each pass.
        /// </summary>
        private async void AsyncEventManager()
        {
            while (IsAcceptingConnections)
            {
                try
                {
                }
                catch (Exception ex)
                {
                    Log(ex.ToString());
                }
            }
        }

        // Master server function to handle connections and processing
        private async void AsyncAwaitResponse()
        {
            // Continuously monitor active connections for client messages
            while (IsAcceptingConnections)
            {
                // The try wraps one whole polling pass. An exception while reading server state or
                // starting tasks is logged by the catch at the end, and the while loop starts
                // another pass instead of the async void method ending with an unobserved
                // exception.
                try
                {
                    // Nothing happens in a pass when BaseServer is null or reports no connected
                    // clients; the condition is checked again on the next iteration of the while
                    // loop. The null test must stay first, because && short-circuits and
                    // ConnectedClientCount is only read when BaseServer exists.
                    if (BaseServer != null && BaseServer.ConnectedClientCount >= 1)
                    {
                        // Process each active connection asynchronously
                        var activeConnections = BaseServer.Connections.ToList();
                        // activeConnections is a new List built by ToList, so the loop walks a
                        // snapshot. Connections that join or leave BaseServer.Connections while
                        // tasks are being started only show up, or drop out, on a later pass.
                        // Indexing with mi against the snapshot's Count keeps the bounds fixed for
                        // the whole pass.
                        for (int mi = 0; mi < activeConnections.Count; mi++)
                        {
                            // The connection is copied into a variable declared inside the loop
                            // body because the lambda below captures it. Each iteration gets its
                            // own variable, whereas mi is one variable shared by every iteration
                            // of the for loop. Capturing mi could let a task read a later index by
                            // the time it runs.
                            SocketConnection socketConnection = activeConnections[mi];
                            // busyConnections is shared between this polling thread and every
                            // task's finally block, which removes entries from thread-pool
                            // threads. HashSet is not thread-safe, so every access goes through a
                            // lock on the set itself. The lock is held only for the Add and is
                            // released before the task is started.
                            lock (busyConnections)
                            {
                                // Add returns false when the connection is already in the set,
                                // meaning an earlier task is still waiting on or processing it,
                                // and continue skips it. This keeps at most one ReceiveAsync
                                // running per connection. Example: if connection A's task is still
                                // awaiting a message on the next pass, A is skipped while a newly
                                // connected B is claimed and given its own task.
                                if (!busyConnections.Add(socketConnection)) continue;
                            }
                            // Task.Run starts the work on the thread pool, and the discard means
                            // the polling loop never awaits it. The for loop moves to the next
                            // connection at once, so several connections are served at the same
                            // time. Because nothing observes the returned task, the lambda handles
                            // its own exceptions and releases its own claim, which the try, catch
                            // and finally inside do.
                            _ = Task.Run(async () =>
                            {
                                // Everything after the claim sits inside this try, so the finally
                                // below runs on every path: message handled, message ignored,
                                // malformed input, or a connection that turns out to be closed.
                                try
                                {
                                    // IsConnected is checked before receiving. A connection that
                                    // is no longer connected skips the receive and takes the else
                                    // branch, which only drops its entry from
                                    // ConnectionId_UserId_Dictionary. While such a connection
                                    // stays in BaseServer.Connections, that branch runs again on
                                    // each pass and finds the key already gone.
                                    if (socketConnection.IsConnected)
                                    {
                                        // The await keeps this connection's claim in
                                        // busyConnections for as long as ReceiveAsync waits, so
                                        // later passes skip it instead of starting a second
                                        // receive. Only one message is read per task; the next one
                                        // is picked up by a fresh task after this one releases its
                                        // claim.
                                        var receivedMessage = await socketConnection.ReceiveAsync();
                                        // A null result is passed over: no reply is sent, and the
                                        // finally block frees the connection so a later pass can
                                        // try again.
                                        if (receivedMessage != null)
                                        {
                                            // Catch out the command property for valid routing
                                            JsonElement serialized_msg = JsonSerializer.Deserialize<JsonElement>(ServerMessage.Deserialize(receivedMessage));
                                            // ServerMessage.Deserialize turns the message into
                                            // JSON text, which is parsed into a JsonElement only
                                            // to read command_id before a typed model is chosen.
                                            // Taking ToString and then long.Parse accepts the
                                            // value as a JSON number or a numeric string: 12 and
                                            // "12" both give 12. A missing property throws
                                            // KeyNotFoundException and a non-numeric value throws
                                            // FormatException. Both end in the catch near the
                                            // bottom of the task, and the client gets no reply.
                                            long command_id = long.Parse(serialized_msg.GetProperty("command_id").ToString());

                                            // Pass it on to the next stage in the protocol associated with the command_id
                                            switch ((Command)command_id)
                                            {
                                                // Casting the parsed long to Command never fails,
                                                // even for values with no named member. Only
                                                // SyncClientConnect has a handler; everything else
                                                // lands in default.
                                                case Command.SyncClientConnect:
                                                    // The same received message is deserialized a second
                                                    // time, now into RequestDeltaSyncClientConnect. That
                                                    // object supplies the credentials plus the fullsync
                                                    // flag and SyncDateTime used by every table query
                                                    // below.
                                                    RequestDeltaSyncClientConnect request_connect = JsonSerializer.Deserialize<RequestDeltaSyncClientConnect>(ServerMessage.Deserialize(receivedMessage));

                                                    // Get values needed for database query
                                                    string username = request_connect.username.Trim();
                                                    // Credentials are trimmed before use, so a typed "
                                                    // secret " matches a stored "secret". If the client
                                                    // leaves username, password or email out of the
                                                    // JSON, that field is null and Trim throws. The task
                                                    // then ends in the outer catch with nothing sent
                                                    // back.
                                                    string password = request_connect.password.Trim();
                                                    // email is only looked up when no login exists for
                                                    // the username. If it trims to an empty string, the
                                                    // email lookup is skipped and the request is denied.
                                                    string email = request_connect.email.Trim();

                                                    // Perform login attempt
                                                    LoginDataModel? logindata =
                                                    await new Database.Access.LoginAccess().GetLoginFromUsernameAsync(username);

                                                    // If account by username found, check password; Else, check account by email
                                                    if (logindata != null)
                                                    {
                                                        // String.Equals here is an ordinal, case-sensitive
                                                        // comparison of the stored password with the trimmed
                                                        // input, so "Secret" and "secret" differ. Only
                                                        // password is checked on this path; pin_code is
                                                        // accepted only on the email path below.
                                                        if (logindata.password.Equals(password))
                                                        {
                                                            // On a password match, the member record for
                                                            // logindata.membership_id is loaded so the email
                                                            // variable can be filled from the member. logindata
                                                            // stays set, and that is what the check before the
                                                            // accept packet tests.
                                                            ShooterDataModel? member =
                                                            await new Database.Access.ShooterAccess().GetMemberByIDAsync(logindata.membership_id);

                                                            // Since email has not been specified, and username/password has been, pull values from username lookup
                                                            email = member.email;
                                                        }
                                                        else
                                                        {
                                                            // A wrong password clears logindata. Because the
                                                            // email lookup lives in the else branch of the
                                                            // username check, it is not tried as a fallback. So
                                                            // a username that exists with a wrong password is
                                                            // denied even when the email and a pin_code would
                                                            // have matched. Clearing it here is what makes the
                                                            // later null test send SyncClientConnectDeny.
                                                            logindata = null;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Get login credentials by email as last attempt
                                                        LoginDataModel? emaillogindata = null;
                                                        // The email lookup runs only when no login matched
                                                        // the username and the trimmed email is non-empty.
                                                        // With an empty email, emaillogindata and logindata
                                                        // both stay null and the request is denied.
                                                        if (!string.IsNullOrEmpty(email)) emaillogindata =
                                                        await new Database.Access.LoginAccess().GetLoginFromEmailAsync(email);

                                                        // If login credentials are found by email
                                                        if (emaillogindata != null)
                                                        {
                                                            // Authenticate
                                                            if (emaillogindata.pin_code.Equals(password) || emaillogindata.password.Equals(password))
                                                            {
                                                                // Request member data based on found membership_id correlated to email
                                                                ShooterDataModel? member =
                                                                await new Database.Access.ShooterAccess().GetMemberByIDAsync(emaillogindata.membership_id);

                                                                // Since username/password has been set, and not email, pull from email lookup
                                                                username = member.username;
                                                                // On the email path, the supplied password may equal
                                                                // either the stored pin_code or the stored password.
                                                                // A match copies emaillogindata into logindata, the
                                                                // single value checked after this branch, and
                                                                // refills username from the member record. This
                                                                // mirrors how email is filled on the username path.
                                                                // A failed match leaves logindata null, and the
                                                                // request is denied.
                                                                logindata = emaillogindata;
                                                            }
                                                        }
                                                    }

                                                    // Attempt to process sync changes
                                                    if (logindata != null)
                                                    {
                                                        // Once authenticated, the reply goes out in a fixed
                                                        // order the client has to follow. First the accept
                                                        // packet echoing command_id, then the member count
                                                        // and member hash packets, then the settings and
                                                        // user-settings packets, then one block per table
                                                        // from MemberChangedDate through SytarexCards. Each
                                                        // table block sends a count packet, then one hash
                                                        // packet per item from its
                                                        // Expect…AndEncodeHashedAsync helper, carrying
                                                        // model_id and hash. A fullsync of 1 replaces
                                                        // SyncDateTime with DateTime.MinValue before any
                                                        // table is fetched, so every query gets the earliest
                                                        // possible date.
                                                        try
                                                        {
                                                            // Send accept packet back to client
                                                            socketConnection.Send(
                                                                new ServerMessage
                                                                {
                                                                    command_id = command_id
                                                                }.Serialize());

                                                            // Get Settings
                                                            List<Setting> lstSetting =
                                                            await new Database.Access.SettingsAccess().GetAllItemsAsync();

                                                            // Get UserSettings
                                                            List<UserSettings> lstUserSettings =
                                                            await new Database.Access.UserSettingsAccess().GetUserSettingsByMemberIDAsync(logindata.membership_id);

                                                            // If request for full sync set dateTime value to minimum (working outside the database!)
                                                            if (request_connect.fullsync == 1)
                                                            { request_connect.SyncDateTime = DateTime.MinValue; }

                                                            // Get all Members (id and hash only)
                                                            List<ShooterDataModel> lstMembers =
                                                            await new Database.Access.ShooterAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Set command and member count
                                                            Command command_id_member_count = Command.MemberCount;

                                                            // Send a package telling the client how many member records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_member_count,
                                                                    count = lstMembers.Count()
                                                                }.Serialize().Serialize());


                                                            // Loop through all members individually
                                                            foreach (encode_member_hash eh in
                                                            await ExpectMemberAndEncodeHashedAsync(lstMembers))
                                                            {
                                                                // Send the member data payload
                                                                socketConnection.Send(new
                                                                {
                                                                    command_id = (int)Command.MemberHash,
                                                                    id = eh.id,
                                                                    hash = eh.hash
                                                                }.Serialize().Serialize());
                                                            }

                                                            // Send settings table
                                                            List<ModelChangedResponse> lstSettings =
                                                                await ExpectSettingCountAndEncodeHashedAsync(lstSetting);

                                                            // Unlike the table blocks, settings get no count
                                                            // packet in this method. Each packet's command_id
                                                            // comes from the ModelChangedResponse itself rather
                                                            // than a fixed Command value, so the helper decides
                                                            // which command the client sees for each setting.
                                                            foreach (ModelChangedResponse sca in lstSettings)
                                                            {
                                                                // The anonymous object's property names become the
                                                                // JSON keys on the wire, so renaming one changes the
                                                                // packet format. Like every anonymous packet here,
                                                                // it is passed through Serialize twice, while the
                                                                // accept packet above is a ServerMessage serialized
                                                                // once. New packets should follow the same path as
                                                                // their neighbours so they arrive in the same form.
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)sca.command_id,
                                                                        id = sca.id,
                                                                        username = sca.username,
                                                                        tablename = sca.tablename,
                                                                        description = sca.description,
                                                                        hash = sca.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // Send user settings
                                                            List<ModelChangedResponse> lstUserSets =
                                                                await ExpectSettingCountAndEncodeHashedAsync(lstSetting);

                                                            // The user-settings block is built by the same
                                                            // helper and sent in the same six-field layout as
                                                            // the settings block. The packets differ only in
                                                            // what the returned response objects contain,
                                                            // including their command_id.
                                                            foreach (ModelChangedResponse sca in lstUserSets)
                                                            {
                                                                // Send is called synchronously inside the foreach,
                                                                // so packets leave in the order the helper returned
                                                                // them. In each table block that follows, the count
                                                                // comes from the fetched list but the hash packets
                                                                // come from the helper's result. Keeping those two
                                                                // lengths equal keeps the count packet accurate.
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)sca.command_id,
                                                                        id = sca.id,
                                                                        username = sca.username,
                                                                        tablename = sca.tablename,
                                                                        description = sca.description,
                                                                        hash = sca.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // Pull deltas for each of the required database tables

                                                            // MemberChangedDate
                                                            List<MemberChangedDateResponse> lstMemberChangedDate =
                                                            await new Database.Access.ShooterAccess().GetMemberChangedDatesAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_memberchangeddate_count = Command.MemberChangedDateCount;
                                                            // Send a package telling the client how many MemberChangedDate records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_memberchangeddate_count,
                                                                    count = lstMemberChangedDate.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all MemberChangedDate records individually
                                                            foreach (encode_memberchangeddate_hash eh in
                                                            await ExpectMemberChangedDateAndEncodeHashedAsync(lstMemberChangedDate))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.MemberChangedDateHash,
                                                                        model_id = eh.member_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // Attendance
                                                            List<Attendance> lstAttendance =
                                                            await new Database.Access.AttendanceAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_attendance_count = Command.AttendanceCount;
                                                            // Send a package telling the client how many Attendance records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_attendance_count,
                                                                    count = lstAttendance.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all Attendance records individually
                                                            foreach (encode_attendance_hash eh in
                                                            await ExpectAttendanceAndEncodeHashedAsync(lstAttendance))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.AttendanceHash,
                                                                        model_id = eh.member_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // Caliber
                                                            List<Caliber> lstCaliber =
                                                            await new Database.Access.CaliberAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_calibers_count = Command.CaliberCount;
                                                            // Send a package telling the client how many Caliber records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_calibers_count,
                                                                    count = lstCaliber.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all Caliber records individually
                                                            foreach (encode_caliber_hash eh in
                                                            await ExpectCaliberAndEncodeHashedAsync(lstCaliber))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.CaliberHash,
                                                                        model_id = eh.caliber_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // CaliberTypes
                                                            List<CaliberTypes> lstCalibertypes =
                                                            await new Database.Access.CaliberTypesAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_calibertypes_count = Command.CaliberTypesCount;
                                                            // Send a package telling the client how many CaliberTypes records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_calibertypes_count,
                                                                    count = lstCalibertypes.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all CaliberTypes records individually
                                                            foreach (encode_calibertype_hash eh in
                                                            await ExpectCaliberTypesAndEncodeHashedAsync(lstCalibertypes))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.CaliberTypesHash,
                                                                        model_id = eh.calibertype_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // AmmunitionCategories
                                                            List<AmmunitionCategories> lstAmmunitionCategories =
                                                            await new Database.Access.AmmunitionCategoriesAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_ammunitioncategories_count = Command.AmmunitionCategoryCount;
                                                            // Send a package telling the client how many AmmunitionCategories records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_ammunitioncategories_count,
                                                                    count = lstAmmunitionCategories.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all AmmunitionCategories records individually
                                                            foreach (encode_ammunitioncategories_hash eh in
                                                            await ExpectAmmunitionCategoriesAndEncodeHashedAsync(lstAmmunitionCategories))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.AmmunitionCategoryHash,
                                                                        model_id = eh.ammunitioncategory_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // Ammunition
                                                            List<Ammunition> lstAmmunition =
                                                            await new Database.Access.AmmunitionAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_ammunection_count = Command.AmmunitionCount;
                                                            // Send a package telling the client how many Ammunition records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_ammunection_count,
                                                                    count = lstAmmunition.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all Ammunition records individually
                                                            foreach (encode_ammunition_hash eh in
                                                            await ExpectAmmunitionAndEncodeHashedAsync(lstAmmunition))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.AmmunitionHash,
                                                                        model_id = eh.ammunition_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // WalletTransactionHistory
                                                            List<WalletTransactionHistory> lstWalletTransactionHistory =
                                                            await new Database.Access.WalletTransactionHistoryAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_wallettransactionhistory_count = Command.WalletTransactionHistoryCount;
                                                            // Send a package telling the client how many WalletTransactionHistory records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_wallettransactionhistory_count,
                                                                    count = lstWalletTransactionHistory.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all WalletTransactionHistory records individually
                                                            foreach (encode_wallettransactionhistory_hash eh in
                                                            await ExpectWalletTransactionHistoryAndEncodeHashedAsync(lstWalletTransactionHistory))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.WalletTransactionHistoryHash,
                                                                        model_id = eh.wallettransactionhistory_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // SalesDataHistory
                                                            List<SalesDataHistory> lstSalesDataHistory =
                                                            await new Database.Access.SalesDataHistoryAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_salesdatahistory_count = Command.SalesDataHistoryCount;
                                                            // Send a package telling the client how many SalesDataHistory records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_salesdatahistory_count,
                                                                    count = lstSalesDataHistory.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all SalesDataHistory records individually
                                                            foreach (encode_salesdatahistory_hash eh in
                                                            await ExpectSalesDataHistoryAndEncodeHashedAsync(lstSalesDataHistory))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.SalesDataHistoryHash,
                                                                        model_id = eh.salesdatahistory_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // AttendanceHistory
                                                            List<AttendanceHistory> lstAttendanceHistory =
                                                            await new Database.Access.AttendanceHistoryAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_attendancehistory_count = Command.AttendanceHistoryCount;
                                                            // Send a package telling the client how many AttendanceHistory records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_attendancehistory_count,
                                                                    count = lstAttendanceHistory.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all AttendanceHistory records individually
                                                            foreach (encode_attendancehistory_hash eh in
                                                            await ExpectAttendanceHistoryAndEncodeHashedAsync(lstAttendanceHistory))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.AttendanceHistoryHash,
                                                                        model_id = eh.attendancehistory_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // AttendanceStatusType
                                                            List<AttendanceStatusType> lstAttendanceStatusType =
                                                            await new Database.Access.AttendanceStatusTypeAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_attendancestatustype_count = Command.AttendanceStatusTypeCount;
                                                            // Send a package telling the client how many AttendanceStatusType records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_attendancestatustype_count,
                                                                    count = lstAttendanceStatusType.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all AttendanceStatusType records individually
                                                            foreach (encode_attendancestatustype_hash eh in
                                                            await ExpectAttendanceStatusTypeAndEncodeHashedAsync(lstAttendanceStatusType))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.AttendanceStatusTypeHash,
                                                                        model_id = eh.attendancestatustype_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // MemberCategories
                                                            List<MemberCategories> lstMemberCategories =
                                                            await new Database.Access.MemberCategoriesAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_membercategories_count = Command.MemberCategoriesCount;
                                                            // Send a package telling the client how many MemberCategories records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_membercategories_count,
                                                                    count = lstMemberCategories.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all MemberCategories records individually
                                                            foreach (encode_membercategories_hash eh in
                                                            await ExpectMemberCategoriesAndEncodeHashedAsync(lstMemberCategories))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.MemberCategoriesHash,
                                                                        model_id = eh.membercategories_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // Target
                                                            List<Target> lstTarget =
                                                            await new Database.Access.TargetAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_target_count = Command.TargetsCount;
                                                            // Send a package telling the client how many Target records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_target_count,
                                                                    count = lstTarget.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all Target records individually
                                                            foreach (encode_target_hash eh in
                                                            await ExpectTargetsAndEncodeHashedAsync(lstTarget))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.TargetsHash,
                                                                        model_id = eh.target_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // UserRoles
                                                            List<UserRoles> lstUserRoles =
                                                            await new Database.Access.UserRolesAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_userroles_count = Command.UserRolesCount;
                                                            // Send a package telling the client how many UserRoles records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_userroles_count,
                                                                    count = lstUserRoles.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all UserRoles records individually
                                                            foreach (encode_userroles_hash eh in
                                                            await ExpectUserRolesAndEncodeHashedAsync(lstUserRoles))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.UserRolesHash,
                                                                        model_id = eh.userrole_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // WeaponCategory
                                                            List<WeaponCategory> lstWeaponCategory =
                                                            await new Database.Access.WeaponCategoriesAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_weaponcategory_count = Command.WeaponCategoriesCount;
                                                            // Send a package telling the client how many WeaponCategory records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_weaponcategory_count,
                                                                    count = lstWeaponCategory.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all WeaponCategory records individually
                                                            foreach (encode_weaponcategory_hash eh in
                                                            await ExpectWeaponCategoriesAndEncodeHashedAsync(lstWeaponCategory))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.WeaponCategoriesHash,
                                                                        model_id = eh.weaponcategory_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // SytarexResults
                                                            List<SytarexResults> lstSytarexResults =
                                                            await new Database.Access.SytarexResultsAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_iccresults_count = Command.SytarexResultCount;
                                                            // Send a package telling the client how many SytarexResults records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_iccresults_count,
                                                                    count = lstSytarexResults.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all SytarexResults records individually
                                                            foreach (encode_iccresults_hash eh in
                                                            await ExpectSytarexResultsAndEncodeHashedAsync(lstSytarexResults))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.SytarexResultHash,
                                                                        model_id = eh.iccresults_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // WeaponTypes
                                                            List<WeaponTypes> lstWeaponTypes =
                                                            await new Database.Access.WeaponTypesAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_weapontypes_count = Command.WeaponTypeCount;
                                                            // Send a package telling the client how many WeaponTypes records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_weapontypes_count,
                                                                    count = lstWeaponTypes.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all WeaponTypes records individually
                                                            foreach (encode_weapontype_hash eh in
                                                            await ExpectWeaponTypesAndEncodeHashedAsync(lstWeaponTypes))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.WeaponTypeHash,
                                                                        model_id = eh.weapontype_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // UserTagTypes
                                                            List<UserTagTypes> lstUserTagTypes =
                                                            await new Database.Access.UserTagTypesAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_usertagtypes_count = Command.UserTagTypesCount;
                                                            // Send a package telling the client how many UserTagTypes records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_usertagtypes_count,
                                                                    count = lstUserTagTypes.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all UserTagTypes records individually
                                                            foreach (encode_usertagtypes_hash eh in
                                                            await ExpectUserTagTypesAndEncodeHashedAsync(lstUserTagTypes))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.UserTagTypesHash,
                                                                        model_id = eh.usertagtype_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // UserTags
                                                            List<UserTags> lstUserTags =
                                                            await new Database.Access.UserTagsAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_usertags_count = Command.UserTagsCount;
                                                            // Send a package telling the client how many UserTags records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_usertags_count,
                                                                    count = lstUserTags.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all UserTags records individually
                                                            foreach (encode_usertags_hash eh in
                                                            await ExpectUserTagsAndEncodeHashedAsync(lstUserTags))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.UserTagsHash,
                                                                        model_id = eh.usertags_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // Weapons
                                                            List<Weapons> lstWeapons =
                                                            await new Database.Access.WeaponsAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_weapons_count = Command.WeaponCount;
                                                            // Send a package telling the client how many Weapons records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_weapons_count,
                                                                    count = lstWeapons.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all Weapons records individually
                                                            foreach (encode_weapons_hash eh in
                                                            await ExpectWeaponsAndEncodeHashedAsync(lstWeapons))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.WeaponHash,
                                                                        model_id = eh.weapons_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // CanteenItems
                                                            List<CanteenItems> lstCanteenItems =
                                                            await new Database.Access.CanteenItemsAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_canteenitems_count = Command.CanteenItemCount;
                                                            // Send a package telling the client how many CanteenItems records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_canteenitems_count,
                                                                    count = lstCanteenItems.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all CanteenItems records individually
                                                            foreach (encode_canteenitem_hash eh in
                                                            await ExpectCanteenItemsAndEncodeHashedAsync(lstCanteenItems))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.CanteenItemHash,
                                                                        model_id = eh.canteenitem_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // IntroduceeRegister
                                                            List<IntroduceeRegister> lstIntroduceeRegister =
                                                            await new Database.Access.IntroduceeRegisterAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_introduceeregister_count = Command.IntroduceeRegisterCount;
                                                            // Send a package telling the client how many IntroduceeRegister records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_introduceeregister_count,
                                                                    count = lstIntroduceeRegister.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all IntroduceeRegister records individually
                                                            foreach (encode_introduceeregister_hash eh in
                                                            await ExpectIntroduceeRegisterAndEncodeHashedAsync(lstIntroduceeRegister))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.IntroduceeRegisterHash,
                                                                        model_id = eh.introduceeregister_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // WeaponsHandoutHistory
                                                            List<WeaponsHandoutHistory> lstWeaponsHandoutHistory =
                                                            await new Database.Access.WeaponsHandoutHistoryAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_weaponshandouthistory_count = Command.WeaponHandoutHistoryCount;
                                                            // Send a package telling the client how many WeaponsHandoutHistory records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_weaponshandouthistory_count,
                                                                    count = lstWeaponsHandoutHistory.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all WeaponsHandoutHistory records individually
                                                            foreach (encode_weaponshandouthistory_hash eh in
                                                            await ExpectWeaponsHandoutHistoryAndEncodeHashedAsync(lstWeaponsHandoutHistory))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.WeaponHandoutHistoryHash,
                                                                        model_id = eh.weaponshandouthistory_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // SytarexTypes
                                                            List<SytarexTypes> lstSytarexTypes =
                                                            await new Database.Access.SytarexTypesAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_icctypes_count = Command.SytarexTypesCount;
                                                            // Send a package telling the client how many SytarexTypes records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_icctypes_count,
                                                                    count = lstSytarexTypes.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all SytarexTypes records individually
                                                            foreach (encode_icctypes_hash eh in
                                                            await ExpectSytarexTypesAndEncodeHashedAsync(lstSytarexTypes))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.SytarexTypesHash,
                                                                        model_id = eh.icctype_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }

                                                            // SytarexCards
                                                            List<SytarexCards> lstSytarexCards =
                                                            await new Database.Access.SytarexCardsAccess().GetAllItemsAsync(request_connect.SyncDateTime);

                                                            // Command
                                                            Command command_id_icccards_count = Command.SytarexCardsCount;
                                                            // Send a package telling the client how many SytarexCards records to expect
                                                            socketConnection.Send(
                                                                new
                                                                {
                                                                    command_id = (int)command_id_icccards_count,
                                                                    count = lstSytarexCards.Count()
                                                                }.Serialize().Serialize());

                                                            // Loop through all SytarexCards records individually
                                                            foreach (encode_icccard_hash eh in
                                                            await ExpectSytarexCardsAndEncodeHashedAsync(lstSytarexCards))
                                                            {
                                                                // Send the hash payload
                                                                socketConnection.Send(
                                                                    new
                                                                    {
                                                                        command_id = (int)Command.SytarexCardHash,
                                                                        model_id = eh.icccard_id,
                                                                        hash = eh.hash
                                                                    }.Serialize().Serialize());
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Any exception from the accept packet onward stops
                                                            // the stream at that point and is logged, whether it
                                                            // comes from a database fetch, a helper or a send.
                                                            // Packets already sent stay sent, and no deny packet
                                                            // follows. Example: if the Caliber fetch throws, the
                                                            // client has received everything up to the
                                                            // Attendance hash packets but never a CaliberCount
                                                            // packet.
                                                            Log($"Error processing delta sync: {ex.ToString()}");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Bail out
                                                        socketConnection.Send(new
                                                        {
                                                            command_id = (int)Command.SyncClientConnectDeny
                                                        }.Serialize().Serialize());
                                                    }

                                                    // break ends SyncClientConnect handling without
                                                    // closing the connection. The task then finishes and
                                                    // its finally frees the connection, so a later pass
                                                    // can receive the client's next message.
                                                    break;
                                                // Any other command_id, including numbers with no
                                                // Command member, is read and dropped without a
                                                // reply.
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Process disconnection
                                        lock (ConnectionId_UserId_Dictionary)
                                        {
                                            // Remove this client from the list of active connections if required
                                            if (ConnectionId_UserId_Dictionary.ContainsKey(socketConnection.ToString()))
                                            {
                                                // The dictionary key is the connection's ToString
                                                // value, so entries must be added under that same
                                                // string for this removal to find them. ContainsKey
                                                // and Remove run inside one lock on the dictionary,
                                                // so no other code locking on it can change the
                                                // entry in between. The bool that Remove returns is
                                                // discarded because the check has already decided.
                                                _ = ConnectionId_UserId_Dictionary.Remove(socketConnection.ToString());
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Catches whatever escapes the handler and logs its full text:
                                    // a failed receive, a malformed message, a missing command_id
                                    // or a null credential field. The client receives nothing in
                                    // these cases, and the finally below still releases the
                                    // connection.
                                    Log(ex.ToString());
                                }
                                finally
                                {
                                    // The finally runs after the try or the catch on every path,
                                    // so the claim made by the Add above is always given back. If
                                    // it were skipped, that Add would keep returning false and the
                                    // connection would never be read again.
                                    lock (busyConnections)
                                    {
                                        // Removal takes the same lock as the Add in the polling
                                        // loop, because it runs on a thread-pool thread while the
                                        // loop may be adding other connections.
                                        busyConnections.Remove(socketConnection);
                                    }
                                }
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only failures of the polling pass itself reach here, such as reading
                    // BaseServer.Connections or starting a task; per-connection errors are caught
                    // inside the tasks. After logging, the while loop goes on to the next pass as
                    // long as IsAcceptingConnections is true.
                    Log(ex.ToString());
                }
            }
        }
    }
}
