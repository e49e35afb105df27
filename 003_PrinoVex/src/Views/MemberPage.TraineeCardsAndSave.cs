/*
 * Event handlers for the member page that build PDF membership documents and save member edits,
 * all working through the shared _PageViewModel. Each card handler generates a PDF and, only when
 * generation succeeds, hands the file to a new PdfViewerPage and pushes it onto the navigation
 * stack. The save handler writes to the database only when the view model reports changes, and
 * shows an alert if the write fails.
 */
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Platform;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    async void OnTraineeShootCertificateClick(object sender, EventArgs e)
    {
        // The card back is generated without member data, unlike the card front below.
        PdfResult PDF_result = await new PrinoVex.PdfReports.TraineeMembershipCardBack().GenerateFromForm();

        // On failure nothing is shown and the user stays on this page.
        if (PDF_result.Success)
        {
            var pdfViewer = new PdfViewerPage("PDF viewer", "< Terug");

            // Navigate to the PDF viewer with the file
            pdfViewer.LoadDocument(PDF_result.FileFolderPath);
            await Navigation.PushAsync(pdfViewer);
        }
    }

    async void OnTraineeMembershipCardClick(object sender, EventArgs e)
    {
        PrinoVex.PdfReports.TraineeMembershipCard pdf_creator = new PrinoVex.PdfReports.TraineeMembershipCard();

        // Two fields are each built by joining two member values with one space: birth date with
        // birth place, and postcode with city. Member numbers are converted to text.
        TraineeMembershipCardDataModel card_data = new TraineeMembershipCardDataModel()
        {
            Surname = _PageViewModel.MemberData.Naam,
            Member_foto = _PageViewModel.MemberData.Base64Image,
            Adres = _PageViewModel.MemberData.Adres,
            Date_of_membership = _PageViewModel.MemberData.Dat_Lid,
            DobAndPlace = _PageViewModel.MemberData.Geb_Dat + " " + _PageViewModel.MemberData.Geb_Plaats,
            Firstname = _PageViewModel.MemberData.Voornamen,
            KNSA_number = _PageViewModel.MemberData.KNSA_nr.ToString(),
            Membership_number = _PageViewModel.MemberData.Lid_nr.ToString(),
            Zipcode_City = _PageViewModel.MemberData.PC + " " + _PageViewModel.MemberData.Woonplaats
        };

        PdfResult PDF_result = await pdf_creator.GenerateFromForm(card_data);

        if (PDF_result.Success)
        {
            var pdfViewer = new PdfViewerPage("PDF viewer", "< Terug");

            // Navigate to the PDF viewer with the file
            pdfViewer.LoadDocument(PDF_result.FileFolderPath);
            await Navigation.PushAsync(pdfViewer);
        }
    }
    async Task OnSaveToDBClick(object sender, EventArgs e)
    {
        // When nothing has changed, the database is not called and no alert appears.
        if (_PageViewModel.DataChanged)
        {
            // A false result from SaveToDB triggers an alert asking whether a duplicate member
            // number was entered.
            if (!await _PageViewModel.SaveToDB())
            {
                await DisplayAlertAsync("Gegevens NIET opgeslagen", $"De gegevens zijn niet weggeschreven naar de database?\r\r" + 
                    $"b\r\nWeet u zeker dat u geen dubbel lid nummer heeft ingevoerd?", "Probeer opnieuw");
            }
        }
    }
}
