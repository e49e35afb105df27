using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using PrinoVex.PdfReports;
using PrinoVex.Views;

using Syncfusion.Maui.Picker;

#if ANDROID || IOS
using PrinoVex.Platforms.Android.Services;
using PrinoVex.Platforms;
#endif

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
	MemberViewModel _PageViewModel;

	public MemberPage()
	{
		InitializeComponent();
		BindingContext = _PageViewModel = new MemberViewModel(this);
		
	}


	private async void MembershipCard_Clicked(object sender, EventArgs e)
	{
		var result = await new MembershipCard().GenerateFromForm(new MembershipCardData
		{
			Surname = _PageViewModel.MemberData.Naam,
			Member_foto = _PageViewModel.MemberData.Base64Image,
			Dob = _PageViewModel.MemberData.Geb_Dat,
			Bloodtype = _PageViewModel.MemberData.Bloedgroep,
			Membership_number = _PageViewModel.MemberData.Lid_nr.ToString(),
			Date_of_issue = DateTime.Now.ToString("dd-MM-yyyy"),
			Date_of_membership = _PageViewModel.MemberData.Dat_Lid,
			KNSA_number = _PageViewModel.MemberData.KNSA_nr.ToString(),
			Date_of_trainee_membership = _PageViewModel.MemberData.D_A_LID,
			PermitNumber = _PageViewModel.MemberData.Verlof_NR
		});

		if (result.Success)
		{
			var pdfPage = new PdfViewerPage("Lidmaatschapskaart", $"< Terug");
			pdfPage.LoadDocument(result.FileFolderPath);
			await Navigation.PushAsync(pdfPage);
			return;
		}
	}

	private async void GuestMembershipCard_Clicked(object sender, EventArgs e)
	{
		if (_PageViewModel.MemberData.Lid_nr != 0) { AlertExtensions.PrikKort("Waarschuwing", $"Dit lid is geen gastlid alleen gastleden kunnen geldige doortochtkaart worden geprint.", "OK", null, "Warning"); return; }
		var result = await new GuestMembershipCard().GenerateFromForm(new GuestMembershipCardDataModel
		{
			Surname = _PageViewModel.MemberData.Naam,
			Member_foto = _PageViewModel.MemberData.Base64Image,
			Adres = _PageViewModel.MemberData.Adres,
			DobAndPlace = _PageViewModel.MemberData.Geb_Dat + " " + _PageViewModel.MemberData.Geb_Plaats,
			Firstname = _PageViewModel.MemberData.Voornamen,
			KNSA_number = _PageViewModel.MemberData.KNSA_nr.ToString(),
			Membership_number = _PageViewModel.MemberData.Lid_nr.ToString(),
			Zipcode_City = _PageViewModel.MemberData.PC + " " + _PageViewModel.MemberData.Woonplaats,
		});

		if (result.Success)
		{
			var pdfPage = new PdfViewerPage("PDF viewer", $"< Terug");
			pdfPage.LoadDocument(result.FileFolderPath);
			await Navigation.PushAsync(pdfPage);
			return;
		}
	}

	private async void PopToRootButton_Clicked(object sender, EventArgs e)
	{
		await Navigation.PopToRootAsync();
	}
}
