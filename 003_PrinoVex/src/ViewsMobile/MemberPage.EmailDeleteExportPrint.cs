/*
 * Button handlers for the member page: they open the email list and export pages, delete the
 * current contact through the page's view model after the user confirms, and build a member
 * financial PDF report to show in a viewer.
 */
using System;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using Microsoft.Maui.Controls;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    private async void OnEmailListClicked(object sender, EventArgs e)
    {
        // A new EmailListPage is built on each click and pushed onto the navigation stack above
        // this page.
        var page = new EmailListPage();
        await Navigation.PushAsync(page);
    }

    private async void OnRemoveFromSystemClicked(object sender, EventArgs e)
    {
        // The call returns true only for the accept button, so choosing Cancel leaves the contact
        // untouched.
        bool confirm = await DisplayAlertAsync(
                      "Contact verwijderen",
                      "Weet je zeker dat je dit contact wilt verwijderen?",
                      "Ja, uit het systeem halen",
                      "Cancel");

        // A successful delete shows nothing here; only a false result from Delete raises the
        // support alert.
        if (confirm)
        {
            // Call ViewModel method
            if (await _PageViewModel.Delete() == false)
                await DisplayAlertAsync("Gegevens NIET opgeslagen", "De gegevens zijn niet weggeschreven naar de database?\r\rb\r\nBel support...!", "Doorgaan");
        }
    }

    private async void OnExportClicked(object sender, EventArgs e)
    {
        try
        {

            await Navigation.PushAsync(new ExportToXlsPage());
        }
        catch (Exception ex)
        {

            throw;
        }

    }

    private async void OnPrintClicked(object sender, EventArgs e)
    {
        try
        {

            // The viewer opens only when generation reports Success. A failed result shows no page
            // and no message to the user.
            // The member report, as the desktop page's "Ledenrapport" prints it.
            var result = await new PrinoVex.PdfReports.MemberFinancialOverview().GenerateFromForm();
            if (result.Success)
            {
                // The file path from the report result is loaded into the viewer before the page
                // is pushed.
                var viewer = new PdfViewerPage("PDF viewer", "< Terug");
                viewer.LoadDocument(result.FileFolderPath);
                await Navigation.PushAsync(viewer);
            }
        }
        catch (Exception ex)
        {

            throw;
        }

    }
}
