using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrinoVex.PaymentProcessor.Models;

/// <summary>
/// Represents the iDeal-specific response from Mollie containing bank information.
/// </summary>
public class MollieIDealResponse {
    public string IssuerId { get; set; } = string.Empty;
    /// <summary>
    /// Marks whether this bank can be picked for a payment; false unless the response sets it.
    /// </summary>
    public bool Available { get; set; }
    public string IssuerName { get; set; } = string.Empty;
    /// <summary>The payment page to send the payer to, when one was made.</summary>
    public string iDealLink { get; set; } = string.Empty;
    public bool iDealLinkValid { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
}
