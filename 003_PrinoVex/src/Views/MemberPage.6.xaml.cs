using PrinoVex.Models;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
	public MemberPage()
	{
		InitializeComponent();
		this.BindingContext = _PageViewModel;
		// The picker starts at the current date and time.
		DateSelectorPicker.SelectedItem = DateTime.Now;

	}
	private async void Save(object sender, EventArgs e)
	{
		
        await _PageViewModel.CancelUpdates();
	}

	private async void Pdf(object sender, EventArgs e)
    {
		// An exception thrown inside this async void handler is not caught here and reaches the UI
		// thread.
		var result = await PrinoVex.PdfReports.CandidateTraineeCard.GenerateFromForm(new CandidateTraineeCardDataModel
		{
			Surname=_PageViewModel.MemberData.Naam,
			Membership_number = _PageViewModel.MemberData.Lid_nr.ToString(),
			Dob = _PageViewModel.MemberData.Geb_Dat,
			FirstName = _PageViewModel.MemberData.Voornamen,
			Member_foto = _PageViewModel.MemberData.Base64Image,
			Date_of_membership = _PageViewModel.MemberData.Dat_Lid //voor datum lid
		});
		// When generation fails, nothing is shown and the user stays on this page without a
		// message.
		if (result.Success)
		{
			var viewer = new PdfViewerPage("PDF viewer", "< Terug");
			viewer.LoadDocument(result.FileFolderPath);
			await this.Navigation.PushAsync(viewer);
			
		}
	}

    private async void OnNewsLetterButtonClicked(object sender, EventArgs e)
	{
		EmailListPage emailListPage = new EmailListPage();
		await Navigation.PushAsync(emailListPage);
	}
    private async void ExportXls(object sender, EventArgs e)
    {
        ExportToXlsPage page = new ExportToXlsPage(_PageViewModel.MemberData);

        await Navigation.PushAsync(page);
    }

    private async void Close(object sender, EventArgs e)
    {
		await DisplayAlertAsync("Gegevens NIET opgeslagen", "De gegevens zijn niet weggeschreven naar de database?\r\rb\r\nBel support...!", "Doorgaan");

		//deze lijn is apart geïmplementeerd. Het is een safety vangnet, maar was in de opstart fase nog niet bekend
		ProgramStaticClass.NieuwLid = false;

		// The triple-slash route is absolute, so the navigation stack is replaced rather than
		// pushed; ResetSelection is handed to the selection page as a query parameter.
		await Shell.Current.GoToAsync("///MemberSelectionPage", new Dictionary<string, object>
		{
			{ "ResetSelection", true }
		});
	}

    private async void Delete(object sender, EventArgs e)
    {
        bool result = await DisplayAlertAsync("Gegevens gewijzigd", "Weet u zeker dat u de gegevens wilt verwijderen?", "Ja", "Nee");

        // Only the "Ja" button returns true; "Nee" leaves the member untouched.
        if (result)
        {
			bool deleted = await _PageViewModel.Delete();
			// A failed delete only raises a warning; the page stays open with the member data
			// still loaded.
			if (!deleted)
			{
				await DisplayAlertAsync("Gegevens NIET opgeslagen", "De gegevens zijn niet weggeschreven naar de database?\r\rb\r\nBel support...!", "Doorgaan");
			}
		}
    }
}
