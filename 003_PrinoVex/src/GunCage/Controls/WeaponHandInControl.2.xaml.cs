/*
 * Lets the user pick a weapon to hand in by typed name. Value_OnMemberChanged reacts to member
 * names: a change to "onHandInWeaponName" looks up matching weapons, refills AvailableWeapons, and
 * auto-selects a lone match. A change to "WeaponRowGuid" shows or hides the Next button. onChanged
 * takes the combo box selection, copies its row guid into GunCageShoppingBasket and loads data
 * through an EoDViewerPage. When nothing matches, a localized not-found message is shown.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using PrinoVex.Database;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.Views;
using static PrinoVex.App;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponHandInControl : ContentView
{
    
    public WeaponHandInControl()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Despite being a text-changed handler, this reads the combo box's selection rather than the
    /// text; with no selection it shows the error and returns, leaving SelectedWeapon and the
    /// basket guid unchanged.
    /// </summary>
    private async void onChanged(object sender, TextChangedEventArgs args)
    {
        var weapon = (comboBoxWeapon.SelectedItem as WeaponsModel);

        if(weapon == null)
        {
            Models.UserPreferencesModel preferences;
            preferences = new Models.UserPreferencesModel();
            LocalisationService localisationService;
            localisationService = new LocalisationService(preferences.CultureInfo);

            var ctx = localisationService.GetStringFormatted("WeaponHandInControl_AlertMessage_NoWeaponFoundValue", GunCageShoppingBasket.WeaponName.Trim());

            AlertMessageCtrl.ErrorMessage = ctx;
            
            return;
        }
        else
            AlertMessageCtrl.ErrorMessage = null;

        SelectedWeapon = weapon;

        GunCageShoppingBasket.WeaponRowGuid = weapon.WeaponRowGuid;

        // An empty guid skips loading the viewer page's data source.
        if (weapon != null && weapon.WeaponRowGuid != Guid.Empty)
        {
            // The page is disposed when this block ends, after GetDataSource has completed.
            using var page = new EoDViewerPage(weapon);
            await page.GetDataSource();
        }
    }

    private void Value_OnMemberChanged(string memberName)
    {
        if (memberName == "onHandInWeaponName")
        {
            AlertMessageCtrl.ErrorMessage = null;
            ButtonNext.IsVisible = false;
            
            // The length check uses the untrimmed name, so "ab " (length 3) passes and is then
            // looked up as "ab".
            if (GunCageShoppingBasket.WeaponName.Length >= 3)
            {
                Preferences.Set("onHandInWeaponName", GunCageShoppingBasket.WeaponName.Trim());
                
                using var weapons = new Weapons();
                
                var weaponSet = weapons.ListOnWeaponName(GunCageShoppingBasket.WeaponName.Trim());
                
                // The list refresh is posted to the main thread and not awaited.
                _ = MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    SelectedWeaponIndex = -1;
                    AvailableWeapons.Clear();

                    foreach (var weapon in weaponSet)
                    {
                        AvailableWeapons.Add(await WeaponsModel.Convert(weapon));
                    }

                    // Exactly one match is selected automatically; zero or several leave the index
                    // at -1.
                    if (AvailableWeapons.Count == 1)
                    {
                        SelectedWeaponIndex = 0;
                    }
                });
                
                weapons.Dispose();
            }
            else
            {
                SelectedWeaponIndex = -1;
            }

            // With no matches the not-found message is formatted with the trimmed name.
            if (AvailableWeapons.Count == 0)
            {
                Models.UserPreferencesModel preferences;
                preferences = new Models.UserPreferencesModel();
                LocalisationService localisationService;
                localisationService = new LocalisationService(preferences.CultureInfo);

                var ctx = localisationService.GetStringFormatted("WeaponHandInControl_AlertMessage_NoWeaponFoundValue", GunCageShoppingBasket.WeaponName.Trim());


                AlertMessageCtrl.ErrorMessage = ctx;
            }
        }
        
        if (memberName == "WeaponRowGuid")
        {
            // Next is visible only while the basket holds a non-empty weapon guid.
            ButtonNext.IsVisible = !(GunCageShoppingBasket.WeaponRowGuid.Equals(Guid.Empty));
        }
    }

    /// <summary>
    /// Copies the current combo box selection, which may be null, into SelectedWeapon.
    /// </summary>
    private void ButtonNext_OnClicked(object sender, EventArgs e)
    {
        var mWeaponsModel = (comboBoxWeapon.SelectedItem as WeaponsModel);

        SelectedWeapon = mWeaponsModel;
    }
}
