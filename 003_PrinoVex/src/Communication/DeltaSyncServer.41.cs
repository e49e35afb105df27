/*
 * Answers client data requests by reading whole tables from the local database and sending them
 * back as JSON. Each table method wraps the records in a ClientServerRequestResponse that carries
 * the request's authentication token. It stores the serialized list as a JSON string in Data,
 * serializes that envelope again and passes it to Send under the tag "Response_" plus the
 * requested name. Every method reads the shared request and databaseService fields, so request
 * must describe the request being answered until Send runs. SendMemberDataChangedDates sends a
 * trimmed summary per member instead, and SendWrongTokenResponse answers synchronously without
 * touching the database.
 */
using System.Net.Sockets;
using System.Text.Json;
using PrinoVex.Communication.Models;
using SQLite;
using System.Security.Cryptography;
using Makaretu.Dns;
using PrinoVex.Communication.Helpers;
using PrinoVex.Database.Models;
using PrinoVex.Database;
using Newtonsoft.Json;
namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Because this is async void, the caller gets no Task. It cannot await completion, and an
        /// exception thrown by the database call after the await is not passed back to it. The same
        /// holds for every async sender below.
        /// </summary>
        private async void SendSettings()
        {
            // The token is copied before the await, so it comes from request as it was when the
            // method started.
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // Data is itself a JSON string, so the client decodes twice: once for the envelope and
            // once for the record array. An empty table yields "[]".
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<Setting>());
            // request.Request is read after the await, so the tag uses whatever request holds when
            // the query finishes. For a request named "Settings" the tag is "Response_Settings".
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        /// <summary>
        /// Uses the same pattern as SendSettings, applied to the UserSettings table.
        /// </summary>
        private async void SendUserSettings()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<UserSettings>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        /// <summary>
        /// Sends one summary per member with id, first name, last name, name tags and ChangedAt,
        /// rather than the full member record.
        /// </summary>
        private async void SendMemberDataChangedDates()
        {
            // Entries are added in the order GetAllRecordsAsync returns the members; no sorting is
            // applied.
            List<MemberChangedDateResponse> responseData = new List<MemberChangedDateResponse>();
            // The bulk read only supplies the ids to iterate over; the values that are sent come
            // from the per-id lookup below.
            foreach (var person in await databaseService.GetAllRecordsAsync<ShooterDataModel>())
            {
                // This issues one extra query per member. With 3 members the method makes 1 bulk
                // read plus 3 lookups before anything is sent.
                ShooterDataModel response = await databaseService.GetRecordById<ShooterDataModel>(person.Id);
                // The argument order must match the MemberChangedDateResponse constructor: id,
                // first name, last name, name tags, changed date.
                responseData.Add(new MemberChangedDateResponse(response.Id, response.FirstName, response.LastName, response.FullNameTags, response.ChangedAt));
            }
            // The envelope is built only after the loop, so here the token is read after all
            // awaits have finished. The table senders read it before awaiting.
            ClientServerRequestResponse response2 = new ClientServerRequestResponse(request.AuthenticationToken);
            // With no members the list stays empty and Data is "[]".
            response2.Data = JsonConvert.SerializeObject(responseData);
            Send(JsonConvert.SerializeObject(response2), "Response_" + request.Request);
        }
        private async void SendAttendance()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // Every Attendance record is sent with no filter or paging, so the message grows with
            // the table.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<Attendance>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendCaliber()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // Like the other table senders, this sends the full Caliber table; the client receives
            // the same rows on every request.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<Caliber>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendCaliberTypes()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<CaliberTypes>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendAmmunitionCategories()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<AmmunitionCategories>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendAmmunition()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // The tag comes from the incoming request name, not from the table type, so a client
            // matches the reply by what it asked for.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<Ammunition>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendWalletTransactionHistory()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // The whole transaction history is loaded into memory and serialized in one piece
            // before sending.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<WalletTransactionHistory>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendSalesDataHistory()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<SalesDataHistory>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendAttendanceHistory()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // All AttendanceHistory rows are serialized at once; a large history means a large
            // single message.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<AttendanceHistory>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendAttendanceStatusType()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<AttendanceStatusType>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendMemberCategories()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<MemberCategories>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendTarget()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // The Target rows are serialized exactly as the database model defines them, with no
            // projection.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<Target>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendUserRoles()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<UserRoles>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendWeaponCategory()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<WeaponCategory>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendSytarexResults()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // Follows the same envelope-in-envelope format as the others: Data holds a JSON array
            // string of SytarexResults.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<SytarexResults>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendWeaponTypes()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<WeaponTypes>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendUserTagTypes()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<UserTagTypes>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendUserTags()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<UserTags>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendWeapons()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // Sends every row of the Weapons table under the requesting token.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<Weapons>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendCanteenItems()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<CanteenItems>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendIntroduceeRegister()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<IntroduceeRegister>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendWeaponsHandoutHistory()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // Handout history is sent in full, in the order the database returns it.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<WeaponsHandoutHistory>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendSytarexTypes()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<SytarexTypes>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        private async void SendSytarexCards()
        {
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken);
            // This is the last table sender here and uses the same pattern as SendSettings.
            response.Data = JsonConvert.SerializeObject(await databaseService.GetAllRecordsAsync<SytarexCards>());
            Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);
        }
        /// <summary>
        /// Sends the rejection reply. It is synchronous, runs to completion before returning and
        /// does no database read.
        /// </summary>
        private void SendWrongTokenResponse()
        {
            // The envelope is built from the token carried by the current request, the same way as
            // in the other senders.
            ClientServerRequestResponse response = new ClientServerRequestResponse(request.AuthenticationToken)
            {
                RequestID = "Response_wrong_token",
                Data = "Request rejected; client is sending the wrong communications token."
            };
            // Both RequestID and the Send tag are fixed to "Response_wrong_token" rather than
            // derived from request.Request. A client therefore gets the same tag whatever it asked
            // for.
            Send(JsonConvert.SerializeObject(response), "Response_wrong_token");
        }
    }
}
