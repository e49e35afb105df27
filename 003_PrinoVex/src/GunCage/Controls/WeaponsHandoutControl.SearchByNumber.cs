/*
 * Looks up a weapon by its number and, when exactly one record matches, makes it the selected
 * weapon and stores its row GUID in the basket; parse or database failures are logged, not thrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.GunCage.Controls
{
    public partial class WeaponsHandoutControl : ContentView
    {
        private async void SearchWeaponByNumber(string weaponNumber)
        {
            try
            {
                int number = int.Parse(weaponNumber);
                List<Weapons> weapons = await App.Engine.Database.GetWeaponByNumber(number);
                // Only a single match is accepted; zero or several matches leave the current
                // selection unchanged.
                if (weapons.Count > 0 && weapons.Count < 2)
                {
                    SelectedWeapon = await WeaponsModel.Convert(weapons.FirstOrDefault() ?? new Weapons());
                    GunCageShoppingBasket.WeaponRowGuid = SelectedWeapon.RowGuid;
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
            }
        }
    }
}
