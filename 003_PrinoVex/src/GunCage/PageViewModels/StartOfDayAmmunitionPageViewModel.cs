/*
 * Holds state for a start-of-day ammunition count page: a bindable collection of ammunition
 * entries, a generated bindable ammunition list, a private backup list and shopping basket, and
 * two events that mark when loading begins and ends.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using Syncfusion.Maui.Inputs;
using System.Collections.ObjectModel;
using Syncfusion.Maui.PdfViewer;

namespace PrinoVex.GunCage.PageViewModels
{
    internal partial class StartOfDayAmmunitionPageViewModel : ObservableObject
    {
        public ObservableCollection<AmmunitionModel> StartOfDayAmmunition { get; set; }

        private List<AmmunitionModel> _Backup { get; set; }

        private GunCageShoppingBasketModel _shoppingBasket { get; set; }

        /// <summary>
        /// The ammunition types being counted.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<AmmunitionModel> ammunitionList = new();

        /// <summary>
        /// Both events carry no arguments, so subscribers learn only that loading started or
        /// finished.
        /// </summary>
        public event Action? LoadingStarted;
        public event Action? LoadingDone;
        
    }

}
