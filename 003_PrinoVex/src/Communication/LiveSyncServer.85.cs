/*
 * Handles incoming live-sync WebSocket messages and keeps the local offline store in step with the
 * other machines. Each frame is decoded into a ClientServerRequest, copied to every connected
 * client whose Mydoc is "ServerManager", and then dispatched on its Request string. Change checks
 * are answered with a follow-up request (new, change or delete) or with the local last-sync
 * timestamp. "LiveSyncData_" requests compare the sender's timestamp with OfflineStorage and, when
 * the remote copy is newer, fetch the record through App.Engine.DataRequests, store it and reply
 * on a "Response_" request ID. The connect and disconnect handlers maintain
 * App.Engine.LiveSync.ConnectedClients, which is the registry the echo loop reads.
 */
using System.Diagnostics;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.Helpers;
using EmbedIO;
using EmbedIO.WebSockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrinoVex.Communication
{
    partial class LiveSyncServer : WebSocketModule
    {
        /// <summary>
        /// Runs once per received frame. The branches below are independent if-blocks, not
        /// else-ifs, so every block whose test matches runs in turn. An early return from the
        /// timestamp check, however, ends the whole call.
        /// </summary>
        protected override async Task OnMessageReceivedAsync(IWebSocketContext context, byte[] rxBuffer, IWebSocketReceiveResult rxResult)
        {
            // When this instance is the server page and the configured live-sync server address is
            // loopback, frames are dropped before anything else happens, so not even the
            // ServerManager echo below takes place.
            if(App.Engine.IsServerPage && App.Settings.LiveSyncServerIP=="127.0.0.1")
                return;
            
            // Starts from an empty request so that oItem is never null later on. A JSON literal
            // null from the sender also falls back to this same empty request through the ??
            // below.
            ClientServerRequest oItem = new ClientServerRequest("");
            // The frame bytes are turned into a string by EConversie before Newtonsoft parses
            // them. Fields in the JSON that ClientServerRequest lacks are ignored by the default
            // deserializer settings.
            try
            {
                //Take the TAG data.
                oItem = JsonConvert.DeserializeObject<ClientServerRequest>(EConversie.ConvertByteArrayToString(rxBuffer)) ?? new ClientServerRequest("");
            }
            catch(Exception ex)
            {
                // A malformed frame only produces debug output: no reply goes back to the sender
                // and no other branch runs.
                Debug.WriteLine("Exception on OnMessageReceived: Could not convert json to ClientServerRequest");
                return;
            }

            // Every parsed message, including ones later skipped as stale, is forwarded to the
            // ServerManager clients. It is re-serialized from oItem, so they receive the parsed
            // form rather than the raw bytes.
            foreach (string sconnectie in App.Engine.LiveSync.ConnectedClients.Where(i => i.Value.Mydoc == "ServerManager").Select(i => i.Key))
            {
                // Here the second argument to Send is the connection key taken from
                // ConnectedClients, unlike the "Response_" strings passed further down.
                Send(JsonConvert.SerializeObject(oItem), sconnectie);
            }

            //Check if the Message equals to a checksum query, Can happen when ( a ) client connects, ( b ) change detected on the remote-pc
            if (oItem.Request == ClientMessageRequests.LiveSyncRequestChange)
            {
                // Looked up before the branch split, but only the else branch below reads it. A
                // null value means no live-sync time is stored locally for this DataID.
                DateTime? LiveSyncTime = App.Engine.OfflineStorage.GetLastLiveSync(oItem.DataID);
                Debug.WriteLine("LiveSyncServer: Status received LiveSyncRequestChange: " + oItem.DataID);

                //Check if the last pc that made a modification wasn't this pc.
                if(string.IsNullOrEmpty(oItem.ConnectionID)) //ConnectionID should be the IP-address of the pc.
                {
                    // An empty ConnectionID is replaced with this machine's IP. The change stays
                    // on oItem for the rest of this call.
                    oItem.ConnectionID = App.Engine.LocalIP;
                }

                // "syncfromlan=N" carries the remote change type. Split('=')[1] takes the text
                // after the first '='. For example, "syncfromlan=2" gives 2, which is answered
                // with a delete request.
                if (oItem.Data.StartsWith("syncfromlan="))
                {
                    //ChangeType can be either: 0 (new), 1 (updated) or 2 (deleted)
                    int ChangeType = int.Parse(oItem.Data.Split('=')[1]);
                    // The three replies below use the one-argument Send, with no connection key or
                    // response ID given.
                    if (ChangeType == 0)
                    {
                        ClientServerRequest cInfo = new ClientServerRequest(ClientMessageRequests.LiveSyncRequestNew, oItem.DataID);
                        Send(JsonConvert.SerializeObject(cInfo));
                    }

                    // Types 1 and 3 both lead to a data-change request. A value outside 0 to 3
                    // parses without error but sends nothing.
                    if (ChangeType == 1 || ChangeType == 3)
                    {
                        ClientServerRequest cInfo = new ClientServerRequest(ClientMessageRequests.LiveSyncRequestDataChange, oItem.DataID);
                        Send(JsonConvert.SerializeObject(cInfo));
                    }

                    if (ChangeType == 2)
                    {
                        ClientServerRequest cInfo = new ClientServerRequest(ClientMessageRequests.LiveSyncRequestDataDelete, oItem.DataID);
                        Send(JsonConvert.SerializeObject(cInfo));
                    }
                }
                else
                {
                    // Client applicatie dient een vraag/request te geven, en de server geeft deze hier.
                    // LiveSyncRequestChange         - Checksum functie
                    // LiveSyncRequestNew            - Volledig nieuw
                    // LiveSyncRequestDataChange     - Bestaand aanpassen
                    // LiveSyncRequestDataDelete     - Bestaand aanpassen
                    // LiveSyncPushUpdatedTimestamp

                    if (LiveSyncTime != null)
                    {
                        // Answers a plain change check with this machine's last sync time for the
                        // record. When LiveSyncTime is null, no reply is sent at all.
                        ClientServerRequest cInfo = new ClientServerRequest(ClientMessageRequests.LiveSyncLastUpdate, oItem.DataID);
                        // Fourteen digits from year down to seconds, so string order matches time
                        // order. This is the same exact format that the "LiveSyncData_" branch
                        // parses back.
                        cInfo.Data = ((DateTime)LiveSyncTime).ToString("yyyyMMddHHmmss");
                        Send(JsonConvert.SerializeObject(cInfo));
                    }
                }
            }

            // A request starting with "Response_LiveSyncData_" does not start with
            // "LiveSyncData_", so this block and the response-relay block further down never both
            // run for one message.
            if(oItem.Request.StartsWith("LiveSyncData_"))
            {
                // The parts split on '_' later pick the record type name. For example,
                // "LiveSyncData_A_Shooter" gives three parts and selects "Shooter".
                string[] spData = oItem.Request.Split('_');
                DateTime LastUpdate;
                // Data must be exactly yyyyMMddHHmmss. The null provider means the current culture
                // is used. On failure, the else branch replies with an error text instead.
                if (DateTime.TryParseExact(oItem.Data, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out LastUpdate))
                {
                    //Check if the data has not be updated localy.
                    DateTime? ilLastLocalUpdate = App.Engine.OfflineStorage.GetLastLiveSync(oItem.DataID);
                    // Decides whether the remote copy replaces the local one. It is applied when
                    // nothing is stored locally, or when the remote time is strictly later than
                    // the local one.
                    bool blAddOrUpdate = true;
                    // With no stored live-sync time, the remote record is always taken.
                    if (ilLastLocalUpdate == null)
                    {
                        blAddOrUpdate = true;
                    }
                    else
                    {
                        //Check, if it's newer,
                        blAddOrUpdate = LastUpdate > ilLastLocalUpdate;

                        //When these equal, and the ID's are NOT the same, check that the ID that's newer gets in instead.
                        //This will prevent retrieveal-loops.
                        var ibLocalWinsSinc = ((DateTime)ilLastLocalUpdate).Subtract(LastUpdate).TotalSeconds.Equals(0) && !oItem.ConnectionID.Equals(App.Engine.DeviceData.Id);
                        // Example: a local time of 10:00:00 and a remote time of 10:00:05 gives
                        // true. Equal times give false. A local time of 10:00:00.500 against a
                        // remote 10:00:00 also gives false, because the parsed remote value has no
                        // fraction of a second.
                        blAddOrUpdate = blAddOrUpdate && !ibLocalWinsSinc;
                    }

                    // A stale or equal record ends the call here, and no "Response_" reply is sent
                    // to the requester.
                    if (blAddOrUpdate == false)
                        return;

                        // With four parts, the type name is the fourth part; otherwise it is the
                        // third. For example, "LiveSyncData_A_B_Weapon" selects "Weapon" and
                        // "LiveSyncData_A_Target" selects "Target".
                        switch (spData.Length == 4 ? spData[3] : spData[2])
                        {

                      // Each case follows the same pattern: fetch the full record for DataID
                      // through DataRequests, deserialize it into the matching model, save it
                      // locally, put a summary into oItem.Data, send it back, then start
                      // SaveSyncStatus.
                      case "Shooter":
                            var item = JsonConvert.DeserializeObject<ShooterDataModel>(await App.Engine.DataRequests.AskShooterData(oItem.DataID));
                            await App.Engine.SaveMemberData(item);
                            // Only the shooter case also notifies the message queue, after the
                            // member data has been saved.
                            App.Engine.MessageQueue.MemberDataUpdated(item);
                            
                            oItem.Data = $"Succesfully updated / added: {item.Lid_NR} ( change date: {item.LastChangeDate:yyyyMMdd})";
                            // The reply is a ClientServerRequestResponse built with the
                            // communications password. Its RequestID is "Response_" followed by
                            // the original request, which is the form the relay block at the end
                            // of this method matches on the receiving side.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + oItem.Request, Data = oItem.Data }), "Response_" + oItem.Request);
                            // SaveSyncStatus runs on the thread pool and is not awaited, so the
                            // reply above goes out before the sync status is written.
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "Attendance":
                            // The attendance summary prints its Date with time down to seconds,
                            // whereas the shooter summary prints only the day.
                            var attendance = JsonConvert.DeserializeObject<Attendance>(await App.Engine.DataRequests.AskAttendanceData(oItem.DataID));
                            await App.Engine.OfflineStorage.SaveAttendance(attendance);

                            oItem.Data = $"Succesfully updated / added: {attendance.NameID} ( change date: {attendance.Date:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + oItem.Request, Data = oItem.Data }), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "WeaponCategory":
                            var weaponcat = JsonConvert.DeserializeObject<WeaponCategory>(await App.Engine.DataRequests.AskWeaponCategoryData(oItem.DataID));
                            await App.Engine.OfflineStorage.SaveWeaponCategory(weaponcat);

                            oItem.Data = $"Succesfully updated / added: {weaponcat.Description} ( change date: {weaponcat.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "CustomWeaponCalibers":
                            var weaponcal = JsonConvert.DeserializeObject<Caliber>(await App.Engine.DataRequests.AskCustomWeaponCaliber(oItem.DataID));
                            await App.Engine.OfflineStorage.SaveWeaponCaliber(weaponcal);

                            oItem.Data = $"Succesfully updated / added: {weaponcal.Description} ( change date: {weaponcal.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "Weapon":
                            var weaponresp = JsonConvert.DeserializeObject<SaveWeaponResponse>(await App.Engine.DataRequests.AskWeaponData(oItem.DataID));

                            oItem.Data = $"Succesfully updated / added: {weaponresp.Weapon.Description} ( change date: {weaponresp.Weapon.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "AmmunitionCategories":
                            var ammuncat = JsonConvert.DeserializeObject<AmmunitionCategories>(await App.Engine.DataRequests.AskAmmunitionCategoryData(oItem.DataID));
                            // The ammunition category and the ammunition record below are both
                            // stored through the same OfflineStorage.Ammunition.SaveItem call.
                            App.Engine.OfflineStorage.Ammunition.SaveItem(ammuncat);

                            oItem.Data = $"Succesfully updated / added: {ammuncat.Description} ( change date: {ammuncat.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "Ammunition":
                            var ammun = JsonConvert.DeserializeObject<Ammunition>(await App.Engine.DataRequests.AskAmmunitionData(oItem.DataID));
                            App.Engine.OfflineStorage.Ammunition.SaveItem(ammun);

                            oItem.Data = $"Succesfully updated / added: {ammun.Description} ( change date: {ammun.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "Target":
                            var tar = JsonConvert.DeserializeObject<Target>(await App.Engine.DataRequests.AskTargetData(oItem.DataID));
                            await App.Engine.OfflineStorage.SaveTargets(tar);

                            oItem.Data = $"Succesfully updated / added: {tar.Description} ( change date: {tar.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "WalletTransactionHistory":
                            // The history arrives as a list. A null list is replaced by an empty
                            // collection, so the loop simply does nothing in that case.
                            List<WalletTransactionHistory>? walresp = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(await App.Engine.DataRequests.AskWalletTransactionHistoryData(oItem.DataID));
                            foreach (WalletTransactionHistory itm in walresp ?? [])
                                await App.Engine.OfflineStorage.WalletTransactionHistory.InsertWithExceptionAsync(itm);

                            // The summary names only the first entry. With an empty list, both
                            // values print as empty text.
                            oItem.Data = $"Succesfully updated / added: {walresp?.FirstOrDefault()?.Description} ( change date: {walresp?.FirstOrDefault()?.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            // Unlike the other cases, this one does not start SaveSyncStatus after
                            // replying.
                            break;

                        case "SalesDataHistory":
                            // From here on, a null deserialization result becomes a
                            // default-constructed object, and that object is passed to the save
                            // call as is.
                            SalesDataHistory sdresp = JsonConvert.DeserializeObject<SalesDataHistory>(await App.Engine.DataRequests.AskSalesDataHistoryData(oItem.DataID)) ?? new SalesDataHistory();
                            await App.Engine.OfflineStorage.SaveSalesDataHistory(sdresp);

                            oItem.Data = $"Succesfully updated / added: {sdresp.Description} ( change date: {sdresp.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "AttendanceHistory":
                            AttendanceHistory atresp = JsonConvert.DeserializeObject<AttendanceHistory>(await App.Engine.DataRequests.AskAttendanceHistoryData(oItem.DataID)) ?? new AttendanceHistory();
                            await App.Engine.OfflineStorage.SaveAttendanceHistory(atresp);

                            oItem.Data = $"Succesfully updated / added: {atresp.Description} ( change date: {atresp.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "CaliberTypes":
                            CaliberTypes calt = JsonConvert.DeserializeObject<CaliberTypes>(await App.Engine.DataRequests.AskCaliberTypesData(oItem.DataID)) ?? new CaliberTypes();
                            await App.Engine.OfflineStorage.SaveCaliberTypes(calt);

                            oItem.Data = $"Succesfully updated / added: {calt.Description} ( change date: {calt.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "WeaponTypes":
                            WeaponTypes wept = JsonConvert.DeserializeObject<WeaponTypes>(await App.Engine.DataRequests.AskWeaponTypesData(oItem.DataID)) ?? new WeaponTypes();
                            await App.Engine.OfflineStorage.SaveWeaponTypes(wept);

                            oItem.Data = $"Succesfully updated / added: {wept.Description} ( change date: {wept.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "AttendanceStatusType":
                            AttendanceStatusType atst = JsonConvert.DeserializeObject<AttendanceStatusType>(await App.Engine.DataRequests.AskAttendanceStatusTypeData(oItem.DataID)) ?? new AttendanceStatusType();
                            await App.Engine.OfflineStorage.SaveAttendanceStatusType(atst);

                            oItem.Data = $"Succesfully updated / added: {atst.Description} ( change date: {atst.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "MemberCategories":
                            MemberCategories memc = JsonConvert.DeserializeObject<MemberCategories>(await App.Engine.DataRequests.AskMemberCategoriesData(oItem.DataID)) ?? new MemberCategories();
                            await App.Engine.OfflineStorage.SaveMemberCategories(memc);

                            oItem.Data = $"Succesfully updated / added: {memc.Description} ( change date: {memc.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "UserRoles":
                            UserRoles userr = JsonConvert.DeserializeObject<UserRoles>(await App.Engine.DataRequests.AskUserRolesData(oItem.DataID)) ?? new UserRoles();
                            await App.Engine.OfflineStorage.SaveUserRoles(userr);

                            oItem.Data = $"Succesfully updated / added: {userr.Description} ( change date: {userr.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "CanteenItems":
                            CanteenItems canti = JsonConvert.DeserializeObject<CanteenItems>(await App.Engine.DataRequests.AskCanteenItemsData(oItem.DataID)) ?? new CanteenItems();
                            await App.Engine.OfflineStorage.SaveCanteenItems(canti);

                            oItem.Data = $"Succesfully updated / added: {canti.Description} ( change date: {canti.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "Wallet":
                            Wallet wall = JsonConvert.DeserializeObject<Wallet>(await App.Engine.DataRequests.AskWalletData(oItem.DataID)) ?? new Wallet();
                            await App.Engine.OfflineStorage.SaveWallet(wall);

                            // The wallet summary carries only the change date, with no
                            // description.
                            oItem.Data = $"Succesfully updated / added: {wall.LastChangeDate:yyyyMMddHHmmss}";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "IntroduceeRegister":
                            IntroduceeRegister intr = JsonConvert.DeserializeObject<IntroduceeRegister>(await App.Engine.DataRequests.AskIntroduceeRegisterData(oItem.DataID)) ?? new IntroduceeRegister();
                            await App.Engine.OfflineStorage.SaveIntroduceeRegister(intr);

                            oItem.Data = $"Succesfully updated / added: {intr.LastChangeDate:yyyyMMddHHmmss}";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "SaveWeaponHandoutHistoryResponse":
                            SaveWeaponHandoutHistoryResponse sw = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(await App.Engine.DataRequests.AskSaveWeaponHandoutHistoryResponseData(oItem.DataID)) ?? new SaveWeaponHandoutHistoryResponse();
                            
                            // The summary reads the first processed history. When there are none,
                            // the date prints empty.
                            oItem.Data = $"Succesfully updated / added: {sw.ProcessedHistories.FirstOrDefault()?.LastChangeDate:yyyyMMddHHmmss}";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "SytarexTypes":
                            SytarexTypes icct = JsonConvert.DeserializeObject<SytarexTypes>(await App.Engine.DataRequests.AskSytarexTypesData(oItem.DataID)) ?? new SytarexTypes();
                            await App.Engine.OfflineStorage.SaveSytarexTypes(icct);

                            oItem.Data = $"Succesfully updated / added: {icct.Description} ( change date: {icct.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "SytarexResults":
                            SytarexResults iccr = JsonConvert.DeserializeObject<SytarexResults>(await App.Engine.DataRequests.AskSytarexResultsData(oItem.DataID)) ?? new SytarexResults();
                            await App.Engine.OfflineStorage.SaveSytarexResults(iccr);

                            oItem.Data = $"Succesfully updated / added: {iccr.LastChangeDate:yyyyMMddHHmmss}";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "SytarexCards":
                            SytarexCards iccd = JsonConvert.DeserializeObject<SytarexCards>(await App.Engine.DataRequests.AskSytarexCardsData(oItem.DataID)) ?? new SytarexCards();
                            await App.Engine.OfflineStorage.SaveSytarexCards(iccd);

                            oItem.Data = $"Succesfully updated / added: {iccd.LastChangeDate:yyyyMMddHHmmss}";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "UserTagTypes":
                            UserTagTypes uttt = JsonConvert.DeserializeObject<UserTagTypes>(await App.Engine.DataRequests.AskUserTagTypesData(oItem.DataID)) ?? new UserTagTypes();
                            await App.Engine.OfflineStorage.SaveUserTagTypes(uttt);

                            oItem.Data = $"Succesfully updated / added: {uttt.Description} ( change date: {uttt.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "UserTags":
                            UserTags uttg = JsonConvert.DeserializeObject<UserTags>(await App.Engine.DataRequests.AskUserTagsData(oItem.DataID)) ?? new UserTags();
                            await App.Engine.OfflineStorage.SaveUserTags(uttg);

                            oItem.Data = $"Succesfully updated / added: {uttg.Description} ( change date: {uttg.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "Settings":
                            Setting sttn = JsonConvert.DeserializeObject<Setting>(await App.Engine.DataRequests.AskSettingsData(oItem.DataID)) ?? new Setting();
                            await App.Engine.OfflineStorage.Settings.InsertOrUpdateAsync(sttn);

                            oItem.Data = $"Succesfully updated / added: {sttn.Description} ( change date: {sttn.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "UserSettings":
                            UserSettings ustt = JsonConvert.DeserializeObject<UserSettings>(await App.Engine.DataRequests.AskUserSettingsData(oItem.DataID)) ?? new UserSettings();
                            // Settings are upserted through InsertOrUpdateAsync rather than a
                            // dedicated Save method. The user-settings call passes an extra true
                            // argument.
                            await App.Engine.OfflineStorage.UserSettings.InsertOrUpdateAsync(ustt, true);

                            oItem.Data = $"Succesfully updated / added: {ustt.SettingKey} ( change date: {ustt.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        case "PdfResult":
                            PdfResult pdfr = JsonConvert.DeserializeObject<PdfResult>(await App.Engine.DataRequests.AskPdfResultData(oItem.DataID)) ?? new PdfResult();
                            await App.Engine.OfflineStorage.SavePdfResult(pdfr);

                            // The PDF summary reports the file name and FileSize, rather than a
                            // description.
                            oItem.Data = $"Succesfully updated / added: {pdfr.FileName} with total size of {pdfr.FileSize} (change date: {pdfr.LastChangeDate:yyyyMMddHHmmss})";
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                            Task.Run(SaveSyncStatus).Forget();
                            break;

                        default:
                            // An unknown type name is only logged. No reply is sent and
                            // SaveSyncStatus is not started.
                            Debug.WriteLine("LiveSyncServer: Not implemented server to receive: " + oItem.DataID + " to " + oItem.ConnectionID);
                            break;

                        }
                }
                else
                {
                    // The unparsable text is echoed back inside the error message, on the same
                    // "Response_" request ID that a successful reply would use.
                    oItem.Data = $"Could not convert {oItem.Data} to DateTime type";
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + oItem.Request, Data = oItem.Data}), "Response_" + oItem.Request);
                }
            }

            // Handles replies that another node sent back after applying a record, such as the
            // summaries produced above.
            if (oItem.Request.StartsWith("Response_LiveSyncData_"))
            {
                // In "Response_LiveSyncData_A_Shooter", the parts are Response, LiveSyncData, A
                // and Shooter, so the fourth part is the type name.
                string[] spData = oItem.Request.Split('_');
                // The response is relayed with the same request ID and data, and
                // oItem.ConnectionID is passed as the second argument to Send.
                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = oItem.Request, Data = oItem.Data}), oItem.ConnectionID);

                // Only shooter responses trigger any follow-up; every other type ends after the
                // relay.
                switch (spData[3])
                {
                    case "Shooter":
                        // Pushes the shooter data for DataID on the thread pool. The task is
                        // discarded, so failures do not reach this handler.
                        _ = Task.Run(() => Sender.SendShooterData(oItem.DataID));
                        break;

                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Registers each new socket so that it appears in ConnectedClients, the set the echo loop
        /// scans for "ServerManager" clients.
        /// </summary>
        protected override void OnClientConnected(IWebSocketContext context)
        {
            Trace.WriteLine($"{context.Id}: Joined from {context.RemoteEndPoint}.");
            // Stored under context.Id together with the context and the port of
            // Program.SyncWebserver.
            App.Engine.LiveSync.AddClient(context.Id, context, Program.SyncWebserver.Port);
        }

        protected override void OnClientDisconnected(IWebSocketContext context)
        {
            Trace.WriteLine($"{context.Id} disconnected.");
            // Removes the entry keyed by the same context.Id that was used at connect, so a closed
            // socket no longer receives echoed messages.
            App.Engine.LiveSync.ConnectedClients.Remove(context.Id);
        }
    }
}
