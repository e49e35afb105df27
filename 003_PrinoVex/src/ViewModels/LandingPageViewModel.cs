/*
 * Holds landing-page state, five images and three flags, as generated observable properties that
 * notify bound views when a value changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;

namespace PrinoVex.ViewModels;

internal partial class LandingPageViewModel : ObservableObject
{
    /// <summary>
    /// Set the generated PascalCase property, not the field, or views get no notification.
    /// </summary>
    [ObservableProperty]
    ImageSource brivevioLogo;

    [ObservableProperty]
    ImageSource settingsLogo;

    [ObservableProperty]
    ImageSource backgroundImage;

    [ObservableProperty]
    ImageSource gunCageIcon;

    [ObservableProperty]
    ImageSource loginIcon;

    [ObservableProperty]
    bool isGunCage;

    [ObservableProperty]
    bool isGunCageDisplay;

    [ObservableProperty]
    bool isAttendanceKiosk;
}
