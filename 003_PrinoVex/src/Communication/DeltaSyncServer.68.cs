using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    /// <summary>
    /// Het is de server.
    /// </summary>
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Methode om alle gevraagde data op te halen
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        internal async Task<ClientServerRequestResponse> ReturnMethodOutput(ClientServerRequest Request)
        {
            //Het antwoord dat wordt verstuurd als alles is afgehandeld
            ClientServerRequestResponse RequestResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
            // The reply ID is the request's Request value prefixed with "Response_", so a request
            // "GetWeapons" gets the reply ID "Response_GetWeapons", letting the client match it to
            // what it asked.
            RequestResponse.RequestID = "Response_" + Request.Request;

            //Geef aan dat er wordt gedeelt in data Ophalen
            App.Engine.CommunicationsRetrievingData = true;

            // The retrieving flag is set before returning and is never reset here.
            return RequestResponse;
        }
    }
}
