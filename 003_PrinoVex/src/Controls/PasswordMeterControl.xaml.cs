/*
 * Drives a progress bar's fill from a bound password-strength model. Both bindable properties
 * register change callbacks that animate the bar toward the current StrengthData.Strength over 500
 * ms with sine-in easing. A change to IsMatch only replays that animation; its value plays no part
 * in the target.
 */
namespace PrinoVex.Controls;

using PrinoVex.ControlsModels;

using Microsoft.Maui.Controls;

public partial class PasswordMeterControl : ProgressBar
{
    public static readonly BindableProperty StrengthDataProperty;

    public static readonly BindableProperty IsMatchProperty;

    /// <summary>
    /// Registers both properties once, in the static constructor, so the static fields are set
    /// before any instance or binding uses them.
    /// </summary>
    static PasswordMeterControl()
    {
		StrengthDataProperty = BindableProperty.Create(
			nameof(StrengthData),
			typeof(StrengthDataModel),
			typeof(PasswordMeterControl),
			null,
			BindingMode.TwoWay,
			propertyChanged: OnStrengthDataChanged);

		IsMatchProperty = BindableProperty.Create(
			nameof(IsMatch),
			typeof(bool),
			typeof(PasswordMeterControl),
			null,
			BindingMode.OneWay,
			propertyChanged: OnIsMatchChanged);
	}

    public PasswordMeterControl()
    {
	    InitializeComponent();
    }

    public StrengthDataModel StrengthData
    {
	    get => (StrengthDataModel)GetValue(StrengthDataProperty);
	    set => SetValue(StrengthDataProperty, value);
    }

    public bool IsMatch
    {
	    get => (bool)GetValue(IsMatchProperty);
	    set => SetValue(IsMatchProperty, value);
    }

    /// <summary>
    /// Skips the animation while StrengthData is null.
    /// </summary>
    static void OnIsMatchChanged(BindableObject bindable, object oldValue, object newValue)
    {
	    _ = (bool)newValue;
	    var uc = (PasswordMeterControl)bindable;
	    if (uc.StrengthData != null)
		    uc.ProgressTo(uc.StrengthData.Strength, 500, Easing.SinIn);
    }

    /// <summary>
    /// Reads the target from the StrengthData property rather than from newValue.
    /// </summary>
    static void OnStrengthDataChanged(BindableObject bindable, object oldValue, object newValue)
    {
	    var uc = (bindable as PasswordMeterControl);
	    if (uc != null)
		    uc.ProgressTo(uc.StrengthData.Strength, 500,Easing.SinIn);

    }
}
