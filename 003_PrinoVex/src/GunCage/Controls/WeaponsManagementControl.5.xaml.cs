/*
 * Part of a weapon management view that handles two buttons: saving the edited weapon, and
 * choosing a photo for it. The save handler checks four pickers and stops if any is empty. It then
 * builds a weapon record from the form fields and the currently selected weapon's RowGuid, looks
 * up that weapon's ID, saves it, and reloads the view. The photo handler offers gallery or camera
 * on Android and iOS, and a file picker on WinUI.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using System.Text;
using System.IO;
using PrinoVex.Controls;
using PrinoVex.Database;
using PrinoVex.Database.Enums;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using Microsoft.Maui.Devices;
using Color = System.Drawing.Color;
using Encoding = System.Text.Encoding;
using Path = System.IO.Path;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsManagementControl : ContentView
{
    private async void btnAddWeapon_Clicked(object? sender, EventArgs e) // Toevoegen van een wapen.
    {
        try
        {
            // Each of the four picker checks shows an error and returns early, so nothing is saved
            // unless category, caliber, caliber type and weapon type are all selected.
            if (comboBoxWeaponCategory.SelectedItem is not WeaponCategoryModel weaponCat)
            {
                App.ClubMaster.SendMessage(Database.Enums.MessageType.MessageError, "Er is geen wapen categorie geselecteerd");
                return;
            }

            if (comboBoxCaliber.SelectedItem is not CaliberModel calSelected)
            {
                App.ClubMaster.SendMessage(Database.Enums.MessageType.MessageError, "Kaliber is verplicht");
                return;
            }

            if (comboBoxCaliberType.SelectedItem is not CaliberTypes calType)
            {
                App.ClubMaster.SendMessage(Database.Enums.MessageType.MessageError, "Kaliber type is verplicht");
                return;
            }

            if (comboBoxWeaponType.SelectedItem is not WeaponTypes typeSelected)
            {
                App.ClubMaster.SendMessage(Database.Enums.MessageType.MessageError, "Wapen type is verplicht");
                return;
            }

            var cals = App.Engine.Database;

            var weaponData = new Database.Models.Weapons();
            weaponData.CaliberRowGuid = calSelected.RowGuid;
            weaponData.WeaponCategoryRowGuid = weaponCat.RowGuid;
            // int.Parse throws on empty or non-numeric text; the catch below then logs it and no
            // success message appears.
            weaponData.WeaponClubNumber = int.Parse(EntryWeaponClubNumber.Text);
            weaponData.WeaponModel = EntryWeaponModel.Text;
            weaponData.WeaponRegistration = EntryWeaponRegistration.Text;
            weaponData.WeaponVendor = EntryWeaponVendor.Text;
            // The RowGuid comes from SelectedWeapon instead of a new Guid, so the save targets the
            // selected weapon; a null SelectedWeapon throws here and is caught.
            weaponData.RowGuid = SelectedWeapon.RowGuid;
            weaponData.CaliberTypesRowGuid = calType.RowGuid;
            weaponData.WeaponTypesRowGuid = typeSelected.RowGuid;
            var weapon = weaponData;

            // The database ID is looked up by that RowGuid and copied onto the record before it is
            // saved.
            int woData = await App.Engine.Database.GetWeaponID(SelectedWeapon.RowGuid);
            weapon.ID = woData;
            weapon.Photo = Base64Image;
            weapon.MaintenanceEnabled = CheckBoxMaintenance.IsChecked;
            weapon.IsCheckedOut = CheckBoxIsCheckedOut.IsChecked;
            weapon.Barcode = EntryBarcode.Text;

            var response = await cals.SaveWeapon(weapon, false);
            // Reloading after the save makes the view show the stored data; the success popup
            // appears only if both steps finish without an exception.
            await Load();
            Services.Utils.PopUpMessage(Database.Enums.MessageType.MessageSuccess, "Wijziging zijn opgeslagen");
        }
        catch (Exception ex)
        {
            Database.Repositories.ExceptionLogger.LogExceptionError(ex);
        }
    }

    private async void btnSelectPhoto_Clicked(object? sender, EventArgs e) // Kiezen van een foto.
    {
        if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            // DisplayAlertAsync returns true for the accept button ("Gallerij") and false for
            // "Camera".
            bool fromGallery = await App.Page.DisplayAlertAsync("Camera of Gallerij", "Wilt u gebruik maken van de camera of een foto van de galerij selecteren?", "Gallerij", "Camera");
            if (fromGallery)
            {
                PickFromGallery();
            }
            else
            {
                PickFromCamera();
            }
        }
        else if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            // On platforms other than Android, iOS and WinUI, nothing happens.
            await PickWindowsFile();
        }
    }
}
