/*
 * Saves the gun cage basket and then marks the selected weapon as checked out to the basket's
 * member, stopping with an alert at the first failed step. When the looked-up member is a weapons
 * manager, a loan flyer PDF is generated for the weapon, the logged-on user and that member, and
 * is printed if generation succeeds. Any exception is logged and reported with one generic alert.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PageModels;
using PrinoVex.Printing;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using System;
using System.Text;

namespace PrinoVex.GunCage.Controls
{
    public partial class WeaponsHandoutControl : ContentView
    {
        /// <summary>
        /// The toolkit's source generator exposes this method as a bindable command.
        /// </summary>
        [RelayCommand]
        async void Save()
        {
            try
            {
                // The member is loaded first, so if loading throws, nothing has been saved yet.
                var member = await (await App.Engine.Database.GetShooterData(this.selectedMember)).Convert();

                this.OnPropertyChanged(nameof(this.GunCageShoppingBasket.Items));
                var saveResult = await App.Engine.Database.SaveShoppingBasket(GunCageShoppingBasket);

                if (saveResult.Status == SaveWeaponResponse.eSaveStatus.failed)
                {
                    await App.Page.DisplayAlertAsync("Error!", saveResult.Message, "Okay");
                    return;
                }

                // This runs only after a successful basket save. If it fails, the basket stays
                // saved.
                var weaponCheckoutResult = await App.Engine.Database.SetWeaponCheckedOut(this.SelectedWeapon.RowGuid, this.GunCageShoppingBasket.MemberRowGuid, true);
                if (weaponCheckoutResult.Status == SaveWeaponResponse.eSaveStatus.failed)
                {
                    await App.Page.DisplayAlertAsync("Error!", weaponCheckoutResult.Message, "Okay");
                    return;
                }

                if (member.WeaponsManager)
                {
                    var weaponLoanFlyer = await new PdfReports.WeaponLoanFlyer().Generate(this.SelectedWeapon, App.Engine.LoggedOnUser, member);
                    await App.Page.DisplayAlertAsync("Success!", weaponLoanFlyer.Message, "Okay");
                    // The flyer message is shown either way, but only a successful flyer is opened
                    // for printing.
                    if (weaponLoanFlyer.Success)
                    {
                        await Printing.DocumentPrinter.OpenAndPrintPdfFile(weaponLoanFlyer.FullFilename);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "Error while generating weapon loan flyer.");
                await App.Page.DisplayAlertAsync("Error!", "Er is een fout opgetreden bij het genereren van het uitgifte formulier. Neem contact op met uw systeembeheerder.", "Okay");
            }
        }
    }
}
