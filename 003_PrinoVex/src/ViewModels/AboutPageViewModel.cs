/*
 * Supplies the app's version and build from MAUI VersionTracking, plus names for two logo images
 * built on a shared prefix.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.ViewModels
{
    internal class AboutPageViewModel : ObservableObject
    {
        public string Version => VersionTracking.CurrentVersion;
        public string Build => VersionTracking.CurrentBuild;



        const string contentArea = "PrinoVex.Resources.Raw.";
        /// <summary>
        /// For example, this yields "PrinoVex.Resources.Raw.ClubLogoShadow.png".
        /// </summary>
        public string LogoUrl => contentArea + "ClubLogoShadow.png";
        public string LogoUrl64 => contentArea + "ClubLogo64.png";
    }
}
