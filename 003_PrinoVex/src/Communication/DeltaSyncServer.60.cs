/*
 * Turns one UDP datagram into a reply for its sender. The bytes are decoded as UTF-8 JSON into a
 * ClientServerRequest, and the switch on its Request string picks a branch that queries
 * App.Engine.Database and sends an answer to remoteClient. Every answer is a
 * ClientServerRequestResponse built with App.Engine.CommunicationsPassword and tagged with
 * RequestID "Response_" plus the request name. Its Data field usually holds a second JSON string,
 * so the payload is JSON nested inside JSON. Several branches change entity objects returned by
 * the database before serializing them, blanking holder names, passcodes, pins and uid lists.
 * Failures are wrapped in an Exception naming the step and the request data, then passed to
 * Head.ModuleInstance.socketServer.StreamLogging.
 */
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Newtonsoft.Json;
using PrinoVex.Console;
using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;

/// <summary>
/// Namespace containing communication logic for PrinoVex.
/// </summary>
namespace PrinoVex.Communication
{
    /// <summary>
    /// Handles communication with clients using a UDP socket.
    /// </summary>
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Processes received messages from the client and handles actions based on the message type.
        /// </summary>
        /// <param name="incomingMessage">The received UDP message.</param>
        /// <param name="remoteClient">The endpoint of the client sending the message.</param>
        /// <remarks>
        /// This method extracts the action header, processes different message types, and sends appropriate responses.
        /// It also updates database records and ensures message processing follows a structured lifecycle.
        /// </remarks>
        private async void ClientDataImplementation(byte[] incomingMessage, IPEndPoint remoteClient)
        {
            // Encoding.UTF8 turns invalid byte sequences into replacement characters instead of
            // throwing, so a malformed payload only shows up later as a deserialization failure.
            // The decoded text is kept because the error paths log it and the sdselectMember and
            // sdclientconnect error replies echo it back.
            string text = Encoding.UTF8.GetString(incomingMessage);


            ClientServerRequest request;

            // Newtonsoft throws on malformed JSON. This handler logs the failure and returns
            // without sending anything, so the client gets no reply at all for an unreadable
            // datagram.
            try
            {
                request = JsonConvert.DeserializeObject<ClientServerRequest>(text);
            }
            catch (Exception ex)
            {
                // The full raw text goes into the log message, so the input that could not be
                // parsed can be inspected later.
                Exception error = new Exception($"Communication in DeltaSyncServer in step Deserialize incoming message(\"{text}\")", ex);
                Head.ModuleInstance.socketServer.StreamLogging(error);

                return;
            }

            // DeserializeObject does not throw on input such as the JSON literal null; it returns
            // null instead. That case is logged the same way and also ends without a reply.
            if(request == null)
            {
                Exception error = new Exception($"Communication in DeltaSyncServer in step Deserialize incoming message(\"{text}\")", new Exception("request == null"));
                Head.ModuleInstance.socketServer.StreamLogging(error);

                return;
            }           

            // Request is matched exactly and case-sensitively against the case labels. A value
            // that matches no case falls out of the switch, so there is no reply and no log entry.
            switch (request.Request)
            {
                // Builds a snapshot of the card types, the active cards and the still-open
                // results, and sends all three in one DeltaSyncServerResult.
                case "sdsetHostCanGenerate":
                {
                    // The response object is created before the database calls so that its
                    // RequestID is already set. Its Data is filled in once the result has been
                    // serialized.
                    ClientServerRequestResponse response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{request.Request}",
                    };

                    // The types are copied field by field into new objects. The list that is sent
                    // therefore carries only these six fields; any other property of the loaded
                    // entity stays at its default in the copy.
                    List<SytarexTypes> sytarexTypes = await App.Engine.Database.GetSytarexTypes();
                    List<SytarexTypes> sytarexTypeCopies = new List<SytarexTypes>();

                    foreach (SytarexTypes t in sytarexTypes)
                        sytarexTypeCopies.Add(new SytarexTypes()
                        {
                            Guid = t.Guid,
                            DateChanged = t.DateChanged,
                            SytarexCardType = t.SytarexCardType,
                            TypeDescription = t.TypeDescription,
                            UiSign = t.UiSign,
                            UiColorHex = t.UiColorHex,
                        });

                    List<SytarexCards> sytarexCards = await App.Engine.Database.GetSytarexCard();

                    // Only Active cards are kept. The loop below then sets Active to false on
                    // every kept card, so each card in the reply reports false even though all of
                    // them were active.
                    sytarexCards = sytarexCards.Where(t => t.Active).ToList();

                    foreach (SytarexCards t in sytarexCards)
                    {
                        // Holder name, passcode and pin are blanked on the objects that will be
                        // serialized. The reply therefore carries the card identity and type but
                        // never these values.
                        t.NameHolder = string.Empty;
                        t.Active = false;
                        t.SytarexCardPasscode = 0;
                        t.SytarexPin = 0;
                        // The type is resolved with a separate lookup by SytarexCodeType for each
                        // card, so N active cards cost N extra database calls.
                        t.SytarexCardType = (await App.Engine.Database.GetSytarexTypesByGuid(t.SytarexCodeType)).SytarexCardType;

                    }
                    
                    List<SytarexResults> sytarexResults = await App.Engine.Database.GetSytarexResults();

                    // Only results whose DateClosed is null are kept. A closed result is never
                    // sent by this branch.
                    sytarexResults = sytarexResults.Where(t=> t.DateClosed == null).ToList();

                    foreach (SytarexResults t in sytarexResults)
                    {
                        // The card is fetched before the shooter check below. A result whose
                        // shooter is not found is skipped by continue, but it is not removed, so
                        // it is still sent with its stored fields untouched.
                        ShooterDataModel? shooter = await App.Engine.Database.GetShooterDataModel(t.ShooterID);

                        SytarexCards sytarexCard = await App.Engine.Database.GetSytarexCardsByGuid(t.SytarexCardID);

                        if (shooter is null)
                            continue;

                        // The stored ShooterID is replaced by the member guid from LidData. The
                        // client receives the member guid in that field, not the database shooter
                        // id.
                        t.ShooterID = shooter.LidData.MemberGuid;
                        t.SytarexResult = string.Empty;
                        t.SytarexCompetitionStandID = string.Empty;
                        t.ShooterStartedID = string.Empty;
                        // Joins first name, a space, prefix and surname, with no space added
                        // between prefix and surname. With Firstname "A", Prefix "de " and Surname
                        // "B" the result is "A de B"; with an empty Prefix it is "A B".
                        t.SetCardHolder = shooter.Firstname + " " + shooter.Prefix + shooter.Surname;

                        // The card linked to the result is blanked like the cards above. In
                        // addition, its uid list is replaced by a single empty string, so no real
                        // uid goes out with a result.
                        sytarexCard.SytarexCardType = (await App.Engine.Database.GetSytarexTypesByGuid(sytarexCard.SytarexCodeType)).SytarexCardType;
                        sytarexCard.SytarexUids = new List<string> { string.Empty };
                        sytarexCard.NameHolder = string.Empty;
                        sytarexCard.Active = false;
                        sytarexCard.SytarexCardPasscode = 0;
                        sytarexCard.SytarexPin = 0;

                        // SytarexCardID is rewritten from the loaded card's Guid. The value sent
                        // is therefore the Guid's standard string form, whatever text the result
                        // held before.
                        t.SytarexCardID = sytarexCard.Guid.ToString();
                    }

                    // Only these three lists are set. Every other property of the result object is
                    // left at its default and is serialized as such.
                    DeltaSyncServerResult obj = new DeltaSyncServerResult()
                    {
                        SytarexCards = sytarexCards,
                        SytarexTypes = sytarexTypeCopies,
                        SytarexResults = sytarexResults
                    };

                    // The result is serialized into Data. The whole response is serialized again
                    // below, so the client has to parse Data as a second JSON document.
                    response.Data = JsonConvert.SerializeObject(obj);



                    // Send the response back to the client to resume communication
                    byte[] jsonData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));

                    // This branch hands SlowClientShootMessage a UTF-8 byte array, while the other
                    // branches pass a JSON string. Both forms take the RequestID as the second
                    // argument.
                    remoteClient.SlowClientShootMessage(jsonData, response.RequestID);

                    break;
                }
                    









                // Reads nothing from the database. It only sends back a text acknowledgement that
                // embeds the received Data.
                case "sdpdpChangeMemberBarcode":
                    // Switch sections share one scope in C#, so this message variable is also the
                    // one that sdchangeMember and sdgetMemberIdentifiers assign and use further
                    // down. Each of those sections assigns it before reading it, which satisfies
                    // definite assignment.
                    string message = string.Empty;

                    message = $"Receive a {request.Request} message( message date: {request.Data})";

                    Exception? error2 = null;

                    try
                    {
                        // Only the send can fail here. An exception is wrapped with the step name
                        // and the raw Data and then logged; no fallback reply is attempted.
                        remoteClient.SlowClientShootMessage(
                            JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = message
                            }), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        error2 = ex;

                        // The wrapped message has the form "Communication in DeltaSyncServer in
                        // step X (request.Data =Y)". For request sdpdpChangeMemberBarcode with
                        // Data "42" it reads "Communication in DeltaSyncServer in step
                        // sdpdpChangeMemberBarcode (request.Data =42)".
                        error2 = new Exception(string.Concat(new string[]
                        {
                            "Communication in DeltaSyncServer in step ",
                            request.Request,
                            " (request.Data =",
                            request.Data,
                            ")"
                        }), ex);
                        Head.ModuleInstance.socketServer.StreamLogging(error2);
                    }

                    break;



















                // Sends the same kind of acknowledgement as the barcode case. Unlike the other
                // branches it goes through the class's Send method, which is given only the JSON
                // text and the RequestID and no endpoint.
                case "sdaddMember":
                    string addMemberMessage = string.Empty;

                    addMemberMessage = $"Receive a {request.Request} message( message date: {request.Data})";

                    Exception? error4 = null;

                    try
                    {
                        Send(
                            JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = addMemberMessage
                            }), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        error4 = ex;

                        // The error is wrapped and logged in the same format as the other
                        // acknowledgement branches.
                        error4 = new Exception(string.Concat(new string[]
                        {
                            "Communication in DeltaSyncServer in step ",
                            request.Request,
                            " (request.Data =",
                            request.Data,
                            ")"
                        }), ex);
                        Head.ModuleInstance.socketServer.StreamLogging(error4);
                    }

                    break;



















                // Reuses the message variable declared in the sdpdpChangeMemberBarcode section. It
                // logs a start line tagged with the current user id before sending the
                // acknowledgement.
                case "sdchangeMember":
                    message = $"Receive a {request.Request} message( message date: {request.Data})";

                    Exception? error3 = null;

                    try
                    {
                        // This log line is inside the try, so a failure during logging is handled
                        // by the same catch as a failure of the send.
                        Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdchangeMember message started");

                        remoteClient.SlowClientShootMessage(
                            JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = message
                            }), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        error3 = ex;

                        error3 = new Exception(string.Concat(new string[]
                        {
                            "Communication in DeltaSyncServer in step ",
                            request.Request,
                            " (request.Data =",
                            request.Data,
                            ")"
                        }), ex);
                        Head.ModuleInstance.socketServer.StreamLogging(error3);
                    }

                    break;



















                // Acknowledgement only: it echoes the received Data in the message text and makes
                // no database call.
                case "sdremoveMember":
                    string removeMemberMessage = string.Empty;

                    removeMemberMessage = $"Receive a {request.Request} message( message date: {request.Data})";

                    Exception? error6 = null;

                    try
                    {

                        remoteClient.SlowClientShootMessage(
                            JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = removeMemberMessage
                            }), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        error6 = ex;

                        error6 = new Exception(string.Concat(new string[]
                        {
                            "Communication in DeltaSyncServer in step ",
                            request.Request,
                            " (request.Data =",
                            request.Data,
                            ")"
                        }), ex);
                        Head.ModuleInstance.socketServer.StreamLogging(error6);
                    }

                    break;



















                // Returns one entry per member with the registration number, guid, RFID marker,
                // changed date and the guids of the cards linked to that marker.
                case "sdgetMemberIdentifiers":
                    message = $"Receive a {request.Request} message( message date: {request.Data})";

                    Exception? error = null;

                    try
                    {
                        // Loads every member; there is no filter and no paging. The size of the
                        // reply therefore grows with the member table.
                        List<ShooterDataModel> members = await App.Engine.Database.GetShooterDataModel();

                        List<MemberChangedDateResponse> memberResponses = new List<MemberChangedDateResponse>();

                        foreach (ShooterDataModel member in members)
                        {
                            // SytarexCardIds starts as an empty list, so a member without cards
                            // still serializes with an empty array instead of null.
                            MemberChangedDateResponse memberResponse = new MemberChangedDateResponse()
                            {
                                MemberNr = member.RegNr,
                                MemberGuid = member.UID(),
                                RfID = member.LidData.MemberMarkers.RfIdMarker,
                                ChangedDate = member.LidData.MemberChangedDate,
                                SytarexCardIds = new List<string>()
                            };

                            // Cards are looked up only when the RFID marker has a value, which
                            // costs one extra query per member that has a marker.
                            if (!string.IsNullOrEmpty(memberResponse.RfID))
                            {
                                List<SytarexCards> cards = await App.Engine.Database.GetSytarexCardsByUids(memberResponse.RfID);

                                foreach (SytarexCards card in cards)
                                    memberResponse.SytarexCardIds.Add(card.Guid.ToString());
                            }

                            memberResponses.Add(memberResponse);
                        }

                        // Data holds the JSON array of entries. With no members in the table it is
                        // "[]".
                        remoteClient.SlowClientShootMessage(
                            JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = JsonConvert.SerializeObject(memberResponses)
                            }), $"Response_{request.Request}");
                    }
                    catch (Exception ex)
                    {
                        // Any failure while loading members or cards ends the branch with a log
                        // entry. The client then gets no reply.
                        error = ex;

                        error = new Exception(string.Concat(new string[]
                        {
                            "Communication in DeltaSyncServer in step ",
                            request.Request,
                            " (request.Data =",
                            request.Data,
                            ")"
                        }), ex);
                        Head.ModuleInstance.socketServer.StreamLogging(error);
                    }

                    break;



















                // Parses a SelectMemberForClient from Data and compares its MemberChangedDate with
                // the stored date. It sends the full dataset when the two differ and a short flag
                // result when they match.
                case "sdselectMember":
                    SelectMemberForClient select;

                    try
                    {
                        // A parse failure or a null result below is logged and returns at once, so
                        // the client gets no reply in either case.
                        select = JsonConvert.DeserializeObject<SelectMemberForClient>(request.Data);
                    }
                    catch (Exception ex)
                    {
                        Exception ex2 = new Exception($"Communication in DeltaSyncServer in step Get SelectMemberForClient message(request.Data = \"{request.Data})\"", ex);
                        Head.ModuleInstance.socketServer.StreamLogging(ex2);
                        return;
                    }

                    if (select == null)
                    {
                        Exception ex2 = new Exception($"Communication in DeltaSyncServer in step Get SelectMemberForClient message(request.Data = \"{request.Data})\"", new Exception("select == null"));
                        Head.ModuleInstance.socketServer.StreamLogging(ex2);
                        return;
                    }

                    // The output variable stays empty until one of the branches serializes a
                    // result. The error path logs whatever it holds at that moment.
                    Exception error7 = null;
                    string output = string.Empty;
                    bool isResponseFound = false;

                    try
                    {
                        // The client's known changed date for the member is compared below with
                        // the stored one.
                        DateTime selectedMemberChangedDate = select.MemberChangedDate;

                        ShooterDataModel selectedMember = await App.Engine.Database.GetShooterDataModelByGuid(select.MemberGuid);

                        Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember message started");

                        // DateTime equality compares ticks only. Any difference, older or newer,
                        // even of one tick, triggers the full send. Equal values produce the short
                        // reply that only sets UserSettingsChanged.
                        if (selectedMemberChangedDate != selectedMember.LidData.MemberChangedDate)
                        {
                            // Attendance is the only list filtered by the member here. The wallet,
                            // sales and attendance-history calls below take no member argument, so
                            // the properties named Selected... carry every row of those tables.
                            List<Attendance> attendances = await App.Engine.Database.GetAttendance(selectedMember.UID());
                            List<Caliber> calibers = await App.Engine.Database.GetCaliber();
                            List<CaliberTypes> caliberTypes = await App.Engine.Database.GetCaliberTypes();
                            List<AmmunitionCategories> ammunitionCategories = await App.Engine.Database.GetAmmunitionCategories();
                            List<Ammunition> ammunition = await App.Engine.Database.GetAmmunition();
                            List<WalletTransactionHistory> walletTransactionHistories = await App.Engine.Database.GetWalletTransactionHistory();
                            List<SalesDataHistory> salesDataHistories = await App.Engine.Database.GetSalesDataHistory();
                            List<AttendanceHistory> SelectedAttendanceHistoriesHistories = await App.Engine.Database.GetAttendanceHistory();
                            // totalAttendances counts all attendance rows for all members, not
                            // only those of the selected member.
                            List<Attendance> allAttendances = await App.Engine.Database.GetAttendance();
                            int totalAttendances = allAttendances.Count;
                            List<AttendanceStatusType> attendanceStatusTypes = await App.Engine.Database.GetAttendanceStatusType();
                            List<MemberCategories> memberCategories = await App.Engine.Database.GetMemberCategories();
                            List<Target> allTargets = await App.Engine.Database.GetTargets();
                            List<UserRoles> userRoles = await App.Engine.Database.GetUserRoles();
                            List<WeaponCategory> weaponCategories = await App.Engine.Database.GetWeaponCategory();
                            // Results are limited to this member's guid, and unlike the host
                            // branch they are not filtered on DateClosed.
                            List<SytarexResults> sytarexResults = await App.Engine.Database.GetSytarexResults(selectedMember.LidData.MemberGuid);

                            
                            List<WeaponTypes> weaponTypes = await App.Engine.Database.GetWeaponTypes();
                            List<UserTagTypes> userTagTypes = await App.Engine.Database.GetUserTagTypes();
                            List<UserTags> userTags = await App.Engine.Database.GetUserTags();
                            List<Weapons> weapons = await App.Engine.Database.GetWeapons();
                            List<CanteenItems> canteenItems = await App.Engine.Database.GetAllCanteenItems();
                            List<IntroduceeRegister> introducees = await App.Engine.Database.GetIntroducee();
                            List<WeaponsHandoutHistory> weaponsHandoutHistories = await App.Engine.Database.GetWeaponsHandoutHistory();

                            // The card types are copied field by field into new objects, exactly
                            // as in the sdsetHostCanGenerate branch.
                            List<SytarexTypes> sytarexTypes = await App.Engine.Database.GetSytarexTypes();
                            List<SytarexTypes> sytarexTypeCopies = new List<SytarexTypes>();

                            foreach (SytarexTypes t in sytarexTypes)
                                sytarexTypeCopies.Add(new SytarexTypes()
                                {
                                    Guid = t.Guid,
                                    DateChanged = t.DateChanged,
                                    SytarexCardType = t.SytarexCardType,
                                    TypeDescription = t.TypeDescription,
                                    UiSign = t.UiSign,
                                    UiColorHex = t.UiColorHex,
                                });

                            // Loads every card. Cards whose uid list contains the member's RFID
                            // marker keep their holder data. All other cards are blanked and get a
                            // uid list with one empty string. With marker "A1", a card with
                            // ["A1","B2"] is sent as stored, and a card with ["C3"] is sent
                            // blanked.
                            List<SytarexCards> sytarexCards = await App.Engine.Database.GetSytarexCard();

                            foreach (SytarexCards t in sytarexCards)
                            {
                                if (!t.SytarexUids.Contains(selectedMember.LidData.MemberMarkers.RfIdMarker))
                                {
                                    t.NameHolder = string.Empty;
                                    t.Active = false;
                                    t.SytarexCardPasscode = 0;
                                    t.SytarexPin = 0;
                                    // The type is resolved in both paths, so every card in the
                                    // reply carries its SytarexCardType.
                                    t.SytarexCardType = (await App.Engine.Database.GetSytarexTypesByGuid(t.SytarexCodeType)).SytarexCardType;
                                    t.SytarexUids = new List<string>() { string.Empty };

                                    continue;
                                }

                                t.SytarexCardType = (await App.Engine.Database.GetSytarexTypesByGuid(t.SytarexCodeType)).SytarexCardType;
                            }

                            // Applies the same rewrite as the host branch to this member's
                            // results: member guid in ShooterID, a joined holder name, and a
                            // blanked linked card.
                            foreach (SytarexResults t in sytarexResults)
                            {
                                ShooterDataModel? shooter = await App.Engine.Database.GetShooterDataModel(t.ShooterID);

                                SytarexCards sytarexCard = await App.Engine.Database.GetSytarexCardsByGuid(t.SytarexCardID);

                                if (shooter is null)
                                    continue;

                                t.ShooterID = shooter.LidData.MemberGuid;
                                t.SytarexResult = string.Empty;
                                t.SytarexCompetitionStandID = string.Empty;
                                t.ShooterStartedID = string.Empty;
                                t.SetCardHolder = shooter.Firstname + " " + shooter.Prefix + shooter.Surname;

                                sytarexCard.SytarexCardType = (await App.Engine.Database.GetSytarexTypesByGuid(sytarexCard.SytarexCodeType)).SytarexCardType;
                                sytarexCard.SytarexUids = new List<string> { string.Empty };
                                sytarexCard.NameHolder = string.Empty;
                                sytarexCard.Active = false;
                                sytarexCard.SytarexCardPasscode = 0;
                                sytarexCard.SytarexPin = 0;

                                t.SytarexCardID = sytarexCard.Guid.ToString();
                            }

                            // The settings are copied into new Setting objects. The substitution
                            // below therefore changes only the values that are sent, not the items
                            // loaded from the database.
                            List<Setting> sets = await App.Engine.Database.GetSettings();
                            List<Setting> settingsToSend = new List<Setting>();

                            foreach (Setting item in sets)
                            {
                                string? value = string.Empty;

                                // The keyword comparison is ordinal and case-sensitive. For
                                // IDcurrentValue the value sent is whatever
                                // Founder.GetNextMemberKey returns at the moment of sending, not
                                // the stored value.
                                if (item.Keyword == "IDcurrentValue")
                                    value = $"{await Founder.GetNextMemberKey()}";
                                else
                                    value = item.Value;

                                settingsToSend.Add(new Setting()
                                {
                                    Id = item.Id,
                                    Keyword = item.Keyword,
                                    Value = value,
                                    DateChanged = item.DateChanged
                                });
                            }

                            // The user settings belong to App.Engine.UserSettings.CurrentUserId on
                            // this server; nothing in the request selects the user.
                            List<UserSettings> usSets = await App.Engine.Database.GetUserSettings(App.Engine.UserSettings.CurrentUserId);
                            List<UserSettings> userSettingsToSend = new List<UserSettings>();

                            foreach (UserSettings item in usSets)
                            {
                                string? value = string.Empty;

                                // The same IDcurrentValue substitution is applied to the copied
                                // user settings.
                                if (item.Keyword == "IDcurrentValue")
                                    value = $"{await Founder.GetNextMemberKey()}";
                                else
                                    value = item.Value;

                                userSettingsToSend.Add(new UserSettings()
                                {
                                    Id = item.Id,
                                    Keyword = item.Keyword,
                                    Value = value,
                                    DateChanged = item.DateChanged
                                });
                            }

                            // UStartChangeDate is DateTime.Now formatted by ToString. That is
                            // local time in the server's current culture format, so the client has
                            // to parse it with the same culture.
                            DeltaSyncServerResult obj = new DeltaSyncServerResult()
                            {
                                SelectedMember = selectedMember,
                                SelectedAttendances = attendances,
                                AllCalibers = calibers,
                                AllCaliberTypes = caliberTypes,
                                ammunitionCategoriesList = ammunitionCategories,
                                AllAmmunitions = ammunition,
                                SelectedMemberWalletTransactionHistories = walletTransactionHistories,
                                SelectedSalesDataHistories = salesDataHistories,
                                SelectedAttendanceHistories = SelectedAttendanceHistoriesHistories,
                                AllTotalMemberAttendances = totalAttendances,
                                AllAttendanceStatusType = attendanceStatusTypes,
                                AllMemberCategories = memberCategories,
                                AllTargets = allTargets,
                                AllUserRoles = userRoles,
                                AllWeaponCategory = weaponCategories,
                                AllWeaponTypes = weaponTypes,
                                AllUserTagTypes = userTagTypes,
                                AllUserTags = userTags,
                                AllWeapons = weapons,
                                AllCanteenItems = canteenItems,
                                AllIntroducee = introducees,
                                AllWeaponsHandoutHistory = weaponsHandoutHistories,
                                AllSytarexTypes = sytarexTypeCopies,
                                SytarexCards = sytarexCards,
                                SytarexResults = sytarexResults,
                                DateChanges = new List<Setting>() { new Setting() { Keyword = "UStartChangeDate", Value = DateTime.Now.ToString() } },
                                Settings = settingsToSend,
                                SpecificUserId = App.Engine.UserSettings.CurrentUserId,
                                UserSettings = userSettingsToSend
                            };

                            output = JsonConvert.SerializeObject(obj);
                        }
                        else
                        {
                            // In the short reply only DateChanges, SpecificUserId and
                            // UserSettingsChanged are set. Newtonsoft writes the other properties
                            // as null or their defaults.
                            DeltaSyncServerResult obj = new DeltaSyncServerResult()
                            {
                                DateChanges = new List<Setting>() { new Setting() { Keyword = "UStartChangeDate", Value = DateTime.Now.ToString() } },
                                SpecificUserId = App.Engine.UserSettings.CurrentUserId,
                                UserSettingsChanged = true
                            };

                            output = JsonConvert.SerializeObject(obj);
                        }

                        // Both branches above always produce a non-empty JSON object string, so on
                        // this path the reply is always sent.
                        if (!string.IsNullOrEmpty(output))
                            remoteClient.SlowClientShootMessage(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = output
                            }), $"Response_{request.Request}");

                        // This completion line is written only when the whole branch succeeded.
                        // Failures log through the catch below instead.
                        Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember message completed");
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the branch, whether a lookup, a serialization or the
                        // send, is logged. The client then gets a reply whose Response is
                        // "NullReferenceException" whatever the actual exception type was.
                        error7 = ex;

                        error7 = new Exception(string.Concat(new string[]
                        {
                            "Communication in DeltaSyncServer in step ",
                            request.Request,
                            " (request.Data =",
                            request.Data,
                            ")"
                        }), ex);
                        Head.ModuleInstance.socketServer.StreamLogging(error7);

                        try
                        {
                            // The first error reply echoes the full raw request text in PlainText,
                            // so the client can tell which request failed.
                            output = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = null,
                                PlainText = text,
                                Response = "NullReferenceException"
                            });

                            remoteClient.SlowClientShootMessage(output, $"Response_{request.Request}");
                        }
                        catch (Exception serializeError)
                        {
                            // When the first error reply fails as well, the details are logged and
                            // a smaller reply is sent with PlainText null. This second send is not
                            // inside its own try.
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember error: {error7.Message}");
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember text: '{text}'");
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember output: '{output}'");


                            remoteClient.SlowClientShootMessage(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = null,
                                PlainText = null,
                                Response = "NullReferenceException"
                            }), $"Response_{request.Request}");
                        }
                        finally
                        {
                            // The finally block always writes these four log lines, whether the
                            // error reply was sent or not.
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember after error: {error7.Message}");
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember text: '{text}'");
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember output: '{output}'");
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember(isResponseFound): '{isResponseFound})'");
                        }
                    }

                    break;


                // Version handshake: it decides whether the client may connect and records the
                // client's version per machine name.
                case "sdclientconnect":
                    RequestDeltaSyncClientConnect? client;

                    try
                    {
                        // A parse failure or a null result below is logged and returns without a
                        // reply, just as in sdselectMember.
                        client = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(request.Data);
                    }
                    catch (Exception ex)
                    {
                        Exception ex2 = new Exception($"Communication in DeltaSyncServer in step Get RequestDeltaSyncClientConnect message(request.Data = \"{request.Data})\"", ex);
                        Head.ModuleInstance.socketServer.StreamLogging(ex2);
                        return;
                    }

                    if (client == null)
                    {
                        Exception ex2 = new Exception($"Communication in DeltaSyncServer in step Get RequestDeltaSyncClientConnect message(request.Data = \"{request.Data})\"", new Exception("select == null"));
                        Head.ModuleInstance.socketServer.StreamLogging(ex2);
                        return;
                    }

                    // errorOutput is kept outside the try so the catch can log the error reply it
                    // tried to build.
                    string errorOutput = string.Empty;

                    try
                    {
                        // True for major version 3 or higher, or for 2 with a minor version of 6
                        // or more. For example 3.0 and 2.6 pass, while 2.5 and 1.9 fail.
                        bool onlineAccesPossible = client.MajorVersionNumber > 2 || (client.MajorVersionNumber == 2 && client.MinorVersionNumber >= 6);

                        if (onlineAccesPossible)
                        {
                            bool accepted;
                            string? serverMajorVersionNumber = null;
                            string? serverMinorVersionNumber = null;
                            string? serverAsciiSingBytes = null;

                            // An empty machine name is rejected. In that case the three server
                            // values stay null in the reply.
                            if (client.MachineName != string.Empty)
                            {
                                List<Setting> settings = await App.Engine.Database.GetSettings();

                                // A connection is accepted when no setting keyed "OLA-" plus the
                                // machine name exists yet, which is the first connection seen from
                                // that name.
                                accepted = !settings.Any(t => t.Keyword == $"OLA-{client.MachineName}");

                                if (accepted)
                                {
                                    // First throws when a keyword is missing from the settings.
                                    // That exception goes to the catch below, which sends the
                                    // "NullReferenceException" error reply.
                                    serverMajorVersionNumber = settings.First(t => t.Keyword == "SizeisMajorVersionNumber").Value;
                                    serverMinorVersionNumber = settings.First(t => t.Keyword == "SizeisMinorVersionNumber").Value;
                                    serverAsciiSingBytes = settings.First(t => t.Keyword == "AsciiSignBefore").Value;

                                    // Stores the client version as "major.minor". Major 2 and
                                    // minor 7 are stored as "2.7".
                                    await App.Engine.Database.setSavedValue(new Setting()
                                    {
                                        Keyword = $"OLA-{client.MachineName}",
                                        Value = $"{client.MajorVersionNumber}.{client.MinorVersionNumber}"
                                    });
                                }
                                else
                                {
                                    // For a known machine the connection is accepted only when the
                                    // stored version differs from the reported one. With "2.6"
                                    // stored, a 2.7 client is accepted and "2.7" is saved, while a
                                    // 2.6 client is rejected and nothing is saved.
                                    Setting settingVersion = await App.Engine.Database.getSavedValue($"OLA-{client.MachineName}");

                                    accepted =  settingVersion.Value != $"{client.MajorVersionNumber}.{client.MinorVersionNumber}";

                                    if (accepted)
                                        await App.Engine.Database.setSavedValue(new Setting()
                                        {
                                            Keyword = $"OLA-{client.MachineName}",
                                            Value = $"{client.MajorVersionNumber}.{client.MinorVersionNumber}"
                                        });

                                    // In this path the server values are read whether or not the
                                    // client was accepted, so a rejected known machine still
                                    // receives them.
                                    serverMajorVersionNumber = settings.First(t => t.Keyword == "SizeisMajorVersionNumber").Value;
                                    serverMinorVersionNumber = settings.First(t => t.Keyword == "SizeisMinorVersionNumber").Value;
                                    serverAsciiSingBytes = settings.First(t => t.Keyword == "AsciiSignBefore").Value;
                                }
                            }
                            else
                                accepted = false;

                            // The reply carries ConnectionAccepted and the three server setting
                            // values inside a nested JSON Data string.
                            string msg = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = JsonConvert.SerializeObject(new DeltaSyncServerResult()
                                {
                                    ConnectionAccepted = accepted,
                                    ServerMajorVersionNumber = serverMajorVersionNumber,
                                    ServerMinorVersionNumber = serverMinorVersionNumber,
                                    ServerAsciiSingBytes = serverAsciiSingBytes
                                })
                            });



                            remoteClient.SlowClientShootMessage(msg, $"Response_{request.Request}");
                        }
                        else
                        {
                            // A client below the version threshold gets only ConnectionAccepted
                            // false. In that case no settings are read and nothing is stored.
                            string msg = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = JsonConvert.SerializeObject(new DeltaSyncServerResult() { ConnectionAccepted = false })
                            });

                            remoteClient.SlowClientShootMessage(msg, $"Response_{request.Request}");
                        }

                        Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdclientconnect message completed");
                    }
                    catch (Exception ex)
                    {
                        // The error handling mirrors sdselectMember: it logs the wrapped
                        // exception, then sends an error reply with the raw text, then falls back
                        // to a reply without it.
                        Exception error5 = ex;

                        error5 = new Exception(string.Concat(new string[]
                        {
                        "Communication in DeltaSyncServer in step ",
                        request.Request,
                        " (request.Data =",
                        request.Data,
                        ")"
                        }), ex);
                        Head.ModuleInstance.socketServer.StreamLogging(error5);

                        try
                        {
                            errorOutput = JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = null,
                                PlainText = text,
                                Response = "NullReferenceException"
                            });

                            remoteClient.SlowClientShootMessage(errorOutput, $"Response_{request.Request}");
                        }
                        catch (Exception serializeError)
                        {
                            // These log lines use the sdselectMember label text, so entries from
                            // the connect handshake appear under that label in the log.
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember error: {error5.Message}");
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember text: '{text}'");
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember output: '{errorOutput}'");


                            remoteClient.SlowClientShootMessage(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = $"Response_{request.Request}",
                                Data = null,
                                PlainText = null,
                                Response = "NullReferenceException"
                            }), $"Response_{request.Request}");
                        }
                        finally
                        {
                            // These lines are always logged after a connect error, whether the
                            // error reply was sent or not.
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember after error: {error5.Message}");
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember text: '{text}'");
                            Head.ModuleInstance.socketServer.StreamLogging($"DeltaSyncServer {App.Engine.UserSettings.CurrentUserId} sdselectMember output: '{errorOutput}'");

                        }
                    }

                    break;
            }
        }
    }
}
