/*
 * Answers client requests for the live sync server: it rejects requests that carry the wrong
 * token, saves a weapon handout history record, and reads a weapon from request JSON. Each reply
 * is a JSON-serialized ClientServerRequestResponse. The rejection goes straight out on the
 * response socket, while save replies go through Send, tagged with "Response_" plus the request
 * name.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;


namespace PrinoVex.Communication
{
    partial class LiveSyncServer
    {
        private void RejectWrongToken(ClientServerRequest request)
        {
            _Log.LogInformation("Authentication token mismatch.");
            string MsgRequest = "Response_wrong_token";
            string MsgData = "Request rejected; client is sending the wrong communications token.";



            // The reply carries the client's own token rather than the server password, and more:
            // false sends it as one complete frame, which gives the response socket the reply it
            // needs before it can take the next request.
            _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(
                new ClientServerRequestResponse(request.AuthenticationToken)
                {
                    RequestID = MsgRequest,
                    Data = MsgData

                }), more: false);
        }

        private async Task SaveWeaponHandoutHistoryAsync(ClientServerRequest request, WeaponsHandoutHistory handout)
        {
            try
            {
                var SaveResult = await App.Engine.Dsc.SaveWeaponHandoutHistory(handout);

                // The change date is written as eight digits in year, month, day order.
                string Data = "Succesfully updated / added: " + handout.RowGuid + " ( change date: " + handout.LastChangeDate.ToString("yyyyMMdd") + ")";

                Send(Newtonsoft.Json.JsonConvert.SerializeObject(
                new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                    RequestID = "Response_" + request.Request,
                    Data = Data,

                }), "Response_" + request.Request);
            }
            catch (Exception ex)
            {
                // On failure a response stating the failure is sent, so the client is not left waiting.
                _Log.LogError($" {ex.Stacktrace()}");

                Send(Newtonsoft.Json.JsonConvert.SerializeObject(
                new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                    RequestID = "Response_" + request.Request,
                    Data = "Failed to update / add: " + handout.RowGuid,

                }), "Response_" + request.Request);

            }

        }

        private Weapons ReadWeapon(ClientServerRequest request)
        {
            // Malformed JSON makes Newtonsoft throw here, while a literal null in the data yields
            // a null weapon.
            Weapons Wepn = Newtonsoft.Json.JsonConvert.DeserializeObject<Weapons>(request.Data);

            return Wepn;
        }
    }
}
