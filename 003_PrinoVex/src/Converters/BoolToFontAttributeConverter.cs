/*
 * Turns a bool into font attributes for bindings: bold for true, none for false. Null or non-bool
 * input is logged as a warning and also gives none, and ConvertBack always returns none.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;

namespace PrinoVex.Converters
{
  public class BoolToFontAttributeConverter : IValueConverter
  {
    readonly ILogger<BoolToFontAttributeConverter> _Log;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || value is not bool)
      {
        // Null is passed to the log as the text "null", so the message template always gets a
        // value.
        _Log.LogWarning("Invalid value passed to BoolToFontAttributeConverter: {Value}", value ?? "null");
        return FontAttributes.None;
      }

      return (bool)value ? FontAttributes.Bold : FontAttributes.None;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (_Log.IsEnabled(LogLevel.Information))
        _Log.LogInformation("Not implemented yet...");

      return FontAttributes.None;
    }
  }
}
