using PrinoVex.Helpers;
using NetMQ;
using Newtonsoft.Json;
using System.Net;
using PrinoVex.Communication.Models;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// Encrypts the message with the given salt and sends it as the reply.
    /// </summary>
    public void LiveSyncReceiving(String message, String salt)
    {
        App.Engine.LiveSyncReceiving();
        // With no response socket nothing is sent, but the engine status calls before and after
        // still run.
        _ResponseSocket?.SendFrame(BrivevioCrypto.EncryptString(message, App.Engine.CommunicationsPassword, salt));
        App.Engine.LiveSyncReceiveCompleted();
        App.Engine.LiveSyncSending();
    }

	    Models.ClientServerRequest DecodeClientServerRequest(string message)
    {
        // Decrypt the bytes previously encrypted with our common password.
        string request = BrivevioCrypto.DecryptString(message, App.Engine.CommunicationsPassword);
        App.Engine.LiveSyncSendCompleted();
        // A JSON "null" body yields an empty request with IPAddress.None addresses instead of
        // null, so callers always get an object.
        return JsonConvert.DeserializeObject<Models.ClientServerRequest>(request) ?? new ClientServerRequest("", IPAddress.None, IPAddress.None);
    }
}
