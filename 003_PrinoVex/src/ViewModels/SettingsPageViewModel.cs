/*
 * Holds the settings page state: four station-type flags copied from App.Engine when the view
 * model is created, and visibility flags for the settings controls. ObservableProperty generates a
 * notifying property for each field, so assigning the flags in UpdateRoles refreshes the bound
 * controls. The visibility flags start false and are set only by UpdateRoles, from the logged-on
 * user's roles and the station flags.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.ViewModels
{
    public partial class SettingsPageViewModel : ObservableObject
    {
        /// <summary>
        /// Field initializers run once per instance, so later changes to App.Engine are not seen by
        /// a view model that already exists.
        /// </summary>
        [ObservableProperty]
        private bool _StandAlone = App.Engine.IsStandAlone;

        [ObservableProperty]
        private bool _IsGunCage = App.Engine.IsGunCage;

        [ObservableProperty]
        private bool _IsAttendanceKiosk = App.Engine.IsAttendanceKiosk;

        [ObservableProperty]
        private bool _IsCanteen = App.Engine.IsCanteen;

        [ObservableProperty]
        private bool _StationTypeCtrlIsVisible;

        [ObservableProperty]
        private bool _EmailTypeCtrlIsVisible;

        [ObservableProperty]
        private bool _BccMailSettingsCtrlIsVisible;

        [ObservableProperty]
        private bool _SmtpSettingsCtrlIsVisible;
        
        [ObservableProperty]
        private bool _Office365EWSSettingsCtrlIsVisible;

        [ObservableProperty]
        private bool _CaliberManagementCtrlIsVisible;

        [ObservableProperty]
        private bool _WeaponCategoryManagementCrlIsVisible;

        [ObservableProperty]
        private bool _WeaponsManagementCtrlIsVisible;

        [ObservableProperty]
        private bool _AmmunitionCategoryManagementCtrlIsVisible;

        [ObservableProperty]
        private bool _AmmunitionManagementCtrlIsVisible;

        [ObservableProperty]
        private bool _TargetManagementCtrlIsVisible;

        [ObservableProperty]
        private bool _CanteenItemsManagementCtrlIsVisible;

        /// <summary>
        /// Recomputes all twelve visibility flags. It reads App.Engine.LoggedOnUser, so it belongs
        /// after a user has logged on. It needs to run again whenever the user or IsGunCage or
        /// IsCanteen changes.
        /// </summary>
        internal void UpdateRoles()
        {
            // Station-type and mail settings are shown only to a system administrator or a
            // secretary.
            StationTypeCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            EmailTypeCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            BccMailSettingsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            SmtpSettingsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            Office365EWSSettingsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;

            // Equipment management is shown on a gun-cage station or to an administrator, and
            // canteen items on a canteen station or to an administrator. These station flags are
            // this view model's own copies, not App.Engine's.
            CaliberManagementCtrlIsVisible = IsGunCage || App.Engine.LoggedOnUser.SystemAdministrator;
            WeaponCategoryManagementCrlIsVisible = IsGunCage || App.Engine.LoggedOnUser.SystemAdministrator;
            WeaponsManagementCtrlIsVisible = IsGunCage || App.Engine.LoggedOnUser.SystemAdministrator;
            AmmunitionCategoryManagementCtrlIsVisible = IsGunCage || App.Engine.LoggedOnUser.SystemAdministrator;
            AmmunitionManagementCtrlIsVisible = IsGunCage || App.Engine.LoggedOnUser.SystemAdministrator;
            TargetManagementCtrlIsVisible = IsGunCage || App.Engine.LoggedOnUser.SystemAdministrator;
            CanteenItemsManagementCtrlIsVisible = IsCanteen || App.Engine.LoggedOnUser.SystemAdministrator;
        }
    }
}
