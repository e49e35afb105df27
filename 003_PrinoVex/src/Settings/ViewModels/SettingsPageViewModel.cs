/*
 * Holds the settings page's installation-mode flags and one visibility flag per settings section.
 * Every property raises change notifications through ObservableObject.SetProperty, which only
 * fires when the value actually changes. UpdateRoles recomputes all the section flags at once. It
 * reads the logged-on user's role flags from App.Engine.LoggedOnUser, plus this view model's own
 * IsGunCage flag. IsGunCage must therefore be set before UpdateRoles is called, or the ammunition
 * sections are judged on a stale value. No setter calls UpdateRoles, so changing the user or a
 * mode flag needs a fresh call.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.Settings.ViewModels
{
    public class SettingsPageViewModel : ObservableObject
    {
        #region Fields

        /// <summary>
        /// Backing fields for the installation-mode flags. Of these, only _isGunCage feeds the
        /// visibility rules in this class; the others are just stored and exposed for binding.
        /// </summary>
        private  bool _isGunCage;
        private  bool _isAttendanceKiosk;
        private  bool _standAlone;
        private  bool _isGunCageDisplay;
        private  bool _isCanteen;

        #endregion

        #region Properties

        /// <summary>
        /// Setting this only stores the flag and notifies. The SYTAREX types and ammunition
        /// management flags that depend on it stay as they were until UpdateRoles runs again.
        /// </summary>
        public bool IsGunCage
        {
            get => _isGunCage;
            set => SetProperty(ref _isGunCage, value);
        }

        /// <summary>
        /// Each section flag below is publicly settable, but UpdateRoles overwrites all of them on
        /// every call. A value set from outside lasts only until the next recompute.
        /// </summary>
        public  bool CaliberManagementCtrlIsVisible
        {
            get => _caliberManagementCtrlIsVisible;
            set => SetProperty(ref _caliberManagementCtrlIsVisible, value);
        }
        private  bool _caliberManagementCtrlIsVisible;


        public  bool WeaponCategoryManagementCrlIsVisible
        {
            get => _weaponCategoryManagementCrlIsVisible;
            set => SetProperty(ref _weaponCategoryManagementCrlIsVisible, value);
        }
        private  bool _weaponCategoryManagementCrlIsVisible;

        public  bool WeaponsManagementCtrlIsVisible
        {
            get => _weaponsManagementCtrlIsVisible;
            set => SetProperty(ref _weaponsManagementCtrlIsVisible, value);
        }
        private  bool _weaponsManagementCtrlIsVisible;

        public  bool AmmunitionCategoryManagementCtrlIsVisible
        {
            get => _ammunitionCategoryManagementCtrlIsVisible;
            set => SetProperty(ref _ammunitionCategoryManagementCtrlIsVisible, value);
        }
        private  bool _ammunitionCategoryManagementCtrlIsVisible;

        public  bool TargetManagementCtrlIsVisible
        {
            get => _targetManagementCtrlIsVisible;
            set => SetProperty(ref _targetManagementCtrlIsVisible, value);
        }
        private  bool _targetManagementCtrlIsVisible;

        public  bool CanteenItemsManagementCtrlIsVisible
        {
            get => _canteenItemsManagementCtrlIsVisible;
            set => SetProperty(ref _canteenItemsManagementCtrlIsVisible, value);
        }
        private  bool _canteenItemsManagementCtrlIsVisible;

        public  bool FtpSettingsCtrlIsVisible
        {
            get => _ftpSettingsCtrlIsVisible;
            set => SetProperty(ref _ftpSettingsCtrlIsVisible, value);
        }
        private  bool _ftpSettingsCtrlIsVisible;


        public  bool SytarexTypesManagementControlIsVisible
        {
            get => _sytarexTypesManagementControlIsVisible;
            set => SetProperty(ref _sytarexTypesManagementControlIsVisible, value);
        }
        private  bool _sytarexTypesManagementControlIsVisible;


        public  bool AmmunitionManagementCtrlIsVisible
        {
            get => _ammunitionManagementCtrlIsVisible;
            set => SetProperty(ref _ammunitionManagementCtrlIsVisible, value);
        }
        private  bool _ammunitionManagementCtrlIsVisible;


        public  bool StationTypeCtrlIsVisible
        {
            get => _stationTypeCtrlIsVisible;
            set => SetProperty(ref _stationTypeCtrlIsVisible, value);
        }
        private  bool _stationTypeCtrlIsVisible;


        public  bool ReportTypeCtrlIsVisible
        {
            get => _reportTypeCtrlIsVisible;
            set => SetProperty(ref _reportTypeCtrlIsVisible, value);
        }
        private  bool _reportTypeCtrlIsVisible;


        public  bool EmailTypeCtrlIsVisible
        {
            get => _emailTypeCtrlIsVisible;
            set => SetProperty(ref _emailTypeCtrlIsVisible, value);
        }
        private  bool _emailTypeCtrlIsVisible;


        public  bool BccMailSettingsCtrlIsVisible
        {
            get => _bccMailSettingsCtrlIsVisible;
            set => SetProperty(ref _bccMailSettingsCtrlIsVisible, value);
        }
        private  bool _bccMailSettingsCtrlIsVisible;

        public  bool SmtpSettingsCtrlIsVisible
        {
            get => _smtpSettingsCtrlIsVisible;
            set => SetProperty(ref _smtpSettingsCtrlIsVisible, value);
        }
        private  bool _smtpSettingsCtrlIsVisible;

        public  bool Office365EWSSettingsCtrlIsVisible
        {
            get => _office365EWSSettingsCtrlIsVisible;
            set => SetProperty(ref _office365EWSSettingsCtrlIsVisible, value);
        }
        private  bool _office365EWSSettingsCtrlIsVisible;

        public  bool MollieSettingsCtrlIsVisible
        {
            get => _mollieSettingsCtrlIsVisible;
            set => SetProperty(ref _mollieSettingsCtrlIsVisible, value);
        }
        private  bool _mollieSettingsCtrlIsVisible;

        public  bool DefaultEmailRecipientsCtrlIsVisible
        {
            get => _defaultEmailRecipientsCtrlIsVisible;
            set => SetProperty(ref _defaultEmailRecipientsCtrlIsVisible, value);
        }
        private  bool _defaultEmailRecipientsCtrlIsVisible;

        public  bool ClubDetailsCtrlIsVisible
        {
            get => _clubDetailsCtrlIsVisible;
            set => SetProperty(ref _clubDetailsCtrlIsVisible, value);
        }
        private  bool _clubDetailsCtrlIsVisible;

        public bool IsGunCageDisplay
        {
            get => _isGunCageDisplay;
            set => SetProperty(ref _isGunCageDisplay, value);
        }

        public bool IsAttendanceKiosk
        {
            get => _isAttendanceKiosk;
            set => SetProperty(ref _isAttendanceKiosk, value);
        }

        /// <summary>
        /// MvvmPages/Settings/ViewModels/SettingsPageViewModel.cs
        /// Parameter determining if this is a main installation or is being operated 
        /// as a standalone installation
        /// </summary>
        public bool StandAlone
        {
            get => _standAlone;
            set => SetProperty(ref _standAlone, value);
        }

        /// <summary>
        /// Set when the Installation is to be used as a Canteen
        /// </summary>
        public bool IsCanteen
        {
            get => _isCanteen;
            set => SetProperty(ref _isCanteen, value);
        }

        #endregion

        /// <summary>The settings page's call: recompute the section flags for this page.</summary>
        public void UpdateRoles() => UpdateControlVisibility(this);

        /// <summary>
        /// Static worker behind UpdateRoles that assigns every section flag on the given view
        /// model. No flag is left untouched, so a user with no role flags ends with every section
        /// hidden. The one exception is the ammunition pair, which still follows IsGunCage. Because
        /// SetProperty skips unchanged values, a repeat call for the same user and mode raises no
        /// notifications.
        /// </summary>
        private static void UpdateControlVisibility(SettingsPageViewModel viewModel)
        {
            // Station, report, email, BCC, SMTP, Office 365 EWS, default recipients and club
            // details sections share one rule: system administrator or secretary. A secretary-only
            // user sees these eight sections and none of the admin-only ones.
            viewModel.StationTypeCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            viewModel.ReportTypeCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            viewModel.EmailTypeCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            viewModel.BccMailSettingsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            viewModel.SmtpSettingsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            viewModel.Office365EWSSettingsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            // The payment settings section differs from its neighbours: it pairs the system
            // administrator with the treasurer rather than the secretary. A treasurer-only user
            // sees this section but not the mail or club sections around it.
            viewModel.MollieSettingsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Treasurer;
            viewModel.DefaultEmailRecipientsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            viewModel.ClubDetailsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator || App.Engine.LoggedOnUser.Secretary;
            // From here down to the FTP settings, seven sections are shown to system
            // administrators only; secretary, treasurer and ammunition-manager roles do not unlock
            // them.
            viewModel.CaliberManagementCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator;
            viewModel.WeaponCategoryManagementCrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator;
            viewModel.WeaponsManagementCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator;
            viewModel.AmmunitionCategoryManagementCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator;
            viewModel.TargetManagementCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator;
            viewModel.CanteenItemsManagementCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator;
            viewModel.FtpSettingsCtrlIsVisible = App.Engine.LoggedOnUser.SystemAdministrator;
            // The double negation reduces to IsGunCage || SystemAdministrator ||
            // AmmunitionManager. For example, on a non-gun-cage installation with a user who is
            // neither administrator nor ammunition manager, the inner and is true, its negation
            // false, and the result false. An ammunition manager on that same installation gets
            // true through the final or.
            viewModel.SytarexTypesManagementControlIsVisible = !(!viewModel.IsGunCage && !App.Engine.LoggedOnUser.SystemAdministrator) || App.Engine.LoggedOnUser.AmmunitionManager;
            // Same rule as the SYTAREX types section, so both ammunition sections always appear and
            // disappear together; change them as a pair.
            viewModel.AmmunitionManagementCtrlIsVisible = !(!viewModel.IsGunCage && !App.Engine.LoggedOnUser.SystemAdministrator) || App.Engine.LoggedOnUser.AmmunitionManager;
        }
    }
}
