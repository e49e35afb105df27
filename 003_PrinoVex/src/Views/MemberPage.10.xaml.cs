/*
 * Prints the current member's card, then shows the returned result in a PDF viewer page, or its
 * error message in an alert.
 */
namespace PrinoVex.Views;

using PrinoVex.Services;
using PrinoVex.Models;

public partial class MemberPage : ContentPage
{

    private async void Print_Clicked(object sender, EventArgs e)
    {
        var result = await _printService.PrintMemberCardAsync(_PageViewModel.Current.MemberId);

        if (result.Success)
        {
            // The whole result object goes to the viewer page.
            await Shell.Current.Navigation.PushAsync(new PdfViewerPage(result));
        }
        else
        {
            await DisplayAlertAsync("Fout", result.ErrorMessage, "OK");
        }
    }

}
