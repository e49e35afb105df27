/*
 * Answers a client request by putting a database result, serialized as JSON, into a response and
 * sending that whole response as JSON.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        private async Task ProcessClientRequest(ClientServerRequest request, Stopwatch stopwatch)
        {
            // The ID echoes the request name, so request "X" gives "Response_X", the same tag
            // passed to Send below.
            var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = "Response_" + request.Request
            };
            var weapons = await App.Engine.Database.GetSytarexCards();
            // Data holds a JSON string, so this result ends up serialized inside the outer
            // serialized response.
            response.Data = JsonConvert.SerializeObject(weapons);

            Send(JsonConvert.SerializeObject(response), $"Response_{request.Request}");
        }
    }
}
