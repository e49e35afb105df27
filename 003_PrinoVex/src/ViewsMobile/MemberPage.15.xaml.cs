/*
 * Code-behind for a member page whose menu items confirm and send contribution letters, add a
 * member through the view model, pick or capture a photo on mobile, and open the newsletter in the
 * browser. While letters are sent, the view model's busy flag is raised.
 */
using PrinoVex.GunCage.Controls;
using PrinoVex.Helpers;
using PrinoVex.Send;
using PrinoVex.Views;
using PrinoVex.ViewsMobile;
using System.Runtime.Versioning;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    public MemberPage()
    {
        InitializeComponent();
        // Read once when the page is built, so later changes to IsRunning do not change this
        // visibility.
        MenuFlyoutItemSendContribution.IsVisible = !BusyIndicatorView.IsRunning;

    }

    private async void MenuFlyoutItemSendContribution_Clicked(object sender, EventArgs e)
    {
        var action = await DisplayAlertAsync("Contributiebrieven versturen", "Weet u zeker dat u de contributiebrieven wilt versturen. Deze actie zal naar alle (gast)leden de contributiebrief versturen. Als dit proces gestart is kan deze niet meer worden afgebroken.", "Okay", "Cancel");

        if (action)
        {
            _PageViewModel.BusyIndicatorRunning = true;
            SendContribution sendContribution = new();
            // Subscribed before Send starts, so status events raised during sending reach
            // StatusUpdate.
            sendContribution.OnStatusUpdate += StatusUpdate;
            await sendContribution.Send();
            _PageViewModel.BusyIndicatorRunning = false;
        }
    }


    private async void MenuFlyoutItemAdd_Clicked(object sender, EventArgs e)
    {


        await _PageViewModel.NewMember();
    }

    private async void MenuFlyoutItemPhoto_Clicked(object sender, EventArgs e)
    {
        // On any other platform the click does nothing.
        if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {

            var item = sender as MenuFlyoutItem;

            // The accept button is "Gallerij", so true means gallery and false means camera.
            var action = await DisplayAlertAsync("Camera of Gallerij", "Wilt u gebruik maken van de camera of een foto van de galerij selecteren?", "Gallerij", "Camera");

            (var id, var naam) = ((int, string))item.CommandParameter;
            var jstring = Preferences.Get("Memberid", string.Empty);

            // An id already stored is kept, and the clicked member's id and name are not written.
            if (jstring == string.Empty)
            {
                Preferences.Set("Memberid", id.ToString());
                Preferences.Set("Membername", naam.ToString());
            }

            if (action)
            {
                await MediaPicker.PickPhotoAsync();
            }
            else
            {
                await MediaPicker.CapturePhotoAsync();
            }
            // Both keys are removed after picking, even when they were stored before this click.
            Preferences.Remove("Memberid");
            Preferences.Remove("Membername");
        }
    }

    private void MenuFlyoutItemCustomerData_Clicked(object sender, EventArgs e)
    {
    }

    private void MenuFlyoutItemBrivevioNieuws_Clicked(object sender, EventArgs e)
    {
        Launcher.Default.OpenAsync(new Uri("https://www.shootingclub.example/newsletters/nieuwsbrief.php"));
    }


    private void StatusUpdate(SendStatusEventArgs e)
    {
    }
}
