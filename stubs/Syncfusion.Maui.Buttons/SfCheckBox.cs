// Stand-in for the vendor's check box (Syncfusion.Maui.Buttons.SfCheckBox), written from the
// app's and the PDF viewer's callers: MAUI's own CheckBox with a caption and the vendor's colours
// (the checked colour is handed on to the CheckBox's own); a change of IsChecked raises StateChanged.
namespace Syncfusion.Maui.Buttons;

public class StateChangedEventArgs : EventArgs
{
    public bool? IsChecked { get; init; }
}

public class SfCheckBox : CheckBox
{
    public SfCheckBox()
    {
        CheckedChanged += (_, e) => StateChanged?.Invoke(this, new StateChangedEventArgs { IsChecked = e.Value });
    }

    public event EventHandler<StateChangedEventArgs>? StateChanged;

    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfCheckBox), string.Empty);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfCheckBox));
    public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(SfCheckBox),
        propertyChanged: (b, _, n) => ((CheckBox)b).Color = (Color)n);
    public static readonly BindableProperty UncheckedColorProperty = BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(SfCheckBox));
    public static readonly BindableProperty TickColorProperty = BindableProperty.Create(nameof(TickColor), typeof(Color), typeof(SfCheckBox));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Color? TextColor
    {
        get => (Color?)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public Color? CheckedColor
    {
        get => (Color?)GetValue(CheckedColorProperty);
        set => SetValue(CheckedColorProperty, value);
    }

    public Color? UncheckedColor
    {
        get => (Color?)GetValue(UncheckedColorProperty);
        set => SetValue(UncheckedColorProperty, value);
    }

    public Color? TickColor
    {
        get => (Color?)GetValue(TickColorProperty);
        set => SetValue(TickColorProperty, value);
    }
}
