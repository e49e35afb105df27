/*
 * Reads one length-prefixed JSON request from a connected TCP client, passes it through
 * CheckClientRequest, and answers some request types with a serialized response through Send. Data
 * flows as a 4-byte little-endian length, a bounded body, UTF-8 text, a ClientServerRequest, then
 * a branch on the upper-cased request name. Errors during dispatch are reported to AnalyticsHelper
 * and answered with an error reply. Errors anywhere else are logged and shown through
 * DisplayAlert.
 */
using PrinoVex.Communication.Constants;
using PrinoVex.Communication.Extensions;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private async Task HandleClient(TcpClient client)
        {
            #region MethodVariable
            string handleClient = "HandleClient";
            string debugMessage = "";
            string received = "";
            Exception exception;
            string message = "";
            RequestLiveSyncClientConnect clientConnectRequest;
            #endregion
            _Log.LogDebug("[{CALLING_METHOD}] Started", handleClient);
            try
            {
                // WaitOne(0) polls the shutdown event without blocking, so no read starts once
                // shutdown has been signalled.
                if (client == null || !client.Connected || m_shutdownEvent.WaitOne(0))
                {
                    return;
                }
                NetworkStream stream = client.GetStream();
                byte[] length = new byte[4];
                // ReadExactlyAsync throws if the stream ends before four bytes arrive, and the
                // outer catch handles that.
                await stream.ReadExactlyAsync(length, 0, 4);
                // The prefix is read as little-endian, so big-endian hosts reverse it first; bytes
                // 10 00 00 00 give 16 on either host.
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(length);
                }
                int messageLength = BitConverter.ToInt32(length, 0);
                // Zero, negative or too-large lengths are rejected before the buffer is allocated;
                // the method then calls UDPClient.Announce and returns without replying.
                if (messageLength <= 0 || messageLength > Constants.Server.MAX_MESSAGE_SIZE)
                {
                    UDPClient.Announce();
                    return;
                }
                byte[] all = new byte[messageLength];
                await stream.ReadExactlyAsync(all, 0, messageLength);
                string str = Encoding.UTF8.GetString(all, 0, all.Length);
                received = str;
                // A JSON body of "null" yields a null request, which is reported and dropped,
                // while malformed JSON throws into the outer catch.
                ClientServerRequest request = JsonConvert.DeserializeObject<ClientServerRequest>(received);
                if (request == null)
                {
                    AnalyticsHelper.EmptyClientServerRequest(received, true);
                    return;
                }
                if (_Log.IsEnabled(LogLevel.Debug))
                {
                    _Log.LogDebug("[{CALLING_METHOD}] request [{REQUEST}]", handleClient, request.Request);
                }
                // Only a non-null result lets the request be dispatched; CheckClientRequest also
                // receives the raw text and the stream.
                clientConnectRequest = await CheckClientRequest(request, str, stream);
                if (clientConnectRequest != null)
                {
                    try
                    {
                        // Signalled for every request that passed CheckClientRequest, before any
                        // branch runs.
                        m_messageReceived.Set();
                        // Upper-casing makes matching case-insensitive for the client, so the
                        // RequestType constants must be upper case; a null Request throws here and
                        // takes the inner catch.
                        string str2 = request.Request.ToUpper();
                        if (str2 == RequestType.COMMUNICATIONID)
                        {
                            UpdateCommunicationID();
                        }
                        else if (str2 == RequestType.REQUESTPASSWORD)
                        {
                            message = App.Engine.CommunicationsPassword;
                        }
                        else if (str2 == RequestType.REQUESTVERSION)
                        {
                            message = (await SettingsDatabase.Instance().GetSettingAsync(Constants.Setting.CurrentBasisVersion)).sValue1;
                        }
                        else if (str2 == RequestType.WELCOMEMESSAGE)
                        {
                            message = AppData.BasisName;
                        }
                        else if (str2 == RequestType.REQUESTUPDATE)
                        {
                            AppUpdate();
                        }
                        else if (str2 == RequestType.PING)
                        {
                            message = "Pong";
                        }
                        // COMMUNICATIONID, REQUESTUPDATE, unknown types and a blank version
                        // setting leave message empty, so no reply is sent.
                        if (message.IsNotBlank())
                        {
                            // The reply echoes the request name, so PING gets RequestID
                            // "Response_PING" with Data "Pong".
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + request.Request,
                                Data = message
                            }), "Response_" + request.Request);
                        }
                    }
                    catch (Exception value3)
                    {
                        _Log.LogError("[{CALLING_METHOD}] EXCEPTION [{EXCEPTION}]", handleClient, value3);
                        // Collects the message and stack trace, adding the inner exception's
                        // message and trace only when one exists.
                        string detail = "EXCEPTION[" + value3.Message + "] [" + value3.StackTrace + "]" + ((value3.InnerException != null) ? (" INNER[" + value3.InnerException?.Message + "] INNERTrace [" + value3.InnerException?.StackTrace + "]") : "");
                        string empty = string.Empty;
                        exception = value3;
                        if (exception.Message.IsNotBlank())
                        {
                            // The tag passed to analytics is "EXCEPTION" only when the message is
                            // non-blank, otherwise it stays empty.
                            empty += "EXCEPTION";
                        }
                        AnalyticsHelper.EmptyClientServerRequest(received, true, detail, empty);
                        // The client still gets a reply, carrying the exception message as its
                        // error text.
                        SendClientServerRequest(received, request, $"Error: {exception.Message}");
                    }
                }
                else
                {
                    // Reached when CheckClientRequest returns null; the raw data is logged and a
                    // sound from the Resources folder is played.
                    debugMessage += $"Motion Detected - Raw Data [{received}] Shooter Empty.";
                    _Log.LogDebug("[{CALLING_METHOD}] [{DEBUG_MESSAGE}]", handleClient, debugMessage);
                    ISoundManager.Play("brivevio_alarm_beep_capture.mp3", FolderType.Resources);
                }
            }
            catch (Exception value4)
            {
                _Log.LogError("[{CALLING_METHOD}] Exception [{Exception}]", handleClient, value4);
                AnalyticsHelper.EmptyClientServerRequest(received, true);
                // The alert shows the inner exception's details when it has a non-blank message,
                // otherwise the outer exception's details.
                Exception innerException = value4.InnerException;
                exception = innerException;
                if (exception != null && exception.Message.IsNotBlank())
                {
                    await DisplayAlert("InitDatabaseSend Inner Exception", value4.InnerException?.AllExceptions() ?? "");
                }
                else
                {
                    await DisplayAlert("InitDatabaseSend Exception", value4.AllExceptions());
                }
            }
        }
    }
}
