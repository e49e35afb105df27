/*
 * Runs the menu's end-of-day sequence and refreshes its counters. The end-of-day routine signs out
 * the weapons manager and all attendees, prints portrait reports and sends gun-cage cash alerts
 * for today, raising busy-indicator events between steps. The counter methods read counts and the
 * match-day setting from the engine's database into the control's properties.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Views;
using Newtonsoft.Json;

namespace PrinoVex.TrainingRegister.Controls;

public partial class MenuControl : ContentView
{
    private async void EndOfTheDayReports()
    {
        await App.Engine.SignOutWeaponsManager();

        OnStartBusyIndicator?.Invoke(this, "Afmelden schutters");
        await App.Engine.SignoutAllAttendees();

        OnStartBusyIndicator?.Invoke(this, "Rapporten genereren");
        await PrintPortraitReports();

        OnStartBusyIndicator?.Invoke(this, "E-mail rapporten");
        // DateTime.Now.Date passes today at midnight, so the time of day is dropped.
        await SendGunCageCashAlerts(DateTime.Now.Date);

        OnStopBusyIndicator?.Invoke(this, string.Empty);
    }

    private async Task UpdateMembersRegistered()
    {
        int attendees = await App.Engine.Database.GetAttendanceCount();
        MembersRegistered = attendees.ToString();

        Setting setting = await App.Engine.Database.LoadSetting("IsMatchDay");
        // A stored JSON value that deserializes to null falls back to a default MatchDaySettings.
        var settings = JsonConvert.DeserializeObject<MatchDaySettings>(setting.Value) ?? new MatchDaySettings();
        IsMatchDay = settings.IsMatchToday();
    }

    private async Task UpdateWeaponsRegistered()
    {
        int weapons = await App.Engine.Database.GetWeaponsCount(false);
        WaeponsRegistered = weapons.ToString();
    }

    public static List<Weapons> FilterAttendessNonAvailability(List<Weapons> attendees)
    {
        // Keeps only the weapons whose Available flag is false; an empty input gives an empty
        // list.
        List<Weapons> filtered = attendees.Where(weapon => !weapon.Available).ToList();
        return filtered;
    }

    private void OnReportTapped(string report)
    {
        var page = new EoDViewerPage();
        page.EOD_ReportPrinted = false;

        Action reload = async () =>
        {
            while (!page.EOD_ReportPrinted)
            {
                await PrintPortraitReports().ConfigureAwait(true);
                // Setting the flag here ends the loop, so each run of the action prints the
                // reports once.
                page.EOD_ReportPrinted = true;
            }
        };

        CustomMessage custom = new(reload);
        custom.MessageTitle = "Einde dag rapporten opnieuw genereren!";
        custom.MessageBody = "Wilt u de einde dag rapporten opnieuw genereren?";
        custom.ShowCustomMessage();
    }
}
