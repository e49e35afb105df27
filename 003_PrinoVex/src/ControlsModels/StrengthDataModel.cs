/*
 * Tracks a strength value and a match flag, and animates a password meter whenever Strength
 * changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui;

namespace PrinoVex.ControlsModels
{
    public partial class StrengthDataModel : ObservableObject
    {
        [ObservableProperty]
        double strength;

        [ObservableProperty]
        bool isMatch;

        PrinoVex.Controls.PasswordMeterControl passwordMeterControl;

        partial void OnStrengthChanged(double value)
        {
            // The generated setter calls this only when the value actually changes, so each new
            // value starts one 500 ms animation.
            passwordMeterControl.ProgressTo(Strength, 500, Easing.SinIn);
        }
    }
}
