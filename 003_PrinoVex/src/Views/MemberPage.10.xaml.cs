namespace PrinoVex.Views;

using PrinoVex.Services;
using PrinoVex.Models;

public partial class MemberPage : ContentPage
{

    /// <summary>
    /// Prints the current member's card; the viewer page is only opened when the print service
    /// reports success, otherwise its error message is shown.
    /// </summary>
    private async void Print_Clicked(object sender, EventArgs e)
    {
        var result = await _printService.PrintMemberCardAsync(_PageViewModel.Current.MemberId);

        if (result.Success)
        {
            await Shell.Current.Navigation.PushAsync(new PdfViewerPage(result));
        }
        else
        {
            await DisplayAlertAsync("Fout", result.ErrorMessage, "OK");
        }
    }

    /// <summary>
    /// async void, so the caller does not wait: the step to the previous member starts only after
    /// CheckForSave has finished.
    /// </summary>
    private async void OnCurrentChanging()
    {
        // 1. Check of er onopgeslagen wijzigingen zijn
        await CheckForSave();

        // 3. Ga naar vorige leden
        await _PageViewModel.PreviousRecord();
    }

    private async void RestoreFromBackup(object sender, EventArgs e)
    {
        var pgvm = new RestoreFromBackupPage();

        // Subscribe before pushing the page so the completion message is not missed.
        pgvm.OnRestoreCompleted += (s,ev) =>
        {
            Error_Label.Text = "Data hersteld..!!";
            Error_Label.IsVisible = true;
        };

        await Navigation.PushAsync(pgvm);
    }

    private async void DeleteMember(object sender, EventArgs e)
    {
        // Named DeleteMember, but it asks to reactivate and calls Reactivate; declining returns
        // without changes.
        bool bYesNo = await DisplayAlertAsync("Gegevens gewijzigd",
                                              "Weet u zeker dat u het lid wilt her-activeren?",
                                              "Ja", "Nee");

        if (!bYesNo)
            return;

        bool bOk = await _PageViewModel.Reactivate();
        if (!bOk)
            await DisplayAlertAsync("Gegevens NIET opgeslagen",
                                    "De gegevens zijn niet weggeschreven naar de database?\r\r" +
                                    "b\r\nBel support...!",
                                    "Doorgaan");
    }

    private async void SaveMember(object sender, EventArgs e)
    {
        await _PageViewModel.SaveToDB();
    }
}
