/*
 * Part of the main page: after a completed restore it saves two mode flags as settings and closes
 * the app, runs a biometric prompt, and opens a member page chosen by platform and device idiom.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Views;
using Microsoft.Maui.Devices;
using Plugin.Maui.Biometric;
using System.Diagnostics;

namespace PrinoVex;

public partial class MainPage : CustomControls.BrivevioContentPage
{
    private async void Engine_OnRestoreResult(RestoreResultsArgs e)
    {
        // An incomplete restore changes nothing; both flags are stored as "1" or "0" and awaited
        // before the app closes.
        if (e.Completed)
        {
            await App.Engine.Database.SaveSetting(new Setting { Key = "IsAttendanceKiosk", Value = e.IsAttendanceKiosk ? "1" : "0" }, false);
            await App.Engine.Database.SaveSetting(new Setting { Key = "IsGunCage", Value = e.IsGunCage ? "1" : "0" }, false);

            // Windows closes the current process's main window; other platforms ask the
            // application to quit, which is skipped when there is none.
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                Process.GetCurrentProcess().CloseMainWindow();
            }
            else
            {
                Application.Current?.Quit();
            }
        }
    }

    public async Task<bool> AuthenticateAsync(string fallback, string reason)
    {
        _cancel = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // The prompt shows the page title, the fallback text on its negative button, and the
        // reason as its description.
        var request = new AuthenticationRequest
        {
            Title = Title,
            NegativeText = fallback,
            Description = reason
        };

        var result = await BiometricAuthenticationService.Default.AuthenticateAsync(request, CancellationToken.None);

        return await SetResultAsync(result);
    }

    private async void ShowMemberPage()
    {
        // Tablets and Windows get the Views member page, phones the mobile one, and other
        // platforms navigate nowhere.
        if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
            {
                await Navigation.PushAsync(new MemberPage());
            }
            else
            {
                await Navigation.PushAsync(new ViewsMobile.MemberPage());
            }
        }
        else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            await Navigation.PushAsync(new MemberPage());
        }
    }
}
