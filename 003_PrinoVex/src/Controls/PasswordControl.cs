namespace PrinoVex.Controls;

/// <summary>
/// A password entry with a hint above it. Text binds two-way, so what is typed reaches the
/// bound source; PrePopulatePassword writes a value into the entry from outside.
/// </summary>
public class PasswordControl : ContentView
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(PasswordControl), string.Empty, BindingMode.TwoWay);

    public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(PasswordControl), string.Empty);

    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PasswordControl), string.Empty);

    private readonly Entry _Entry;

    public PasswordControl()
    {
        var hint = new Label();
        hint.SetBinding(Label.TextProperty, new Binding(nameof(Hint), source: this));
        _Entry = new Entry { IsPassword = true };
        _Entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
        _Entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
        Content = new VerticalStackLayout { Children = { hint, _Entry } };
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Hint
    {
        get => (string)GetValue(HintProperty);
        set => SetValue(HintProperty, value);
    }

    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    public void PrePopulatePassword(string password) => _Entry.Text = password ?? string.Empty;
}
