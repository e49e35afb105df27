/*
 * Radial menu handlers for the member page: navigation buttons push a new page, passing the view
 * model's member data where needed, while action buttons run a view model operation and then close
 * the menu. The send action hides the menu, asks for confirmation, and keeps the busy indicator on
 * while the contribution sender runs.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Settings;
using PrinoVex.Views;
using Microsoft.Maui.Controls;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
	private async void CancelUpdates_Clicked(object sender, EventArgs e)
	{
		await _PageViewModel.CancelUpdates();
		// The menu closes only after the cancel has finished.
		await this.CloseMenu();
	}

	private async void CreateContributions_ClickedAsync(object sender, EventArgs e)
	{
		await base.Navigation.PushAsync(new CheckListsPage(_PageViewModel.MemberData));
	}

	private async void PrinterTemplates_Clicked(object sender, EventArgs e)
	{
		await base.Navigation.PushAsync(new PrinterTemplatesSelectionPage(_PageViewModel.MemberData));
	}

	private async void OnSettingsPage(object sender, EventArgs e)
	{
		await base.Navigation.PushAsync(new Views.SettingsPage());
	}

	private async void createSend(object sender, EventArgs e)
	{
		// Hidden while the dialog and the send run; both branches show it again.
		radialMenu.IsVisible = false;
		var confirm = await DisplayAlertAsync("Contributiebrieven versturen", "Weet u zeker dat u de contributiebrieven wilt versturen. Deze actie zal naar alle (gast)leden de contributiebrief versturen. Als dit proces gestart is kan deze niet meer worden afgebroken.", "Okay", "Cancel");
		if (confirm)
		{
			_PageViewModel.BusyIndicatorRunning = true;
			var contributionSender = new Send.SendContribution();
			// Subscribed before Run so that status updates raised during the run reach this page.
			contributionSender.StatusUpdate += ContributionSender_StatusUpdate;

			await contributionSender.Run();

			radialMenu.IsVisible = true;
			_PageViewModel.BusyIndicatorRunning = false;
		}
		else
		{
			radialMenu.IsVisible = true;
		}
	}

	private async Task SaveChanges()
	{
		await _PageViewModel.SaveToDB();
		// As with cancel, the menu closes only after the save completes.
		await this.CloseMenu();
	}
}
