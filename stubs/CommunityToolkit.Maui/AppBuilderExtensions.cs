// Stand-in for CommunityToolkit.Maui (not served here): the members the app calls, written from
// its callers. Keyboard calls hand on to MAUI 10's own soft-input extensions.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>The toolkit needs no handlers of its own here: the builder is handed back as it is.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long,
        VeryLong,
    }
}

namespace CommunityToolkit.Maui.Core.Platform
{
    public static class KeyboardExtensions
    {
        public static bool IsSoftKeyboardShowing(this ITextInput view) => view.IsSoftInputShowing();

        public static Task<bool> HideKeyboardAsync(this ITextInput view, CancellationToken token = default)
            => view.HideSoftInputAsync(token);
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    using Microsoft.Maui.Graphics;

    public static class ColorConversionExtensions
    {
        public static Color WithRed(this Color color, double red) => new((float)red, color.Green, color.Blue, color.Alpha);

        public static Color WithGreen(this Color color, double green) => new(color.Red, (float)green, color.Blue, color.Alpha);

        public static Color WithBlue(this Color color, double blue) => new(color.Red, color.Green, (float)blue, color.Alpha);
    }
}

namespace CommunityToolkit.Maui.Converters
{
    using System.Globalization;

    /// <summary>Turns a bool into its opposite, both ways.</summary>
    public class InvertedBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is bool b ? !b : value;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);
    }
}
