/*
 * Hands the selected weapon out for a match to the shooter whose row GUID is held in the gun cage
 * basket. The shooter is loaded first. Without the weapons-manager flag the handout is refused and
 * a notice mail is sent. Otherwise, after confirmation, the handout is stored, a loan form PDF is
 * built and shown in a viewer page. Failed database results are rethrown as exceptions so the
 * outer catch reports them in one message box.
 */
using PrinoVex.Models;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : ContentView
{
    private async void WeaponsHandoutBonLostEntryPointState(object sender, EventArgs e)
    {
        const string MethodName = "System.Reflection.IntrospectiveMemberNameofSentinelShortCircuit()";

        try
        {
            var shooterResult = await App.Engine.Database.GetShooterDataByRowGuid(GunCageShoppingBasket.MemberRowGuid);

            if (!shooterResult.IsSuccess)
                throw new Exception(shooterResult.ErrorMessage);

            var member = shooterResult.Data;

            // A shooter without the WeaponsManager flag ends the flow here, after the alert and
            // the notice mail, so no handout is written to the database.
            if (!member.WeaponsManager)
            {
                await App.Page.DisplayAlertAsync("Niet toegestaan!", "Dit is geen beheerder en heeft dus geen vergunning om dit wapen mee te nemen naar een wedstrijd. U kunt dit wapen niet uitgeven! Coordinater Wapens en Munitie is geinformeerd dat er een poging is gedaan om een wapen mee te geven aan een ongeauthoriseerde schutter", "Okay");
                await PrinoVex.Send.MailTemplates.SendIllegalHandoutWeaponForMatch(SelectedWeapon.RowGuid, GunCageShoppingBasket.MemberRowGuid);
                return;
            }

            bool agree = await App.Page.DisplayAlertAsync("Wapen uitgeven voor wedstrijd...", "U gaat het wapen meegeven voor een Wedstrijd. Een uitgifte formulier zal worden gegenereerd welke dient te worden uitgeprint en getekend door U en de schutter die het wapen meeneemt.\r\n\r\nWeet u zeker dat u dit wapen wilt uitgeven?", "Ja", "Nee");
            if (!agree)
                return;

            // The response is passed to both handout mails below, so it must succeed before any
            // PDF or mail is produced.
            var saveResponse = await App.Engine.Database.HandoutWeaponForMatch(SelectedWeapon.RowGuid, member.RowGuid, GunCageShoppingBasket.MemberRowGuid);

            if (!saveResponse.IsSuccess)
                throw new Exception($"Er ging iets mis bij het afgeven van het wapen: {saveResponse.ErrorMessage}");

            PdfResult result = await new PdfReports.WeaponLoanFlyer().Generate(SelectedWeapon, App.Engine.LoggedOnUser, member);

            var page = new PrinoVex.Views.EoDViewerPage("Klik hier om verder te gaan..\r\n(!!!teken eerst de geprinte formulieren!!!)", "Wapen uitgifte formulier");
            page.LoadDocument(result.FileFolderPath);
            // The handler runs later, when the viewer reports the document as printed, outside the
            // outer try, so it catches and shows its own errors.
            page.OnDocumentPrinted += async (list) =>
            {
                try
                {
                    await PrinoVex.Send.MailTemplates.SendWeaponHandoutForMatch(saveResponse, SelectedWeapon.RowGuid, GunCageShoppingBasket.MemberRowGuid);
                }
                catch (Exception printedExc)
                {
                    await App.Page.MessageBox(MethodName, printedExc.Message);
                }
            };

            // This mail is also sent right away, before the viewer page opens, whether or not the
            // form is ever printed.
            await PrinoVex.Send.MailTemplates.SendWeaponHandoutForMatch(saveResponse, SelectedWeapon.RowGuid, GunCageShoppingBasket.MemberRowGuid);

            await Navigation.PushAsync(page);
        }
        catch (Exception exc)
        {
            await App.Page.MessageBox(MethodName, exc.Message);
        }
    }

}
