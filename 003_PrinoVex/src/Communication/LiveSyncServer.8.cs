/*
 * Broadcasts a message to the live sync server's connected clients and handles what they send
 * back. Send adds an "<EOM>" marker and encodes the message. For each connected client it first
 * reads any bytes already waiting and hands them to ProcessRequest, then writes the encoded
 * message. ProcessRequest decodes those bytes with the communications password and either treats
 * them as an authentication reply or forwards them to the live sync client.
 * CheckForSwitchClientOrServer reports an exception back through the given request, or switches
 * the app to client mode when it gets neither a request nor an exception.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Newtonsoft.Json;
using Plugin.Maui.Biometric;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using static PrinoVex.Database.Queries.Queries;

namespace PrinoVex.Communication;

partial class LiveSyncServer
{
    /// <summary>
    /// The switch happens only when both arguments are null; with an exception it reports and
    /// returns, and with only a request it does nothing.
    /// </summary>
    public async void CheckForSwitchClientOrServer(RequestLiveSyncClientConnect request, Exception ex = null)
    {
        if (ex is not null)
        {
            if (request is not null)
            {
                var message = ex.ReturnRelevantExceptionMessage();
                // Falls back to fixed text when the extracted exception message is blank.
                if (string.IsNullOrWhiteSpace(message))
                {
                    message = "Call from Client";
                }
                await request.SendException(App.Engine.CommunicationsPassword, new RequestLiveSyncClientConnect("LiveEventClient", $"CheckForSwitchClientOrServer-{ex.Message}-{message}"));
            }
            return;
        }
        if (request is null)
        {
            // Waits three seconds before switching to client mode.
            await Task.Delay(3000);
            await App.Engine.LiveSyncClient.SwitchToClient(new RequestLiveSyncClientConnect("LiveEventClient", "CheckForSwitchClientOrServer2"));
        }
    }  

    async void Send(string messageUsed, string requestId)
    {
        try
        {
            // ProcessRequest cuts incoming text at this same marker, so the marker shows where one
            // message ends.
            messageUsed += "<EOM>";

            var messageToBeSend = messageUsed.ToRequestStringBytes();
            for (int x = 0; x < _activeClients.Count; x++)
            {
                var client = _activeClients[x];
                if (client.Connected)
                {
                    var readValue = 130021;
                    var hasManagedToSend = false;
                    try
                    {
                        var clientReader = new StreamReader(client.GetStream());
                        // Pending data is drained before writing, so replies already waiting reach
                        // ProcessRequest first; each read of up to 60000 bytes is processed on its
                        // own.
                        do
                        {
                            var buffer = new Byte[60000];
                            while (client.Available > 0)
                            {
                                readValue = await clientReader.BaseStream.ReadAsync(buffer, 0, buffer.Length);
                                if (readValue > 0)
                                {
                                    ProcessRequest(messageUsed, buffer, readValue, client);
                                }
                                buffer = new Byte[60000];
                            }

                        } while (client.Available > 0);

                        if (client.Connected)
                        {
                            var stream = client.GetStream();
                            stream.Write(messageToBeSend, 0, messageToBeSend.Length);
                            stream.Flush();
                            hasManagedToSend = true;
                        }

                    }
                    catch(Exception ex)
                    {
                        // A failure is reported and the loop goes on to the next client.
                        CheckForSwitchClientOrServer(new RequestLiveSyncClientConnect("LiveEventClient", $"Send:Loop-{ex.Message}-{requestId}"), ex);
                    }
                    CheckForSwitchClientOrServer(new RequestLiveSyncClientConnect("LiveEventClient", "Send"));
                }
            }
        }
        catch (Exception ex)
        {
        }
    }

    internal async Task ProcessRequest(string messageUsed, byte[] buffer, int readValue, TcpClient client)
    {
        // Encoding.Unicode is UTF-16, two bytes per character, so a read of 10 bytes gives 5
        // characters.
        var message = System.Text.Encoding.Unicode.GetString(buffer, 0, readValue);
        if (message.Contains("<EOM>"))
        {
            // This keeps only the text before the first "<EOM>" marker.
            message = message.Substring(0, message.IndexOf("<EOM>"));
        }
        var result = message.FromRequestStringBytes(message.Length, CommunicationsPassword);
        if (result == "Authenticated")
        {
            UpdateConnectedClientId(result);
            await Task.Delay(50);
            // The message is written straight back to this client only when the active client list
            // is empty.
            if (_activeClients.Count == 0)
            {
                await Task.Delay(50);
                client.GetStream().Write(messageUsed.ToRequestStringBytes(), 0, messageUsed.ToRequestStringBytes().Length);
                client.GetStream().Flush();
            }
        }
        else
        {
            // Any decoded result other than "Authenticated" goes to the live sync client.
            await App.Engine.LiveSyncClient.SendResponse(result);
        }
    }
}
