/*
 * Handles the member page's save, reactivate, restore and card-PDF buttons by handing the work to
 * the page view model, another page or a report class. Reactivation asks for confirmation first
 * and reports a failed database write. Restore opens a backup page and passes its completion
 * arguments on to RestoreDatabase.
 */
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.Views;

namespace PrinoVex.ViewsMobile
{
    public partial class MemberPage : ContentPage
    {
        private async void SaveToDBClicked(object sender, EventArgs e)
        {
            await _PageViewModel.SaveToDB();
        }

        private async void BtnReactivateClicked(object sender, EventArgs e)
        {
            // Choosing "Nee" returns without calling the view model.
            bool result = await DisplayAlertAsync("Gegevens gewijzigd", "Weet u zeker dat u het lid wilt her-activeren?", "Ja", "Nee");

            if (result == true)
            {
                bool reactivated = await _PageViewModel.Reactivate();

                if (!reactivated)
                {
                    await DisplayAlertAsync("Gegevens NIET opgeslagen", "De gegevens zijn niet weggeschreven naar de database?\r\rb\r\nBel support...!", "Doorgaan");
                }
            }
        }

        private async void BtnRestoreFromAcademyBackupClicked(object sender, EventArgs e)
        {
            var restorePage = new RestoreFromBackupPage();
            // The subscription is made before the push, so the restore page's completion reaches
            // RestoreDatabase with its event arguments.
            restorePage.OnRestoreCompleted += (source, args) => RestoreDatabase(args);

            await Navigation.PushAsync(restorePage);
        }

        private async void BtnTraineeMembershipCardBackClicked(object sender, EventArgs e)
        {
            PdfResult pdfResult = await new TraineeMembershipCardBack().GenerateFromForm();

            // If generation fails, no viewer page is opened and no message is shown.
            if (pdfResult.Success)
            {
                var pdfViewerPage = new PdfViewerPage("PDF viewer", "< Terug");
                pdfViewerPage.LoadDocument(pdfResult.FileFolderPath);

                await Navigation.PushAsync(pdfViewerPage);
            }
        }
    }
}
