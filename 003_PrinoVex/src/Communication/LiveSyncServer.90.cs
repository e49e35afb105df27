namespace PrinoVex.Communication;

using PrinoVex.Communication.Models;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

internal partial class LiveSyncServer
{
  private async Task HandleShutdownClientRequestAsync(ClientServerRequest request)
  {
    string response = string.Empty;
    string result = response;
    response = "Succesfully executed ShutdownClient: " + DateTime.Now.ToString("yyyyMMddHHmmss");
    result = response;
    // The reply goes out before the client shuts down, so the requester receives confirmation
    // while this side can still send; its ID is "Response_" plus the request name.
    this.Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
    {
      RequestID = "Response_" + request.Request,
      Data = result
    }), "Response_" + request.Request);
    App.Engine.MessageQueue.RemovePaymentProcessor(request, Loggable: false);
    // Runs last, after the reply and queue removal.
    await App.Engine.ShutdownClient();
  }
}
