using PrinoVex.Database.Models;
using PrinoVex.GunCage.Models;
using PrinoVex.Models;
using System.ComponentModel;

namespace PrinoVex.GunCage.Controls
{
    /// <summary>
    /// A user control that allows the selection and management of ammunition for gun cage hand-out operations, including
    /// filtering by caliber and maintaining a shopping basket of selected ammunition.
    /// </summary>
    public partial class MunitionHandoutControl : ContentView
    {
        /// <summary>
        /// Reacts to property changes of the gun cage shopping basket.
        /// </summary>
        /// <remarks>When the caliber of the basket changes and the lock for it can be taken, the ammunition
        /// available for the new caliber is loaded.</remarks>
        private async void OnGunCageShoppingBasketPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a change of CaliberRowGuid triggers a reload; changes to any other basket
            // property are ignored.
            switch (e.PropertyName)
            {
                case "CaliberRowGuid":
                    // The update runs only when LoadLock returns true for this property name;
                    // otherwise the caliber change is not loaded here.
                    if (await LoadLock("CaliberRowGuid"))
                    {
                        await PerformUpdateUI();
                    }
                    break;
            }
        }

        /// <summary>
        /// Loads the ammunition for sale for the caliber of the gun cage shopping basket and adds it to the available ammunition.
        /// </summary>
        /// <remarks>
        /// When no caliber is selected in the basket, no ammunition is loaded.
        /// </remarks>
        private async Task PerformUpdateUI()
        {
            List<PrinoVex.Database.Models.Ammunition> ammo = new();

            // Guid.Empty means no caliber is chosen, so the database is not queried and the empty
            // list leaves AvailableAmmunition unchanged.
            if (Guid.Empty != GunCageShoppingBasket.CaliberRowGuid)
            {
                ammo = await App.Engine.Database.GetAmmunitionForSaleByCaliber(GunCageShoppingBasket.CaliberRowGuid, false);
            }

            foreach (var item in ammo)
            {
                // Each item is converted and awaited in turn, so items are added in the order the
                // database returned them.
                AvailableAmmunition.Add(await AmmunitionModel.Convert(item));
            }
        }
    }
}
