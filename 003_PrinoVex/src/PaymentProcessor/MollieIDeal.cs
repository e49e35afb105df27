/*
 * Creates an iDEAL payment in euros through the Mollie payment client, returns its checkout link,
 * and then polls the payment's status on a background task, raising PaymentStatusChanged for each
 * status it recognises. Create builds the client lazily and starts the monitor with the token of
 * the current cancellation source. CancelPayment asks Mollie to cancel the last payment, cancels
 * that token and swaps in a fresh source, so a later Create gets an uncancelled token. Dispose
 * cancels and disposes the source, so the instance should not be reused afterwards. Handlers run
 * on the monitor's task, not on the caller's thread.
 */
#region Using Directives

using PrinoVex.PaymentProcessor.Models;

using Microsoft.Extensions.Logging;
using Mollie.Api.Client;
using Mollie.Api.Models;
using Mollie.Api.Models.Payment;
using Mollie.Api.Models.Payment.Request;
using Mollie.Api.Models.Payment.Response;
using Mollie.Api.Models.Url;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
#endregion

namespace PrinoVex.PaymentProcessor;
internal class MollieIDeal : IDisposable
{
    #region Variables

    private readonly ILogger<MollieIDeal> _Log = App.Engine.LogFactory.CreateLogger<MollieIDeal>();
    /// <summary>
    /// Each monitor takes this source's token when it starts. The source is replaced after every
    /// cancel, so a monitor started earlier keeps the old, cancelled token.
    /// </summary>
    private CancellationTokenSource _Mollie_CTS = new();

    public event PaymentStatus? PaymentStatusChanged;
    /// <summary>
    /// Holds the id of the most recently created payment only, so a second Create changes which
    /// payment CancelPayment cancels.
    /// </summary>
    private string _PaymentResponseID;
    private Task _PaymentMonitor;
    private PaymentClient _PaymentClient;

    public delegate void PaymentStatus(MollieIDeal source, MollieIDealEventArgs args);
    #endregion Variables

    #region Methods

    /// <summary>
    /// iDealLinkValid is set to true only when Mollie returned a checkout link. Any exception from
    /// the request is caught and its message is copied into ErrorMessage instead of being thrown.
    /// </summary>
    public async Task<MollieIDealResponse> Create(decimal amount, string desription, string redirectUrl)
    {
        var iDeal = new MollieIDealResponse();
        if (App.Engine.InternetAvailable)
        {
            try
            {
                // An empty or whitespace redirectUrl falls back to the configured success page.
                if (string.IsNullOrWhiteSpace(redirectUrl))
                {
                    redirectUrl = App.Engine.MollieWebSuccess;
                }

                var paymentRequest = new PaymentRequest
                {
                    Amount = new Amount("EUR", amount),
                    Description = desription,
                    RedirectUrl = redirectUrl,
                    Method = "ideal"  // Specify the payment method as "iDEAL"
                };

                // The client is created once and reused by later calls and by every monitor.
                // Dispose releases it.
                if (_PaymentClient == null)
                {
                    _PaymentClient = new PaymentClient(App.Engine.MollieKey, new HttpClient());
                }

                PaymentResponse? result = await _PaymentClient.CreatePaymentAsync(paymentRequest);

                // Without a checkout link, no monitor is started and the payment id is not stored.
                if (result.Links.Checkout != null)
                {
                    iDeal.iDealLink = result.Links.Checkout.Href;
                    _PaymentResponseID = result.Id;
                    // Start a task to monitor the iDeal payment asynchronously.
                    _PaymentMonitor = StartMonitoring(_PaymentClient, _PaymentResponseID, _Mollie_CTS.Token);

                    if (_Log.IsEnabled(LogLevel.Information))
                    {
                        _Log.LogInformation("iDeal link: {iDealLink}",
                            iDeal.iDealLink
                        );
                    }

                    iDeal.iDealLinkValid = true;
                }
                else
                {
                    iDeal.ErrorMessage = "Unable to retrieve iDeal link from online payment processor.";
                    iDeal.iDealLinkValid = false;
                }

                return (iDeal);
            }
            catch (Exception ex)
            {
                iDeal.ErrorMessage = ex.Message;
                iDeal.iDealLinkValid = false;
                return iDeal;
            }
        }

        // When no internet connection is reported, Mollie is not contacted, no monitor starts and
        // no error text is set.
        return new MollieIDealResponse();
    }

    public async Task CancelPayment()
    {
        // The cancel request is always sent with test mode off.
        bool testmode = false;
        if (_PaymentClient != null)
        {
            try
            {
                await _PaymentClient.CancelPaymentAsync(_PaymentResponseID, testmode);
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Error cancelling Mollie iDeal payment.");
            }
        }

        // The token is cancelled even when no client exists or the remote cancel failed, so a
        // running monitor stops in every case.
        _Mollie_CTS.Cancel();
        _Mollie_CTS = new CancellationTokenSource();
    }

    /// <summary>
    /// Releases the resources used by the current instance of the MollieIDeal class.
    /// </summary>
    /// <remarks>This method should be called when the MollieIDeal instance is no longer needed to ensure
    /// that any unmanaged resources are properly released and to prevent memory leaks. After calling Dispose, the
    /// instance should not be used further.</remarks>
    public void Dispose()
    {
        _Mollie_CTS.Cancel();
        _Mollie_CTS.Dispose();

        // The monitor runs on until its loop sees the cancel; only a finished task can be disposed.
        if (_PaymentMonitor?.IsCompleted == true)
        {
            _PaymentMonitor.Dispose();
        }
        _PaymentClient?.Dispose();
    }

    /// <summary>
    /// Wraps an async lambda in a cold Task&lt;Task&gt;, starts it, and returns the unwrapped inner
    /// task, which completes only when the polling loop ends. The token is checked only between
    /// polls, because GetPaymentAsync and Task.Delay do not receive it. A cancel therefore takes
    /// effect after the current poll and delay finish. An exception from GetPaymentAsync ends the
    /// loop and faults the returned task.
    /// </summary>
    Task StartMonitoring(PaymentClient paymentClient, string id, CancellationToken token)
    {
        // This task will run asynchronously, monitoring the iDeal payment status.
        var monitoringTask = new Task<Task>(async () =>
        {
            bool finished = false;
            while (!finished && !token.IsCancellationRequested)
            {
                var paymentResponse = await paymentClient.GetPaymentAsync(id);
                switch (paymentResponse.Status)
                {
                    // Paid, failed, expired and canceled are final: they set finished and stop
                    // polling. Pending, authorized and open are reported again on every poll.
                    case "paid":
                        PaymentStatusChanged?.Invoke(this, new MollieIDealEventArgs() { Status = EnumPaymentStatus.paid, PaymentCompleted = true, Terminated = false });
                        finished = true;
                        break;

                    case "failed":
                        PaymentStatusChanged?.Invoke(this, new MollieIDealEventArgs() { Status = EnumPaymentStatus.failed, PaymentCompleted = false, Terminated = true });
                        finished = true;
                        break;

                    case "expired":
                        PaymentStatusChanged?.Invoke(this, new MollieIDealEventArgs() { Status = EnumPaymentStatus.expired, PaymentCompleted = false, Terminated = true });
                        finished = true;
                        break;

                    case "canceled":
                        PaymentStatusChanged?.Invoke(this, new MollieIDealEventArgs() { Status = EnumPaymentStatus.canceled, PaymentCompleted = false, Terminated = true });
                        finished = true;
                        break;

                    case "pending":
                        PaymentStatusChanged?.Invoke(this, new MollieIDealEventArgs() { Status = EnumPaymentStatus.pending });
                        break;

                    case "authorized":
                        PaymentStatusChanged?.Invoke(this, new MollieIDealEventArgs() { Status = EnumPaymentStatus.authorized });
                        break;

                    case "open":
                        PaymentStatusChanged?.Invoke(this, new MollieIDealEventArgs() { Status = EnumPaymentStatus.open });
                        break;
                }

                // Polls every 500 ms. For example, a payment that stays open for 10 seconds yields
                // about 20 open events.
                await Task.Delay(500);
            }

            // If the token is cancelled by the time the loop ends, a terminated canceled event is
            // raised, even when Mollie had not reached a final state.
            if (token.IsCancellationRequested)
            {
                PaymentStatusChanged?.Invoke(this, new MollieIDealEventArgs() { Status = EnumPaymentStatus.canceled, PaymentCompleted = false, Terminated = true });
            }
        });

        monitoringTask.Start();
        return monitoringTask.Unwrap();
    }
    #endregion
}
