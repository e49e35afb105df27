/*
 * View model for a sales overview page that exposes three string counters and the active menu item
 * as bindable properties, and on construction marks the sales overview entry as the active menu
 * item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.GunCage.PageViewModels
{
    internal partial class SalesOverviewPageModel : ObservableObject
    {
        [ObservableProperty]
        public partial string WaeponsRegistered { get; set; }

        [ObservableProperty]
        public partial string TotalMembersRegistered { get; set; }

        [ObservableProperty]
        public partial string MembersRegistered { get; set; }

        [ObservableProperty]
        public partial EnumTrainingMenuItems ActiveMenuItem { get; set; }
        public SalesOverviewPageModel()
        {
            // Setting the property through the main thread keeps its change notification on the UI
            // thread, where bound controls must be updated.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                ActiveMenuItem = EnumTrainingMenuItems.sales_overview;
            });
        }
    }

}
