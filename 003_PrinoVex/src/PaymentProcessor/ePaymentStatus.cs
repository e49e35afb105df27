using PrinoVex.Models;

namespace PrinoVex.PaymentProcessor
{

    /// <summary>
    /// Member names are kept lowercase in the same spelling as Mollie's payment status strings.
    /// not_started is value 0, so a default or unset status reads as a payment that does not exist
    /// yet rather than as open. The other members follow in declared order, so inserting one shifts
    /// every later numeric value.
    /// </summary>
    public enum EnumPaymentStatus
    {
        /// <summary>
        /// Payment does not exist yet
        /// </summary>
        not_started,

        /// <summary>
        /// The payment has just been created. The initial state for every payment.
        /// </summary>
        open,

        /// <summary>
        /// The customer started the payment process on Mollie’s hosted checkout page, though they didn’t complete it just yet. More info.
        /// </summary>
        pending,

        /// <summary>
        /// The payment was authorized by the customer, though you have to manually capture the payment or it will automatically be captured after 7 days. Only available for credit cards and PayPal.
        /// </summary>
        authorized,

        /// <summary>
        /// The payment has been paid. In test mode, the payment status will reset to open after one minute, so you can retry the payment process.
        /// </summary>
        paid,

        /// <summary>
        /// The payment was canceled, either by you or the customer. Not available for Belfius Pay Button, Direct debit, iDEAL, Giropay, KBC/CBC payment button, Przelewy24 and Bank transfer payments.
        /// </summary>
        canceled,

        /// <summary>
        /// The customer didn’t complete the payment on Mollie’s hosted checkout page within 15 minutes and the payment failed. Not available for Belfius Pay Button, Direct debit, Giropay, KBC/CBC payment button and Przelewy24 payments.
        /// </summary>
        expired,

        /// <summary>
        /// Something went wrong while processing the payment by Mollie. This rarely happens.
        /// </summary>
        failed
    }

}
