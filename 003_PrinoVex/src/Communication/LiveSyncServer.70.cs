/*
 * Sends a UTF-8 message to the connected client's stream and logs success or failure, adding the
 * request id when one is given. RemoteEndPointText supplies the endpoint for the failure log
 * without throwing.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Makaretu.Dns;
using Newtonsoft.Json;
using System.Net.NetworkInformation;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    private async Task Send(string message, string? requestId = null)
    {
        try
        {
            await _stream.WriteAsync(Encoding.UTF8.GetBytes(message), 0, Encoding.UTF8.GetBytes(message).Length);
            // A flush failure also lands in the catch, so success is logged only after the flush
            // completes.
            await _stream.FlushAsync();

            App.Engine.MessageQueue.ServerComplexLog("LiveSync Server", $"Message sent to {_client.Client.RemoteEndPoint?.ToString()}");

            if (!string.IsNullOrEmpty(requestId))
                App.Engine.MessageQueue.ServerComplexLog("LiveSync Server",
                    $"Message with RequestId {requestId} sucesfully sent to {_client.Client.RemoteEndPoint?.ToString()}");
        }

        catch (Exception ex)
        {
            // Errors are logged and swallowed, so callers never see a failed send.
            App.Engine.MessageQueue.ServerComplexLog("LiveSync Server", $"Send Message Error: {ex.Message}");

            if (!string.IsNullOrEmpty(requestId))
                App.Engine.MessageQueue.ServerComplexLog("LiveSync Server",
                    $"Message with RequestId {requestId} could not be sent to {RemoteEndPointText()}");
        }
    }

    private string? RemoteEndPointText()
    {
        try
        {
            return _client.Client?.RemoteEndPoint?.ToString();
        }
        catch (Exception)
        {
            // Null interpolates as empty text in the failure log.
            return null;
        }
    }
}
