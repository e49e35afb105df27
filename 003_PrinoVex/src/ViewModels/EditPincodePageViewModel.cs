/*
 * Holds bindable state for a PIN-editing page and sizes its header image once from the main
 * display.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace PrinoVex.ViewModels;

public partial class EditPincodePageViewModel : ObservableObject
{
    [ObservableProperty]
    private string pinCode;

    [ObservableProperty]
    private string pinCode2;

    [ObservableProperty]
    private View headerView;

    [ObservableProperty]
    private ImageSource pincodeBackgroundImage;

    [ObservableProperty]
    private bool adIsVisible;

    [ObservableProperty]
    private bool adIsClickEnabled;

    [ObservableProperty]
    private string buttonCancelText;

    [ObservableProperty]
    private string buttonSaveText;

    [ObservableProperty]
    private double headerImageHeight;

    [ObservableProperty]
    private double headerImageWidth;

    public EditPincodePageViewModel()
    {
        // Pixels over density give device-independent units; height is 46% of width, so 1080 px at
        // density 2.75 gives about 180.7.
        HeaderImageHeight = DeviceDisplay.MainDisplayInfo.Width * 0.46 / DeviceDisplay.MainDisplayInfo.Density;

        // Same example: about 392.7, the full screen width.
        HeaderImageWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
    }
}
