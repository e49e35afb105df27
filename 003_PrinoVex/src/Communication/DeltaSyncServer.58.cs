/*
 * Serves one client request: it reads UTF-8 text until an <EOF> marker, ignores PING messages,
 * parses the rest as a JSON ClientServerRequest and, for GetSales, replies with the full sales
 * history.
 */
using System.Net.Sockets;
using System.Text;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Services;

namespace PrinoVex.Communication;

internal partial class DeltaSyncServer
{
    private async Task ServerTaskAsync(Socket handler)
    {
        var bytes = new byte[1024];
        var data = "";
        while (true)
        {
            var bytesRec = handler.Receive(bytes);
            // Zero bytes means the peer closed the connection before sending the marker, so the
            // request is dropped without a reply.
            if (bytesRec == 0) return;
            data += Encoding.UTF8.GetString(bytes, 0, bytesRec);
            if (data.Contains("<EOF>")) break;
        }

        var d = data.Replace("<EOF>", "");
        if (d.StartsWith("PING")) return;
        var o = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientServerRequest>(d);
        switch (o.Request)
        {
            case "GetSales":
                var r = new ClientServerRequestResponse();
                var outObj = new ClientServerRequestResponse();
                var salesDataHistory = await DbService.GetSalesDataHistoryAll();
                // The history becomes a JSON string inside Data, so the response sent is JSON
                // nested within JSON.
                r.Data = Newtonsoft.Json.JsonConvert.SerializeObject(salesDataHistory);
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(r), $"Response_{o.Request}");
                r = null;
                outObj = null;

                break;
        }
    }
}
