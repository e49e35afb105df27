using PrinoVex.Models;
using PrinoVex.PdfReports;
using Microsoft.Win32;
using System.Resources;
using System.Dynamic;
using System.IO.Compression;
using PrinoVex.Views;
using Microsoft.Maui.Networking;
using System.Buffers;
using System.Xml.Serialization;
using System.Configuration.Assemblies;
using Microsoft.Extensions.Logging.Abstractions;
using System.Formats.Tar;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
	/// <summary>
	/// Event handler for the back-side button. async void is required by the event signature, so an
	/// exception thrown here is not returned to the caller; a failed result only skips the viewer.
	/// </summary>
	private async void OnCreateCardPdf(object sender, EventArgs e)
	{
		// Create the back side of the guest membership card as pdf-file and show it in the local pdf viewer
		PdfResult result = await GuestMembershipCardBack.GenerateFromForm();
		if (result.Success)
		{
			// Pdf-file created OK: open the pdf-viewer and show the created pdf-file
			PdfViewerPage viewerPage;
			viewerPage = new PdfViewerPage("PDF viewer", "< Terug");
			// The document is loaded before the page is pushed, so the viewer opens with the file
			// already set.
			viewerPage.LoadDocument(result.FileFolderPath);
			
			await Navigation.PushAsync(viewerPage);
		}
	}

	private async void OnCreateMembershipCardPdf(object sender, EventArgs e)
	{
		// Create the guest membership card of the shown member as pdf-file and show it in the local pdf viewer
		GuestMembershipCard card = new GuestMembershipCard();

		// Birth date and place, and zipcode and city, are each joined with one space. If a part is
		// empty, the field starts or ends with that space.
		GuestMembershipCardDataModel carddata = new GuestMembershipCardDataModel
		{
			Surname = this._PageViewModel.MemberData.Naam,
			Member_foto = this._PageViewModel.MemberData.Base64Image,
			Adres = this._PageViewModel.MemberData.Adres,
			DobAndPlace = this._PageViewModel.MemberData.Geb_Dat + " " + this._PageViewModel.MemberData.Geb_Plaats,
			Firstname = this._PageViewModel.MemberData.Voornamen,
			KNSA_number = this._PageViewModel.MemberData.KNSA_nr.ToString(),
			Membership_number = this._PageViewModel.MemberData.Lid_nr.ToString(),
			Zipcode_City = this._PageViewModel.MemberData.PC + " " + this._PageViewModel.MemberData.Woonplaats,
		};

		// A card is only shown when Success is true; on failure nothing is shown and the user gets
		// no message from this page.
		PdfResult result = await card.GenerateFromForm(carddata);
		if (result.Success)
		{
			// Pdf-file created OK: open the pdf-viewer and show the created pdf-file
			PdfViewerPage viewerPage;
			viewerPage = new PdfViewerPage("PDF viewer", "< Terug");
			viewerPage.LoadDocument(result.FileFolderPath);

			await Navigation.PushAsync(viewerPage);
		}
	}

    private async void ExportToXlsClicked(object? sender, EventArgs eventArgs)
    {
        var exportPage = new ExportToXlsPage();
        await Navigation.PushAsync(exportPage);
    }

    private async void OnBackToStartClicked(object sender, EventArgs e)
    {
        // Drops every page above the root from the navigation stack, including any open viewer or
        // export page.
        await Navigation.PopToRootAsync();
    }
}
