/*
 * Answers two client requests by loading a full list from the NoSQL store, putting it into the
 * response's Data as JSON, then sending the whole response, serialized again, under a reply name
 * built from the request.
 */
using Common.Logging.Core;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using EASendMail;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.Common;
using System.IO.Compression;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        private async Task SendWeaponsHandoutHistory(ClientServerRequest clientServerRequest, ClientServerRequestResponse clientServerRequestResponse)
        {
            List<WeaponsHandoutHistory> handout = await Database.Models.NoSqlDB.GetWeaponsAllHandoutHistory();
            clientServerRequestResponse.Data = JsonConvert.SerializeObject(handout);
            // The reply name is the request name prefixed with "Response_", so a request named X
            // is answered as Response_X.
            Send(JsonConvert.SerializeObject(clientServerRequestResponse), "Response_" + clientServerRequest.Request);
        }

        private async Task SendWeapons(ClientServerRequest clientServerRequest, ClientServerRequestResponse clientServerRequestResponse)
        {
            List<Weapons> weapons = await Database.Models.NoSqlDB.GetWeapons();
            // Because Data already holds a JSON string, the outer serialization embeds it as an
            // escaped string rather than as nested objects.
            clientServerRequestResponse.Data = JsonConvert.SerializeObject(weapons);
            Send(JsonConvert.SerializeObject(clientServerRequestResponse), "Response_" + clientServerRequest.Request);
        }
    }
}
