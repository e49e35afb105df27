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

}
