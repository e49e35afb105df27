/*
 * When a weapon is picked, the control looks it up by row GUID, converts it into the model held in
 * SelectedWeapon, and warns the user if the weapon is member-owned or already lent out.
 */
using Camera.MAUI;
using PrinoVex.GunCage.Models;
using PrinoVex.Models;
using PrinoVex.Pages;
using PrinoVex.Services;
using Syncfusion.Maui.Inputs;
using System.Collections.ObjectModel;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : ContentView
{

    public ObservableCollection<SytarexModel> FilteredSytarexCards { get; set; }
    public string SelectedMembernummer { get; set; }
    public WeaponsModel SelectedWeapon { get; set; }

    private async Task WeaponSelected(Guid rowGuid)
    {
        var weapon = await Repository.FindWeaponByGuid(rowGuid);
        SelectedWeapon = await WeaponsModel.Convert(weapon);

        // A null conversion result is replaced with an empty model, so SelectedWeapon is not left
        // null and no alert is shown.
        if (SelectedWeapon == null)
        {
            SelectedWeapon = new WeaponsModel();
            return;
        }

        // Member-owned (SYTAREX) weapons return after this alert, so the lent-out check below never
        // runs for them; only club-owned weapons get the lent-out warning.
        if (SelectedWeapon.OwnerType == "SYTAREX")
        {
            await App.Page.DisplayAlertAsync("Opgelet", $"Dit wapen is eigendom van Sytarex {SelectedWeapon.PropertyOfSytarexNumber} {SelectedWeapon.PropertyOfFirstname} {SelectedWeapon.PropertyOfLastname}.", "Okay");
            return;
        }
        // The warning does not clear SelectedWeapon; the lent-out weapon stays selected.
        if (SelectedWeapon.Checked) await App.Page.DisplayAlertAsync("Waarschuwing", "Dit wapen is al uitgeleend. Deze kan niet uitgegeven worden tot deze is ingeboekt.", "Okay");
    }

    /// <summary>
    /// The async void signature matches the event handler delegate; the handler only forwards the
    /// row GUID.
    /// </summary>
    private async void OnWeaponSelected(object sender, WeaponSelectionEventArgs args)
    {
        await WeaponSelected(args.WeaponRowGuid);
    }
}
