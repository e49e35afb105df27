using System.Globalization;

namespace PrinoVex.Converters
{
  public class BoolToYesNoConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Null and non-bool values show "n/a" instead of a yes/no label.
      if (value == null || value.GetType() != typeof(bool))
        return "n/a";

      return (bool)value ? "Ja" : "Nee";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Only a string equal to "Ja" or "yes", ignoring case, maps back to true. Anything else is false.
      if (value == null || value.GetType() != typeof(string))
        return false;

      string str = value.ToString();

      if (string.IsNullOrWhiteSpace(str))
        return false;

      return str.Equals("Ja", StringComparison.OrdinalIgnoreCase) || str.Equals("yes", StringComparison.OrdinalIgnoreCase) ? true : false;
    }
  }
}
