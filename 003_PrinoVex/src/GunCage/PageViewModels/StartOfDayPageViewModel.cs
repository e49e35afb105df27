/*
 * View model for a start-of-day page exposing one bindable double, the cash difference, which
 * raises change notifications when set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.GunCage.PageViewModels
{
    internal partial class StartOfDayPageViewModel : ObservableObject
    {
         [ObservableProperty]
         public partial double CashDifference { get; set; }
    }

}
