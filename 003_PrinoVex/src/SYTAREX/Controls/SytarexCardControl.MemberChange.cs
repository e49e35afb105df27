/*
 * Reloads the card when its member guid changes while shown, or when Reload becomes true, by
 * clearing and then loading in that order. SetMemberDataRowGuid defers the guid change until
 * _CardCompleted is false. SelectSytarexType marks the button matching SytarexTypeRowGuid, shows
 * the caliber list only for multi-caliber types, and otherwise selects the type's default caliber.
 */
using Camera.MAUI;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.CustomControls;
using PrinoVex.Enums;
using Microsoft.Maui.Controls.Shapes;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    private static async void OnMemberDataRowGuidChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A hidden card ignores guid changes, so it keeps its previous data until a later change
        // or a Reload.
        if (bindable is not SytarexCardControl control || !control.Show)
            return;

        await control.ClearForReload();
        await control.Load();
    }

    private static async void OnReloadChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not SytarexCardControl control || newValue as bool? != true)
            return;

        await control.ClearForReload();
        await control.Load();
    }

    public async Task SetMemberDataRowGuid(Guid memberRowGuid)
    {
        // Polls every 100 ms and never returns while _CardCompleted stays true.
        while (_CardCompleted)
            await Task.Delay(100);

        MemberDataRowGuid = memberRowGuid;
    }

    private async Task SelectSytarexType()
    {
        foreach (BrivevioButton button in _SytarexButtons)
        {
            if (button.RowGuid != SytarexTypeRowGuid)
                continue;

            SytarexTypes sytarexType = await App.Engine.Database.GetSytarexTypesByRowGuid(button.RowGuid);

            MainThread.BeginInvokeOnMainThread(() => SytarexAllCalibersCtrl.IsVisible = sytarexType.MultipleCalibersAllowed);
            MainThread.BeginInvokeOnMainThread(() => button.IsBrivevioButtonSelected = true);

            if (!sytarexType.MultipleCalibersAllowed && Guid.Empty != sytarexType.DefaultSytarexCaliber)
            {
                // If the default caliber is not in the list, an empty new model is selected
                // instead of null.
                SytarexCaliberModel caliber = SytarexAllCalibersCtrl.SytarexCaliberModelList.FirstOrDefault(c => c.RowGuid == sytarexType.DefaultSytarexCaliber) ?? new SytarexCaliberModel();
                SytarexAllCalibersCtrl.SytarexCaliberSelectedItem = caliber;
            }
        }
    }
}
