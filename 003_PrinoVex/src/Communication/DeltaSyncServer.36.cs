/*
 * Handles a request whose Request string starts with "AndroidClientConnect"; any other request
 * gets no reply. It reads the client's last sync date from the JSON Data and fetches settings and
 * user settings from the engine. It keeps only those changed after that date and sends them as two
 * JSON replies with the same send tag. If an exception is thrown, one reply with empty Data is
 * sent.
 */
using System;
using System.Linq;
using PrinoVex.Communication.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Nothing is returned to the caller, so replies leave only through Send.
        /// </summary>
        private async void ProcessRequest(ClientServerRequest request)
        {
            // This is a prefix match, so the reply tag echoes the full request string, suffix
            // included.
            if (request.Request.StartsWith("AndroidClientConnect"))
            {
                try
                {
                    var connectRequest = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(request.Data);
                    var clientId = connectRequest.ClientID;
                    var deviceModel = connectRequest.DeviceModel;
                    var applicationEdition = connectRequest.ApplicationEdition;
                    var applicationVersion = connectRequest.ApplicationVersion;

                    var settings = await _Engine.GetSettingsDataAsync(0);
                    // An entry with no timestamp is never sent, and the comparison is strict: a
                    // change at 10:00 with a sync date of 10:00 is left out.
                    var changedSettings = settings.Where(setting => setting.SettingLastChange.HasValue && setting.SettingLastChange.Value > connectRequest.LastSettingsSyncDate).ToList();
                    string settingsJson = JsonConvert.SerializeObject(changedSettings);

                    var userSettings = await _Engine.GetUserSettingsAsync(0);
                    var changedUserSettings = userSettings.Where(userSetting => userSetting.SettingLastChange.HasValue && userSetting.SettingLastChange.Value > connectRequest.LastSettingsSyncDate).ToList();

                    ClientServerRequestResponse response = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = "Response_" + request.Request,
                        Data = settingsJson
                    };
                    // The first reply carries the general settings, with RequestID matching the
                    // send tag.
                    Send(JsonConvert.SerializeObject(response), "Response_" + request.Request);

                    ClientServerRequestResponse settingsResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = "Response_Settings",
                        Data = ""
                    };
                    // The user settings go in a second reply that identifies itself as
                    // "Response_Settings".
                    settingsResponse.Data = JsonConvert.SerializeObject(changedUserSettings);
                    Send(JsonConvert.SerializeObject(settingsResponse), "Response_" + request.Request);

                }
                catch (Exception)
                {
                    // Any failure while reading or sending still produces one reply with empty
                    // Data under the request's tag. Deserialization runs inside the try, so it is
                    // covered too.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = "Response_" + request.Request,
                        Data = ""
                    }), "Response_" + request.Request);
                }
            }
        }
    }
}
