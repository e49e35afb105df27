/*
 * Replies to a client request with a serialized "Failed" response, tagged with the request's
 * identifier.
 */
using System.Net.Sockets;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private async Task Handle(ClientServerRequest request)
        {
            // Whatever the request, the reply is the same; the identifier is reused both as
            // RequestID and in the "Response_" channel name.
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = request.Request,
                Data = "Failed"
            }), "Response_" + request.Request);
            return;
        }
    }
}
