/*
 * Handlers for the station-type settings control: two reset buttons each need two confirmations
 * before resetting the data and shutting down, another creates the kiosk manager when a check
 * reports it is needed, and a static callback saves role toggles.
 */
namespace PrinoVex.Settings.Controls;

public partial class StationTypeControl : ContentView
{
    private async void OnUpgradeClicked(object? sender, EventArgs e)
    {
        bool confirm = await App.Page.DisplayAlertAsync(
            "Waarschuwing",
            "Weet je zeker dat je terug wilt naar default? Dit kan niet ongedaan gemaakt worden. Alle gebruikers blijven bestaan.",
            "Ja",
            "Nee"
        );
        if (!confirm) return;

        // The button order is swapped here: "Nee" is the accept button, so a true result means the
        // user chose "Nee" and the reset is abandoned; only choosing "Ja" continues.
        bool latest = await App.Page.DisplayAlertAsync(
            "Laatste waarschuwing",
            "Weet je echt zeker dat je terug wilt naar default? Dit kan niet ongedaan gemaakt worden. Alle gebruikers blijven bestaan.",
            "Nee",
            "Ja"
        );
        if (latest) return;

        await App.Engine.EraseAndShutdown();
    }

    private async void Edit_Clicked(object? sender, EventArgs e)
    {
        bool confirm = await App.Page.DisplayAlertAsync(
            "Waarschuwing",
            "Weet je zeker dat je terug wilt naar default? Dit kan niet ongedaan gemaakt worden. Alle gebruikers blijven bestaan.",
            "Ja",
            "Nee"
        );
        if (!confirm) return;

        bool latest = await App.Page.DisplayAlertAsync(
            "Laatste waarschuwing",
            "Weet je echt zeker dat je terug wilt naar default? Dit kan niet ongedaan gemaakt worden. Alle gebruikers blijven bestaan.",
            "Nee",
            "Ja"
        );
        if (latest) return;

        // The database is reset before shutdown is requested; reversing these could end the app
        // before the reset runs.
        await App.Engine.Database.ToDefault();
        await App.Engine.ShutdownApplication();
    }

    private async void OnUpgradeUserTagsClicked(object? sender, EventArgs e)
    {
        // A message is shown instead when the check says the upgrade is not needed.
        if (!await IsUpgradeNeeded())
        {
            await App.Page.DisplayAlertAsync("Upgrade", "Upgrade is niet nodig, de gebruikers tags zijn al aanwezig.", "OK");
            return;
        }
        await App.Engine.Database.CreateKioskManager();
        // Hides the upgrade option once creation has finished.
        IsUpgradeVisible = false;
    }

    /// <summary>
    /// Static property-changed callback; it saves the changed role only when the bindable is this
    /// control and the change is not the stored value being loaded.
    /// </summary>
    private static async void OnStationTypeChanged(BindableObject bindable, string role, object newValue)
    {
        if (bindable is StationTypeControl { _loading: 0 } control)
        {
            // The cast throws if the new value is not a bool.
            await control.SaveStationType(role, (bool)newValue);
        }
    }
}
