/*
 * Handles a live-sync request to update a Sytarex card by saving its JSON payload to the database,
 * starting SendClientUpdateRequest in the background, and replying with a message tagged
 * "Response_" plus the request name.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Makaretu.Dns;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private async Task UpdateSytarexCard(ClientServerRequest request)
        {
            try
            {
                UpdateSytarexCard sytarexCard = JsonConvert.DeserializeObject<UpdateSytarexCard>(request.Data);

                // If the payload deserializes to null, reading SytarexCard throws, and the catch
                // sends the failure reply.
                SytarexCards lastCard = await App.Engine.Database.SaveSytarexCard(sytarexCard.SytarexCard);
                
                // This is not awaited, so the reply below goes out without waiting for the client
                // update.
                Task.Run(SendClientUpdateRequest).Forget();

                string message = $"Succesfully forwarded to {nameof(UpdateSytarexCard)} alert message: {request.Data}";

                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request.Request}", Data = message }), $"Response_{request.Request}");
            }
            catch (Exception ex)
            {
                // Any deserialize or save error ends here and replies "Failed" with the same
                // "Response_" tag.
                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = request.Request, Data = "Failed" }), $"Response_{request.Request}");
            }
        }
    }
}
