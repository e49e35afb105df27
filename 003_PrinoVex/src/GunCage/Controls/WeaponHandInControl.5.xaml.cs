/*
 * Runs the gun cage hand-in step when Next is pressed. It loads the basket's weapon and asks the
 * operator to confirm the physical return. It then marks the weapon as returned, creates a return
 * record for the member, updates the ledger and opens a summary page. GunCageShoppingBasket
 * supplies the weapon and member row guids. The ledger result supplies the PDF and transaction
 * guid that the summary page receives. HandInWeapon wraps the model call so that its exceptions
 * become an alert and a false result.
 */
using PrinoVex.ControlsMobile;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.Pages;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace PrinoVex.GunCage.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WeaponHandInControl : ContentView
{
    public WeaponHandInControl()
    {
        InitializeComponent();
    }

    async void OnNextBtnClicked(object? sender, EventArgs e)
    {
        try
        {
            // Disabled first so a second tap cannot start another hand-in while the awaits below
            // are running; the cancel, record-failure and ledger-failure paths turn it back on.
            ButtonNext.IsEnabled = false;
            
            var dbWeapon = await App.Engine.Database.GetWeaponByGuid(GunCageShoppingBasket.WeaponRowGuid);
            if (dbWeapon == null)
            {
                await App.Page.DisplayAlertAsync("Storing...", "Software storing. Wapen wat uitgegeven dient te worden staat niet in de database. Neem contact opmet uw systeembeheerder.", "Okay");
                return;
            }
            
            // Confirm physical weapon is handed in
            var confirmed = await AlertMessageCtrl.WaitForResponse(
                $"Heeft u het wapen\r\ningenomen met het\r\nnummer: #{dbWeapon.WeaponClubNumber}?",
                Colors.Green,
                default,
                true);

            // Declining changes nothing, so the button is re-enabled and the operator can confirm
            // again.
            if (!confirmed)
            {
                ButtonNext.IsEnabled = true;
                return;
            }

            var shooter = await App.Engine.Database.GetShooterDataByRowGuid(GunCageShoppingBasket.MemberRowGuid);
            
            // Check if weapon is of WeaponsModel and is a loan to do weapon hand in procedure
            if (!WeaponsModel.TryFromDatabase(dbWeapon, out var weapon))
            {
                await App.Page.DisplayAlertAsync("Storing...", "Software storing. Wapen wat uitgegeven dient te worden staat niet in de database. Neem contact opmet uw systeembeheerder.", "Okay");
                return;
            }

            // Runs before the record and ledger steps, so those steps only happen for a weapon
            // whose hand-in returned true.
            var handedIn = await HandInWeapon(weapon);
            if (!handedIn)
            {
                await App.Page.DisplayAlertAsync("Storing...", "Software storing. Wapen wat uitgegeven dient te worden staat niet in de database. Neem contact opmet uw systeembeheerder.", "Okay");
                return;
            }
            
            // A null shooter yields a null member through the ?. operator.
            var member = shooter?.ToMemberData();

            var result = await new LoanWeaponHandIn().CreateAsync(member!, weapon, ActionType.Return);
            if (!result.Success)
            {
                ButtonNext.IsEnabled = true;
                return;
            }
            
            // Update singular ledger entry
            var resultUpdateLedgers = await App.Engine.Database.SingularLedgerHandInWeapon(weapon, member,result, App.Engine.ApplicationSettings.UserData);
            if (!resultUpdateLedgers.Success)
            {
                ButtonNext.IsEnabled = true;
                return;
            }
            
            // The PDF and new transaction guid come from the ledger update, not from the earlier
            // record result.
            await Navigation.PushAsync(new GunCageShoppingBasketSummaryPage(GunCageShoppingBasket, resultUpdateLedgers.PdfContent!, resultUpdateLedgers.NewTransactionRowGuid));
        }
        catch (Exception exception)
        {
            await AlertMessageCtrl.ShowCatchException("SetDataWeaponHandIn",   exception);
        }
    }

    /// <summary>
    /// Returns the model's hand-in result. Any exception is shown through AlertMessageCtrl and
    /// reported as false, so the caller takes its failure path instead of its own catch.
    /// </summary>
    private async Task<bool> HandInWeapon(WeaponsModel weapon, bool verifySign = true)
    {
        try
        {
            return await weapon.HandInAsync(ActionType.Return, verifySign);
        }
        catch (Exception exception)
        {
            await AlertMessageCtrl.ShowCatchException(
                location: "HandInWeapon",
                exception: exception);

            return false;
        }
    }


    private void SetButtonNextEnable()
    {
        ButtonNext.IsEnabled = true;
    }
}
