using Microsoft.Maui.Graphics;

namespace PrinoVex.Controls;

public partial class GradientBorder : Border
{
    /// <summary>
    /// Taken from Background by StartAnimation; while it is null the animation loop does not run,
    /// so a Background that is not a LinearGradientBrush leaves the border static.
    /// </summary>
    private LinearGradientBrush gradientBrush;
    /// <summary>
    /// Checked by the loop only between phases, so a failure stops the cycle after the current 2000
    /// ms phase finishes.
    /// </summary>
    private bool terminated = false;

    public GradientBorder()
	{
		InitializeComponent();
	}

    public void StartAnimation()
    {
        // Reset first so a restart after a failed run can loop again.
        terminated = false;
        gradientBrush = Background as LinearGradientBrush;
        AnimateGateway();
    }

    /// <summary>
    /// Because this is async void, callers cannot await it or observe its exceptions. The brush
    /// needs at least three gradient stops.
    /// </summary>
    private async void AnimateGateway()
    {
        while (!terminated && gradientBrush != null)
        {
            // Each phase moves every color one stop along: stop 0 goes Gray900 to Gray100 here,
            // then Gray400 to Gray900, then Gray100 to Gray400. After three phases every stop is
            // back at its starting color. Green, Blue and Red are used when a lookup gives no
            // Color.
            await Task.WhenAll(
                AnimateColor(gradientBrush.GradientStops[0], Application.Current?.Resources["Gray900"] as Color ?? Colors.Green, Application.Current?.Resources["Gray100"] as Color ?? Colors.Blue, 2000),
                AnimateColor(gradientBrush.GradientStops[1], Application.Current?.Resources["Gray100"] as Color ?? Colors.Blue, Application.Current?.Resources["Gray400"] as Color ?? Colors.Red, 2000),
                AnimateColor(gradientBrush.GradientStops[2], Application.Current?.Resources["Gray400"] as Color ?? Colors.Red, Application.Current?.Resources["Gray900"] as Color ?? Colors.Green, 2000));
            await Task.WhenAll(
                AnimateColor(gradientBrush.GradientStops[0], Application.Current?.Resources["Gray400"] as Color ?? Colors.Red, Application.Current?.Resources["Gray900"] as Color ?? Colors.Green, 2000),
                AnimateColor(gradientBrush.GradientStops[1], Application.Current?.Resources["Gray900"] as Color ?? Colors.Green, Application.Current?.Resources["Gray100"] as Color ?? Colors.Blue, 2000),
                AnimateColor(gradientBrush.GradientStops[2], Application.Current?.Resources["Gray100"] as Color ?? Colors.Blue, Application.Current?.Resources["Gray400"] as Color ?? Colors.Red, 2000));
            await Task.WhenAll(
                AnimateColor(gradientBrush.GradientStops[0], Application.Current?.Resources["Gray100"] as Color ?? Colors.Blue, Application.Current?.Resources["Gray400"] as Color ?? Colors.Red, 2000),
                AnimateColor(gradientBrush.GradientStops[1], Application.Current?.Resources["Gray400"] as Color ?? Colors.Red, Application.Current?.Resources["Gray900"] as Color ?? Colors.Green, 2000),
                AnimateColor(gradientBrush.GradientStops[2], Application.Current?.Resources["Gray900"] as Color ?? Colors.Green, Application.Current?.Resources["Gray100"] as Color ?? Colors.Blue, 2000));
        }
    }

    private Task AnimateColor(GradientStop gradientStop, Color fromColor, Color toColor, uint duration)
    {
        try
        {
            var animation = new Animation(value =>
            {
                // Linear blend per channel, for example red 0.2 to 0.6 at value 0.5 gives 0.4.
                gradientStop.Color = new Color(
                    (float)(fromColor.Red + value * (toColor.Red - fromColor.Red)),
                    (float)(fromColor.Green + value * (toColor.Green - fromColor.Green)),
                    (float)(fromColor.Blue + value * (toColor.Blue - fromColor.Blue)),
                    (float)(fromColor.Alpha + value * (toColor.Alpha - fromColor.Alpha)));
                InvalidateMeasure();
                OnPropertyChanged(nameof(GradientBorder));
            }, 0, 1);
            // The stop's hash code gives each stop its own animation name, and a 16 ms rate is
            // about 60 frames per second.
            animation.Commit(this, gradientStop.GetHashCode().ToString(), 16, duration, Easing.Linear);
            OnPropertyChanged(nameof(gradientBrush));
            // The caller waits on this timed delay, not on the animation itself.
            return Task.Delay((int)duration);
        }
        catch (Exception)
        {
            // Returning an already completed task keeps Task.WhenAll from faulting.
            terminated = true;
            return Task.Delay(0);
        }
    }
}
