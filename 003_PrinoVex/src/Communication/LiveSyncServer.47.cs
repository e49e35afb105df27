/*
 * Turns a client's request into a reconnect request and decides whether a connection request is
 * allowed. Reconnect handling parses the JSON in the request data. Validation finds the server's
 * access mode for the request's access code and checks the client's requested access flags against
 * that mode.
 */
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.ApiMethods;
using PrinoVex.Database.Models;
using PrinoVex.Methods;
using PrinoVex.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    string guid = string.Empty;
    /// <summary>
    /// Runs synchronously, as there is no await. If the JSON is malformed, or the data is null and
    /// Newtonsoft throws, the error is logged and null is returned. The JSON literal "null" also
    /// yields null.
    /// </summary>
    private async Task<RequestLiveSyncClientConnect?> TryReconnectClientHandle(ClientServerRequest request)
    {
        RequestLiveSyncClientConnect? reconnectRequest;
        try
        {
            reconnectRequest = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data);
            return reconnectRequest;
        }
        catch (Exception ex)
        {
            ExceptionLogger.AddExceptionToLog(ex);
            return null;
        }
    }

    /// <summary>
    /// The tuple's flag is true only when the mode found for the access code matches a flag set in
    /// the client's access type. For example, a permission mode with the client's permission bit
    /// set returns true. Any mode not listed here leaves the flag false.
    /// </summary>
    private async Task<(string, bool)> ValidateClientConnectionRequest(ClientServerRequest request)
    {
        string requestState = string.Empty;
        var requestResult = false;
        var clientAccessMode = GetClientAccessLevel(request.AccessCode);
        switch (clientAccessMode)
        {
            case ConsoleLiveSyncMode.HasBasicAccess:
                {
                    // A result greater than zero means that at least one bit of the required flag
                    // is present in the client's flags.
                    if ((request.ClientSyncServiceAccessType & ClientSyncAccessCode.HasBasicAccess) > 0)
                    {
                        requestResult = true;
                    }

                    break;
                }
            case ConsoleLiveSyncMode.HasPermissionAccess:
                {
                    if ((request.ClientSyncServiceAccessType & ClientSyncAccessCode.HasPermissionAccess) > 0)
                    {
                        requestResult = true;
                    }

                    break;
                }
            case ConsoleLiveSyncMode.HasIntegratorAccess:
                {
                    if ((request.ClientSyncServiceAccessType & ClientSyncAccessCode.HasIntegratorAccess) > 0)
                    {
                        requestResult = true;
                    }

                    break;
                }
            case ConsoleLiveSyncMode.HasAllAccess:
                {
                    if ((request.ClientSyncServiceAccessType & ClientSyncAccessCode.HasAllAccess) > 0)
                    {
                        requestResult = true;
                    }

                    break;
                }
        }


        return (requestState, requestResult);
    }
}
