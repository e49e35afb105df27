// Stand-in for Mollie.Api, a billing service that can't be had here: it creates payments and answers
// their status, and every payment stays "open" (unpaid). Only a test's own call to
// PaymentClient.SetStatus changes that.
using Mollie.Api.Models;
using Mollie.Api.Models.Payment.Request;
using Mollie.Api.Models.Payment.Response;
using Mollie.Api.Models.Url;

namespace Mollie.Api.Models
{
    public partial record Amount(string Currency, string Value)
    {
        public Amount(string currency, decimal value) : this(currency, value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)) { }
    }
}

namespace Mollie.Api.Models.Url
{
    public partial class UrlLink
    {
        public string Href { get; set; } = "";
        public string Type { get; set; } = "text/html";
    }
}

namespace Mollie.Api.Models.Payment.Request
{
    public partial class PaymentRequest
    {
        public Amount Amount { get; set; } = new("EUR", 0m);
        public string Description { get; set; } = "";
        public string RedirectUrl { get; set; } = "";
        public string? Method { get; set; }
    }
}

namespace Mollie.Api.Models.Payment.Response
{
    public partial class PaymentResponseLinks
    {
        public UrlLink? Checkout { get; set; }
    }

    public partial class PaymentResponse
    {
        public string Id { get; set; } = "";
        public string Status { get; set; } = "open";
        public Amount Amount { get; set; } = new("EUR", 0m);
        public string Description { get; set; } = "";
        public PaymentResponseLinks Links { get; set; } = new();
    }
}

namespace Mollie.Api.Client
{
    public partial class PaymentClient : IDisposable
    {
        private static readonly Dictionary<string, PaymentResponse> Payments = [];

        public PaymentClient(string apiKey, HttpClient? httpClient = null) { ApiKey = apiKey; }
        public string ApiKey { get; }

        public Task<PaymentResponse> CreatePaymentAsync(PaymentRequest request)
        {
            string id = "tr_" + Guid.NewGuid().ToString("N")[..10];
            PaymentResponse payment = new()
            {
                Id = id,
                Amount = request.Amount,
                Description = request.Description,
                Links = new PaymentResponseLinks { Checkout = new UrlLink { Href = "https://payments.invalid/checkout/" + id } },
            };
            lock (Payments) Payments[id] = payment;
            return Task.FromResult(Copy(payment));
        }

        public Task<PaymentResponse> GetPaymentAsync(string paymentId, bool testmode = false)
        {
            lock (Payments)
                return Task.FromResult(Payments.TryGetValue(paymentId, out PaymentResponse? payment)
                    ? Copy(payment) : throw new InvalidOperationException("No payment " + paymentId));
        }

        public Task CancelPaymentAsync(string paymentId, bool testmode = false)
        {
            lock (Payments)
                if (Payments.TryGetValue(paymentId, out PaymentResponse? payment) && payment.Status == "open") payment.Status = "canceled";
            return Task.CompletedTask;
        }

        /// <summary>For a test only: sets a payment's status, as the payer and the bank would.</summary>
        public static void SetStatus(string paymentId, string status)
        {
            lock (Payments) Payments[paymentId].Status = status;
        }

        private static PaymentResponse Copy(PaymentResponse p) => new() { Id = p.Id, Status = p.Status, Amount = p.Amount, Description = p.Description, Links = p.Links };

        public void Dispose() { }
    }
}
