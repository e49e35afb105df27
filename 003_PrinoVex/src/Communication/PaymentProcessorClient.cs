/*
 * Exchanges wallet, wallet transaction history and sales history data with a remote payment
 * processor over the inherited SyncClient connection. The public methods package data as JSON in a
 * ClientServerRequest stamped with the engine's communications password and the remote and local
 * IPs, then queue it. Incoming text goes through Receive, is dropped unless its token matches that
 * password, and is dispatched on RequestID to engine update methods. The overridden send and
 * receive hooks report each phase to App.Engine so it can track the processor link's activity.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using System.Net;

namespace PrinoVex.Communication
{
    internal class PaymentProcessorClient: SyncClient, IClient
    {
        private readonly ILogger<PaymentProcessorClient> _Log = App.Engine.LogFactory.CreateLogger<PaymentProcessorClient>();

        protected override async Task ProcessResponse(ValueTuple<string, bool> result)
        {
            // The engine is told a receive has begun before parsing, and the finally block reports
            // completion on every exit path, including the early returns below.
            App.Engine.PaymentProcessorReceivingData();
            try
            {
                ClientServerRequestResponse? reply = Receive(result.Item1);

                if (reply == null)
                {
                    App.Engine.PaymentProcessorReceiveCompleted();
                    return;
                }

                // The reply's token must compare equal to the engine's communications password;
                // otherwise the reply is logged and ignored.
                if (App.Engine.CommunicationsPassword.CompareTo(reply.AuthenticationToken) != 0)
                {
                    _Log.LogDebug("(" + _RemoteIP + ") Authentication token mismatch.");
                    return;
                }

                _Log.LogDebug("(" + _RemoteIP + ") Received response: " + reply.RequestID);
                switch (reply.RequestID)
                {
                    case "Response_KeepAlive":
                        _Log.LogDebug("Keep alive received from server(" + _RemoteIP + "): " + reply.Data);
                        break;
                    case "Response_GetWallet":
                        _Log.LogDebug(reply.RequestID + " received from server(" + _RemoteIP + "): " + reply.Data);
                        var w = JsonConvert.DeserializeObject<Wallet>(reply.Data) ?? new Wallet();
                        // A wallet with an empty MemberRowGuid, including the blank one used when
                        // the JSON deserializes to null, is not passed to the engine.
                        if (w.MemberRowGuid == Guid.Empty) break;
                        App.Engine.UpdateWallet(w);
                        break;
                    case "Response_SaveWalletTransactionHistory":
                        _Log.LogDebug(reply.RequestID + " received from server(" + _RemoteIP + "): " + reply.Data);
                        var wth = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(reply.Data) ?? new List<WalletTransactionHistory>();
                        // If any item has an empty MemberRowGuid, the whole batch is discarded:
                        // for a list of three where the second is empty, none are saved.
                        foreach (var item in wth)
                        {
                            if (item.MemberRowGuid == Guid.Empty) return;
                        }
                        // The second argument is true for the batch returned by the server.
                        App.Engine.PP_UpdateWalletTransactionHistory(wth, true);
                        break;
                    case "Response_SaveSalesDataHistory":
                        _Log.LogDebug("{requestID} received from server({remoteIP}): {data}", reply.RequestID, _RemoteIP, reply.Data);
                        var sdh = JsonConvert.DeserializeObject<SalesDataHistory>(reply.Data) ?? new SalesDataHistory();
                        if (sdh.MemberRowGuid == Guid.Empty) break;
                        App.Engine.PP_UpdateSalesDataHistory(sdh, true);
                        break;
                    case "Response_Request_PPC_Connect":
                        _Log.LogDebug("({remoteIP}) PPC Connect: ", _RemoteIP, reply.Data);
                        break;
                    case "Response_ConnectionOpen":
                        _Log.LogDebug("({remoteIP}) Connection opened: ", _RemoteIP, reply.Data);
                        break;
                    case "Response_CCDTAS":
                        // This reply stops the keep-alive timer inherited from the base client.
                        _KeepAliveTimer.Cancel();
                        _Log.LogDebug("({ip}): {data}", _RemoteIP, reply.Data);
                        break;
                    case "Response_Application_Shutdown":
                        _Log.LogDebug("({ip}): {data}", _RemoteIP, reply.Data);
                        break;
                    default:
                        // Unrecognised request IDs show the raw received text in an alert; the
                        // call is marshalled to the main thread because page UI cannot be touched
                        // from the network task.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await App.Page.DisplayAlertAsync("Server request unknown: \r\n\r\n", result.Item1, "Okay");
                        });
                        break;
                }
            }
            catch (Exception e)
            {
                _Log.LogError(e, "");
            }
            finally
            {
                App.Engine.PaymentProcessorReceiveCompleted();
                _Log.LogDebug("(" + _RemoteIP + ") Finished processing message...");
                // The ready flag is set on every outcome, including exceptions and rejected
                // tokens, so one bad message does not block the queue.
                _ReadyForNextcommand = true;
            }
        }

        public void GetWallet(Guid memberRowGuid)
        {
            // In stand-alone mode nothing is queued, so no matching response will arrive.
            if (App.Engine.IsStandAlone) return;
            _Log.LogDebug("(" + _RemoteIP + ") Adding to queue: GetWallet");
            // The final false argument is passed the same way by all three request methods; the
            // reply comes back through ProcessResponse as Response_GetWallet.
            AddToQueue(new ClientServerRequest(
                App.Engine.CommunicationsPassword,
                _RemoteIP, _LocalIP)
            { Request = "GetWallet", Data = memberRowGuid.ToString() }, false);
        }

        public void SaveWalletTransactionHistory(List<WalletTransactionHistory> walletTransactionHistory)
        {
            if (App.Engine.IsStandAlone) return;
            _Log.LogDebug("(" + _RemoteIP + ") Adding to queue: SaveWalletTransactionHistory");
            // The whole list is sent as one JSON array; the server's answer is expected as
            // Response_SaveWalletTransactionHistory carrying a list in the same shape.
            AddToQueue(new ClientServerRequest(
                App.Engine.CommunicationsPassword,
                _RemoteIP, _LocalIP)
            { Request = "SaveWalletTransactionHistory", Data = JsonConvert.SerializeObject(walletTransactionHistory) }, false);
        }

        public void SaveSalesDataHistory(SalesDataHistory salesDataHistory)
        {
            if (App.Engine.IsStandAlone) return;
            _Log.LogDebug("(" + _RemoteIP + ") Adding to queue: SaveSalesDataHistory");
            AddToQueue(new ClientServerRequest(
                App.Engine.CommunicationsPassword,
                _RemoteIP, _LocalIP)
            { Request = "SaveSalesDataHistory", Data = JsonConvert.SerializeObject(salesDataHistory) }, false);
        }

        protected override void SendStarted()
        {
            // The base behaviour runs first, then the engine is notified that data is being sent;
            // SendCompleted follows the same order.
            base.SendStarted();
            App.Engine.PaymentProcessorSendingData();
        }

        protected override void SendCompleted()
        {
            base.SendCompleted();
            App.Engine.PaymentProcessorSendCompleted();
        }

        protected override async Task ClientAsync(IPAddress ip, int port, CancellationToken token)
        {
            // Only when this instance holds both the payment processor and hub processor roles
            // does it first ask the remote side to connect, before starting the base connection
            // loop.
            if (App.Engine.IsPaymentProcessor && App.Engine.IsHubProcessor)
                RequestClientToConnect("Request_PPC_Connect");
            await base.ClientAsync(ip, port, token);
        }
    }
}
