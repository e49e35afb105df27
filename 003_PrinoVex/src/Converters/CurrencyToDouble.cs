/*
 * Formats a number as currency text and parses such text back into a double, treating the last two
 * digits as cents. Bad input in either direction yields an empty string or 0.0 instead of an
 * exception.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;

namespace PrinoVex.Converters
{
  /// <summary>
  /// Current currency converter.
  /// </summary>
  public class CurrencyToDouble : IValueConverter
  {
    readonly ILogger<CurrencyToDouble> _Log;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return string.Empty;

      string euro = value.ToString();

      if (string.IsNullOrWhiteSpace(euro))
        euro = "0";

      object result;

      try
      {
        // Parsing and the "C" format use the current thread culture, not the culture argument.
        // Blank input was replaced by "0" above, so it shows as zero currency.
        double curr = double.Parse(euro);
        result = curr.ToString("C");
      }
      catch (Exception x)
      {
        _Log.LogError(x, "Failed to convert a string to a double value.");
        return string.Empty;
      }

      return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return 0.0d;

      string euro = value.ToString();

      if (string.IsNullOrWhiteSpace(euro))
        return 0.0d;

      // Every non-digit is dropped, including separators and a minus sign, so "€ 12,34" becomes
      // "1234" and then 12.34, while "12" becomes 0.12.
      string digits = System.Text.RegularExpressions.Regex.Replace(euro, @"\D", "");

      if (digits.Length == 0)
        return 0.0d;

      if (!double.TryParse(digits, out double curr))
        return 0.0d;

      if (curr <= 0d)
        return 0.0d;

      double dbl = curr / 100;

      return dbl;
    }
  }
}
