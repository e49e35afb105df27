/*
 * Turns the weapon form into a saved or deleted database record. SaveWeapon reads the category,
 * caliber, caliber type and weapon type pickers, checks that each of them and the grouping and
 * status pickers has a selection, and parses the weapon number. It then copies the form fields,
 * the Base64Image value and the current local time into a new Weapons object. It hands that object
 * to App.Engine.Database.SaveWeapon and then awaits Reset and Load. DeleteWeapon removes the
 * record with SelectedWeapon's RowGuid and then calls Reset only.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Inputs.DropDownControls;
using System.Runtime;

#pragma warning disable XFC008
namespace PrinoVex.GunCage.Controls;

public partial class WeaponsManagementControl : ContentView
{
    private async void SaveWeapon()
    {
        var weapon = new Weapons();
        var weaponResponse = new SaveWeaponResponse();
        // The `as` casts give null when a picker has no selection or holds an item of another
        // type, and the checks below catch that null.
        var weaponCategory = comboBoxCategoryWeapons.SelectedItem as WeaponCategoryModel;
        var caliber = comboBoxCaliber.SelectedItem as CaliberModel;
        var caliberType = comboBoxCaliberType.SelectedItem as CaliberTypes;
        var weaponType = comboBoxWeaponTypes.SelectedItem as WeaponTypes;

        // The checks run in order, and the first empty picker shows its alert and returns, so only
        // one message appears per attempt and nothing is written.
        if (weaponCategory == null)
        {
            await App.Page.DisplayAlertAsync("Wat moet je doen?", "Je hebt vergeten een wapencategorie te selecteren uit het geselecteerde wapen.", "Ok");
            return;
        }

        if (caliber == null)
        {
            await App.Page.DisplayAlertAsync("Wat moet ik doen..", "Je bent vergeten te selecteren uit welke kaliber het geselecteerde wapen is.", "Duhh");
            return;
        }

        if (caliberType == null)
        {
            await App.Page.DisplayAlertAsync("Wat moet ik doen..", "Je bent vergeten te selecteren uit welke kaliber soort het geselecteerde wapen is.", "Duhh");
            return;
        }

        if (weaponType == null)
        {
            await App.Page.DisplayAlertAsync("Wat moet ik doen..", "Je bent vergeten te selecteren uit welk type het geselecteerde wapen is.", "Duhh");
            return;
        }

        if (EntryGrouping.SelectedItem == null)
        {
            await App.Page.DisplayAlertAsync("Wat moet ik doen..", "Je bent vergeten een groepering te selecteren voor het geselecteerde wapen.", "Duhh");
            return;
        }

        if (EntryStatus.SelectedItem == null)
        {
            await App.Page.DisplayAlertAsync("Wat moet ik doen..", "Je bent vergeten een status te selecteren voor het geselecteerde wapen.", "Duhh");
            return;
        }

        int number = 0;

        // int.Parse throws on null, empty or non-numeric text such as "12a", and on values beyond
        // the int range such as "99999999999"; the catch alerts and returns before anything is
        // saved.
        try
        {
            number = int.Parse(EntryNumber.Text);
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Wapennummer is niet correct ingevoerd: {weapon_number}", number);
            await App.Page.DisplayAlertAsync("Wapennummer...", "Wapennummer is niet correct ingevoerd.", "Terug");
            return;
        }

        // The typed number becomes the record's ID.
        weapon.ID = number;
        weapon.Name = EntryName.Text;
        weapon.Category = weaponCategory.ID;
        weapon.Category_name = weaponCategory.Name;
        weapon.CaliberID = caliber.ID;
        weapon.CaliberName = caliber.Name;
        weapon.CaliberTypeID = caliberType.ID;
        // Caliber holds the caliber type's description, while CaliberName holds the caliber's own
        // name.
        weapon.Caliber = caliberType.Description;
        weapon.WeaponTypeID = weaponType.ID;
        weapon.WeaponType = weaponType.Description;
        weapon.Year = EntryYear.Text;
        // The grouping and status pickers were checked above, so these direct casts have a
        // selection to work with.
        weapon.Grouping = (Groeperingen)EntryGrouping.SelectedItem;
        weapon.Photo = Base64Image;
        weapon.MaintenanceEnabled = CheckBoxMaintenance.IsChecked;
        weapon.IsCheckedOut = CheckBoxIsCheckedOut.IsChecked;
        weapon.Barcode = EntryBarcode.Text;
        weapon.LastUpdated = DateTime.Now;
        weapon.LicensePlate = EntryLicensePlate.Text;
        weapon.ModelName = EntryModel.Text;
        weapon.Description = EditorFunction.Text;
        weapon.Status = (WeaponStatusses)EntryStatus.SelectedItem;
        weapon.IsAccessory = SwitchIsAccessory.IsToggled;
        weapon.CaliberTypeIDBinding = caliberType;

        // Reset and Load are awaited only after the save completes, so the form is cleared and
        // refilled from the stored data.
        weaponResponse = await App.Engine.Database.SaveWeapon(weapon, false);
        await Reset();
        await Load();
    }

    private async void DeleteWeapon()
    {
        // The record is found by RowGuid rather than by the numeric ID, and only Reset follows the
        // delete.
        await App.Engine.Database.DeleteWeapon(SelectedWeapon.RowGuid);
        await Reset();
    }
}
