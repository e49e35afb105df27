/*
 * Runs the login page's flow once the canteen button is pressed: it shows the authentication
 * control, records the destination, and a completed authentication either stores the personnel
 * number and opens the page for that destination or puts the response message in the busy
 * indicator. Several helpers set the view model's busy indicator title and running flag, each
 * inside a main-thread dispatch.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.Services;

namespace PrinoVex.Views;

public partial class LoginPage : CustomControls.BrivevioContentPage, IContentPageBusyIndicator
{
    private async void ShowChair(AuthenticationResponse response)
    {
        // The page is picked only by _loginDestination, which a button handler set earlier. The
        // response argument is not read here, and a destination outside these cases opens nothing.
        await MainThread.InvokeOnMainThreadAsync(async () => 
        {
            switch (_loginDestination)
            {
                case EnumLoginDestination.GunCageBackOffice:
                    await Navigation.PushAsync(new GunCage.StartPage());
                    break;
                case EnumLoginDestination.Canteen:
                    await Navigation.PushAsync(new Canteen.CanteenPage());
                    break;
                case EnumLoginDestination.Settings:
                    await Navigation.PushAsync(new Settings.SettingsPage());
                    break;
            }
        });
    }

    private void DisableBusyIndicator(string? title)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _Logger.LogWarning("Shutting down busy indicator with message: {Title}", title);
            // The indicator keeps running when a non-blank title is given. With null or
            // whitespace, such as "", it stops.
            _PageViewModel.BusyIndicatorRunning = !string.IsNullOrWhiteSpace(title);
            _PageViewModel.BusyIndicatorTitle = title;
        });
    }

    private void HideBusyIndicator(string? message)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.BusyIndicatorTitle = message;
            _PageViewModel.BusyIndicatorRunning = false;
        });
    }

    public void EnableBusyIndicator(string? message)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.BusyIndicatorTitle = message;
            _PageViewModel.BusyIndicatorRunning = true;
        });
    }

    public bool IsBusy { get; set; }
    
    private void ShowBusyText(string? message)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _PageViewModel.BusyIndicatorTitle = message;
            _PageViewModel.BusyIndicatorRunning = !string.IsNullOrWhiteSpace(message);
        });
    }

    private async void ReconfigureDatabase()
    {
        // Only PrepareReconfiguration is queued to the main thread. The view model updates and the
        // awaited database steps below run on the calling thread, in this order: populate, stop,
        // back up, restart.
        MainThread.BeginInvokeOnMainThread(PrepareReconfiguration);
        _PageViewModel.BusyIndicatorTitle = "Reconfiguring database...";
        _PageViewModel.BusyIndicatorRunning = true;
        await App.Engine.Database.PopulateBasicParameters();
        await App.Engine.StopDatabase(true);
        await BackupHelper.SendBackup();
        await App.Engine.RestartDatabase();
        // The running flag stays true, so the indicator remains shown with this final title.
        _PageViewModel.BusyIndicatorTitle = "Sluit de app en start opnieuw.";
    }

    private async void ButtonCanteen_Clicked(object sender, EventArgs e)
    {
        AuthenticationCtrl.KioskModeIsVisible = await IsKioskModeRequired();
        _PageViewModel.GridAuthenticationIsVisible = true;
        AuthenticationCtrl.SetFocus();
        _PageViewModel.GridButtonsIsVisible = false;
        // ShowChair later reads this value to choose which page to open.
        _loginDestination = EnumLoginDestination.Canteen;
        _PageViewModel.AuthorizationType = _loginDestination.ToString();
    }

    private async void AuthenticationControl_AuthenticationCompleted(object sender, AuthenticationEventArgs eventArgs)
    {
        await HandleAuthenticationCompleted(eventArgs.Response);
    }

    private async Task HandleAuthenticationCompleted(AuthenticationResponse response)
    {
        if (response.Valid)
        {
            _PageViewModel.PersonnelNumber = response.PersonnelNumberOfVerifyingUser;
            ShowChair(response);
        }
        else
        {
            // The response message becomes the indicator title, and the indicator stays running
            // when that message is non-blank.
            MainThread.BeginInvokeOnMainThread(() => DisableBusyIndicator(response.Message));
        }
    }
}
