/*
 * Holds a header bar's bindable state (its text, two images and outer spacing), each as a
 * toolkit-generated property that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace PrinoVex.ControlsModels
{
    public partial class HeaderBarViewModel : ObservableObject
    {
        [ObservableProperty]
        private string headerText;

        [ObservableProperty]
        private ImageSource appIcon;
        [ObservableProperty]
        private ImageSource feedBackIcon;

        [ObservableProperty]
        private Thickness margin;
    }
}
