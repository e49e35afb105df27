/*
 * Reads calibers, ammunition categories and ammunition stock from the database and refills the
 * control's bound collections on the UI dispatcher, clearing each one first so a reload replaces
 * rather than appends; the reset and save button handlers just await Reset and Save.
 */
using PrinoVex.Database.Queries;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Database.Data;

namespace PrinoVex.GunCage.Controls;

public partial class AmmunitionManagementControl : ContentView
{
    #region Service functions

    private async Task LoadCalibers()
    {
        // The query is materialized before dispatching, so only the list updates run on the UI
        // thread.
        var calibers = Database.Data.Caliber.Query.All().ToList();

        await this.Dispatcher.DispatchAsync(async () =>
        {
            this.CaliberList.Clear();
            foreach (var caliber in calibers)
                this.CaliberList.Add(CaliberModel.Convert(caliber));
        });
    }

    private async Task LoadAmmunition()
    {
        var ammunitionStock = Ammunition.Query.All().ToList();

        var categories = new List<Database.Models.AmmunitionCategories>(Database.Data.AmmunitionCategories.Query.All());
        await this.Dispatcher.DispatchAsync(() =>
        {
            this.AmmunitionCategoryList.Clear();
            foreach (var category in categories)
                this.AmmunitionCategoryList.Add(AmmunitionCategoryModel.Convert(category));
        });
        OnPropertyChanged(nameof(AmmunitionCategoryList));

        // Categories are dispatched and filled first, then ammunition, whose items each need an
        // awaited conversion inside the dispatched delegate.
        await this.Dispatcher.DispatchAsync(async () =>
        {
            this.AmmunitionList.Clear();
            foreach (var ammo in ammunitionStock)
                this.AmmunitionList.Add(await AmmunitionModel.Convert(ammo));
        });
    }

    private async void OnResetClicked(object sender, EventArgs e)
    {
        await this.Reset();
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        await this.Save();
    }
    #endregion
}
