/*
 * Exposes one bindable flag, IsFullMenu, which the toolkit generates with change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.TrainingRegister.ControlsViewModels
{
    public partial class MenuControlViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool isFullMenu;
    }
}
