/*
 * Colours text by an int length: values below 16 give black, while 16 or more, null or non-int
 * values give grey #8F8F8F. ConvertBack always returns black.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;

namespace PrinoVex.Converters
{
  public class LengthToColorConverter : IValueConverter
  {
    readonly ILogger<LengthToColorConverter> _Log;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || value.GetType() != typeof(int))
        return Color.FromArgb("#8F8F8F");

      // For example, 15 yields black and 16 yields grey. Zero and negative ints also yield black.
      return 16 > (int)value ? Color.FromArgb("#000000") : Color.FromArgb("#8F8F8F");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (_Log.IsEnabled(LogLevel.Information))
        _Log.LogInformation("Not implemented yet...");

      return Color.FromArgb("#000000");
    }
  }
}
