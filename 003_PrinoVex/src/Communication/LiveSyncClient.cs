/*
 * Queues outgoing sync requests for one remote peer and reacts to the replies that come back. Each
 * public update method, except where noted, returns early when the engine is standalone. Otherwise
 * it serializes its argument to JSON and wraps it in a ClientServerRequest that carries the
 * communications password and the remote and local addresses, then hands it to the inherited
 * AddToQueue. ProcessResponse overrides the inherited reply hook: it parses a raw reply, checks
 * its authentication token against the same password, then dispatches on RequestID, whose values
 * are the request names prefixed with "Response_". ClientAsync asks the peer to connect first when
 * this instance is a hub processor, then runs the inherited connection logic.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal class LiveSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Created in the field initializer from App.Engine.LogFactory, so App.Engine must already
        /// exist when a LiveSyncClient is constructed.
        /// </summary>
        private readonly ILogger<LiveSyncClient> _Log = App.Engine.LogFactory.CreateLogger<LiveSyncClient>();

        #region "Queue Requests"

        /// <summary>
        /// Shared builder for almost every queued request: the communications password is read from
        /// the engine on each call and stamped together with _RemoteIP and _LocalIP. The request
        /// string becomes the key the peer answers with, prefixed by "Response_", so renaming one
        /// here needs the matching case in ProcessResponse.
        /// </summary>
        private void QueueRequest(string request, string data)
        {
            AddToQueue(new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = request, Data = data }, false);
        }

        /// <summary>
        /// Unlike the other queueing methods, this one has no standalone check, so member updates
        /// are queued even when the engine runs standalone.
        /// </summary>
        public void UpdateMemberData(ShooterDataModel member)
        {
            _Log.LogDebug("({ip}) Adding to queue: UpdateMemberData", _RemoteIP);
            QueueRequest("UpdateMemberData", JsonConvert.SerializeObject(member));
        }

        public void DeleteMemberID(ShooterDataModel member)
        {
            // Returns before logging or queueing when the engine is standalone; the same guard
            // opens every queueing method below.
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: DeleteMemberID", _RemoteIP);
            QueueRequest("DeleteMemberID", JsonConvert.SerializeObject(member));
        }

        public void AttendanceDataUpdated(Attendance attendance)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: AttendanceDataUpdated", _RemoteIP);
            // The request name differs from the method name ("UpdatedAttendanceData"), and the
            // reply is matched as "Response_UpdatedAttendanceData".
            QueueRequest("UpdatedAttendanceData", JsonConvert.SerializeObject(attendance));
        }

        public void WeaponCategoryUpdated(WeaponCategory category)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: WeaponCategoryUpdated", _RemoteIP);
            QueueRequest("UpdatedWeaponCategory", JsonConvert.SerializeObject(category));
        }

        public void CaliberUpdated(Caliber caliber)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: CaliberUpdated", _RemoteIP);
            QueueRequest("UpdateCaliber", JsonConvert.SerializeObject(caliber));
        }

        public void WeaponUpdated(Weapons weapon)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: WeaponUpdated", _RemoteIP);
            QueueRequest("UpdateWeapon", JsonConvert.SerializeObject(weapon));
        }

        public void UpdateAmmunitionCategories(AmmunitionCategories category)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: AmmunitionCategories", _RemoteIP);
            QueueRequest("UpdateAmmunitionCategory", JsonConvert.SerializeObject(category));
        }

        public void UpdateAmmunition(Ammunition ammunition)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: Ammunition", _RemoteIP);
            QueueRequest("UpdateAmmunition", JsonConvert.SerializeObject(ammunition));
        }

        public void UpdateTarget(Target target)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: Target", _RemoteIP);
            QueueRequest("UpdateTarget", JsonConvert.SerializeObject(target));
        }

        public void UpdateWalletTransactionHistory(List<WalletTransactionHistory> history)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: WalletTransactionHistory", _RemoteIP);
            // The whole list goes as one JSON array in a single request, whatever its length; an
            // empty list still queues the payload "[]".
            QueueRequest("UpdateWalletTransactionHistory", JsonConvert.SerializeObject(history));
        }

        public void SalesDataHistoryUpdated(SalesDataHistory history)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: SalesDataHistoryUpdated", _RemoteIP);
            QueueRequest("UpdateSalesDataHistory", JsonConvert.SerializeObject(history));
        }

        public void UpdateAttendanceHistory(AttendanceHistory history)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: AttendanceHistory", _RemoteIP);
            QueueRequest("UpdateAttendanceHistory", JsonConvert.SerializeObject(history));
        }

        public void UpdateCaliberTypes(CaliberTypes caliberTypes)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateCaliberTypes", _RemoteIP);
            QueueRequest("UpdateCaliberTypes", JsonConvert.SerializeObject(caliberTypes));
        }

        public void UpdateWeaponTypes(WeaponTypes weaponTypes)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateWeaponTypes", _RemoteIP);
            QueueRequest("UpdateWeaponTypes", JsonConvert.SerializeObject(weaponTypes));
        }

        public void UpdateAttendanceStatusType(AttendanceStatusType statusType)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateAttendanceStatusType", _RemoteIP);
            // Queues the same request name and payload shape as AttendanceStatusTypeUpdated
            // further down; only the log text differs.
            QueueRequest("UpdateAttendanceStatusType", JsonConvert.SerializeObject(statusType));
        }

        public void MemberCategoryUpdated(MemberCategories category)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: MemberCategoryUpdated", _RemoteIP);
            QueueRequest("UpdateMemberCategory", JsonConvert.SerializeObject(category));
        }

        public void UpdateUserRole(UserRoles role)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateUserRole", _RemoteIP);
            QueueRequest("UpdateUserRole", JsonConvert.SerializeObject(role));
        }

        public void AttendanceStatusTypeUpdated(AttendanceStatusType statusType)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: AttendanceStatusType", _RemoteIP);
            // Sends "UpdateAttendanceStatusType", the same request as UpdateAttendanceStatusType
            // above, so both methods reach the same handler on the peer.
            QueueRequest("UpdateAttendanceStatusType", JsonConvert.SerializeObject(statusType));
        }

        public void UpdateCanteenItems(CanteenItems items)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateCanteenItems", _RemoteIP);
            QueueRequest("UpdateCanteenItems", JsonConvert.SerializeObject(items));
        }

        public void EndOfDay()
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: EndOfDay", _RemoteIP);
            // Built directly rather than through QueueRequest because Data is plain text, not
            // JSON.
            ClientServerRequest request = new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "EndOfDay" };
            // The local time as a 14-character string: a four-digit year, then two zero-padded
            // digits each for month, day, 24-hour hour, minute and second, with no separators.
            request.Data = DateTime.Now.ToString("yyyyMMddHHmmss");
            AddToQueue(request, false);
        }

        public void UpdateWallet(Wallet wallet)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateWallet", _RemoteIP);
            // The request name carries the "PP_" prefix, so its reply arrives as
            // "Response_PP_UpdateWallet".
            QueueRequest("PP_UpdateWallet", JsonConvert.SerializeObject(wallet));
        }

        public void SaveSalesDataHistory(SalesDataHistory history)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: SaveSalesDataHistory", _RemoteIP);
            QueueRequest("SaveSalesDataHistory", JsonConvert.SerializeObject(history));
        }

        public void UpdatedIntroduceeRegister(IntroduceeRegister register)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdatedIntroduceeRegister", _RemoteIP);
            QueueRequest("UpdatedIntroduceeRegister", JsonConvert.SerializeObject(register));
        }

        public void ShutdownClient()
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: ShutdownClient", _RemoteIP);
            ClientServerRequest request = new ClientServerRequest(App.Engine.CommunicationsPassword, _RemoteIP, _LocalIP) { Request = "ShutdownClient" };
            // Data is readable text rather than JSON: the remote address followed by a timestamp
            // in the same 14-digit format EndOfDay uses.
            request.Data = "Shutdown requested from: " + _RemoteIP.ToString() + " at " + DateTime.Now.ToString("yyyyMMddHHmmss");
            AddToQueue(request, false);
        }

        /// <summary>
        /// Takes object, so Json.NET serializes whatever runtime type the caller passes; the peer
        /// must accept that shape.
        /// </summary>
        public void UpdatedWeaponHandoutHistory(object history)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdatedWeaponHandoutHistory", _RemoteIP);
            QueueRequest("UpdatedWeaponHandoutHistory", JsonConvert.SerializeObject(history));
        }

        public void GunCageDisplayMemberDataUpdated(Guid id)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: GunCageDisplayMemberData", _RemoteIP);
            // A Guid serializes to a JSON string, so the payload is the id in quotes, not bare
            // text.
            QueueRequest("UpdateGunCageDisplayMemberData", JsonConvert.SerializeObject(id));
        }

        public void GunCageDisplayWeaponDataUpdated(Guid id)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: GunCageDisplayWeaponDataUpdated", _RemoteIP);
            QueueRequest("UpdateGunCageDisplayWeaponData", JsonConvert.SerializeObject(id));
        }

        public void GunCageDisplayUpdateShoppingBasket(string basket)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: GunCageDisplayUpdateShoppingBasket", _RemoteIP);
            // The basket text is queued as given, without serialization, so the caller must supply
            // the exact payload the peer expects.
            QueueRequest("UpdateGunCageDisplayShoppingBasket", basket);
        }

        public void GunCageDisplayMolliePayment(MolliePaymentUpdate payment)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: GunCageDisplayMolliePayment", _RemoteIP);
            QueueRequest("UpdateGunCageDisplayMolliePayment", JsonConvert.SerializeObject(payment));
        }

        public void GunCageDisplayAlertMessage(DisplayAlertMessage message)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: GunCageDisplayAlertMesssage", _RemoteIP);
            // The request name is spelled "Messsage" here and in the reply case
            // "Response_UpdateGunCageDisplayAlertMesssage"; the two must stay identical letter for
            // letter.
            QueueRequest("UpdateGunCageDisplayAlertMesssage", JsonConvert.SerializeObject(message));
        }

        public void UpdateSytarexTypes(SytarexTypes sytarexTypes)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateSytarexTypes", _RemoteIP);
            QueueRequest("UpdateSytarexTypes", JsonConvert.SerializeObject(sytarexTypes));
        }

        public void UpdateSytarexResults(SytarexResults results)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateSytarexResults", _RemoteIP);
            QueueRequest("UpdateSytarexResults", JsonConvert.SerializeObject(results));
        }

        public void UpdateSytarexCard(SytarexCards card)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateSytarexCard", _RemoteIP);
            QueueRequest("UpdateSytarexCard", JsonConvert.SerializeObject(card));
        }

        public void GetCanteenReport()
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: GetCanteenReport", _RemoteIP);
            // Carries no data; the report comes back as "Response_GetCanteenReport", which
            // ProcessResponse deserializes and passes to the engine.
            QueueRequest("GetCanteenReport", string.Empty);
        }

        public void SalesDataUpdated(SalesData salesData)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: SalesDataUpdated", _RemoteIP);
            QueueRequest("SalesDataUpdated", JsonConvert.SerializeObject(salesData));
        }

        public void UpdateUserSettings(UserSettings settings)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateUserSettings", _RemoteIP);
            QueueRequest("UpdateUserSettings", JsonConvert.SerializeObject(settings));
        }

        public void OnSendStarted()
        {
            // The inherited SendStarted runs first, then the engine is told that live sync is
            // sending.
            SendStarted();
            App.Engine.LiveSyncSending();
        }

        public void OnSendCompleted()
        {
            // Same order as OnSendStarted: the inherited SendCompleted runs before the engine is
            // notified.
            SendCompleted();
            App.Engine.LiveSyncSendCompleted();
        }

        public void UpdateUserTagType(UserTagTypes tagType)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateUserTagType", _RemoteIP);
            QueueRequest("UpdateUserTagType", JsonConvert.SerializeObject(tagType));
        }

        public void UpdateUserTag(UserTags tag)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: UpdateUserTag", _RemoteIP);
            QueueRequest("UpdateUserTag", JsonConvert.SerializeObject(tag));
        }

        public void SettingUpdate(Setting setting)
        {
            if (App.Engine.IsStandAlone)
                return;

            _Log.LogDebug("({ip}) Adding to queue: SettingUpdate", _RemoteIP);
            QueueRequest("SettingUpdate", JsonConvert.SerializeObject(setting));
        }

        #endregion

        #region "Message Processing"

        protected override async Task ProcessResponse((string, bool) result)
        {
            // Item1 of the tuple is the raw reply text; Item2 is not read here. A null parse
            // result returns at once, outside the try block, so the finally that resets
            // _ReadyForNextcommand does not run on this path.
            ClientServerRequestResponse message = Receive(result.Item1);
            if (message == null)
            {
                return;
            }

            // A reply whose token differs from the current communications password is dropped
            // after a debug log; CompareTo treats a null token as greater, so a missing token is
            // rejected too. This return also happens before the try, so _ReadyForNextcommand is
            // left as it was.
            if (App.Engine.CommunicationsPassword.CompareTo(message.AuthenticationToken) != 0)
            {
                _Log.LogDebug("({ip}) LiveSync_Client: Authentication token mismatch.", _RemoteIP);
                return;
            }

            try
            {
                _Log.LogDebug("({ip}) Received response: {requestId}", _RemoteIP, message.RequestID);

                // Each case name is "Response_" plus the request name sent from the queueing
                // methods above; a reply with no matching case falls to default.
                switch (message.RequestID)
                {
                    #region "Basic Communication Requests"
                    case "Response_DeleteMemberID":

                        _Log.LogDebug("({ip}) Sucessfully deleted: {data}", _RemoteIP, message.Data);
                        break;

                    case "Response_Request_LUC_Connect":

                        _Log.LogDebug("({ip}): {data}", _RemoteIP, message.Data);
                        break;

                    // Plain acknowledgements: each of these replies is only logged with its data
                    // and needs no further action.
                    case "Response_ConnectionOpen":
                    case "Response_Application_Shutdown":
                    case "Response_ShutdownClient":
                    case "Response_EndOfDay":
                    case "Response_UpdatedWeaponHandoutHistory":
                    case "Response_SettingUpdate":
                    case "Response_UpdatedAttendanceData":
                    case "Response_UpdatedWeaponCategory":
                    case "Response_UpdateWeapon":
                    case "Response_UpdateAttendanceStatusType":
                    case "Response_UpdateGunCageDisplayMemberData":
                    case "Response_UpdateGunCageDisplayWeaponData":
                    case "Response_UpdateGunCageDisplayAlertMesssage":
                    case "Response_UpdateGunCageDisplayShoppingBasket":
                    case "Response_UpdateGunCageDisplayMolliePayment":
                    case "Response_UpdateSytarexCard":
                    case "Response_UpdateUserTag":
                    case "Response_UpdateMemberCategory":
                    case "Response_UpdateSytarexResults":
                    case "Response_UpdateWalletTransactionHistory":
                    case "Response_UpdateAmmunitionCategory":
                    case "Response_UpdateAttendanceHistory":
                    case "Response_UpdateTarget":
                    case "Response_UpdateCaliber":
                    case "Response_UpdateCaliberTypes":
                    case "Response_UpdateUserRole":
                    case "Response_UpdateUserTagType":
                    case "Response_UpdateSalesDataHistory":
                    case "Response_SaveSalesDataHistory":
                    case "Response_SalesDataUpdated":
                    case "Response_UpdateCanteenItems":
                    case "Response_UpdateWeaponTypes":
                    case "Response_UpdateUserSettings":
                    case "Response_UpdateAmmunition":
                    case "Response_UpdateSytarexTypes":
                    case "Response_PP_UpdateWallet":
                    case "Response_UpdatedIntroduceeRegister":

                        _Log.LogDebug("({ip}): {data}", _RemoteIP, message.Data);
                        break;

                    case "Response_CCDTAS":

                        // Cancels the inherited keep-alive timer before logging; no other case in
                        // this switch touches that timer.
                        _KeepAliveTimer.Cancel();
                        _Log.LogDebug("({ip}) LUC Connect: {data}", _RemoteIP, message.Data);
                        break;

                    case "Response_KeepAlive":

                        // Passes the remote address, the whole reply and the live_sync_port
                        // message type to the engine's message queue, which handles the keep-alive
                        // answer.
                        App.Engine.MessageQueue.ClientKeepAliveResponse(_RemoteIP, message, DnsResponderAnnounce.eMessageType.live_sync_port);
                        _Log.LogDebug("({ip}) Keep alive received from server: {data}", _RemoteIP, message.Data);
                        break;
                    #endregion

                    #region "Data Response"
                    case "Response_GetCanteenReport":
                        // Reading Data.Length throws if Data is null; the exception is caught
                        // below and logged, and the finally still runs.
                        _Log.LogDebug("({ip}): Canteen report received. Data length: {length}", _RemoteIP, message.Data.Length);
                        // A payload that deserializes to null, such as the JSON literal "null", is
                        // skipped without reaching the engine.
                        GetCanteenReportResponse response = JsonConvert.DeserializeObject<GetCanteenReportResponse>(message.Data);
                        if (response != null)
                        {
                            App.Engine.CanteenReportReceived(response);
                        }
                        break;

                    // Recognised but deliberately left without action, not even a log entry, so it
                    // never reaches the default alert.
                    case "Response_UpdateMemberData":
                        break;
                    #endregion

                    default:
                        // BeginInvokeOnMainThread queues the alert on the UI thread and returns,
                        // so processing finishes without waiting for the user to dismiss it. The
                        // alert shows the whole raw reply text, not just the RequestID.
                        MainThread.BeginInvokeOnMainThread(async () => await App.Page.DisplayAlertAsync("Server request unknown: \r\n\r\n", result.Item1, "Okay"));
                        break;
                }
            }
            catch (Exception Exc)
            {
                // Log the exception
                _Log.LogError(Exc, "", Array.Empty<object>());

            }
            finally
            {
                _Log.LogDebug("({ip}) Finished processing message...", _RemoteIP);
                // Runs after any reply that reaches the try, whether it was handled, unknown or
                // threw, so the inherited ready flag is set again.
                _ReadyForNextcommand = true;
            }
        }

        #endregion

        /// <summary>
        /// When this instance is the hub processor, "Request_LUC_Connect" is sent before the
        /// inherited ClientAsync runs; the reply is logged under "Response_Request_LUC_Connect".
        /// </summary>
        protected override async Task ClientAsync(IPAddress ip, int port, CancellationToken token)
        {
            if (App.Engine.IsHubProcessor)
            {
                RequestClientToConnect("Request_LUC_Connect");
            }

            await base.ClientAsync(ip, port, token);
        }
    }
}
