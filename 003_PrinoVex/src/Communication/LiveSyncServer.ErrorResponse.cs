/*
 * Answers a failed client request with a "Failed" reply that carries the request's ID.
 */
using PrinoVex.Communication.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private void SendErrorResponse(ClientServerRequest data)
        {
            // The reply is keyed by "Response_" plus the request, so request "Ping" sends under
            // "Response_Ping".
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = data.Request,
                Data = "Failed"
            }), "Response_" + data.Request);
        }
    }
}
