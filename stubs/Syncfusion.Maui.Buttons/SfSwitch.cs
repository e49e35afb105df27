// Stand-in for the vendor's switch (Syncfusion.Maui.Buttons.SfSwitch), written from the app's
// callers: MAUI's own Switch whose state is a nullable IsOn (null: indeterminate, when allowed).
// A change raises StateChanged and moves the switch to the visual state "On", "Off" or
// "Indeterminate", whose setters pick the SwitchSettings; their thumb and track colours are handed
// on to the Switch's own.
namespace Syncfusion.Maui.Buttons;

public class SwitchSettings
{
    public Brush? ThumbBackground { get; set; }
    public Color? ThumbStroke { get; set; }
    public Brush? TrackBackground { get; set; }
    public Color? TrackStroke { get; set; }
}

public class SwitchStateChangedEventArgs : EventArgs
{
}

public class SfSwitch : Switch
{
    public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), false, BindingMode.TwoWay,
        coerceValue: (b, v) => v == null && !((SfSwitch)b).AllowIndeterminateState ? false : v,
        propertyChanged: (b, o, n) => ((SfSwitch)b).OnIsOnChanged((bool?)o, (bool?)n));
    public static readonly BindableProperty AllowIndeterminateStateProperty = BindableProperty.Create(nameof(AllowIndeterminateState), typeof(bool), typeof(SfSwitch), false);
    public static readonly BindableProperty SwitchSettingsProperty = BindableProperty.Create(nameof(SwitchSettings), typeof(SwitchSettings), typeof(SfSwitch),
        propertyChanged: (b, _, n) => ((SfSwitch)b).ApplySettings(n as SwitchSettings));

    public SfSwitch()
    {
        Toggled += (_, e) => IsOn = e.Value;
    }

    public event EventHandler<SwitchStateChangedEventArgs>? StateChanged;

    public bool? IsOn
    {
        get => (bool?)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    public bool AllowIndeterminateState
    {
        get => (bool)GetValue(AllowIndeterminateStateProperty);
        set => SetValue(AllowIndeterminateStateProperty, value);
    }

    public SwitchSettings? SwitchSettings
    {
        get => (SwitchSettings?)GetValue(SwitchSettingsProperty);
        set => SetValue(SwitchSettingsProperty, value);
    }

    protected override void ChangeVisualState()
    {
        VisualStateManager.GoToState(this, IsOn switch { true => "On", false => "Off", null => "Indeterminate" });
    }

    private void OnIsOnChanged(bool? oldValue, bool? newValue)
    {
        IsToggled = newValue == true;
        ChangeVisualState();
        StateChanged?.Invoke(this, new SwitchStateChangedEventArgs());
    }

    private void ApplySettings(SwitchSettings? settings)
    {
        if (settings?.ThumbBackground is SolidColorBrush thumb)
            ThumbColor = thumb.Color;
        if (settings?.TrackStroke != null)
            OnColor = settings.TrackStroke;
    }
}
