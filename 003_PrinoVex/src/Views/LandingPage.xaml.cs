/*
 * Shows the landing screen: the constructor copies the engine's gun cage, attendance kiosk and gun
 * cage display flags into the view model, and each image button handler pushes a different page
 * onto the navigation stack.
 */
using PrinoVex.ViewsMobile;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class LandingPage : ContentPage
{
    private readonly LandingPageViewModel _PageViewModel;

    public LandingPage()
    {
        InitializeComponent();
        Title += " (Standalone)";
        // Reuses the view model set in XAML when it has this type; otherwise a new one is made so
        // the flag assignments below still have a target.
        _PageViewModel = BindingContext as LandingPageViewModel ?? new LandingPageViewModel();
        _PageViewModel.IsGunCage = App.Engine.IsGunCage;
        _PageViewModel.IsAttendanceKiosk = App.Engine.IsAttendanceKiosk;
        _PageViewModel.IsGunCageDisplay = App.Engine.IsGunCageDisplay;
    }

    private async void ImageButtonMemberPage_Clicked(object sender, EventArgs e)
    {
        // Platforms other than Android, iOS and WinUI match no branch, so the tap does nothing
        // there.
        if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            // Tablets get the same member page as WinUI, while phones get the fully qualified
            // ViewsMobile page.
            if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
                await Navigation.PushAsync(new MemberPage());
            else
                await Navigation.PushAsync(new PrinoVex.ViewsMobile.MemberPage());
        }
        else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            await Navigation.PushAsync(new MemberPage());
        }
    }

    private async void ImageButtonSettings_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new Settings.SettingsPage());
    }

    private async void ImageButtonGunCage_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PrinoVex.GunCage.StartPage());
    }

    private async void ImageButtonLogin_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PrinoVex.TrainingRegister.MainPage());
    }
}
