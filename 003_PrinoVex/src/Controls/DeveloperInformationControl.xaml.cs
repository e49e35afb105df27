/*
 * Defines a MAUI content view exposing three string bindable properties for a developer's details,
 * name and role. Each property wrapper reads and writes through GetValue and SetValue on its
 * static BindableProperty field, so bindings, styles and direct assignment all share one stored
 * value. The constructor loads the XAML-defined layout.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace PrinoVex.Controls;

public partial class DeveloperInformationControl : ContentView
{
    /// <summary>
    /// Bindings that set no mode are two-way by default here, so a change on the control also flows
    /// back to the bound source.
    /// </summary>
    public static readonly BindableProperty DeveloperDetailsProperty = BindableProperty.Create(nameof(DeveloperDetails), typeof(string), typeof(CashCalculatorControl), default(string), BindingMode.TwoWay, propertyChanged: DeveloperDetailsPropertyChanged);
    public static readonly BindableProperty DeveloperNameProperty = BindableProperty.Create(nameof(DeveloperName), typeof(string), typeof(CashCalculatorControl), default(string), BindingMode.TwoWay, propertyChanged: DeveloperNamePropertyChanged);
    public static readonly BindableProperty DeveloperRoleProperty = BindableProperty.Create(nameof(DeveloperRole), typeof(string), typeof(CashCalculatorControl), default(string), BindingMode.TwoWay, propertyChanged: DeveloperRolePropertyChanged);

    /// <summary>
    /// InitializeComponent builds the visual tree from the XAML; named elements do not exist before
    /// it runs.
    /// </summary>
    public DeveloperInformationControl()
    {
        InitializeComponent();
    }

    public string DeveloperDetails
    {
        // Returns null until a value is set, because the registered default is default(string).
        get => (string)GetValue(DeveloperDetailsProperty);
        set => SetValue(DeveloperDetailsProperty, value);
    }

    public string DeveloperName
    {
        get => (string)GetValue(DeveloperNameProperty);
        set => SetValue(DeveloperNameProperty, value);
    }

    public string DeveloperRole
    {
        get => (string)GetValue(DeveloperRoleProperty);
        set => SetValue(DeveloperRoleProperty, value);
    }

    private static void DeveloperDetailsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void DeveloperNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    private static void DeveloperRolePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }
}
