/*
 * Event handlers for the member page that build member and guest-member checklist PDFs from the
 * page view model's MemberData and show each in a pushed PdfViewerPage; other handlers forward to
 * NewMember and CheckForSave.
 */
using Microsoft.Extensions.Logging;
namespace PrinoVex.ViewsMobile;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.ViewModels;
using PrinoVex.Views;

/// <summary>
/// MemberPage rendered from external XAML.
/// </summary>
public partial class MemberPage : ContentPage
{

	private async void GenerateChecklistPDF(object sender, EventArgs e)
	{
		// MemberData's Naam, Base64Image and Lid_nr fill the model's Surname, Member_foto and
		// MemberID.
		var result = await new NewMemberChecklist().GenerateFromForm(new NewMemberChecklistDataModel { Surname = _PageViewModel.MemberData.Naam, Member_foto = _PageViewModel.MemberData.Base64Image, MemberID = _PageViewModel.MemberData.Lid_nr });

		// If generation does not succeed, no page is pushed and the user sees nothing.
		if (result.Success)
		{
			var PDFViewer = new PdfViewerPage("Checklist nieuwe leden", "< Terug");
			PDFViewer.LoadDocument(result.FileFolderPath);

			await Navigation.PushAsync(PDFViewer);
		}
	}

	private async void GenerateGuestChecklistPDF(object sender, EventArgs e)
	{
		// Unlike the member checklist, this generator takes a logger built from App.Logger.
		var result = await new NewGuestMemberChecklist(App.Logger.CreateLogger<NewGuestMemberChecklist>()).GenerateFromForm(new NewGuestMemberChecklistDataModel { Surname = _PageViewModel.MemberData.Naam, Member_foto = _PageViewModel.MemberData.Base64Image, MemberID = _PageViewModel.MemberData.Lid_nr });

		if (result.Success)
		{
			var PDFViewer = new PdfViewerPage("Checklist nieuwe gastleden", "< Terug");
			PDFViewer.LoadDocument(result.FileFolderPath);

			await Navigation.PushAsync(PDFViewer);
		}
	}

	private async void NewMemberClicked(object sender, EventArgs e)
	{
		await _PageViewModel.NewMember();
	}

	private async void CheckForSaveClicked(object sender, EventArgs e)
	{
		await CheckForSave();
	}


}
