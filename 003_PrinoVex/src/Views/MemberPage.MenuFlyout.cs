/*
 * Handles the member page's menu flyout: opening the about page, toggling whether deleted members
 * are listed, and sending contribution letters after the user confirms. The deleted-members toggle
 * flips a view-model flag, relabels the menu item to match and reloads data. Sending shows the
 * busy indicator while the run lasts and routes its status updates to a page handler.
 */
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Popup;
using System.ComponentModel;
using VisibilityChangedEventArgs = Syncfusion.Maui.Popup.VisibilityChangedEventArgs;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage, INotifyPropertyChanged
{
    private async void MenuFlyoutItemAbout_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new AboutPage());
    }

    private async void MenuFlyoutItemShowDeletedMembers_Clicked(object sender, EventArgs e)
    {
        // Flipped first so the label choice below and LoadData both see the new state.
        _PageViewModel.ShowDeletedItems = !_PageViewModel.ShowDeletedItems;

        if (_PageViewModel.ShowDeletedItems)
        {
            MenuFlyoutItemShowDeletedMembers.Text = "Verberg verwijderde leden";
        }
        else
        {
            MenuFlyoutItemShowDeletedMembers.Text = "Toon verwijderde leden";
        }

        await _PageViewModel.LoadData();
    }

    private async void CheckForSaveAndRefresh()
    {
        await CheckForSave();
        // Runs only after the awaited save check has finished.
        RefreshView();
    }

    private async void MenuFlyoutItemSendContribution_Clicked(object sender, EventArgs e)
    {
        Boolean _Confirm = await DisplayAlertAsync("Contributiebrieven versturen", String.Concat("Weet u zeker dat u de contributiebrieven wilt versturen. Deze actie zal naar alle (gast)leden de contributiebrief versturen. Als dit proces gestart is kan deze niet meer worden afgebroken."), "Okay", "Cancel");

        if (_Confirm)
        {
            _PageViewModel.BusyIndicatorRunning = true;
            PrinoVex.Send.SendContribution _SendContribution = new PrinoVex.Send.SendContribution();
            // Subscribed before Run so status updates raised during the run reach the handler.
            _SendContribution.StatusUpdate += _SendContribution_OnStatusUpdate;
            await _SendContribution.Run();
            // Only cleared after Run completes; if Run throws, the indicator stays on.
            _PageViewModel.BusyIndicatorRunning = false;
        }
    }
}
