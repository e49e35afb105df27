/*
 * Handlers for client requests on the live sync server, each reading the shared current request
 * `cRequest` and replying with a JSON envelope whose RequestID is "Response_" plus the request
 * name. Each returns an empty string on success or an error message on failure.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// Applies the received user settings and confirms this to the client.
    /// </summary>
    async Task<string> OnUserSettingsChange()
    {
        try
        {
            // The settings belong to the current account's Guid, so the client cannot pick which
            // user's settings change.
            Database.Models.UserSettings userSettings = await App.Engine.Database.GetUserSettingsByGuidAsync(App.Engine.Account.Guid, true);
            // Invalid Base64 throws FormatException here, which the catch turns into the returned
            // message, so no reply is sent.
            userSettings.LoadBinary(Convert.FromBase64String(cRequest.Data));
            _Log.LogDebug("Updating UserSettings to the database. {json}", cRequest.Data);

            // The settings are applied in the background without awaiting, so the reply goes out
            // before they take effect and errors there never reach the catch below.
            Task.Run(App.Engine.Account.SetCurrentUserSettings).Forget();

            string serverString = $"Succesfully forwarded to UserSettings alert message: {cRequest.Data}";

            // Send back a response that we did it
            Send(
                JsonConvert.SerializeObject(new Models.ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                {
                    RequestID = $"Response_{cRequest.Request}",
                    Data = serverString,
                }),
                $"Response_{cRequest.Request}");
            return string.Empty;
        }
        catch (Exception e)
        {
            _Log.LogWarning(e, "OnUserSettingsChange failed inside the try-catch");
            // Returning the message instead of an empty string signals failure to the caller.
            return e.Message;
        }
    }

    /// <summary>
    /// Tells the client that this device is not a canteen and has no report.
    /// </summary>
    async Task<string> OnCanteenReportRequested()
    {
        // This is always the same negative answer, whatever data the request carries.
        Send(JsonConvert.SerializeObject(new Models.ClientServerRequestResponse(App.Engine.CommunicationsPassword)
        {
            RequestID = $"Response_{cRequest.Request}",
            Data = JsonConvert.SerializeObject(new Models.GetCanteenReportResponse
            {
                IsCanteen = false,
                IsCanteenManager = false,
                PdfReport = string.Empty,
                Message = "Failed - this client is not a canteen",
            }),
        }), $"Response_{cRequest.Request}");
        return string.Empty;
    }

    /// <summary>
    /// Reads the SYTAREX types sent by the client.
    /// </summary>
    async Task<string> OnSytarexSetToTypes()
    {
        var types = JsonConvert.DeserializeObject<Database.Models.SytarexTypes>(cRequest.Data);

        return string.Empty;
    }
}
