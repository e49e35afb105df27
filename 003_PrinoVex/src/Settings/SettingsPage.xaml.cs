/*
 * Shows the settings page and keeps its view model in step with the engine's role flags. The
 * constructor copies the engine's flags into the view model and copies them again each time the
 * engine raises its roles-changed event. Okay and Apply save the mail controls, while Okay, Cancel
 * and the child controls' close events return to the navigation root. Choosing an e-mail type
 * changes which mail settings controls are visible.
 */
using Common.Logging;
using PrinoVex.Controls;
using PrinoVex.ControlsMobile;
using PrinoVex.Core;
using PrinoVex.GunCage.Controls;
using PrinoVex.Settings.ViewModels;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace PrinoVex.Settings;

public partial class SettingsPage : ContentPage
{
    private readonly SettingsPageViewModel pageViewModel;

    public SettingsPage()
    {
        this.InitializeComponent();

        // The binding context must already be a SettingsPageViewModel once InitializeComponent
        // returns; otherwise the cast yields null and GetCustomSettings throws.
        pageViewModel = BindingContext as SettingsPageViewModel;

        if (App.Engine.IsStandAlone)
        {
            this.Title += " (Standalone)";
        }

        App.Engine.OnRolesChanged += Engine_OnRolesChanged;
        GetCustomSettings();
    }

    private void GetCustomSettings()
    {
        pageViewModel.StandAlone = App.Engine.IsStandAlone;
        pageViewModel.IsGunCage = App.Engine.IsGunCage;
        pageViewModel.IsAttendanceKiosk = App.Engine.IsAttendanceKiosk;
        pageViewModel.IsCanteen = App.Engine.IsCanteen;
        pageViewModel.IsGunCageDisplay = App.Engine.IsGunCageDisplay;

        // Runs after all five flags are assigned, so UpdateRoles sees one consistent set of
        // values.
        pageViewModel.UpdateRoles();
    }

    /// <summary>
    /// Returning true swallows the hardware back button, so the page closes only through its
    /// buttons or the child controls' close events.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    private async void ButtonOkay_Clicked(object sender, EventArgs e)
    {
        await this.SaveSettings();

        await Navigation.PopToRootAsync();
    }

    private async void ButtonCancel_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }

    private async void ButtonApply_Clicked(object sender, EventArgs e)
    {
        await this.SaveSettings();
    }

    private async Task SaveSettings()
    {
        // Both saves depend only on the BCC control existing, not on visibility, so SMTP settings
        // are saved even when Office365EWS is selected and the SMTP control is hidden.
        if (BccMailSettingsCtrl != null)
        {
            await BccMailSettingsCtrl.Save();
            await SmtpSettingsCtrl.Save();
        }
    }

    private void Engine_OnRolesChanged(object sender, EventArgs e)
    {
        GetCustomSettings();
    }

    private void EmailTypeCtrl_OnEmailTypeChanged(EmailTypeControl sender, EventArgs args)
    {
        // Users who are neither system administrator nor secretary keep the current visibility.
        if (!App.Engine.LoggedOnUser.SystemAdministrator && !App.Engine.LoggedOnUser.Secretary)
        {
            return;
        }

        // A type string that matches no case leaves all three controls as they were.
        switch (sender.EmailType)
        {
            case "iPhone / Android e-mail":
                Office365EWSSettingsCtrl.IsVisible = false;
                SmtpSettingsCtrl.IsVisible = false;
                BccMailSettingsCtrl.IsVisible = true;
                break;

            case "SMTP":
                Office365EWSSettingsCtrl.IsVisible = false;
                SmtpSettingsCtrl.IsVisible = true;
                BccMailSettingsCtrl.IsVisible = true;
                break;

            case "Office365EWS":
                Office365EWSSettingsCtrl.IsVisible = true;
                SmtpSettingsCtrl.IsVisible = false;
                BccMailSettingsCtrl.IsVisible = false;
                break;
        }
    }

    private void EmailTypeCtrl_OnEmailTypeSubmitted(object sender, EventArgs emailSettings)
    {
    }

    private async void ClubDetailsCtrl_OnClose(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }

    private async void MollieSettingsCtrl_OnClose(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }

    private async void DefaultEmailRecipientsCtrl_OnClose(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }
}
