/*
 * Holds the bindable state of a header bar on member pages: busy indicator, back and next buttons,
 * title, icons, search choices and a mail queue button with its count. Each field marked
 * ObservableProperty gets a generated public property that raises change notifications, so a bound
 * view updates when code sets it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Models;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;

namespace PrinoVex.ControlsModels
{
    internal partial class HeaderBarMemberPageControlViewModel : ObservableObject
    {
        #region Fields

        // The member pages search by name (0) or by member number (1).
        private ObservableCollection<SearchType> searchTypes = [new SearchType { Name = "Naam", ID = 0 }, new SearchType { Name = "Lidnummer", ID = 1 }];

        /// <summary>
        /// The generated property is BusyIndicatorIsBusy; the other marked fields below follow the
        /// same pattern.
        /// </summary>
        [ObservableProperty]
        private bool busyIndicatorIsBusy;

        [ObservableProperty]
        private bool buttonBackIsVisible;

        [ObservableProperty]
        private bool buttonBackIsEnabled;

        [ObservableProperty]
        private bool buttonNextIsVisible;

        [ObservableProperty]
        private bool buttonNextIsEnabled;

        [ObservableProperty]
        private string headerTitle;

        [ObservableProperty]
        private string busyIndicatorTitle;

        [ObservableProperty]
        private string nextButtonText;

        [ObservableProperty]
        private string backButtonText;

        [ObservableProperty]
        private ImageSource menuImageSource;

        [ObservableProperty]
        private ImageSource searchImageSource;

        [ObservableProperty]
        private ImageSource headerTitleImageSource;

        [ObservableProperty]
        private Microsoft.Maui.Graphics.Color titleBackground;

        [ObservableProperty]
        private ImageSource searchCloseImageSource;

        /// <summary>
        /// With the default list, index 0 is the entry whose ID is 0, so position and ID coincide
        /// until the list is replaced or reordered.
        /// </summary>
        [ObservableProperty]
        private int searchSelectedIndex;

        [ObservableProperty]
        private ImageSource mailQueueIcon;

        [ObservableProperty]
        private bool showMailQueueButton;

        [ObservableProperty]
        private int queueCount;

        #endregion Fields

        #region Properties

        public ObservableCollection<SearchType> SearchTypes
        {
            get { return searchTypes; }
            // Replacing the collection raises no PropertyChanged, so bindings keep the old
            // instance; items added to or removed from the collection still notify.
            set { searchTypes = value; }
        }

        #endregion Properties
    }
}
