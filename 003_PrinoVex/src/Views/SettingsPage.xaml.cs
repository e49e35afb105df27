/*
 * Settings screen code-behind that links the page to its view model and to the engine's role
 * flags, and saves the mail settings controls. Role changes raised by App.Engine are copied into
 * the view model, which then recomputes via UpdateRoles. Apply saves and stays on the page, Okay
 * saves and then pops to the root page, and Cancel pops without saving. Choosing an email type
 * switches which mail settings panels are shown, for administrators and secretaries only.
 */
using PrinoVex.ControlsMobile;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class SettingsPage : ContentPage
{
    private readonly SettingsPageViewModel pageViewModel;
    
    public SettingsPage()
    {
        InitializeComponent();
        // Takes the view model set as BindingContext if there is one, otherwise a new one, so the
        // handlers below never see null.
        pageViewModel = BindingContext as SettingsPageViewModel ?? new SettingsPageViewModel();
        
        if (App.Engine.IsStandAlone)
        {
            Title += " (Standalone)";
        }

        App.Engine.OnRolesChanged += Engine_OnRolesChanged;
        // Runs once at construction; later updates come only through the role event.
        pageViewModel.UpdateRoles();
    }

    private void Engine_OnRolesChanged(Core.Engine source, EventArgs args)
    {
        pageViewModel.StandAlone = App.Engine.IsStandAlone;
        pageViewModel.IsGunCage = App.Engine.IsGunCage;
        pageViewModel.IsAttendanceKiosk = App.Engine.IsAttendanceKiosk;
        pageViewModel.IsCanteen = App.Engine.IsCanteen;
        pageViewModel.UpdateRoles();
    }

    private async void ButtonApply_Clicked(object sender, EventArgs e)
    {
        await SaveSettings();
    }

    private async Task SaveSettings()
    {
        // Saves run in order, so SMTP settings are saved only after the BCC settings save
        // completes.
        if (BccMailSettingsCtrl == null) return;
        await BccMailSettingsCtrl.Save();
        await SmtpSettingsCtrl.Save();
    }

    private async void ButtonOkay_Clicked(object sender, EventArgs e)
    {
        await SaveSettings();
        await Navigation.PopToRootAsync();
    }

    private async void ButtonCancel_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }

    private void EmailTypeCtrl_OnEmailTypeChanged(EmailTypeControl source, EventArgs args)
    {
        if (!App.Engine.LoggedOnUser.SystemAdministrator && !App.Engine.LoggedOnUser.Secretary) return;
        // An email type matching no case leaves each panel's visibility as it was.
        switch (source.EmailType)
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

    private void EmailTypeCtrl_OnEmailTypeSubmitted(EmailTypeControl source, EventArgs args)
    {
    }
}
