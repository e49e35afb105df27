/*
 * Loads the weapon, caliber, category and type lists from the app database for a weapons
 * management view, and defines a view model that holds a reference to the control along with those
 * lists. The constructor starts the load after the XAML is initialized, and the fetches run one
 * after another between two main-thread dispatches.
 */
namespace PrinoVex.GunCage.Controls;

using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Database.Models;
using Microsoft.Maui.Platform;

/// <summary>
/// Control voor het beheren van wapens in de geweerkluis.
/// </summary>
public partial class WeaponsManagementControl: ContentView
{
    public WeaponsManagementControl()
    {
        this.InitializeComponent();
        // LoadData is started without being awaited, so the constructor returns before the
        // database calls finish.
        this.LoadData();
    }

    private async Task LoadData()
    {
        List<Weapons> weapons;
        List<Caliber> calibers;
        List<WeaponCategory> categories;
        List<WeaponTypes> weaponTypes;
        List<CaliberTypes> caliberTypes;

        // Awaiting this dispatch means the method continues only after the main thread has run the
        // empty callback.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // dummy om alles te laden.
        });

        // The five queries run one after another, each awaited before the next starts.
        weapons = await App.Engine.Database.GetWeaponsUnFiltered(true);
        calibers = await App.Engine.Database.GetCalibers();
        categories = await App.Engine.Database.GetWeaponCategories();
        weaponTypes = await App.Engine.Database.GetWeaponTypes();
        caliberTypes = await App.Engine.Database.GetCaliberTypes();

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
        });
    }


    internal class WeaponsManagementViewModel : ObservableObject
    {
        private WeaponsManagementControl pageContext;

        public WeaponsManagementViewModel(WeaponsManagementControl page)
        {
            pageContext = page;
        }

        /// <summary>
        /// Because these properties are required, any code creating this view model must set all
        /// five lists in its object initializer.
        /// </summary>
        public required List<Weapons> weapons { get; set; }
        public required List<WeaponCategory> calibers { get; set; }
        public required List<WeaponTypes> categories { get; set; }
        public required List<WeaponTypes> weaponTypes { get; set; }
        public required List<CaliberTypes> caliberTypes { get; set; }
    }

}
