// Stand-ins for the vendor's masked and numeric entries (Syncfusion.Maui.Inputs), written from the
// app's callers: MAUI's own Entry; the numeric entry's Value follows the number typed, read in the
// entry's culture.
using System.Globalization;

namespace Syncfusion.Maui.Inputs;

public class EntryFocusedEventArgs : EventArgs
{
}

public class SfMaskedEntry : Entry
{
    public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
}

public class SfMaskedEdit : SfMaskedEntry
{
    public int CarretPosition
    {
        get => CursorPosition;
        set => CursorPosition = value;
    }
}

public class SfNumericEntry : Entry
{
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double?), typeof(SfNumericEntry), null, BindingMode.TwoWay,
        propertyChanged: (b, _, n) => ((Entry)b).Text = ((double?)n)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty);

    public SfNumericEntry()
    {
        Keyboard = Keyboard.Numeric;
        TextChanged += (_, e) => Value = double.TryParse(e.NewTextValue, NumberStyles.Number, CultureInfo.CurrentCulture, out var v) ? v : null;
    }

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }
}
