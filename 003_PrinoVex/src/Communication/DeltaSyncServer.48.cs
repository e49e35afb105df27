/*
 * Answers sync requests from a peer by reading one kind of record from App.Engine.Database,
 * serializing it to JSON and sending it back. Every handler follows the same path: it builds a
 * ClientServerRequestResponse with the communications password, sets RequestID to "Response_" plus
 * the incoming request name, puts the JSON payload in Data, serializes the whole response again
 * and passes it to Send. Send chooses how to transmit from the text after the first underscore of
 * that id. After a send returns it sets done and advances currentItem, state shared with the rest
 * of the class.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Net.Sockets;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        #region Methods

        /// <summary>
        /// Builds one summary row per shooter: member number, last-changed time, Mollie customer id
        /// and the time of that member's last sale.
        /// </summary>
        private async Task HandleSendingShooterList(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            // requestToSend is the same object as response, not a copy, so setting Data on it
            // fills the response that gets serialized; every handler below relies on this.
            ClientServerRequestResponse requestToSend = response;

            List<MemberChangedDateResponse> members = new List<MemberChangedDateResponse>();
            SalesDataHistory tempSale = null;
            foreach (ShooterDataModel shooter in await App.Engine.Database.GetShooterDataForSyncing())
            { 
                MemberChangedDateResponse response1 = new MemberChangedDateResponse();
                response1.MemberNumber = shooter.MemberNumber;
                response1.LastChangedDateTime = shooter.ShooterLastChangedToSync;
                response1.Mollie_CustomerId = shooter.Mollie_CustomerId;
                // Runs one sales-history query per shooter and keeps the first entry for that
                // member whose MemberOrInternalSalesId is false, so "last sold" depends on the
                // order GetSalesDataHistory returns.
                tempSale = (await App.Engine.Database.GetSalesDataHistory(shooter.MemberNumber)).FirstOrDefault(x => x.MemberNr == shooter.MemberNumber && x.MemberOrInternalSalesId == false);
                // With no matching sale the field becomes new DateTime(), i.e. DateTime.MinValue,
                // so the peer always gets a value rather than null.
                response1.LastSoldDateTime = tempSale == null ? new DateTime() : tempSale.DateTime;
                members.Add(response1);
            }
            // Data holds a JSON string that is then embedded in the outer JSON below, so the list
            // is serialized twice and the receiver must deserialize Data separately; an empty list
            // gives "[]".
            string jsonData = JsonConvert.SerializeObject(members);
            requestToSend.Data = jsonData;
            // The id passed here is what Send splits to pick a transport; for a request named
            // "sendallshooters" it takes the byte-array shooter path.
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        private async Task HandleSendingAttendanceData(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            List<Attendance> attendances = await App.Engine.Database.GetAttendancesSyncing();
            string jsonData = JsonConvert.SerializeObject(attendances);
            requestToSend.Data = jsonData;
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        private async Task HandleSendingCaliberData(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            List<Caliber> calibers = await App.Engine.Database.GetCalibersSyncing();
            string jsonData = JsonConvert.SerializeObject(calibers);
            requestToSend.Data = jsonData;
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        private async Task HandleSendingCaliberType(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            List<CaliberTypes> CaliberTypes = await App.Engine.Database.GetCaliberTypesSyncing();
            string jsonData = JsonConvert.SerializeObject(CaliberTypes);
            requestToSend.Data = jsonData;
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        private async Task HandleSendingAmmuCategory(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            List<AmmunitionCategories> AmmunitionCategories = await App.Engine.Database.GetAmmunitionCategoriesSyncing();
            string jsonData = JsonConvert.SerializeObject(AmmunitionCategories);
            requestToSend.Data = jsonData;
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        private async Task HandleSendingAmmunitionData(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            List<Ammunition> AmmunitionCategories = await App.Engine.Database.GetAmmunitionDataSyncing();
            string jsonData = JsonConvert.SerializeObject(AmmunitionCategories);
            requestToSend.Data = jsonData;
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        /// <summary>
        /// Reads GetSalesDataSyncing, whereas HandleSendingSalesData reads
        /// GeSalesDataHistoryUnFiltered; both send SalesDataHistory lists, so which set the peer
        /// gets depends on which request name reaches which handler.
        /// </summary>
        private async Task HandleSendingSalesDataHistory(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            List<SalesDataHistory> SalesData = await App.Engine.Database.GetSalesDataSyncing();
            string jsonData = JsonConvert.SerializeObject(SalesData);
            requestToSend.Data = jsonData;
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        private async Task HandleSendingWalletTransactionHistoryData(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            List<WalletTransactionHistory> WalletTransactionHistoryData = await App.Engine.Database.GetWalletTransactionHistoryDataSyncing();


            string jsonData = JsonConvert.SerializeObject(WalletTransactionHistoryData);
            requestToSend.Data = jsonData;
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        private async Task HandleSendingSalesData(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            List<SalesDataHistory> SalesData = await App.Engine.Database.GeSalesDataHistoryUnFiltered();
            string jsonData = JsonConvert.SerializeObject(SalesData);
            requestToSend.Data = jsonData;
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        /// <summary>
        /// Sends stored history and current attendance in one list: the history rows come first,
        /// then every current attendance converted to a history row.
        /// </summary>
        private async Task HandleSendingAttendanceHistory(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            List<AttendanceHistory> AttendanceHistory = await App.Engine.Database.GetAttendanceHistorySyncing();
            List<Attendance> Attendance = await App.Engine.Database.GetAttendancesSyncing();
            foreach (Attendance item in Attendance)
            {
                // Only the properties listed are copied, so a property added to Attendance reaches
                // the peer only if it is also added here; DeviceId is always left at its default.
                AttendanceHistory.Add(new AttendanceHistory()
                {
                    Id = item.Id,

                    MemberNr = item.MemberNr,
                    Date = item.Date,
                    BeginDate = item.BeginDate,
                    EndDate = item.EndDate,

                    Present = item.Present,
                    DVROpAfroep = item.DVROpAfroep,

                    PresentInDVRHouse = item.PresentInDVRHouse,
                    PresentOnRange = item.PresentOnRange,
                    PresentOnPractice = item.PresentOnPractice,
                    PresentOnCompetition = item.PresentOnCompetition,

                    InDVRHouseRegistrationConfirmed = item.InDVRHouseRegistrationConfirmed,
                    InDVRHouseConfirmed = item.InDVRHouseConfirmed,

                    OnRangeRegistrationConfirmed = item.OnRangeRegistrationConfirmed,
                    OnRangeConfirmed = item.OnRangeConfirmed,

                    OnPracticeRegistrationConfirmed = item.OnPracticeRegistrationConfirmed,
                    OnPracticeConfirmed = item.OnPracticeConfirmed,

                    OnCompetitionConfirmed = item.OnCompetitionConfirmed,

                    PresentStatusType = item.PresentStatusType,

                    DeviceId = default
                });
            }
            string jsonData = JsonConvert.SerializeObject(AttendanceHistory);
            requestToSend.Data = jsonData;
            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        /// <summary>
        /// Sends only a count as decimal text, e.g. 42 from GetAmountOfDataForSyncing becomes Data
        /// "42", with no JSON list inside.
        /// </summary>
        private async Task HandleSendingAmountOfClientClientDataForSyncing(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            int amountOfData = await App.Engine.Database.GetAmountOfDataForSyncing();
            requestToSend.Data = amountOfData + ""; // I do this to convert it to a string

            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        /// <summary>
        /// Same as the count handler above, but the number comes from
        /// GetAmountOfDeltaServerDataForSyncing.
        /// </summary>
        private async Task HandleSendingAmountOfDeltaServerClientDataForSyncing(ClientServerRequest message)
        {
            ClientServerRequestResponse response = new(App.Engine.CommunicationsPassword);
            response.RequestID = "Response_" + message.Request;
            ClientServerRequestResponse requestToSend = response;
            int amountOfData = await App.Engine.Database.GetAmountOfDeltaServerDataForSyncing();
            requestToSend.Data = amountOfData + ""; // I do this to convert it to a string

            Send(JsonConvert.SerializeObject(requestToSend), "Response_" + message.Request);
        }

        /// <summary>
        /// requestToSend is the fully serialized response and response is its "Response_" id; the
        /// names are swapped relative to their contents.
        /// </summary>
        void Send(string requestToSend, string response) 
        {
            string[] strList;
            try
            {
                // Traces the id and the entire serialized payload, so every list sent appears in
                // full in trace output.
                System.Diagnostics.Trace.WriteLine($"Send: requestToSend: '{response}': '{requestToSend}'");
                // strList[1] is the text between the first and second underscore, so
                // "Response_sendallshooters" gives "sendallshooters" but a request named
                // "send_all" gives just "send"; the match below is case-sensitive.
                strList = response.Split('_');

                switch (strList[1]) 
                {
                    case "sendallshooters":
                        // The shooter list is converted with GetRequestMessageAsByteArray and sent
                        // through sendShooters; every other response takes the single-argument
                        // Send overload.
                        sendShooters(GetRequestMessageAsByteArray(requestToSend));
                        // done and currentItem change only after the send call returns; if it
                        // throws, control jumps to the catch and neither is updated.
                        done = true;
                        currentItem++;
                        break;

                    default:
                        Send(requestToSend);
                        done = true;
                        currentItem++;
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions are traced and swallowed, so the awaiting handler's task still
                // completes normally and its caller sees no failure.
                System.Diagnostics.Trace.WriteLine($"DeltaSyncServer.Send exception: {e}");
            }
                
        }


        #endregion
    }
}
