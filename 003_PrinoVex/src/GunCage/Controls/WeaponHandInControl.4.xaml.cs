/*
 * Builds the weapon hand-in PDF for the member in the gun-cage basket, loads it into a viewer
 * page, sends the hand-in mail and then navigates to that page. A failure in any awaited step ends
 * in an error alert.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.Send;
using PrinoVex.Views;

namespace PrinoVex.GunCage.Controls;

[ObservableObject]
public partial class WeaponHandInControl : ContentView
{
    /// <summary>
    /// async void, so an exception thrown here is not returned to a caller to await; the catch below
    /// shows it instead of letting it reach the synchronization context.
    /// </summary>
    private async void LoadPdfReport()
    {
        try
        {
        // The comparison ignores case, so any casing of this status shows the extra warning; the
        // flow continues after the alert either way.
        if (string.Compare(weapon.Status, "Uitgeleend", StringComparison.OrdinalIgnoreCase) == 0)
            await App.Page.DisplayAlertAsync("Wapen retour wedstrijd...", "Dit wapen is uitgeleend voor een wedstrijd. U dient een retour formulier in te vullen en dan beide formulieren in de bestuurskamer in het bakje te plaatsen.", "Okay");

        var member = await RepositoryShooter.ShooterRepository.GetMemberThroughRowGuid(GunCageShoppingBasket.MemberRowGuid);

        LoanWeaponHandIn loanWeaponHandIn = new();
        var pdfResult = await loanWeaponHandIn.Generate(await WeaponsModel.Convert(weapon), App.Engine.LoggedOnUser, member);

        page = new EoDViewerPage("Klik hier om verder te gaan..\r\n(!!!teken eerst de geprinte formulieren!!!)", "Wapen retour formulier");
        page.LoadDocument(pdfResult.FileFolderPath);
        page.OnDocumentPrinted += async (key) =>
        {
        };
        // The mail is sent before the push, so if sending throws, control jumps to the catch and
        // the viewer page is never shown.
        await MailTemplates.SendWeaponHandInFromMatch(weapon.RowGuid, GunCageShoppingBasket.MemberRowGuid);
        await Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {
            await App.Page.DisplayAlertAsync("Fout", ex.Message, "Okay");
        }
    }
}
