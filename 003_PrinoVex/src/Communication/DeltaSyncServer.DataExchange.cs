/*
 * Turns a client request's JSON payload into a list of MemberChangedDateResponse entries for the
 * partial DeltaSyncServer.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    /// <summary>
    /// DeltaSyncServer. Serves the data to the client.
    /// </summary>
    partial class DeltaSyncServer
    {
        private async Task DataExchange(ClientServerRequest e)
        {
            // A JSON null payload gives a null list, which the next check filters out; malformed
            // JSON throws out of this method before that check.
            List<MemberChangedDateResponse> returnMember = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(e.Data);
            if (returnMember != null)
            {
            }
        }
    }
}
