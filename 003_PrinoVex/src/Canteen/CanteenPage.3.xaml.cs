/*
 * Handles the canteen page's start-of-day prompt and the confirmation step before a restart.
 * StartOfDayRoutine awaits an alert, then pushes a start-of-day page in SOD mode for the canteen.
 * ConfirmRestart asks a yes/no question, calls Restart only on yes and returns the answer.
 */
using PrinoVex.Canteen.Models;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.GunCage;
using PrinoVex.Interfaces;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.PdfViewer;
using static System.Net.Mime.MediaTypeNames;

namespace PrinoVex.Canteen;

/// <summary>
/// Canteen sales page of the application
/// </summary>
public partial class CanteenPage : ContentPage, IContentPageBusyIndicator, IDisposable
{
    /// <summary>
    /// View model class for binding view items on this page
    /// </summary>
    private CanteenPageViewModel _PageViewModel = new CanteenPageViewModel();

    /// <summary>
    /// Constructor for the page
    /// </summary>
    public CanteenPage()
    {
        // Builds the XAML-defined controls; the view model field is already created before this
        // runs.
        InitializeComponent();
    }

    private async Task StartOfDayRoutine()
    {
        await DisplayAlertAsync("Start van de dag routine", "Welkom, de start van de dag routine dient te worden uitgevoerd aangezien dit de eerste keer is vandaag dat het systeem is opgestart", "Okay");

        // Navigation starts only after the user dismisses the alert, because the alert is awaited
        // first.
        await Navigation.PushAsync(new StartOfDayPage(GlobalDefaults.eChashManagementTypes.SOD, "Kantine"));
    }

    private async Task<bool> ConfirmRestart()
    {
        bool confirmed = await DisplayAlertAsync("Weet u het zeker?", "Alle ingevoerde gegevens worden verwijderd als u teruggaat naar deze pagina. Weet u zeker dat u een nieuwe schutter wilt aanmelden en alle ingevoerde gegevens worden gewist?", "Ja", "Nee");

        if (confirmed == true)
        {
            await Restart();
        }

        // The caller learns whether Restart ran; false means it was not called.
        return confirmed;
    }

}
