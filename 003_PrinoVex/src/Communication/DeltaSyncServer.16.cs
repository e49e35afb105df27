/*
 * Handles one delta-sync request. A null request gets a JSON failure reply on the response socket
 * and ends the send. Any other request loads each member returned by the changed-dates query, then
 * reports success with the request echoed back.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using NetMQ;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        private async Task<(string, bool)> ProcessRequestAsync(string requestObject, CancellationToken cancellationToken)
        {
            if (requestObject == null)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("Request is NULL?");

                // Concatenating null adds nothing, so the RequestID carries only the failure
                // prefix.
                _ResponseSocket.SendFrame(
                    JsonConvert.SerializeObject(
                        new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Failed - unknown request structure: " + requestObject,
                            Data = string.Empty
                        }));

                // The engine is told the send completed before false is returned.
                App.Engine.DeltaSyncSendCompleted();
                return (requestObject, false);
            }

            var memberChangedDateResponse = await App.DataStore.GetMemberChangedDatesAsync();
            var shooters = new List<ShooterDataModel>();

            foreach (var entry in memberChangedDateResponse)
            {
                // Members are fetched one at a time, each awaited before the next ID.
                var data = await App.DataStore.GetMemberAsync(entry.ID);

                shooters.Add(data);
            }

            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation(string.Format("Total number of rows : {0}", shooters.Count));

            // No frame is sent on this path.
            return (requestObject, true);
        }
    }
}
