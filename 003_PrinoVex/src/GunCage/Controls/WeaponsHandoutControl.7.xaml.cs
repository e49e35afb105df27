using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.GunCage.Controls
{
    /// <summary>
    /// Cage handout control: scan a weapon barcode to select it for handout.
    /// </summary>
    public partial class WeaponsHandoutControl : ContentView
    {
        #region Barcode

        private async void txtBarcodeWeapon_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // Scanner input arrives character by character, so nothing is looked up until at least
            // 36 characters are present; shorter text is treated as an incomplete scan.
            if (e.NewTextValue.Length < 36)
                return;

            // Line breaks and surrounding spaces from the scanner are stripped and the text
            // upper-cased before the lookup.
            var weapon = await App.Engine.Database.GetWeaponByBarcode(e.NewTextValue
                .Replace("\n", "")
                .Replace("\r", "")
                .Trim()
                .ToUpper());

            // An empty RowGuid means no weapon matched; the field is still cleared so the next
            // scan starts from empty text.
            if (weapon.RowGuid == Guid.Empty)
            {
                _TriggerClearBarcodeField.SetDelay(1);
                return;
            }

            // The barcode field is cleared only after the selection has finished.
            await WeaponSelected(weapon.RowGuid);
            _TriggerClearBarcodeField.SetDelay(1);
        }

        #endregion

        #region Method
        /// <summary>
        /// Loads the member data if a member has been scanned
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="newValue"></param>
        private static async void OnGunCageShoppingBasketChanged(BindableObject bindable, object newValue)
        {
            // Any other value, including null, leaves the current basket and the SYTAREX data
            // unchanged.
            if (bindable is WeaponsHandoutControl control && newValue is GunCageShoppingBasketModel basket)
            {
                control.WeaponSelection.GunCageShoppingBasket = basket;

                await control.SetSytarexParameters();
            }
        }

        /// <summary>
        /// If available set the SYTAREX parameters in case a member has to sign
        /// </summary>
        /// <returns></returns>
        async Task SetSytarexParameters()
        {
            if (GunCageShoppingBasket == null)
                return;

            // Set SYTAREX data
            if (GunCageShoppingBasket.MemberRowGuid == Guid.Empty)
                return;

            // Only cards for the current calendar year are loaded.
            List<SytarexCards> sytarexCards = await App.Engine.Database.GetSytarexCardByMemberRowGuid(GunCageShoppingBasket.MemberRowGuid, DateTime.Now.Year);

            // The cards are assigned on the main thread because the UI reads them, and
            // OnSytarexCardsLoaded runs only after that assignment.
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                WeaponsHandoutControlInfo.SytarexCards = sytarexCards;
            });

            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(OnSytarexCardsLoaded);

            return;
        }
        #endregion
    }
}
