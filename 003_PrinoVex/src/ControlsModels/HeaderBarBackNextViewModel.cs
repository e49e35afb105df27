/*
 * Holds bindable state for a header bar: button images and texts, a title, visibility and enabled
 * flags, busy-indicator state and a queue count. Each [ObservableProperty] field becomes a
 * generated public property that raises change notifications when set. Only Margin gets a value on
 * construction; the rest stay at their defaults (null, false or zero) until set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;


using Syncfusion.Maui.Inputs;

namespace PrinoVex.ControlsModels
{

    public partial class HeaderBarBackNextViewModel : ObservableObject
    {
        [ObservableProperty]
        private Microsoft.Maui.Controls.ImageSource _backButtonImage;

        [ObservableProperty]
        private Microsoft.Maui.Controls.ImageSource _findIcon;

        [ObservableProperty]
        private Microsoft.Maui.Controls.ImageSource _feedBackIcon;

        [ObservableProperty]
        private Microsoft.Maui.Controls.ImageSource _mailQueueIcon;

        [ObservableProperty]
        private string _headerTitle;

        [ObservableProperty]
        private string _backButtonText;

        [ObservableProperty]
        private bool _showFindButton;

        [ObservableProperty]
        private bool _showFeedbackButton;

        [ObservableProperty]
        private string _nextButtonText;

        /// <summary>
        /// This is separate from the visibility flag below, so the next button can be shown but
        /// disabled.
        /// </summary>
        [ObservableProperty]
        private bool _buttonNextIsEnabled;

        [ObservableProperty]
        private bool _buttonNextIsVisible;

        [ObservableProperty]
        private string _busyIndicatorTitle;

        [ObservableProperty]
        private bool _busyIndicatorIsBusy;

        [ObservableProperty]
        private Microsoft.Maui.Thickness _margin;

        [ObservableProperty]
        private Microsoft.Maui.Controls.ImageSource _nextButtonImage;

        [ObservableProperty]
        private bool _showMailQueueButton;

        [ObservableProperty]
        private int _queueCount;

        /// <summary>
        /// Constructor om de properties te init.
        /// </summary>
        public HeaderBarBackNextViewModel()
        {

            // On Mac Catalyst the margin is 5 at top and right (Thickness order is left, top,
            // right, bottom); every other platform gets zero on all sides.
            Margin = Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.MacCatalyst
                ? new Thickness(0, 5, 5, 0)
                : new Thickness(0, 0, 0, 0);
        }
    }
}
