/*
 * Bindable state for a header and action screen. The CommunityToolkit source generator implements
 * each partial property so that setting it raises a change notification for bound views. The
 * constructor sizes the header from the device's main display.
 */
namespace PrinoVex.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

public partial class PinCodeResetPageViewModel : ObservableObject
{
	[ObservableProperty]
	public partial ImageSource HeaderImage { get; set; }

	[ObservableProperty]
	public partial View HeaderView { get; set; }

	[ObservableProperty]
	public partial string ButtonActionText { get; set; }

	[ObservableProperty]
	public partial bool AdIsVisible { get; set; }

	[ObservableProperty]
	public partial bool AdIsClickEnabled { get; set; }

	[ObservableProperty]
	public partial double HeaderImageHeight { get; set; }

	[ObservableProperty]
	public partial double HeaderImageWidth { get; set; }

	[ObservableProperty]
	public partial string PincodeResetBase64 { get; set; }

	public PinCodeResetPageViewModel()
	{
		var displayInfo = DeviceDisplay.MainDisplayInfo;
		// Display width is in physical pixels, so dividing by density gives device-independent
		// units, and the height is a third of the width: a 1080-pixel, density 3 screen gives
		// width 360 and height 119.88.
		HeaderImageHeight = (displayInfo.Width * 0.333) / displayInfo.Density;
		HeaderImageWidth = displayInfo.Width / displayInfo.Density;
	}
}
