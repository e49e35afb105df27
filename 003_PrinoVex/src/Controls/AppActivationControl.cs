namespace PrinoVex.Controls;

/// <summary>
/// The licence key and club name of an activation, built in code like the activation page that
/// uses it; both are two-way.
/// </summary>
public class AppActivationControl : ContentView
{
    public static readonly BindableProperty LicenseKeyProperty = BindableProperty.Create(nameof(LicenseKey), typeof(string), typeof(AppActivationControl),
        defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty ClubNameProperty = BindableProperty.Create(nameof(ClubName), typeof(string), typeof(AppActivationControl),
        defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);

    public string LicenseKey
    {
        get => (string)GetValue(LicenseKeyProperty);
        set => SetValue(LicenseKeyProperty, value);
    }

    public string ClubName
    {
        get => (string)GetValue(ClubNameProperty);
        set => SetValue(ClubNameProperty, value);
    }

    public AppActivationControl()
    {
        var licenseKey = new Entry { Placeholder = "Licentiesleutel" };
        licenseKey.SetBinding(Entry.TextProperty, new Binding(nameof(LicenseKey), BindingMode.TwoWay, source: this));
        var clubName = new Entry { Placeholder = "Naam van de vereniging" };
        clubName.SetBinding(Entry.TextProperty, new Binding(nameof(ClubName), BindingMode.TwoWay, source: this));
        Content = new VerticalStackLayout
        {
            Spacing = 2,
            Children =
            {
                new Label { Text = "Licentie", TextColor = Colors.Wheat }, licenseKey,
                new Label { Text = "Vereniging", TextColor = Colors.Wheat }, clubName
            }
        };
    }
}
