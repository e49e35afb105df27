// Stand-in for the vendor's radio button (Syncfusion.Maui.Buttons.SfRadioButton), written from the
// PDF viewer's callers (redaction page choice, combo box field list): MAUI's RadioButton with a
// caption (Text), the colour of the unchecked ring, and StateChanged raised on every change of
// IsChecked.
namespace Syncfusion.Maui.Buttons;

public class SfRadioButton : RadioButton
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton), string.Empty,
        propertyChanged: (b, _, n) => ((RadioButton)b).Content = n);
    public static readonly BindableProperty UncheckedColorProperty = BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(SfRadioButton));
    public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(SfRadioButton));

    public SfRadioButton()
    {
        CheckedChanged += (_, e) => StateChanged?.Invoke(this, new StateChangedEventArgs { IsChecked = e.Value });
    }

    public event EventHandler<StateChangedEventArgs>? StateChanged;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Color? UncheckedColor
    {
        get => (Color?)GetValue(UncheckedColorProperty);
        set => SetValue(UncheckedColorProperty, value);
    }

    public Color? CheckedColor
    {
        get => (Color?)GetValue(CheckedColorProperty);
        set => SetValue(CheckedColorProperty, value);
    }
}
