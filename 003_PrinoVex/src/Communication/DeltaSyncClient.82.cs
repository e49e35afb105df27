/*
 * Forwards a request to disconnect other app clients to a new IxranixConnection and returns its
 * success flag and message. When asked, it turns any exception into a failed result instead of
 * letting it escape.
 */
using PrinoVex.Common;
using PrinoVex.Communication.Models.Params;
using PrinoVex.Communication.Models.Responses;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.BankMutations;
using PrinoVex.Helpers.Models;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Disconnect several app connections.
        /// </summary>
        /// <param name="currentClientGuid">Guid of the current client</param>
        /// <param name="otherClientsGuid">Guids of the other clients</param>
        public async Task<(bool success, string message)> DisconnectClients(string currentClientGuid, string otherClientsGuid, bool suppressErrors = false)
        {
            // The connection is local to this call, so nothing is kept between calls.
            IxranixConnection ixranixConnection = new IxranixConnection();

            try
            {
                return await ixranixConnection.DisconnectClients(currentClientGuid, otherClientsGuid);
            }
            catch (Exception ex)
            {
                // With suppressErrors set, any exception becomes a (false, message) result, so
                // callers can check the tuple instead of catching.
                if (suppressErrors)
                {
                    return (false, ex.Message);
                }

                // Otherwise the exception reaches whoever awaits this task.
                throw ex;
            }
        }
    }
}
