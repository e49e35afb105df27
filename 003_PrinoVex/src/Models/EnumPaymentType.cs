
/*
 * Payment methods for a transaction; not_set (zero) is the default value.
 */
namespace PrinoVex.Models;

public enum EnumPaymentType
{
    not_set,
    cash,
    ideal,
    credit,
    depreciated,
    brivevio_sponsored,
    pin,
    PayPal
}
