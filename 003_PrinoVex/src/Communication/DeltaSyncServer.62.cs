/*
 * Answers a delta-sync data request by starting a password-keyed response named after the request,
 * then loading user tag types and member categories from the engine database.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Options;

namespace PrinoVex.Communication
{
    internal class DeltaSyncServer
    {
        private async Task ProcessRequest_DeltaSync_RequestData(ClientServerRequest request)
        {
            var outboundRequest = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
            outboundRequest.RequestID = "Response_" + request.Request;

            // FilterDeletedItems is false, so deleted tag types are included.
            var userTagTypes = await App.Engine.Database.GetUserTagTypes(new UserTagTypesFilterOptions() { FilterDeletedItems = false });
            var memberCategories = await App.Engine.Database.GetMemberCategories(this);
        }
    }
}
