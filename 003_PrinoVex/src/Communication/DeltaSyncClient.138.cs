/*
 * Turns a sync response's JSON payload into a list of user tags, skipping the work when the
 * payload or the parsed list is null.
 */
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        async Task SyncUserTags(ClientSocket clientSocket)
        {
            // JsonConvert throws on a null string, so a response without data is skipped here.
            if (response.Data != null)
            {
                var receivedUserTags = JsonConvert.DeserializeObject<List<UserTags>>(response.Data);

                // A payload of the JSON literal null parses to a null list.
                if (receivedUserTags != null)
                {
                }
            }
        }
    }
}
