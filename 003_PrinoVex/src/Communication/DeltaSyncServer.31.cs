using System;
using System.Threading.Tasks;

using Newtonsoft.Json;

using PrinoVex.Communication.Models;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Unrecognized request names match no case, so no reply is sent.
        /// </summary>
        async Task ProcessRequest(ClientServerRequest request)
        {
            switch (request.Request)
            {
                case "GetSalesDataHistory":
                {
                    var result = new ClientServerRequestResponse();
                    // This is the same object as result, so setting Data below changes result too.
                    var result_data = result;
                    var salesDataHistory = await _database.GetSalesDataHistory();
                    // Data holds the history as a JSON string, which is serialized again inside
                    // the response below.
                    result_data.Data = JsonConvert.SerializeObject(salesDataHistory);
                    // The reply is tagged "Response_GetSalesDataHistory".
                    Send(JsonConvert.SerializeObject(result), $"Response_{request.Request}");
                    break;
                }
            }
        }
    }
}
