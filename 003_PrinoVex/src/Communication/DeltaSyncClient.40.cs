/*
 * Adds a send that pauses briefly, then passes the message to the inherited SendMessage and
 * returns its response.
 */
using System;
using System.Text.Json;
using System.Net.Sockets;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Ammunition = PrinoVex.Database.Models.Ammunition;

namespace PrinoVex.Communication;

internal class DeltaSyncClient : SyncClient, IClient
{
    public new async Task<MessageResponse?> SendMessageWithDelayStart(string message)
    {
        // Fixed 100 ms wait that does not block the calling thread.
        await Task.Delay(100);
        return await SendMessage(message);
    }
}
