/*
 * Handles the authentication control's logon result by restoring the login page's button view and,
 * on success, opening the page chosen by _loginDestination. All work runs on the main thread, and
 * several destinations are gated by device platform and idiom.
 */
using System;
using PrinoVex.CustomControls;
using PrinoVex.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace PrinoVex.Views;

public partial class LoginPage : BrivevioContentPage, IContentPageBusyIndicator
{
    private async void OnAuthenticatCtrlUserLogon(object sender, AuthenticationResponse response)
    {
        // UI-bound properties and navigation are touched here, so the work is marshalled to the
        // main thread whichever thread raised the event.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // This reset runs for both failed and successful logons, before any navigation, so
            // returning to this page shows the buttons again.
            _PageViewModel.GridAuthenticationIsVisible = false;
            _PageViewModel.GridButtonsIsVisible = true;
            AuthenticationCtrl.SetFocus();

            // A failed logon stops here with only the reset applied.
            if (response.Authenticated)
                switch (_loginDestination)
                {
                    case EnumLoginDestination.Reports:
                        await Navigation.PushAsync(new SharedReportsPage());
                        break;
                    case EnumLoginDestination.Training:
                        await Navigation.PushAsync(new TrainingRegister.SignInOutPage());
                        break;
                    case EnumLoginDestination.MemberProfile:
                        // On Android or iOS only tablets open the member page. WinUI always opens
                        // it, and any other platform gets no navigation.
                        if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
                        {
                            if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
                                await Navigation.PushAsync(new MemberPage());
                        }
                        else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
                            await Navigation.PushAsync(new MemberPage());
                        break;
                    case EnumLoginDestination.Canteen:
                        // Canteen, weapons management and finance pages each receive a role object
                        // taken from the currently logged-on user.
                        await Navigation.PushAsync(new Canteen.CanteenPage(App.Engine.LoggedOnUser.CanteenManager));
                        break;
                    case EnumLoginDestination.WeaponsManagement:
                        await Navigation.PushAsync(new WeaponsManagement.WeaponsManagementPage(App.Engine.LoggedOnUser.WeaponsManager));
                        break;
                    case EnumLoginDestination.WeaponsAdministration:
                        await Navigation.PushAsync(new GunCageDisplay.StartPage());
                        break;
                    case EnumLoginDestination.SYTAREXScoresAdministration:
                        // This is the reverse of the member-profile gate: Android and iOS phones
                        // open the page but tablets do not, while WinUI always does.
                        if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
                        {
                            if (DeviceInfo.Current.Idiom != DeviceIdiom.Tablet)
                                await Navigation.PushAsync(new SYTAREX.SytarexScoresPage());
                        }
                        else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
                            await Navigation.PushAsync(new SYTAREX.SytarexScoresPage());
                        break;
                    case EnumLoginDestination.FinancialsManagement:
                        await Navigation.PushAsync(new FinancialManagement.FinancePage(App.Engine.LoggedOnUser.Treasurer));
                        break;
                    // Any unlisted destination leaves the user on this page.
                    default:
                        break;
                }
        });
    }
}
