/*
 * A MAUI content view that exposes a status text and its color as two-way bindable properties,
 * which HideMessage resets to their registered defaults.
 */
using Microsoft.Maui.Controls.Xaml;
using System.Runtime.CompilerServices;

namespace PrinoVex.TrainingRegister.Controls;

public partial class StatusMessageControl : ContentView
{
    /// <summary>
    /// The default is an empty string, and TwoWay mode lets a bound view model see the value that
    /// HideMessage clears.
    /// </summary>
    public static readonly BindableProperty StatusMessageProperty =
        BindableProperty.Create(nameof(StatusMessage), typeof(string), typeof(StatusMessageControl), string.Empty, BindingMode.TwoWay);

    /// <summary>
    /// The Transparent default means an unset color draws nothing.
    /// </summary>
    public static readonly BindableProperty StatusMessageColorProperty =
        BindableProperty.Create(nameof(StatusMessageColor), typeof(Color), typeof(StatusMessageControl), Colors.Transparent, BindingMode.TwoWay);

    public StatusMessageControl ()
    {
        InitializeComponent();
    }

    public string StatusMessage
    {
        get => (string)GetValue(StatusMessageProperty);
        set => SetValue(StatusMessageProperty, value);
    }

    public Color StatusMessageColor
    {
        get => (Color)GetValue(StatusMessageColorProperty);
        set => SetValue(StatusMessageColorProperty, value);
    }

    /// <summary>
    /// Writes go through the property setters, so SetValue notifies any bindings; both values match
    /// the defaults registered above.
    /// </summary>
    public async Task HideMessage()
    {
        StatusMessage = string.Empty;
        StatusMessageColor = Colors.Transparent;
    }
}
