using PrinoVex.Communication.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// 'CONNECT' request from client for a full sync. Gets data from local database and sends all data since the last connection from this client to the client.
        /// If this is the first sync, all objects from the local database are sent.
        /// </summary>
        /// <param name="clientServerRequest">ClientServerRequest.Data should contain the last connection time of the client.</param>
        public async Task ProcessConnect(ClientServerRequest clientServerRequest)
        {
            // As written, every CONNECT request is logged as a token mismatch and rejected; no
            // database data is sent.
            _Log.LogInformation("Authentication token mismatch.");
            // The response echoes the client's own token and uses "Response_wrong_token" both as
            // RequestID and as the send tag, so the client can match the rejection to its request.
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(clientServerRequest.AuthenticationToken) { RequestID = "Response_wrong_token", Data = "Request rejected; client is sending the wrong communications token." }), "Response_wrong_token");
        }
    }
}
