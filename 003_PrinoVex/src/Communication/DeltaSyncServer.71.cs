/*
 * Answers a named client request: a response starts as OK with empty data and message, and only
 * for "CaliberRequest" are the database's calibers serialized into Data and sent back.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        public async Task ReceiveRequest(ClientServerRequest a_Request)
        {
            ClientServerRequestResponse l_Response = new ClientServerRequestResponse
            {
                Request = a_Request.Request,
                Type = ClientServerRequestResponseType.OK,
                Data = "",
                Message = "",
            };

            // Unknown request names match no case, so nothing is sent.
            switch (a_Request.Request)
            {
                case "CaliberRequest":
                {
                    List<Caliber> l_Calibers = await Database.Database.GetCalibers();

                    l_Response.Data = JsonConvert.SerializeObject(l_Calibers);

                    // Data is already JSON, so it travels as a string nested in the serialized
                    // response.
                    Send(JsonConvert.SerializeObject(l_Response), $"Response_{a_Request.Request}");

                    break;
                }
            }
        }
    }
}
