using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.Canteen.PageViewModels
{
    public partial class CanteenPageViewModel : ObservableObject
    {

        #region public properties

        /// <summary>
        /// Status messages voor op het scherm.
        /// </summary>
        [ObservableProperty]
        private string statusMessage;


        /// <summary>
        /// Het huidige actieve menu item.
        /// </summary>
        [ObservableProperty]
        private PrinoVex.Canteen.Models.EnumCanteenMenuItems activeMenuItem = PrinoVex.Canteen.Models.EnumCanteenMenuItems.login_mode;


        /// <summary>
        /// De breete van het popup
        /// </summary>
        [ObservableProperty]
        private int popupWidth;


        /// <summary>
        /// De hoogte van het popup
        /// </summary>
        [ObservableProperty]
        private int popupHeight;


        /// <summary>
        /// Het winkelmandje van het scherm
        /// </summary>
        [ObservableProperty]
        private PrinoVex.Canteen.Models.CanteenShoppingBasketModel canteenShoppingBasket = new();


        /// <summary>
        /// De gegevens van een lid wat in het popup wordt getoont.
        /// </summary>
        [ObservableProperty]
        private PrinoVex.Models.MemberData popupMemberData;


        /// <summary>
        /// De aanwezigheidsgegevens die in het popup worden getoont.
        /// </summary>
        [ObservableProperty]
        private PrinoVex.Database.Models.Attendance popupAttendanceData;


        /// <summary>
        /// De huidige geselecteerde member
        /// </summary>
        [ObservableProperty]
        private PrinoVex.Models.MemberData memberData = new();


        /// <summary>
        /// Is de member overview control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool memberOverviewCtrlIsVisible;


        /// <summary>
        /// Is de member overview popup control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool memberOverviewPopupCtrlIsVisible;


        /// <summary>
        /// Is de status message control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool gridStatusMessageIsVisible;


        /// <summary>
        /// Is de register member control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool registerMemberCtrlIsVisible;


        /// <summary>
        /// Is de checkout control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool checkoutCtrlIsVisible;


        /// <summary>
        /// Is de canteen sales control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool canteenSalesCtrlIsVisible;


        /// <summary>
        /// Is de canteen manager control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool canteenManager;


        /// <summary>
        /// Is de CIM control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool cIMCtrlIsVisible;


        /// <summary>
        /// Is de top up balance control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool topUpBalanceCtrlIsVisible;

        /// <summary>
        /// De kleur van het status bericht.
        /// </summary>
        [ObservableProperty]
        private Microsoft.Maui.Graphics.Color statusMessageColor;


        /// <summary>
        /// Het aantal geregistreerde leden.
        /// </summary>
        [ObservableProperty]
        private int membersRegistered;


        /// <summary>
        /// Is the busy indicator busy
        /// </summary>
        [ObservableProperty]
        private bool busyIndicatorIsBusy;


        /// <summary>
        /// title van de busy busy indicator
        /// </summary>
        [ObservableProperty]
        private string busyIndicatorTitle;


        /// <summary>
        /// is the qwerty keyboard visible
        /// </summary>
        [ObservableProperty]
        private bool qwertyKeyboardCtrl_IsVisible;


        /// <summary>
        /// de titel van het qwerty keyboard
        /// </summary>
        [ObservableProperty]
        private string qwertyKeyboardCtrl_Title;


        /// <summary>
        /// Het model voor de handmatige invoer
        /// </summary>
        [ObservableProperty]
        private PrinoVex.Canteen.Models.ManualEntryDataModel qwertyKeyboardEntryDataModel;


        /// <summary>
        /// De titel boven de pagina
        /// </summary>
        [ObservableProperty]
        private string title;

        /// <summary>
        /// Is de handmatige invoer zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool gridManualEntryIsVisible;

        /// <summary>
        /// Is de login control zichtbaar
        /// </summary>
        [ObservableProperty]
        private bool loginCtrlIsVisible;

        /// <summary>
        /// A canteen manager who is logged on gets the manager's menu (sales overview, petty cash,
        /// inventory, reports).
        /// </summary>
        /// <summary>
        /// Empties the basket (and its customer) and the status line for the next customer.
        /// </summary>
        public void Clear()
        {
            CanteenShoppingBasket.Clear();
            StatusMessage = string.Empty;
            GridStatusMessageIsVisible = false;
        }

        public void SetPageMode() => CanteenManager = App.Engine.LoggedOnUser.CanteenManager;
        #endregion
    }
}
