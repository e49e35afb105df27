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
            var response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = "Response_" + request.Request
            };
            // tran is the same object as response, so Data assigned below is included when tran is
            // serialized.
            var tran = response;

            var weapons = await App.Engine.Database.GetSytarexCards();
            response.Data = JsonConvert.SerializeObject(weapons);

            // The label passed here matches the RequestID set above, so both carry the same name
            // for this request.
            Send(JsonConvert.SerializeObject(tran), $"Response_{request.Request}");
        }
    }
}
