/*
 * Builds replies to delta sync requests: each wraps a payload in a ClientServerRequestResponse
 * created with the engine's communications password, tags it with the request name prefixed by
 * "Response_", serializes it to JSON and passes it to Send.
 */
namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        private void SendMemberChangedDates(PrinoVex.Communication.Models.ClientServerRequest request, System.Collections.Generic.List<PrinoVex.Communication.Models.MemberChangedDateResponse> memberChangedDates)
        {
            // The list is serialized twice, so Data carries a JSON string nested inside the outer
            // JSON; a request named "X" gets the RequestID "Response_X".
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(new PrinoVex.Communication.Models.ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + request.Request, Data = Newtonsoft.Json.JsonConvert.SerializeObject(memberChangedDates)}), "Response_" + request.Request);
        }

        private static bool IsWeaponHandoutHistoryRequest(string requestType)
        {
            // The match is exact and case-sensitive.
            return requestType == "GetWeaponHandoutHistory";
        }

        private void CloseDeltaSyncConnection(PrinoVex.Communication.Models.ClientServerRequest request)
        {
            var message = "Succesfully closed the delta sync connection";
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(new PrinoVex.Communication.Models.ClientServerRequestResponse(App.Engine.CommunicationsPassword){RequestID = "Response_" + request.Request, Data = message}), "Response_" + request.Request);
            // The confirmation is sent first, and only then is the message queue told that this
            // request's delta sync port connection closed.
            App.Engine.MessageQueue.ServerClientConnectionClosed(request, PrinoVex.Communication.Models.DnsResponderAnnounce.eMessageType.delta_sync_port);
        }
    }
}
