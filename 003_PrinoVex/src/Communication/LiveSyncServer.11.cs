/*
 * Dispatches a client request by its type and, if handling throws, replies with a failure
 * response.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrinoVex.Communication.Models;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    private async Task HandleRequestAsync(
        ClientServerRequest ProcessRequest)
    {
        try
        {
            switch (ProcessRequest.RequestType)
            {
            }
        }
        catch (Exception Ex)
        {
            // On any exception the reply's Data is "Failed", and both its RequestID and the
            // "Response_" send key come from the request's Request value.
            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
            {
                RequestID = ProcessRequest.Request,
                Data = "Failed"
            }), "Response_" + ProcessRequest.Request);
        }
    }
}
