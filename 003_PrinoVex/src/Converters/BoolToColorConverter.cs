/*
 * Turns a bool into a text colour for bindings: true gives black, and false, null or any non-bool
 * value gives the grey #8F8F8F. ConvertBack ignores its input and returns grey.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;

namespace PrinoVex.Converters
{
  public class BoolToColorConverter : IValueConverter
  {
    readonly ILogger<BoolToColorConverter> _Log;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The exact runtime type is compared, so only a boxed bool reaches the black-or-grey choice.
      if (value == null || value.GetType() != typeof(bool))
        return Color.FromArgb("#8F8F8F");

      return (bool)value ? Color.FromArgb("#000000") : Color.FromArgb("#8F8F8F");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (_Log.IsEnabled(LogLevel.Information))
        _Log.LogInformation("Not implemented yet...");

      return Color.FromArgb("#8F8F8F");
    }
  }
}
