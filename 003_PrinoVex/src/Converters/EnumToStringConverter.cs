/*
 * Maps an EnumPaymentType to the label text shown for it. A value without a case is logged as an
 * error through the app-wide log factory and gets a fallback label.
 */
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Converters
{
  class EnumToStringConverter
  {
    public static string GetPaymentTypeForLable(EnumPaymentType paymentType)
    {
      switch (paymentType)
      {
        case EnumPaymentType.ideal: return "iDeal";

        case EnumPaymentType.cash: return "Contant";

        case EnumPaymentType.credit: return "Tegoed";

        case EnumPaymentType.brivevio_sponsored: return "BRIVEVIO Gesponsord";

        default:
          {
            App.Engine.LogFactory.CreateLogger("EnumToStringConverter").LogError("Onbekend betaaltype gebruikt in SendPaymentConfirmationEMail: " + paymentType);
            return "Onbekend";
          }

      }

    }
  }
}
