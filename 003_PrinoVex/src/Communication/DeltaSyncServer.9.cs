/*
 * Routes a delta-sync client request to a response builder by its request type and returns that
 * response text, or an empty string when building fails or the type is unknown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Functions.Messagebox;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Syncfusion.Maui.Inputs;
using System.Diagnostics;
using System.Net.Sockets;

namespace PrinoVex.Communication
{
    partial class DeltaSyncServer : BaseClasses.ViewModelBase
    {
        async Task<string> HandleRequest(RequestDeltaSyncClientConnect connectInfo, Socket client)
        {
            // Matching is exact and case-sensitive.
            if (connectInfo.RequestType == "GetMemberlastChangedDate")
            {
                try
                {
                    return await GetMemberLastChangedDateResponse(connectInfo);
                }
                catch (Exception ex)
                {
                    // Exceptions from the builder are swallowed here, so the caller sees only an
                    // empty string.
                    Debugger.Break();
                    return string.Empty;
                }
            }

            if (connectInfo.RequestType == "GetMembers")
            {
                try
                {
                    return await GetMemberResponse(connectInfo);
                }
                catch (Exception ex)
                {
                    Debugger.Break();
                    return string.Empty;
                }
            }

            // Only unrecognised request types reach this point; Wait() blocks until the alert task
            // finishes.
            MessageService.ShowAlertWithAction(
                "Delta-Sync request ongeldig",
                $"De request '{connectInfo.RequestType}' is geen geldige deltasync request.").Wait();
            return string.Empty;
        }
    }
}
