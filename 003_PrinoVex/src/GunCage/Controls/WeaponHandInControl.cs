/*
 * Loads the weapons held by the basket's member from the database, binds them to a list on the UI
 * thread and leaves only the line grid shown, and carries a chosen weapon's document Guid in event
 * arguments.
 */
using Microsoft.Maui.Controls;
using PrinoVex.Database.Models;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponHandInControl : ContentView
{
    public delegate void NextHandler(WeaponHandInControl source, EventArgs args);

    private async void LoadMemberWeapons()
    {
        var weapons = await App.Engine.Database.GetWeaponByMemberGuid(this.GunCageShoppingBasket.MemberRowGuid);

        // The database await may resume off the UI thread, so binding and visibility changes are
        // marshalled back to it.
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
        {
            this.lvWeapons.ItemsSource = weapons;

            // Of these four grids, only the line grid is left visible.
            this.headerGrid.IsVisible = false;
            this.lineGrid.IsVisible = true;
            this.weaponsGrid.IsVisible = false;
            this.lineTotalGrid.IsVisible = false;
        });
    }
}

public class WeaponSelectionEventArgs : EventArgs
{
    public Guid WeaponDocumentGuid
    {
        get;
    }

    public WeaponSelectionEventArgs(Guid weaponDocumentGuid) => this.WeaponDocumentGuid = weaponDocumentGuid;
}
