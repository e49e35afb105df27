using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Shared;

namespace PrinoVex.ViewModels
{
    internal partial class ActivationPageViewModel : ObservableObject
    {
        #region Themes

        /// <summary>
        /// Each field generates a public notifying property through the toolkit source generator,
        /// so bindings use the capitalised name.
        /// </summary>
        [ObservableProperty]
        private string clubName;

        [ObservableProperty]
        private string licenseKey;


        [ObservableProperty]
        private string sysAdminPassword;


        [ObservableProperty]
        private string databaseEncryptionKey;


        [ObservableProperty]
        private string communicationEncryptionKey;


        [ObservableProperty]
        private string errorMessage;


        /// <summary>
        /// Install mode flags all default to true except attendance kiosk, so a fresh page starts
        /// as a first standalone gun-cage install.
        /// </summary>
        [ObservableProperty]
        private bool isStandAlone = true;


        [ObservableProperty]
        private bool isFirstInstall = true;


        [ObservableProperty]
        private bool isGunCage = true;

        [ObservableProperty]
        private bool isAttendanceKiosk = false;

        [ObservableProperty]
        private ImageSource backgroundImage;

        #endregion
    }
}
