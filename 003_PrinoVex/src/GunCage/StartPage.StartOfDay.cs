/*
 * Decides at startup whether the start-of-day routine must run, and holds alert helpers for an
 * unfinished weapon issue. start reads the "StartOfDayRoutine" setting. When that setting is
 * "True", StartDayRountime shows a welcome alert and pushes a StartOfDayPage in SOD mode, whose
 * Finished event comes back to this page. start then deletes the setting.
 */
using Syncfusion.Maui.Core.Internals;
using PrinoVex.Helpers;
using Microsoft.Maui.Layouts;
using System.Runtime.CompilerServices;
using Syncfusion.Maui.ListView;
using Plugin.Maui.Biometric;
using PrinoVex.Database.Models;
using Formatting = Newtonsoft.Json.Formatting;
using Syncfusion.Maui.Inputs;
using View = Microsoft.Maui.Controls.View;
using Path = System.IO.Path;
using PrinoVex.Enums;
using Color = Microsoft.Maui.Graphics.Color;
using Point = System.Drawing.Point;
using PrinoVex.Database;
using PrinoVex.Common;
using PrinoVex.Interfaces;

namespace PrinoVex.GunCage;

public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
{
    public async Task start()
    {
        Setting setting = await App.Engine.Database.LoadSetting("StartOfDayRoutine");
        // An empty RowGuid is taken as no stored setting, and the comparison is case-sensitive, so
        // a value of "true" skips the routine.
        if (setting.RowGuid != Guid.Empty && setting.Value == "True")
        {
            await StartDayRountime();
            // The routine runs once a day: its flag goes once the count has opened.
            await App.Engine.Database.DeleteSetting("StartOfDayRoutine");
        }
    }

    private async Task StartDayRountime()
    {
        await DisplayAlertAsync("Start van de dag routine", "Welkom, de start van de dag routine dient te worden uitgevoerd aangezien dit de eerste keer is vandaag dat het systeem is opgestart", "Okay");
        StartOfDayPage startOfDayPage = new StartOfDayPage(GlobalDefaults.eChashManagementTypes.SOD, "Telkamer");
        // The handler is subscribed before the push so that the page's completion reaches
        // StartOfDayPage_OnFinished.
        startOfDayPage.Finished += StartOfDayPage_OnFinished;
        await Navigation.PushAsync(startOfDayPage);
    }

    private async void StartAmmunitionCheckClicked(object sender, EventArgs e)
    {
        await StartAmmunitionCheck();
    }

    private async Task ShowWeaponIssueNotFinishedAlert()
    {
        await DisplayAlertAsync("Wapenuitgifte niet afgerond!", "Selecteer 'Wapen uitgeven' in het vorige schem. Daarna kan u verder naar munitie-, kaartenuitgifte of afronden.", "Okay");
    }

    private async Task<bool> ConfirmWeaponNotIssued()
    {
        // Only "Ja" returns true, confirming the weapon was not handed over; "Nee" returns false.
        if (await DisplayAlertAsync("Wapenuitgifte niet afgerond!", "U heeft een wapen geselecteerd, maar nog niet de uitgifte afgerond. Weet u zeker dat u het wapen NIET heeft meegegeven?", "Ja", "Nee"))
        {
            return true;
        }

        return false;
    }
}
