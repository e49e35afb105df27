/*
 * Holds the main page's bindable state: three strings and a range booking, each turned by the
 * toolkit into a property that notifies bindings on change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;

namespace PrinoVex.TrainingRegisterViewModels
{
    internal partial class MainPageViewModel : ObservableObject
    {
        [ObservableProperty]
        string membersRegistered;

        [ObservableProperty]
        string waeponsRegistered;

        [ObservableProperty]
        string totalMembersRegistered;

        [ObservableProperty]
        RangeBooking rangeBooking;
        
    }
}
