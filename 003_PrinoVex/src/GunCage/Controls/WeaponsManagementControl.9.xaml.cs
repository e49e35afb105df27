/*
 * Handles the photo and startup parts of the weapon form. OpenPhotoClicked and PickPhoto each let
 * the user choose an image and store its path in FileName, from the gallery or from a file picker.
 * ControlLoaded fills the form with a new weapon's values and a placeholder photo, then awaits
 * Load.
 */
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace PrinoVex.GunCage.Controls
{
    /// <summary>
    /// User interface element for managing weapons.
    /// </summary>
    public partial class WeaponsManagementControl : ContentView
    {
        /// <summary>
        /// Opens a dialog to select a photo.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OpenPhotoClicked(object sender, EventArgs e)
        {
            // A null, empty or whitespace-only result counts as a failed pick.
            var LandScapePhoto = await FotoHelper.GetGalleryFileName(FotoHelper.eOrientation.landscape);
            if (string.IsNullOrWhiteSpace(LandScapePhoto))
            {
                // FileName keeps its previous value when nothing was picked.
                await App.Page.DisplayAlertAsync("Media not supported", "Unable to pick images from either the camera or the gallery.", "Okay");
            }
            else
            {
                FileName = LandScapePhoto;
            }
        }

        /// <summary>
        /// Lets the user pick a photo file and stores its path.
        /// </summary>
        private async Task PickPhoto()
        {
            try
            {
                // Accepted file types differ per platform: WinUI allows only the listed image
                // extensions, while Android and macOS accept any file.
                var photo = await PickAndShow(
                    new PickOptions
                    {
                        PickerTitle = "Selecteer de foto van de schutter.",
                        FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                        {
                            { DevicePlatform.iOS, new[] { "application/octet-stream" } },
                            { DevicePlatform.Android, new[] { "*/*" } },
                            { DevicePlatform.WinUI, new[] { ".jpg", ".bmp", ".jpeg", ".png", ".heic" } },
                            { DevicePlatform.Tizen, new[] { ".jpg" } },
                            { DevicePlatform.macOS, new[] { "*/*" } }
                        })
                    });

                // A cancelled pick yields null. It is replaced with an empty-path result, so
                // FileName is still overwritten and any earlier choice is lost.
                if (photo == null)
                {
                    photo = new FileResult(string.Empty);
                }

                FileName = photo.FullPath;
            }
            catch (Exception e)
            {
                // Picker exceptions are logged and not rethrown, and FileName keeps its previous
                // value.
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogError(e, "Error picking a file: ");
                }
            }
        }

        /// <summary>
        /// called when the control has finished loading.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async Task ControlLoaded(object? sender, EventArgs? e)
        {
            // The form is filled from a fresh weapon before Load runs, so defaults show until Load
            // replaces them.
            SelectedWeapon = GetNewWeapon();
            EntryWeaponVendor.Text = SelectedWeapon.WeaponVendor;
            EntryWeaponModel.Text = SelectedWeapon.WeaponModel;
            EntryWeaponRegistration.Text = SelectedWeapon.WeaponRegistration;
            EntryWeaponClubNumber.Text = SelectedWeapon.WeaponClubNumber.ToString();
            CheckBoxMaintenance.IsChecked = SelectedWeapon.MaintenanceEnabled;
            CheckBoxIsCheckedOut.IsChecked = SelectedWeapon.IsCheckedOut;
            EntryBarcode.Text = SelectedWeapon.Barcode;
            // FirstOrDefault returns null when no list entry has a matching Id, which leaves the
            // combo box empty. The lists must already be filled here.
            comboBoxCaliber.SelectedItem = CaliberList.FirstOrDefault(x => x.Id == SelectedWeapon.CaliberId);
            comboBoxWeaponCategory.SelectedItem = WeaponCategoryList.FirstOrDefault(x => x.Id == SelectedWeapon.WeaponCategoryId);
            comboBoxWeaponType.SelectedItem = WeaponTypeList.FirstOrDefault(x => x.Id == SelectedWeapon.WeaponTypesId);
            comboBoxCaliberType.SelectedItem = CaliberTypeList.FirstOrDefault(x => x.Id == SelectedWeapon.CaliberTypesId);
            // The placeholder image shows until a real photo is set.
            WeaponPhoto = Engine.NoPersonImage;

            // Load runs last, so anything it sets overrides the defaults above.
            await Load();
        }
    }
}
