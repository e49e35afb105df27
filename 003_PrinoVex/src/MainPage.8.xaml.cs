/*
 * Gates entry to the main page behind a pin code or biometrics. On appearing, it pushes a
 * PincodePage on iOS and Android when none is on the navigation stack, then evaluates the app
 * status. An entered pin is checked against the pin stored as JSON under the "UserSettings"
 * setting, and a newly created pin is saved there.
 */
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using System;
using System.Linq;
using PrinoVex.Pages;
using Microsoft.Maui.Devices;
using PrinoVex.ViewModels;
using Plugin.Maui.Biometric;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PrinoVex;

public partial class MainPage : BrivevioContentPage
{
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _pageViewModel.IsVisibleMemberPage = true;
        _pageViewModel.IsVisibleBackupRestore = true;

        // FindIndex gives -1 only when no PincodePage is on the navigation stack.
        if (Navigation.NavigationStack.ToList().FindIndex(r => r is PincodePage) == -1)
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS || DeviceInfo.Current.Platform == DevicePlatform.Android)
            {
                await Navigation.PushAsync(new PincodePage(_pageViewModel));
            }
            else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                // On WinUI with no pin page, EvaluateAppStatus is skipped; platforms other than
                // these three fall through to it.
                return;
            }
        }

        await EvaluateAppStatus();
    }

    private async void OnMemberPageReload(object sender, EventArgs e)
    {
        Setting settings = await App.Engine.Database.LoadSetting("UserSettings");
        // An empty RowGuid counts as no saved settings, so nothing happens.
        if (Guid.Empty != settings.RowGuid)
        {
            UserSettings deserializedSettings = JsonConvert.DeserializeObject<UserSettings>(settings.Value);
            if (deserializedSettings == null)
            {
                throw new ApplicationException("Null value detected in:" + System.Reflection.MethodBase.GetCurrentMethod()?.Name);
            }

            // CompareTo gives 0 only for equal strings; on a mismatch the user stays on the
            // current page.
            if (deserializedSettings.PinCode.CompareTo(_pageViewModel.PinCode) == 0)
            {
                GoToMainPage();
            }
        }
    }

    private async void OnPincodeCreated(EditPincodePageViewModel source)
    {
        // Writes under the same key that OnMemberPageReload reads back.
        await App.Engine.Database.SaveSetting(new Setting
        {
            Key = "UserSettings",
            Value = JsonConvert.SerializeObject(new UserSettings { PinCode = source.PinCode })
        }, false);
        GoToMainPage();
    }

    private async Task<bool> AuthenticateBioMetrics(AuthenticationResponse result)
    {
        if (result == null)
        {
            await DisplayAlertAsync("Uhoh...", "Geen gezichtsherkenning....", "okay");
            return false;
        }

        // Unlike a null response, a failed status also shows the backup/restore option again.
        if (result.Status != BiometricResponseStatus.Success)
        {
            await DisplayAlertAsync("Uhoh...", "Geen gezichtsherkenning....", "okay");
            _pageViewModel.IsVisibleBackupRestore = true;
            return false;
        }

        GoToMainPage();
        return true;
    }
}
