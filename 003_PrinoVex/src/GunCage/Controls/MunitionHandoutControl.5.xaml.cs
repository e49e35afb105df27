/*
 * Handles two events for the munition handout view. Barcode typing starts a database lookup that
 * reports back through SetModelBarcode, and a caliber change reloads the view and then unlocks it.
 */
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Pages;
using System.ComponentModel;

namespace PrinoVex.GunCage.Controls;

public partial class MunitionHandoutControl : ContentView
{
    public async void BrivevioEntry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Resets on every text change, including when the field is cleared.
        _BarcodeTimeOutCounter = 5;
        if (string.IsNullOrEmpty(e.NewTextValue) == false)
        {
            // Trimmed, so a barcode with stray padding still matches.
            await App.Engine.Database.FindAmmunitionByBarcode(e.NewTextValue.Trim(), SetModelBarcode);
        }
    }

    public async void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if(e.PropertyName == string.Empty)
            return;
        // Price changes end here without a reload.
        if (e.PropertyName == "TotalPrice" || e.PropertyName == "Price")
            return;
        if (e.PropertyName == "WeaponRowGuid")
        {
        }
        else if (e.PropertyName == "CaliberRowGuid")
        {
            // Awaited so LoadUnLock runs only after loading finishes.
            await Load();
            LoadUnLock(e.PropertyName);

        }
        else if (e.PropertyName == "WeaponTypesRowGuid")
        {
        }
        else if (e.PropertyName == "TargetRowGuid")
        {
        }
        else if (e.PropertyName == "Target")
        {
        }
    }
}
