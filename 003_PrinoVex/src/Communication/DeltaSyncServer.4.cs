/*
 * Answers client requests: it acknowledges a command with a response and then raises the callback,
 * or it sends the user tag types loaded from the database. Both methods are async void, so callers
 * cannot await them and errors only reach the console.
 */
#define TRACE

using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Net.Sockets;
using System.Text.Json;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class DeltaSyncServer
{
    async void AcknowledgeRequest(ClientServerRequest clientRequest)
    {
        string strResponse;

        try
        {
            strResponse = $"Receive a {clientRequest.Request} message( message date: {clientRequest.Data})";

            // Returneer ontvangst van het commando
            this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{clientRequest.Request}", Data = strResponse }), $"Response_{clientRequest.Request}");

            // Copying the delegate to a local before the null check stops a concurrent unsubscribe
            // from causing a null call.
            CCDTASHandler? handler = this.CallBackDeltaSyncServer;
            if (handler != null)
                handler(this, clientRequest);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async void SendUserTagTypes(ClientServerRequest clientRequest, ClientServerRequestResponse response)
    {
        try
        {
            // Only Data of the caller's response is replaced, so the tag list is serialized twice,
            // once inside Data.
            response.Data = JsonConvert.SerializeObject(await App.Database.GetUserTagTypesAsync());
            this.Send(JsonConvert.SerializeObject(response), $"Response_{clientRequest.Request}");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
