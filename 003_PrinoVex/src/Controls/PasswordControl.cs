namespace PrinoVex.Controls;

/// <summary>
/// A password field with its hint above it, built in code like the activation page that uses it;
/// Text is the entered password, two-way.
/// </summary>
public class PasswordControl : ContentView
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(PasswordControl),
        defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(PasswordControl), string.Empty);

    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PasswordControl), string.Empty);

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

    public PasswordControl()
    {
        var hint = new Label { TextColor = Colors.Wheat };
        hint.SetBinding(Label.TextProperty, new Binding(nameof(Hint), source: this));
        var entry = new Entry { IsPassword = true };
        entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
        entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
        Content = new VerticalStackLayout { Spacing = 2, Children = { hint, entry } };
    }
}
