/*
 * Picks a Smileys value from a bool: Smile for true, Frown for false. Null or non-bool input logs
 * a warning and gives Frown. ConvertBack ignores its input and returns Meh.
 */
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;

namespace PrinoVex.Converters
{
  public class BoolToSmileyConverter : IValueConverter
  {
    readonly ILogger<BoolToSmileyConverter> _Log;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || value.GetType() != typeof(bool))
      {
        _Log.LogWarning("Value is null or not of type bool.");
        return Smileys.Frown;
      }

      return (bool)value ? Smileys.Smile : Smileys.Frown;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (_Log.IsEnabled(LogLevel.Information))
        _Log.LogInformation("Not implemented yet...");

      return Smileys.Meh;
    }
  }
}
