/*
 * Receives text messages from connected clients over a WebSocket or a UDP socket and passes each
 * complete message to HandleMessage. HandleMessage parses the message as a JSON ServerMessage
 * envelope and switches on its MessageType. AcceptClient joins fragmented WebSocket frames in a
 * StringBuilder until EndOfMessage. Once the socket leaves the Open state, AcceptClient aborts and
 * disposes it and then polls Clients. AcceptUdpClient treats each datagram as one message until
 * Receive or the handler throws. Depending on the case, HandleMessage writes to the local database
 * through App.Engine.Database, queues RequestLiveSyncClientConnect requests on
 * App.Engine.MessageQueue, starts MainPage refreshes, or stores server packages in this class's
 * fields before handing them to DataSync.
 */
using PrinoVex.Communication.Models;
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.ShooterPortal;
using PrinoVex.Database.Sync;
using PrinoVex.Generals;
using PrinoVex.Helpers;
using PrinoVex.ModelViews;
using PrinoVex.Models;
using PrinoVex.Popups;
using PrinoVex.Views;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// Mehod to handle client connecting
    /// </summary>
    internal async Task AcceptClient(WebSocket connectedClientWebSocket)
    {
        // A null socket returns at once, with nothing logged and nothing to dispose.
        if (connectedClientWebSocket is null)
            return;

        // One 1024-byte buffer is reused for every read, so a longer text message arrives in
        // pieces. For example, a 2500-byte message needs at least three reads, each adding up to
        // 1024 bytes to stringBuilder.
        byte[] buffer = new byte[1024];
        // Collects the decoded pieces of the current message across frames. It is cleared only
        // after a whole message has been handed to HandleMessage.
        StringBuilder stringBuilder = new StringBuilder();

        App.Log($"System started for Client: [{connectedClientWebSocket.State}] Waiting for message...");

        // The loop runs only while the socket is Open. A close or abort seen at the top of an
        // iteration ends it without another read.
        while (connectedClientWebSocket.State == WebSocketState.Open)
        {
            // The segment always spans the whole buffer, so each read overwrites the buffer from
            // index 0. Only the first message.Count bytes belong to the current frame.
            ArraySegment<byte> arraySegment = new ArraySegment<byte>(buffer, 0, buffer.Length);

            // With CancellationToken.None the read waits until a frame arrives or the socket
            // fails. An exception here leaves AcceptClient, because this method has no try block.
            WebSocketReceiveResult message = await connectedClientWebSocket.ReceiveAsync(arraySegment, CancellationToken.None);

            // A close frame carries a CloseStatus. Its bytes are not appended, and control falls
            // through to the state check below.
            if (message.CloseStatus == null)
            {
                stringBuilder.Append(Encoding.UTF8.GetString(buffer, 0, message.Count));
                // A partial frame only adds its text and goes back for the next read, so nothing
                // is dispatched before EndOfMessage.
                if (!message.EndOfMessage)
                    continue;
            }

            // After a close frame the WebSocket state is no longer Open, so this branch logs and
            // the break below ends the loop.
            if (connectedClientWebSocket.State != WebSocketState.Open)
            {
                App.Log($"Error Client is not open: [{connectedClientWebSocket.State}]");
            }
            else
            {
                // The text is taken out and the builder is cleared before dispatch, so the next
                // message starts from an empty builder.
                string data = stringBuilder.ToString();
                stringBuilder.Clear();

                App.Log($"Received message: [{data}]");
                // HandleMessage is async void, so this call returns at its first await that has
                // not completed. The loop can then read the next message while the previous one is
                // still being handled.
                HandleMessage(data);

                App.Log($"Waiting for message...");
                continue;
            }

            // Reached only when the socket stopped being Open during a read, which ends the
            // receive loop.
            break;
        }

        App.Log($"Closing connection...");

        // Abort drops the socket without a closing handshake, and Dispose then releases it. After
        // this, the socket must not be used again.
        connectedClientWebSocket.Abort();
        connectedClientWebSocket.Dispose();

        App.Log($"Waiting for client to be back online...");

        // temp starts at 0 and grows by 2 after each delay, and the loop continues only while
        // Clients.Count equals temp. For example, with Count 0 the loop waits once, temp becomes
        // 2, and it stops unless Count is then exactly 2. With any Count other than 0, it does not
        // wait at all.
        int temp = 0;
        while (this.Clients.Count == temp)
        {
            // Each wait is 3000 ms while App.MainPage is null and 1000 ms once it exists.
            await Task.Delay(App.MainPage == null ? 3000 : 1000);
            temp += 2;
        }

        // temp / 3 is integer division: temp 2 logs 0 and temp 6 logs 2.
        App.Log($"Client is online again that took: {(temp / 3):N0} seconds...");
    }

    /// <summary>
    /// Mehod to handle client connecting
    /// </summary>
    internal void AcceptUdpClient(Client client)
    {
        // Runs a blocking receive loop on the caller's thread for one client's UdpClient and
        // handles each datagram as a complete message.
        App.Log($"UdpMessage Handler started for Client: [{client.ClientName}]");

        // The only way out of this loop is an exception in the try block, for example Receive
        // throwing once the UdpClient is closed. After the catch logs it, the break is reached.
        while (true)
        {
            try
            {
                // Convert incoming data to an ASCII string
                string data = Encoding.ASCII.GetString(client.UdpClient.Receive(ref client.IpEndPoint));

                // Receive blocks until a datagram arrives and writes the sender's address into
                // client.IpEndPoint through the ref argument. ASCII decoding turns every byte
                // above 0x7F into '?', unlike the UTF-8 decoding on the WebSocket path. No joining
                // across datagrams is done here.
                App.Log($"Received UdpMessage [{data}] from Client [{client.ClientName}]");
                // As on the WebSocket path, HandleMessage is not awaited. Its own catch keeps most
                // failures in the handler from reaching this loop.
                HandleMessage(data);

                App.Log($"Waiting for UdpMessage [{client.ClientName}]...");
                continue;
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The loop then breaks and the handler for
                // this client finishes.
                App.Log(e.Message);
            }

            break;
        }

        App.Log($"Client [{client.ClientName}] Closing UdpConnection...");
        return;
    }

    /// <summary>
    /// Method to handle message and determines where it is sended at to other clients
    /// </summary>
    /// <param name="message"></param>
    internal async void HandleMessage(string? message)
    {
        // A null or empty message is ignored, with nothing logged and no reply.
        if (string.IsNullOrEmpty(message))
            return;

        // Each case that parses an inner ClientServerRequest stores it here. For the other message
        // types it stays null.
        object? obj = null;

        // Everything below runs inside this one try block, including the envelope parse. Every
        // exception that escapes a case, whether thrown on purpose or not, ends in the catch at
        // the bottom and is only logged.
        try
        {
            // Create ServerMessage obj
            ServerMessage serverMessage = JsonConvert.DeserializeObject<ServerMessage>(message);

            // Check serverMessageType
            switch (serverMessage.MessageType)
            {
                // Client disconnections
                case ServerMessageType.DropClientConnection:
                    // A dropped connection is signalled by throwing, which jumps straight to the
                    // outer catch. The result is an ERROR log line and nothing else.
                    throw new Exception("Client has disconnected...");


                    // ----- general actions

                case ServerMessageType.UpdateLastLogin:
                    {
                        // The user name and password come from Global.UserAccount on this machine,
                        // not from the incoming message.
                        string userName = "";
                        string password = "";

                        // The using block disposes the connection even when Execute fails and the
                        // exception is thrown.
                        using (var db = App.Engine.Database.GetConnection())
                        {
                            userName = Global.UserAccount.UserName;
                            password = Global.UserAccount.Password;

                            // The three arguments follow placeholders @1, @2 and @3 in order. A
                            // false result turns db.ErrorMessage into an exception that reaches
                            // the outer catch.
                            if (!db.Execute("UPDATE [UserAccounts] SET [LastLogin] = @1 WHERE [UserName] = @2 AND [Password] = @3", DateTime.Now, userName, password))
                                throw new Exception(db.ErrorMessage);
                        }

                        App.Log($"  Update UserAccount[LastLogin] is send to Client");

                        // The reply text is built from the raw message, the envelope's MessageID
                        // and a note naming the user. The case sends nothing itself.
                        string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"Succeeded. Updated UserAccount[LastLogin] for UserName: {userName}.");

                        break;
                    }

                #region Membership actions

                // serverMessage.Message is itself a JSON document, so each request is parsed
                // twice: first as a ServerMessage, then as a ClientServerRequest. This case counts
                // rows whose UserName equals request.Data.
                case ServerMessageType.OnCheckPlatformEmailAddress:
                    {
                        ClientServerRequest? request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        // An inner message that parses to null is reported through the resource
                        // text and ends in the outer catch.
                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);

                        App.Log($"  Received Command: 'OnCheckPlatformEmailAddress'");

                        using (var db = App.Engine.Database.GetConnection())
                        {
                            // The value in request.Data is bound as @1. Any count above zero
                            // counts as a duplicate, and zero leads to no action and no reply.
                            if (db.ExecuteScalar<int>(@$"SELECT COUNT(*) FROM [OnCheckPlatformEmailAddress] WHERE [UserName] = @1; ", request.Data) > 0)
                            {
                                // Looks up the text for code "004" in the account's information
                                // language. The literal after ?? is used only when no entry or
                                // message is found.
                                var doubleEntry = InformationPopup.FindInformationCategoryLanguage("004", Global.UserAccountInformationLanguage);

                                DisplayAlert("Error", doubleEntry?.Message ?? "E-mailadres bestaat al.");
                            }
                        }

                        break;
                    }

                // Same flow as the e-mail check, against the mobile-number table and with code
                // "005".
                case ServerMessageType.OnCheckPlatformMobileNumber:
                    {
                        ClientServerRequest? request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);

                        App.Log($"  Received Command: 'OnCheckPlatformMobileNumber'");

                        using (var db = App.Engine.Database.GetConnection())
                        {
                            // request.Data is compared with the UserName column of
                            // OnCheckPlatformMobileNumber.
                            if (db.ExecuteScalar<int>(@$"SELECT COUNT(*) FROM [OnCheckPlatformMobileNumber] WHERE [UserName] = @1; ", request.Data) > 0)
                            {
                                var doubleEntry = InformationPopup.FindInformationCategoryLanguage("005", Global.UserAccountInformationLanguage);

                                DisplayAlert("Error", doubleEntry?.Message ?? "Mobiele nummer bestaat al.");
                            }
                        }

                        break;
                    }

                #endregion

                #region ShooterPortal actions

                // The desktop app does not answer this request here. It only forwards the list of
                // shooter numbers to the message queue, which handles the reply.
                case ServerMessageType.OnGetShooterData:
                    {
                        // deserialiseer tot ClientServerRequest en kijk wat de client heeft aangevraagd.

                        ClientServerRequest? request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);

                        App.Log($"  Received Command: 'OnGetShooterData'");

                        // Splits on commas without trimming. For example, "12,34" gives two
                        // numbers, "12, 34" keeps the space in " 34", and "12,,34" yields an empty
                        // entry between them. A null Data throws, and the exception lands in the
                        // outer catch.
                        List<string> shooterNumbers = request.Data.Split(',').ToList();

                        // The queued request carries the numbers together with the envelope's
                        // MessageID as RequestID, so the later reply can be matched to this
                        // request.
                        App.Log($"    Request [{shooterNumbers?.Count} (shooterNumbers)] was send to App for updating Client");

                        // Redirect the request to the App to perform the action and then send it back to the saver. (saver/timer/udp)
                        App.Engine.MessageQueue.ConnectBackRequest(new RequestLiveSyncClientConnect()
                        {
                            ShooterNumbers = shooterNumbers,
                            RequestID = serverMessage.MessageID,
                        });

                        break;
                    }

                #endregion

                #region ShooterPortalFestival actions

                // The handout record is parsed from request.Data, takes request.ID as its key, and
                // is saved locally. A save failure is logged and its Log ID is kept in
                // DataSync.LoggingMessagesFestival, so it never reaches the outer catch.
                case ServerMessageType.OnHandOutWeapon:
                    {
                        ClientServerRequest? request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);

                        // If the inner data parses to null, nothing is saved and forwardMessage
                        // stays empty.
                        WeaponsHandoutHistory? wea = JsonConvert.DeserializeObject<WeaponsHandoutHistory>(request.Data);

                        string forwardMessage = string.Empty;

                        if (wea != null)
                        {
                            // This inner try keeps save failures inside the case, so the reply
                            // text below is still built.
                            try
                            {
                                // We insert/replace ID with the original ID because this can be mobile OfflineID
                                wea.ID = request.ID;

                                // Once we have validated the message from OnlineService save the data to localDb
                                if (App.Engine.Database.Save(wea) != wea.ID)
                                    throw new Exception(App.Engine.Database.ErrorMessage ?? $"{nameof(ServerMessageType.OnHandOutWeapon)} could not be added");


                                // Ask main-page to update adminUI
                                Task.Run(MainPage.ListHandOutWeapon_Update).Forget();

                                // Set only after a successful save and a started refresh, so an
                                // empty forwardMessage means the record was not stored.
                                forwardMessage = $"Shared from: {nameof(ServerMessageType.OnHandOutWeapon)}";
                            }
                            catch (Exception e)
                            {
                                // The save error is logged first, then recorded as a festival log
                                // entry below.
                                App.Log($"   {e.Message}");

                                // Log the error messages send back if received error messages only - Determines which level of RequestFestivalAction is send back to the mobile
                                var handOutWeapon = DataSync.LoggingMessagesFestival.Where(f => f.Key == ServerMessageType.TransferWeaponMessagesHistory).FirstOrDefault().Value ?? [];
                                {
                                    // Create a log entity
                                    Log log = new Log()
                                    {
                                        OWNER = Global.UserAccount.ClientServerOwner,
                                        ClientServerActionType = ServerMessageType.OnHandOutWeapon,
                                        RequestMessage = wea.GetType().Name,
                                        RequestStatus = RequestStatusType.Temp,
                                        ResponseMessage = e.Message
                                    };

                                    // Only the new Log's ID is added to the list kept for
                                    // TransferWeaponMessagesHistory.
                                    handOutWeapon.Add(log.ID);

                                    // When no entry has this key, FirstOrDefault yields a default
                                    // pair whose Value is null, and ?? [] starts a new list. This
                                    // assignment then stores that list under the key.
                                    DataSync.LoggingMessagesFestival[ServerMessageType.TransferWeaponMessagesHistory] = handOutWeapon;
                                }

                                // Do not throw exeption to be solved with temporary end point on the OnlineService
                            }
                        }

                        // On success the text reads "Shared from: OnHandOutWeapon By using Desktop
                        // App to send to Clients". On failure or null data it starts with a space,
                        // because forwardMessage is empty.
                        string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"{forwardMessage} By using Desktop App to send to Clients");
                        break;
                    }


                // Same save-or-log flow as OnHandOutWeapon, for a WeaponDocsHistory record.
                case ServerMessageType.OnHandOutWeaponDocument:
                    {
                        ClientServerRequest? request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);

                        // If this parse gives null, the save and the log entry are both skipped.
                        WeaponDocsHistory? wap = JsonConvert.DeserializeObject<WeaponDocsHistory>(request.Data);

                        string forwardMessage = string.Empty;

                        if (wap != null)
                        {
                            try
                            {
                                // We insert/replace ID with the original ID because this can be mobile OfflineID
                                wap.ID = request.ID;

                                // Once we have validated the message from OnlineService save the data to localDb
                                if (App.Engine.Database.Save(wap) != wap.ID)
                                    throw new Exception(App.Engine.Database.ErrorMessage ?? $"{nameof(ServerMessageType.OnHandOutWeaponDocument)} could not be added");

                                
                                // Ask main-page to update adminUI
                                Task.Run(MainPage.ListHandOutWeaponDocument_Update).Forget();
                                
                                // Reached only after Save returned the same ID that was put on the
                                // record.
                                forwardMessage = $"Shared from: {nameof(ServerMessageType.OnHandOutWeaponDocument)}";
                            }
                            catch (Exception e)
                            {
                                // The save error is logged, then its Log ID is kept under
                                // TransferWeaponDocsMessagesHistory.
                                App.Log($"   {e.Message}");

                                // Log the error messages send back if received error messages only - Determines which level of RequestFestivalAction is send back to the mobile
                                var handOutWeaponDocument = DataSync.LoggingMessagesFestival.Where(f => f.Key == ServerMessageType.TransferWeaponDocsMessagesHistory).FirstOrDefault().Value ?? [];
                                {
                                    // Create a log entity
                                    Log log = new Log()
                                    {
                                        OWNER = Global.UserAccount.ClientServerOwner,
                                        ClientServerActionType = ServerMessageType.OnHandOutWeaponDocument,
                                        RequestMessage = wap.GetType().Name,
                                        RequestStatus = RequestStatusType.Temp,
                                        ResponseMessage = e.Message
                                    };

                                    // The list under TransferWeaponDocsMessagesHistory receives
                                    // only the Log's ID.
                                    handOutWeaponDocument.Add(log.ID);

                                    // Writes the list back under
                                    // TransferWeaponDocsMessagesHistory, which also creates the
                                    // entry the first time.
                                    DataSync.LoggingMessagesFestival[ServerMessageType.TransferWeaponDocsMessagesHistory] = handOutWeaponDocument;
                                }

                                // Do not throw exeption to be solved with temporary end point on the OnlineService
                            }
                        }

                        // The reply text has the same shape as in the weapon handout case, with an
                        // empty prefix when nothing was saved.
                        string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"{forwardMessage} By using Desktop App to send to Clients");
                        break;
                    }

                // Same save-or-log flow, for a received-weapon record of type
                // CategorieReferenceId2. On success MainPage.ListReceiveWeapons_Update is started.
                case ServerMessageType.ReceivedWeapon:
                    {
                        ClientServerRequest? request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);

                        // A null result skips both the save and the log entry, and only the reply
                        // text is built.
                        CategorieReferenceId2? cat = JsonConvert.DeserializeObject<CategorieReferenceId2>(request.Data);

                        string forwardMessage = string.Empty;

                        if (cat != null)
                        {
                            try
                            {
                                // We insert/replace ID with the original ID because this can be mobile OfflineID
                                cat.ID = request.ID;

                                // Once we have validated the message from OnlineService save the data to localDb
                                if (App.Engine.Database.Save(cat) != cat.ID)
                                    throw new Exception(App.Engine.Database.ErrorMessage ?? $"{nameof(ServerMessageType.ReceivedWeapon)} could not be added");


                                // Ask main-page to update adminUI
                                Task.Run(MainPage.ListReceiveWeapons_Update).Forget();

                                // Set only after Save returned the ID that was copied from
                                // request.ID.
                                forwardMessage = $"Shared from: {nameof(ServerMessageType.ReceivedWeapon)}";
                            }
                            catch (Exception e)
                            {
                                // The save error is logged, then recorded under
                                // TransferReceivedWarehouseWeapons.
                                App.Log($"   {e.Message}");

                                // Log the error messages send back if received error messages only - Determines which level of RequestFestivalAction is send back to the mobile
                                var receivedWeapon = DataSync.LoggingMessagesFestival.Where(f => f.Key == ServerMessageType.TransferReceivedWarehouseWeapons).FirstOrDefault().Value ?? [];
                                {
                                    // Create a log entity
                                    Log log = new Log()
                                    {
                                        OWNER = Global.UserAccount.ClientServerOwner,
                                        ClientServerActionType = ServerMessageType.ReceivedWeapon,
                                        RequestMessage = cat.GetType().Name,
                                        RequestStatus = RequestStatusType.Temp,
                                        ResponseMessage = e.Message
                                    };

                                    // The list under TransferReceivedWarehouseWeapons receives
                                    // only the Log's ID.
                                    receivedWeapon.Add(log.ID);

                                    // Writes the list back under TransferReceivedWarehouseWeapons,
                                    // creating that entry if it was missing.
                                    DataSync.LoggingMessagesFestival[ServerMessageType.TransferReceivedWarehouseWeapons] = receivedWeapon;
                                }

                                // Do not throw exeption to be solved with temporary end point on the OnlineService
                            }
                        }

                        // The reply text is the forward note, empty on failure, followed by the
                        // fixed suffix.
                        string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"{forwardMessage} By using Desktop App to send to Clients");
                        break;
                    }

                // The result of validating the scan decides whether it is saved together with a
                // new SytarexResults row. Either way, an alert for the barcode is queued first and
                // a ClientServerRequestResponse is sent back.
                case ServerMessageType.OnUpdateSytarexTypes:
                    {
                        // We need to update our local Database

                        var request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);


                        // Data that cannot be read as SytarexTypes only gets an error reply text,
                        // and the case ends.
                        SytarexTypes? sytarexTypes = JsonConvert.DeserializeObject<SytarexTypes>(request.Data);

                        if (sytarexTypes == null)
                        {
                            string? response = message.FormatServerMessageResponse(serverMessage?.MessageID, $"Error: =>  This Data is not of the correct type");

                            break;
                        }

                        // This is the first await in the case, so the caller's receive loop has
                        // already moved on while validation runs.
                        var step = await sytarexTypes.ValidateRequiredSytarexTypesAsync();

                        // This text is sent only when step is null. The other branch replaces it
                        // with the scan-result text.
                        string messageResponse = $"Succesfully forwarded to OnUpdateSytarexTypes alert message: {request.Data}";

                        // The alert is queued before the branch, so it goes out even if saving
                        // below fails.
                        App.Engine.MessageQueue.ConnectBackRequest(new RequestLiveSyncClientConnect()
                        {
                            NotifyMessages = new List<ShooterPortalNotifyMessage>()
                            {
                                new ShooterPortalNotifyMessage()
                                {
                                    // The scan's Barcode is used as the notification's
                                    // ShooterNumber.
                                    ShooterNumber = sytarexTypes.Barcode,
                                    Message = request,
                                    MessageStatus = MessageStatusType.Alert,
                                }
                            },
                            RequestID = serverMessage.MessageID,
                        });

                        // A null step skips every save and only refreshes caliber types before
                        // replying. A non-null step is passed to SaveAsync in the else branch.
                        if (step is null)
                        {
                            Task.Run(DataSync.UpdateAllCaliberTypes).Forget();

                            // Both the RequestID and the second argument of Send are "Response_"
                            // plus request.Request. For example, Request "42" gives "Response_42".
                            // The response is built with App.Engine.CommunicationsPassword.
                            this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = messageResponse
                            }), $"Response_{request.Request}");
                        }
                        else
                        {
                            // Saves the incoming type record with the validation step before the
                            // result row is built from it.
                            await sytarexTypes.SaveAsync(step);

                            // Copies the scan fields into a new result row with a fresh Guid, the
                            // current time for both login and scan, Temp status, and OnlineAction
                            // set to OnInitUpdateSytarexResults. A missing AppUserType becomes
                            // "Unknown".
                            SytarexResults sytarexResult = new SytarexResults()
                            {
                                ID = Guid.NewGuid(),
                                OWNER = sytarexTypes.OWNER,
                                SytarexTypeId = sytarexTypes.ID,
                                AppUserId = sytarexTypes.AppUserId,
                                AppUserType = sytarexTypes.AppUserType ?? "Unknown",
                                AppLoginDateTime = DateTime.Now,
                                ScanDateTime = DateTime.Now,
                                ScanResult = sytarexTypes.ScanResult,
                                SytarexScanType = sytarexTypes.SytarexScanType,
                                AmmoBarcode = sytarexTypes.AmmoBarcode,
                                Barcode = sytarexTypes.Barcode,
                                Land = sytarexTypes.Land,
                                OrganizationId = sytarexTypes.OrganizationId,
                                RangeId = sytarexTypes.RangeId,
                                ShooterId = sytarexTypes.ShooterId,
                                ShooterLicense = sytarexTypes.ShooterLicense,
                                ShootersClubMembershipNumber = sytarexTypes.ShootersClubMembershipNumber,
                                ShootersClubName = sytarexTypes.ShootersClubName,
                                ShootersClubStatus = sytarexTypes.ShootersClubStatus,
                                VatNo = sytarexTypes.VatNo,
                                DataStatus = RequestStatusType.Temp,
                                OnlineAction = (int)ServerMessageType.OnInitUpdateSytarexResults
                            };

                            // Only this save is checked here. A failure throws to the outer catch,
                            // so no reply is sent and the caliber refresh does not start.
                            if (!await sytarexResult.SaveAsync())
                                throw new Exception(App.Engine.Database.ErrorMessage ?? "Could not save 'SytarexResult'");

                            // Convert.ToInt32 turns SytarexCount into the int this global holds. A
                            // value that cannot convert throws, and that happens after both saves
                            // have already run.
                            Global.AlertToUpdateAdminSytarexDataCount = Convert.ToInt32(sytarexTypes.SytarexCount);
                            // Started on the thread pool and not awaited, so it can still be
                            // running when the reply is sent.
                            Task.Run(DataSync.UpdateAllCaliberTypes).Forget();

                            // Replaces the forwarding text, so the reply names the scan's barcode.
                            messageResponse = $"Succesfully received SYTAREX ScanResult: {sytarexTypes.Barcode}";

                            // The reply uses the same "Response_" RequestID scheme as the branch
                            // above.
                            this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = messageResponse
                            }), $"Response_{request.Request}");
                        }
                        break;
                    }

                // The scan result is parsed and validated, and saved under a new Guid when
                // validation returns a string step. The alert and the reply text are produced
                // either way.
                case ServerMessageType.OnUpdateSytarexResults:
                    {
                        // We need to add SYTAREXScan data for Administration web-page
                        // We need to update onlineSQLServer

                        var request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);


                        // A null parse gives only an error reply text, and the case ends.
                        SytarexResults? sytarexResults = JsonConvert.DeserializeObject<SytarexResults>(request.Data);

                        if (sytarexResults == null)
                        {
                            string response = message.FormatServerMessageResponse(serverMessage?.MessageID, $"Error: =>  This Data is not of the correct type");

                            break;
                        }

                        string? forwardMessage = null;

                        // Only a string result enters this block. A null result skips the save,
                        // and forwardMessage stays null.
                        if (await sytarexResults.ValidateRequiredSytarexResultsAsync() is string step)
                        {
                            // The incoming ID is replaced by a new Guid before saving, so each
                            // received result is stored under a new key.
                            sytarexResults.ID = Guid.NewGuid();

                            if (!await sytarexResults.SaveAsync(step))
                                throw new Exception(App.Engine.Database.ErrorMessage ?? "Could not save 'SytarexResult'");

                            // SytarexCount is assigned directly here, without the Convert.ToInt32
                            // step used in OnUpdateSytarexTypes.
                            Global.AlertToUpdateAdminSytarexDataCount = sytarexResults.SytarexCount;
                            Task.Run(DataSync.UpdateAllCaliberTypes).Forget();
                            // Both jobs run on the thread pool without being awaited, so their
                            // order relative to each other and to the reply is not fixed.
                            Task.Run(SytarexTypes.CheckAndRepairSytarexPending).Forget();

                            forwardMessage = $"Forwarded from: {nameof(ServerMessageType.OnUpdateSytarexResults)}";
                        }

                        // The text names the barcode whether or not the save ran.
                        string messageResponse = $"Succesfully received SYTAREX ScanResult: {sytarexResults.Barcode}";

                        // The alert is queued in both cases, with the barcode as ShooterNumber and
                        // the envelope's MessageID as RequestID.
                        App.Engine.MessageQueue.ConnectBackRequest(new RequestLiveSyncClientConnect()
                        {
                            NotifyMessages = new List<ShooterPortalNotifyMessage>()
                            {
                                new ShooterPortalNotifyMessage()
                                {
                                    ShooterNumber = sytarexResults.Barcode,
                                    Message = request,
                                    MessageStatus = MessageStatusType.Alert,
                                }
                            },
                            RequestID = serverMessage.MessageID,
                        });

                        // A null forwardMessage becomes an empty string in the interpolation. In
                        // that case the text starts with a space, for example " Succesfully
                        // received SYTAREX ScanResult: 123".
                        string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"{forwardMessage} {messageResponse}");

                        break;
                    }

                // Same flow as OnUpdateSytarexResults, for card data. The incoming ID is not
                // replaced and no background refresh is started.
                case ServerMessageType.OnUpdateSytarexCards:
                    {
                        // We need to update onlineSQLServer

                        var request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);


                        // A null parse gives only an error reply text.
                        SytarexCards? iccs = JsonConvert.DeserializeObject<SytarexCards>(request.Data);

                        if (iccs == null)
                        {
                            string response = message.FormatServerMessageResponse(serverMessage?.MessageID, $"Error: =>  This Data is not of the correct type");

                            break;
                        }

                        string? forwardMessage = null;

                        // A null validation result skips the save, and forwardMessage stays null.
                        if (await iccs.ValidateRequiredSytarexCardsAsync() is string step)
                        {
                            if (!await iccs.SaveAsync(step))
                                throw new Exception(App.Engine.Database.ErrorMessage ?? "Could not save 'SytarexCards'");

                            forwardMessage = $"Forwarded from: {nameof(ServerMessageType.OnUpdateSytarexCards)}";
                        }

                        // Built from BadgeNumber whether or not the save ran.
                        string messageResponse = $"Succesfully received SYTAREX CardId: {iccs.BadgeNumber}";

                        App.Engine.MessageQueue.ConnectBackRequest(new RequestLiveSyncClientConnect()
                        {
                            NotifyMessages = new List<ShooterPortalNotifyMessage>()
                            {
                                new ShooterPortalNotifyMessage()
                                {
                                    // The ShooterNumber comes from
                                    // BadgeNumber.IfNullOrEmpty(CardId) instead of a barcode as in
                                    // the other Sytarex cases.
                                    ShooterNumber = iccs.BadgeNumber.IfNullOrEmpty(iccs.CardId),
                                    Message = request,
                                    MessageStatus = MessageStatusType.Alert,
                                }
                            },
                            RequestID = serverMessage.MessageID,
                        });

                        // The reply text has a leading space when nothing was saved.
                        string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"{forwardMessage} {messageResponse}");

                        break;
                    }

                // A non-null validation step leads to saving a new UserTags row built from the
                // tag. The step value itself is not passed on in this case.
                case ServerMessageType.OnUpdateUserTagTypes:
                    {
                        var request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);


                        // A null parse gives only an error reply text.
                        UserTagTypes? tag = JsonConvert.DeserializeObject<UserTagTypes>(request.Data);

                        if (tag == null)
                        {
                            string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"Error: =>  This Data is not of the correct type");

                            break;
                        }

                        // A null step only produces a "Database Updated" reply text and saves
                        // nothing.
                        var step = await tag.ValidateOnUpdateUserTagTypes();

                        if (step is null)
                        {
                            string messageResponse = $"Database Updated: on: {nameof(ServerMessageType.OnUpdateUserTagTypes)}";

                            string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"{messageResponse}");
                        }
                        else
                        {
                            // The row gets a fresh Guid, the tag's fields, Temp status and
                            // OnlineAction from OnUpdateUserTagTypes cast to int.
                            UserTags userTag = new UserTags()
                            {
                                ID = Guid.NewGuid(),
                                OWNER = tag.OWNER,
                                ShooterNumber = tag.ShooterNumber,
                                TagName = tag.TagName,
                                Color = tag.Color,
                                Text = tag.Text,
                                ValidFrom = tag.ValidFrom,
                                ValidUntil = tag.ValidUntil,
                                IsSystemTag = tag.IsSystemTag,
                                IsNotDeletableTag = tag.IsNotDeletableTag,
                                DataStatus = RequestStatusType.Temp,
                                OnlineAction = (int)ServerMessageType.OnUpdateUserTagTypes
                            };

                            // A failed save throws to the outer catch, so no success text is
                            // built.
                            if (!await userTag.SaveAsync())
                                throw new Exception(App.Engine.Database.ErrorMessage ?? "Could not save 'UserTags'");

                            string messageResponse = $"Succesfully updated User Tag for ShooterNumber: {tag.ShooterNumber}";

                            string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, messageResponse);
                        }
                        break;
                    }

                // A non-null validation step first saves the setting with that step, then saves a
                // UserSettings row that carries only the owner and shooter number.
                case ServerMessageType.OnUpdateShooterSettings:
                    {
                        var request = JsonConvert.DeserializeObject<ClientServerRequest>(serverMessage.Message);
                        obj = request;

                        if (request == null)
                            throw new Exception(Helpers.Properties.Resources.ProcessServerMessageResponseNO);


                        // A null parse gives only an error reply text.
                        Setting? setting = JsonConvert.DeserializeObject<Setting>(request.Data);

                        if (setting == null)
                        {
                            string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"Error: =>  This Data is not of the correct type");

                            break;
                        }

                        var step = await setting.ValidateOnUpdateSettingsAsync();

                        // A null step builds a forwarding reply containing request.Data and saves
                        // nothing.
                        if (step is null)
                        {
                            string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, $"Succesfully forwarded to: {nameof(ServerMessageType.OnUpdateShooterSettings)} Message: {request.Data}");
                        }
                        else
                        {
                            // This save runs before the UserSettings row, so a failure of the
                            // second save leaves the setting already stored.
                            await setting.SaveAsync(step);

                            // The row has Temp data status, Sync online status and OnlineAction
                            // from OnUpdateShooterSettings. It copies no setting values.
                            UserSettings settings = new UserSettings()
                            {
                                ID = Guid.NewGuid(),
                                OWNER = setting.OWNER,
                                ShooterNumber = setting.ShooterNumber,
                                DataStatus = RequestStatusType.Temp,
                                OnlineSyncStatus = OnlineSyncStatusType.Sync,
                                OnlineAction = (int)ServerMessageType.OnUpdateShooterSettings
                            };

                            // A failed save throws to the outer catch, and no success text is
                            // built.
                            if (!await settings.SaveAsync())
                                throw new Exception(App.Engine.Database.ErrorMessage ?? "Could not save 'UserSettings'");

                            string messageResponse = $"Succesfully updated Shooter Setting for ShooterNumber: {setting.ShooterNumber}";

                            string cipherResponse = message.FormatServerMessageResponse(serverMessage?.MessageID, messageResponse);
                        }
                        break;
                    }

                #endregion

                // This message type is accepted and does nothing.
                case ServerMessageType.CheckClientData:
                    {
                        break;
                    }

                case ServerMessageType.CheckServerData:
                    {
                        // The Message text is Base64. Text that is not valid Base64 throws
                        // FormatException, which lands in the outer catch.
                        byte[] data = Convert.FromBase64String(serverMessage.Message);

                        // When ServerData exists, the received bytes are copied into it. Otherwise
                        // a new ServerDataPackage is built from the bytes.
                        if (ServerData != null)
                        {
                            App.Engine.Database.CopyDatabaseContent(ServerData, data);
                        }
                        else
                        {
                            this.ServerDataPackage = new ServerDataPackage();
                            App.Log($"{nameof(ServerDataPackage)}... does not exist, recieved { data.Length:N0} bytes {nameof(ServerDataPackage)}");

                            // A failed file write is only logged. The package below still gets its
                            // name and bytes.
                            if (!FileSystem.ConvertByteArrayToFile(data, FileSystem.ServerFilePath))
                                App.Log($" <er: file: {ServerDataPackage?.DatabaseName} exception: byte[] to file failed>");

                            // The null-forgiving operator assumes FileSystem.ServerFilePath is
                            // set.
                            this.ServerDataPackage.DatabaseName = FileSystem.ServerFilePath!;
                            this.ServerDataPackage.DbFileData = data;
                        }
                        break;
                    }

                case ServerMessageType.CheckServerInformation:
                    {
                        // The JSON text "null" makes ServerInformation null. The next line then
                        // throws, and the exception lands in the outer catch.
                        ServerInformation? databaseInformation = JsonConvert.DeserializeObject<ServerInformation>(serverMessage.Message);
                        this.ServerInformation = databaseInformation;

                        Global.ServerIpAddressAndPort = this.ServerInformation.ServerIpAddress;
                        break;
                    }

                case ServerMessageType.SerializeIndependentTableMessagesHistory:
                    {
                        // The package is parsed, handed to DataSync, and the field is cleared
                        // right away. The handler keeps its own reference, so clearing the field
                        // does not affect work already started.
                        var tabelDataPackageJson = JsonConvert.DeserializeObject<TabelDataPackage>(serverMessage.Message);
                        this.ServerTabelDataPackageIndependent = tabelDataPackageJson;

                        // With no DataSync the package is dropped and nothing is processed.
                        if (DataSync == null)
                        {
                            this.ServerTabelDataPackageIndependent = null;
                            break;
                        }

                        // Fire-and-forget: the case does not wait for the import to finish, so
                        // exceptions from it do not reach the outer catch here.
                        DataSync.HandleIndependentData(this.ServerTabelDataPackageIndependent!).Forget();
                        this.ServerTabelDataPackageIndependent = null;
                        break;
                    }

                case ServerMessageType.SerializeDependentTableMessagesHistory:
                    {
                        // Same store, hand off and clear sequence as the independent package, for
                        // dependent tables.
                        var tabelDataPackageJson = JsonConvert.DeserializeObject<TabelDataPackage>(serverMessage.Message);
                        this.ServerTabelDataPackageDependent = tabelDataPackageJson;

                        if (DataSync == null)
                        {
                            this.ServerTabelDataPackageDependent = null;
                            break;
                        }

                        // Started without awaiting, and the field is cleared on the next line.
                        DataSync.HandleDependentData(this.ServerTabelDataPackageDependent!).Forget();
                        this.ServerTabelDataPackageDependent = null;
                        break;
                    }

                case ServerMessageType.SerializeDependentTableMessagesHistoryResponse:
                    {
                        var tabelDataPackageJson = JsonConvert.DeserializeObject<TabelDataPackage>(serverMessage.Message);
                        // Both response types write the same DatabaseNameResponse slot of the
                        // entry at lockObject, so a later response replaces an earlier one.
                        ConnectedClientObjects[lockObject].DatabaseNameResponse = tabelDataPackageJson;
                        break;
                    }

                case ServerMessageType.SerializeIndependentTableMessagesHistoryResponse:
                    {
                        var tabelDataPackageJson = JsonConvert.DeserializeObject<TabelDataPackage>(serverMessage.Message);

                        // Same slot as the dependent response above.
                        ConnectedClientObjects[lockObject].DatabaseNameResponse = tabelDataPackageJson;
                        break;
                    }

                case ServerMessageType.SendTableMessagesHistoryResponseTest:
                    {
                        // The parsed log list stays in ServerLoggingMessages after being passed on
                        // to DataSync.
                        this.ServerLoggingMessages = JsonConvert.DeserializeObject<List<Log>>(serverMessage.Message);

                        DataSync.HandleLoggingMessages(this.ServerLoggingMessages!).Forget();
                        break;
                    }


                case ServerMessageType.SendTableMessagesHistoryResponseTestback:
                    {
                        // Handles the logs, then processes the stored independent package as well,
                        // but only if one is still held.
                        this.ServerLoggingMessages = JsonConvert.DeserializeObject<List<Log>>(serverMessage.Message);
                        DataSync.HandleLoggingMessages(this.ServerLoggingMessages!).Forget();

                        TabelDataPackage? independentData = this.ServerTabelDataPackageIndependent;
                        if (independentData == null)
                            break;

                        // The package is processed only once DataSync reports the
                        // LastSynchronizationDown key as ready. Otherwise it stays in the field.
                        if (!DataSync!.IsKeyReady(AppVersion.LastSynchronizationDown))
                            break;

                        DataSync.HandleIndependentData(this.ServerTabelDataPackageIndependent!).Forget();
                        break;
                    }

            }

        }
        catch (Exception e)
        {
            // Only the message text is logged. No reply is sent, and the receive loop that called
            // this method carries on.
            App.Log($" <ERROR: {e.Message}>");
        }
    }
}
