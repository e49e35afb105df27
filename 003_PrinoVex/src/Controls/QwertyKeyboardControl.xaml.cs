/*
 * Hosts an on-screen QWERTY keyboard with a text entry, and exposes its text, title, shift state
 * and empty-text rule as two-way bindable properties. A shift toggle from a keyboard row copies
 * that row's case into ShiftToggled. On Enter, empty text is refused with an alert unless
 * AllowEmptyText is set, and otherwise OnEnter is raised to the host. Focus is passed on to the
 * inner entry.
 */
namespace PrinoVex.Controls;

public partial class QwertyKeyboardControl : ContentView
{
    public delegate void OnEnterHandler(QwertyKeyboardControl source, EventArgs eventArgs);

    /// <summary>
    /// Text starts as an empty string, so pressing Enter before typing anything reaches the
    /// empty-text check.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(QwertyKeyboardControl), string.Empty, BindingMode.TwoWay, null, TextPropertyChanged);
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(QwertyKeyboardControl), string.Empty, BindingMode.TwoWay, null, TitlePropertyChanged);
    public static readonly BindableProperty ShiftToggledProperty = BindableProperty.Create(nameof(ShiftToggled), typeof(bool), typeof(QwertyKeyboardControl), null, BindingMode.TwoWay, null, ShiftToggledPropertyChanged);
    public static readonly BindableProperty AllowEmptyTextProperty = BindableProperty.Create(nameof(AllowEmptyText), typeof(bool), typeof(QwertyKeyboardControl), null, BindingMode.TwoWay, null, AllowEmptyTextPropertyChanged);

    public QwertyKeyboardControl()
    {
        InitializeComponent();
    }

    private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void TitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void ShiftToggledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void AllowEmptyTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    /// <summary>
    /// The sender must be a QwertyKeyboardRowControl, because any other sender makes the cast
    /// throw.
    /// </summary>
    private void Keyboard_OnShiftToggled(object? sender, EventArgs e)
    {
        // All four rows bind ShiftCaps to ShiftToggled, so the case the row just took goes to every
        // row at once.
        ShiftToggled = ((QwertyKeyboardRowControl)sender!).ShiftCaps;
    }

    private async void Keyboard_OnEnter(object? sender, EventArgs e)
    {
        // IsNullOrEmpty also rejects null, but whitespace such as " " still passes and raises
        // OnEnter.
        if (!AllowEmptyText && string.IsNullOrEmpty(Text))
        {
            await App.Page.DisplayAlertAsync("Fout", "Er is geen tekst ingevoerd", "OK");
            // Returning here means host handlers never see an Enter with rejected text.
            return;
        }
        // Handlers receive this control as the source, not the row that fired, together with the
        // row's original EventArgs.
        OnEnter?.Invoke(this, e);
    }

    public void Focus()
    {
        EntryInput.Focus();
    }

    public event OnEnterHandler? OnEnter;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool ShiftToggled
    {
        get => (bool)GetValue(ShiftToggledProperty);
        set => SetValue(ShiftToggledProperty, value);
    }

    public bool AllowEmptyText
    {
        get => (bool)GetValue(AllowEmptyTextProperty);
        set => SetValue(AllowEmptyTextProperty, value);
    }
}
