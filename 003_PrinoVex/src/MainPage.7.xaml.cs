/*
 * Handles the main page's navigation to a login page and a startup check that either switches the
 * view model to PIN entry or opens a PIN editor. The editor's save event is routed back to this
 * page's handler.
 */
using PrinoVex.Classes;
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;

namespace PrinoVex;

public partial class MainPage : BrivevioContentPage
{
    async void OnPin(object? sender, EventArgs args)
    {
        var page = new LoginPage();
        // Called before the page is pushed, unlike OnLogin, which pushes a new LoginPage without
        // this call.
        page.EngineStarted();

        // Both branches push the same way. On any other platform nothing is pushed and the
        // prepared page is dropped.
        if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            await Navigation.PushAsync(page);
        }
        else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            await Navigation.PushAsync(page);
        }
    }

    async private void OnLogin(object? sender, EventArgs args)
    {
        await Navigation.PushAsync(new LoginPage());
    }

    async Task EvaluateAppStatus()
    {
        try
        {
            // A true result hides the Face ID and member views and shows the PIN entry control
            // instead.
            if (await CheckForBiometrics())
            {
                _pageViewModel.IsVisibleFaceID = false;
                _pageViewModel.IsVisibleMemberPage = false;
                _pageViewModel.PinCodeEntryControlVisible = true;
            }
            else
            {
                // WE CHECK IF THE APPLICATION IS OPEN FOR THE FIRST TIME
                var setting = await App.Engine.Database.LoadSetting("UserSettings");

                if (Guid.Empty == setting.RowGuid)
                {
                    // WE NEED TO LOCK THE APPLICATION, BECAUSE THE APP IS OPEN FOR THE FIRST TIME.
                    var page = new EditPincodePage();
                    // The subscription is made before the push so that PinCodePage_OnSaveData
                    // receives the editor's save.
                    page.OnSaveData += PinCodePage_OnSaveData;
                    await Navigation.PushAsync(page);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so awaiting callers see normal completion.
            _log.LogError(ex, "Error during EvaluateAppStatus");
        }
    }
}
