/*
 * Answers a client request with all sytarex cards from the context, stored as JSON in the response
 * data, then sends the serialized reply under a label from the request name.
 */
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication

{
    internal partial class DeltaSyncServer
    {
        private async Task SendFullUpdate(ClientServerRequest clientServerRequest, ClientServerRequestResponse response, ClientServerRequestResponse clientServerResponse)
        {
            // build response with sytarexCards
            var sytarexCards = await context.GetSytarexCardsAsync();
            response.Data = JsonConvert.SerializeObject(sytarexCards);

            // The label prefixes the request name, so a request named Sync is sent as
            // Response_Sync.
            Send(JsonConvert.SerializeObject(clientServerResponse), $"Response_{clientServerRequest.Request}");

            response = null;
            clientServerResponse = null;
        }
    }
}
