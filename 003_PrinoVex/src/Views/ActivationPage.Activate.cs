/*
 * Handles the Activate button. After validation it stores the license key and both encryption
 * keys, then refreshes the engine's passwords. It then makes sure the database file exists and
 * creates a new engine instance. On a first install the database is populated with the
 * system-admin password. The club name is then saved both as a database setting and in
 * Settings.json. Finally a success alert is shown, the window is reset to a login page and the
 * application shuts down.
 */
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Licensing;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using Newtonsoft.Json;
using System.Dynamic;
using System.IO;
using Path = System.IO.Path;

namespace PrinoVex.Views;

public partial class ActivationPage : ContentPage
{
    private async void ActivateButton_Clicked(object sender, EventArgs e)
    {
        // If validation fails, nothing is stored or changed.
        if (!this.ActivationValid())
            return;

        // All three keys are stored before the password refreshes below, so those refreshes pick
        // up the new values.
        await License.SetLicense(this.pageViewModel.LicenseKey);
        await this.SetCommunicationsEncryption(this.pageViewModel.CommunicationEncryptionKey);
        await this.SetDatabaseEncryption(this.pageViewModel.DatabaseEncryptionKey);
        await App.Engine.CommunicationsPasswordRefresh(); // want nieuw ingestelde encryptie
        await App.Engine.DatabasePasswordRefresh();

        // A fresh install has no database file yet: it is made here, so the engine opens it with the
        // database password just stored.
        new FileStream(Path.Combine(Core.Engine.GetBrivevioPath, "BrivevioAdmin.db3"), FileMode.OpenOrCreate).Dispose();
        App.Engine.InstantiateNew();
        this.RegisterEventHandlers();

        if (this.pageViewModel.IsFirstInstall)
            await App.Engine.Database.PopulateDbFirstInstall(this.pageViewModel.SysAdminPassword);

        await this.NavButton_Clicked(sender, e);

        await App.Engine.Database.SaveSetting(new Setting { Key = "CubName", Value = this.pageViewModel.ClubName }, true);

        var settingsPath = Path.Combine(Core.Engine.GetBrivevioPath, "Settings.json");

        Models.Settings settings = new Models.Settings();
        // Existing settings are kept and only Name is replaced; a file that deserializes to null
        // falls back to a default Settings.
        if (File.Exists(settingsPath))
            settings = JsonConvert.DeserializeObject<Models.Settings>(File.ReadAllText(settingsPath)) ?? new Models.Settings();

        settings.Name = this.pageViewModel.ClubName;
        File.WriteAllText(settingsPath, JsonConvert.SerializeObject(settings));

        // Without a current application, the method stops after saving and skips the alert,
        // navigation and shutdown.
        if (Application.Current == null)
            return;

        await this.DisplayAlertAsync("Activatie succesvol", "De activatie is succesvol uitgevoerd. De applicatie zal zich nu afsluiten waarna u de applicatie opnieuw kunt starten.", "OK");

        Application.Current.Windows[0].Page = new NavigationPage(new LoginPage());
        await this.Navigation.PopToRootAsync();

        await App.Engine.ShutdownApplication();
    }

    private async void SaveDeviceRoleSettings()
    {
        // Each role flag is stored as the string "1" or "0".
        await App.Engine.Database.SaveSetting(new Setting { Key = "IsGunCage", Value = (this.pageViewModel.IsGunCage) ? "1" : "0" }, false);
        await App.Engine.Database.SaveSetting(new Setting { Key = "IsAttendanceKiosk", Value = (this.pageViewModel.IsAttendanceKiosk) ? "1" : "0" }, false);
    }
}
