/*
 * Handles barcode entry and refresh for the weapons handout view. Scanned text is looked up as a
 * weapon; an unknown code raises an alert and returns focus to the barcode field. The barcode
 * button marks the selected weapon as defective, resets the basket's caliber and visibility state,
 * then reloads.
 */
using Microsoft.Extensions.Logging;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : ContentView
{
    public WeaponsHandoutControl()
    {
        InitializeComponent();
        _Log = App.Logger.CreateLogger<WeaponsHandoutControl>();
        _TriggerFocusBarcode = new TriggerOnDelayCompleted();
        _TriggerClearBarcodeField = new TriggerOnDelayCompleted();
        _cts_alert_messages = new CancellationTokenSource();
        // Registered after every field is set, so no handler can run before those fields exist.
        RegisterEventHandlers();
    }

    private async void OnBarcodeTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Reset on every text change, an empty one included, before any lookup is made.
        _BarcodeTimeOutCounter = 5;
        if (string.IsNullOrEmpty(e.NewTextValue))
        {
            return;
        }
        var weapon = await BarcodeHelper.GetWeaponFromBarcode(e.NewTextValue);

        if (weapon == null)
        {
            await App.Page.DisplayAlertAsync("Fout", "De ingescande streepjescode is niet gevonden in het systeem.", "OK");
            FocusBarcode();
            return;
        }
    }

    private async void OnBarcodeButtonClicked(object? sender, EventArgs e)
    {
        // Awaited before Clear and Load, so the reload runs only after the defective flag is
        // written.
        await App.Engine.Database.SetWeaponDefective(SelectedWeapon.RowGuid, true);
        Clear();
        GunCageShoppingBasket.CaliberRowGuid = Guid.Empty;
        GunCageShoppingBasket.IsCaliberTypeVisbile = false;
        GunCageShoppingBasket.IsWeaponSelectionVisbile = false;
        await Load();
    }

    private async void OnRefreshClicked(object? sender, EventArgs e)
    {
        await Load();
    }
}
