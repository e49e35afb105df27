/*
 * Runs the end-of-day step: the command builds a report PDF for the current date and opens it in a
 * viewer page. After printing, a mail alert may go out depending on a setting and the gun cage
 * sales total. Failures anywhere in that chain are logged and shown to the user. On success, a
 * background task counts weapons of type "Koud" and warns if any exist.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System.Windows.Input;

namespace PrinoVex.TrainingRegister.Controls;

public partial class MenuControl : ContentView
{
	public MenuControl()
	{
		InitializeComponent();
	}

    async Task CloseGuncageAsync()
    {
        string PdfToLoad = await App.Engine.GenerateGunCagereportsAsync(DateTime.Now);

        // Checks both an empty path and a missing file, so the viewer never gets a document it
        // cannot load.
        if (string.IsNullOrWhiteSpace(PdfToLoad) || !File.Exists(PdfToLoad))
        {
            _Log.LogError("Error merging PDF documents or file does not exist: {PdfToLoad}", PdfToLoad);
            await App.Page.DisplayAlertAsync("Fout bij het genereren van de rapportage", "Er is een fout opgetreden bij het genereren van de rapportage. Als er te snel achter elkaar een rapport wordt gemaakt is het systeem nog bezig met opschonen. Wacht heel even en probeer het dan opnieuw." , "Okay");
            return;
        }

        var page = new EoDViewerPage("Klik hier >> Dag afsluiten\r\n(Controleer eerst of de rapporten zijn geprint)", "Einde dag PDF rapporten");
        
        page.LoadDocument(PdfToLoad);
        // Runs on each print of the document, and only when the setting equals exactly 1.
        page.OnDocumentPrinted += async (s) => 
        {
            if (Settings.OpenTablAfterCashTransfer == 1)
            {
                await SendCashAlertIfNeededAsync(DateTime.Now);
            }
        };
        await Navigation.PushAsync(page);
    }

    static async Task SendCashAlertIfNeededAsync(DateTime date)
    {
        var amount = await PrinoVex.Helpers.FinanceHelper.GetTotalSalesGunCage(date);

        // The mail goes out at 300 or below: 250 sends, 300 sends, 300.01 does not.
        if (amount <= 300)
        {
            await PrinoVex.Send.MailTemplates.SendCashAlertEmail("telkamer", amount, date);
        }
    }

    static async Task<int> CountColdWeaponsAsync()
    {
        return (await App.Engine.Database.GetWeapons()).Count(x => x.Type == "Koud");
    }

    async Task ColdWeaponOutOfDateAsync()
    {
        // Marshals to the main thread because this runs from Task.Run and shows a dialog.
        await MainThread.InvokeOnMainThreadAsync(async() => 
        {
            var ColdWeapons = await CountColdWeaponsAsync();
            if(ColdWeapons > 0)
            {
                await App.Page.DisplayAlertAsync("Let op", "Koude wapens in het register die de blokkaart niet meer geldig hebben gevonden. Dit zijn er " + ColdWeapons, "Ok");
            }
        });
    }

    /// <summary>
    /// Is triggered when a user clicks on the "Einde dag" button. 
    /// </summary>
    public ICommand EodCommand => new AsyncRelayCommand(async() => 
    {
        try
        {
            await CloseGuncageAsync();
        }
        catch (Exception Error)
        {
            Log.App.Critical("GunCage-P326", Error);
            _Log.LogError(Error, "GunCage protocol error");

            // Fire-and-forget, so the catch block returns without waiting for the dialog.
            MainThread.BeginInvokeOnMainThread(async() =>
            {
                await App.Page.DisplayAlertAsync("Fout bij het afsluiten van de guncage", "Er is een fout opgetreden bij het afsluiten van de guncage" , "Okay");
            });
            return;
        }
        // Reached only after the close succeeds, because the catch returns.
        _ = Task.Run(ColdWeaponOutOfDateAsync);
    });
}
