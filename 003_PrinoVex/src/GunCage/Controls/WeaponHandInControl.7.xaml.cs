/*
 * Finishes a weapon hand-in: it saves the weapon, loads the handout history record the weapon
 * points to, stamps that record with the processing time and saves it, then may ask about the KNSA
 * pass and raises the completion event. Each failing step shows an alert; the first two failures
 * end the method early, the third does not.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using PrinoVex.ControlsMobile;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Plugin.Maui.Audio;
using System.Threading.Tasks;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponHandInControl : ContentView
{
    private async Task ConfirmHandInChanges(Weapons weapon, bool knsaMessage)
    {
        SaveWeaponResponse? response;
        WeaponsHandoutHistory? weaponsHandoutHistory;
        SaveWeaponHandoutHistoryResponse weaponHandoutHistoryResponse;

        // Only the updated status lets the hand-in go on; any other status stops it before the
        // history record is read.
        response = await App.Engine.SaveWeaponChanges(weapon);
        if (response.Status != SaveWeaponResponse.eSaveStatus.updated)
        {
            await App.Page.DisplayAlertAsync(
                "Storing...",
                "Software storing. Wapen wat ingenoment dient te worden staat niet in de database. Neem contact opmet uw systeembeheerder. (Error: " + response.Status.ToString() + ")",
                "Okay"
            );

            return;
        }

        weaponsHandoutHistory = await App.Engine.Database.GetWeaponsHandoutHistoryByRowGuid(weapon.WeaponsHandoutHistoryRowGuid);
        // An empty RowGuid means no history record matched the weapon's
        // WeaponsHandoutHistoryRowGuid. The Ja/Nee answer is not read, so the method returns
        // whichever button is pressed.
        if (weaponsHandoutHistory.RowGuid == Guid.Empty)
        {
            await App.Page.DisplayAlertAsync(
                "Was dit wapen meegegeven voor een wedstrijd?",
                "Dit wapen was niet uitgegeven vandaang. Wapen history van het wapen wat ingenomen is staat niet in de database. Als dit wapen niet is meegegeven voor een wedstrijd, neem dan contact opmet uw systeembeheerder. (Error: " + response.Status.ToString() + ")",
                "Ja",
                "Nee"
            );
            return;
        }

        // Stamped with local time, not UTC.
        weaponsHandoutHistory.DateOfProcessing = DateTime.Now;
        weaponHandoutHistoryResponse = await App.Engine.SaveWeaponHandoutHistoryChanges(weaponsHandoutHistory);

        // A failed history save only shows an alert; the KNSA prompt and the completion event
        // still follow.
        if (weaponHandoutHistoryResponse.Status != SaveWeaponHandoutHistoryResponse.eSaveStatus.updated)
        {
            await App.Page.DisplayAlertAsync(
                "Storing...",
                "Software storing. Wapen history van het wapen wat ingenoment is kan niet worden bijgewerkt. Neem contact opmet uw systeembeheerder. (Error: " + weaponHandoutHistoryResponse.Status.ToString() + ")",
                "Okay"
            );
        }

        if (knsaMessage)
        {
            await AlertMessageCtrl.WaitForResponse("Heeft u de KNSA-pas teruggegeven?", Colors.Green);
        }

        // SelectedWeaponIndex goes back to -1 only when a handler is attached.
        if (NextHandlerHandInCtrlComplete is not null)
        {
            NextHandlerHandInCtrlComplete.Invoke(this, EventArgs.Empty);
            SelectedWeaponIndex = -1;
        }
    }
}
