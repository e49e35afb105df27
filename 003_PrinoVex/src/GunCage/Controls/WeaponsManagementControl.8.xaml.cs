/*
 * Code-behind for a weapon-management view that lets the user attach photos from the camera or the
 * gallery to a weapon record, and lays out the three photo buttons for the current screen
 * orientation. The constructor resolves a logger, builds the view, creates the view model as
 * binding context and then positions the buttons. The photo commands copy the chosen image into
 * app storage under a GUID name, insert a file entry at the front of the model's PdfFileObs list
 * and put the new path in FileName. The layout code writes its row and column definitions to both
 * controlGrid and FrmBase.Grida.
 */
using PrinoVex.Helpers;
using System.Runtime.CompilerServices;
using Syncfusion.Maui.PdfViewer;
using PrinoVex.GunCage.ViewModels;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;


namespace PrinoVex.GunCage.Controls;


public partial class WeaponsManagementControl : ContentView
{
    #region Properties
    private string fileName;
    /// <summary>
    /// The setter raises a change notification on every assignment, even when the value is the
    /// same, under the caller name "FileName".
    /// </summary>
    public string FileName
    {
        get => fileName;
        set
        {
            fileName = value;
            OnPropertyChanged();
        }
    }

    WeaponsManagementViewModel model;
    public WeaponsManagementViewModel Model => model;

    public MemberDetailsViewModel member => Model.member;

    /// <summary>
    /// Returns true only when the object is a ComboBoxItem, so null or any other type gives false.
    /// </summary>
    public static bool combobox_condition_hand_in(object o) => o as ComboBoxItem != null;

    #endregion

    ILogger _Log;
    public WeaponsManagementControl()
    {
        // GetRequiredService throws if no logger for this type is registered, so the control can't
        // be built without one.
        _Log = IPlatformApplication.Current.Services.GetRequiredService<ILogger<WeaponsManagementControl>>();

        InitializeComponent();

        // The model has to be assigned before RepositionButtons runs, because the portrait layout
        // reads Model.member.
        Content.BindingContext = model = new WeaponsManagementViewModel();

        RepositionButtons();
    }

    /// <summary>
    /// Null passes straight through. Any other value must be a GunWeaponTypeModel or the cast
    /// throws, and its GunWeaponType is then encoded through the shared dictionary.
    /// </summary>
    private static object? GetWeaponTypeOnSelect(object? v)
    {
        if (v == null)
            return null;
        var weaponType = ((GunWeaponTypeModel)v).GunWeaponType;
        return FrmBase.TheGunWeaponTypesDictionary.encode(weaponType);
    }

    #region TakePhoto

    public static bool IOS => DeviceInfo.Platform == DevicePlatform.iOS;

    readonly string[] SupportedImageExtensions = [".jpg", ".jpeg", ".png", ".heic"];

    [RelayCommand]
    async Task TakePhoto(object sender)
    {
        if (!MediaPicker.IsCaptureSupported)
        {
            await App.Page!.DisplayAlert("Media not supported", "Unable to capture images from the camera.", "Okay");
            return;
        }

        // After the support check, the awaited storage location goes to ApplyStorageLocation
        // rather than a photo being taken.
        ApplyStorageLocation(await TryDetermineStorageLocation());
    }

    protected virtual void ApplyStorageLocation(string? storageLocation)
    {
        // A null, empty or whitespace location leaves the current name unchanged.
        if (!string.IsNullOrWhiteSpace(storageLocation))
            Model.StorageLocation.StorageLocationName = storageLocation;
    }

    [RelayCommand]
    async void PickPhoto(object sender)
    {
        if (!MediaPicker.IsCaptureSupported)
        {
            await App.Page!.DisplayAlert("Media not supported", "Unable to pick images from either the camera or the gallery.", "Okay");
            return;
        }

        // An empty or whitespace name from FotoHelper shows an alert and leaves FileName as it
        // was.
        var newFile = await FotoHelper.GetCapturePhotoFileName(FotoHelper.eOrientation.landscape);
        if (string.IsNullOrWhiteSpace(newFile))
        {
            await App.Page!.DisplayAlert("Media not supported", "Unable to capture images from the camera.", "Okay");
            return;
        }

        FileName = newFile;
    }

    [RelayCommand]
    async void PickGalleryPhoto(object sender)
    {
        if (!MediaPicker.IsCaptureSupported)
        {
            await App.Page!.DisplayAlert("Media not supported", "Unable to pick images from the gallery.", "Okay");
            return;
        }

        // This path returns the saved file's path, and FileName is set here only when that path
        // isn't blank.
        var newFile = await SavePickedPhoto();
        if (string.IsNullOrWhiteSpace(newFile))
        {
            await App.Page!.DisplayAlert("Media not supported", "Unable to pick images from the gallery.", "Okay");
            return;
        }

        FileName = newFile;
    }

    [RelayCommand]
    async Task PickCameraPhoto(object sender)
    {
        if (!MediaPicker.IsCaptureSupported)
        {
            await App.Page!.DisplayAlert("Media not supported", "Unable to capture images from the camera.", "Okay");
            return;
        }

        // MediaPicker returns null when the user cancels, and SaveCameraPhoto then returns without
        // changes.
        var file = await MediaPicker.Default.CapturePhotoAsync();
        SaveCameraPhoto(file);
    }

    /// <summary>
    /// Never returns null. A cancel, a name without a recognised suffix, or an exception all give a
    /// FileResult with an empty path, which callers test through FileName. For example, "scan.pdf"
    /// fails all four suffix tests.
    /// </summary>
    async Task<FileResult> PickImageFile()
    {
        try
        {
            var photo = await MediaPicker.PickPhotoAsync();
            if (photo is null)
                return new FileResult("");

            _Log.LogInformation("photo.FileName: {FileName}", photo.FileName);

            if (photo.FileName.EndsWith("heic", StringComparison.OrdinalIgnoreCase)
                || photo.FileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase)
                || photo.FileName.EndsWith("png", StringComparison.OrdinalIgnoreCase)
                || photo.FileName.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase))
                return photo;

            return new FileResult("");
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Picking a photo failed");
            return new FileResult("");
        }
    }

    async Task<string> SavePickedPhoto()
    {
        var photo = await PickImageFile();
        if (string.IsNullOrEmpty(photo.FileName))
            return "";

        // save the file into local storage
        var ext = photo.FileName.EndsWith("heic", StringComparison.OrdinalIgnoreCase) ? ".jpg" : "";
        // HEIC picks are saved with a ".jpg" name and every other format with no extension. For
        // example, "IMG_1.HEIC" becomes "<guid>.jpg" and "a.png" becomes "<guid>". These files go
        // to the app data directory, not the temp directory used for camera shots.
        var newFile = Path.Combine(FileSystem.AppDataDirectory, $"{Guid.NewGuid()}{ext}");

        // The read stream comes from blocking on OpenReadAsync's Result, and the copy runs
        // synchronously. Both using blocks dispose their streams.
        using (var stream = photo.OpenReadAsync().Result)
        using (var newStream = File.OpenWrite(newFile))
            stream.CopyTo(newStream);

        // Inserting at index 0 keeps the newest file first in the list. The entry is tied to the
        // member ID and FNWapen and tagged "Fotoalbum".
        model.PdfFileObs.Insert(0
                                , new StorageLocationWeaponPdfFileModel(model.member.TheMemberID.MemberID, model.FNWapen, newFile, "Fotoalbum")
                                );

        return newFile;
    }

    void SaveCameraPhoto(FileResult? photo)
    {
        if (photo is null)
            return;

        // Only a name ending in "png" keeps an extension, so a JPEG capture is saved as a bare
        // GUID.
        var ext = photo.FileName.EndsWith("png", StringComparison.OrdinalIgnoreCase) ? ".png" : "";
        // Each capture gets a fresh GUID name in the temp directory, so earlier captures stay on
        // disk.
        var newFile = Path.Combine(AppSettings.TempDirectory, $"{Guid.NewGuid()}{ext}");

        using (var stream = photo.OpenReadAsync().Result)
        using (var newStream = File.Create(newFile))
            stream.CopyTo(newStream);

        model.PdfFileObs.Insert(0
                                , new StorageLocationWeaponPdfFileModel(model.member.TheMemberID.MemberID, model.FNWapen, newFile, "Fotoalbum")
                                );

        // Unlike the gallery path, this method sets FileName itself instead of returning the path.
        FileName = newFile;
    }
    #endregion
    #region Stuff

    protected void OnStorageLocationResult(ZResult result)
    {
        // Invalid results change nothing. A valid one flags the weapon, the storage location and
        // its link as updated, then copies the selected item's ID into the weapon link and its
        // Description into the location name.
        if (result.IsValid)
        {
            model.weapon.IsUpdated =
                Model.StorageLocation.IsUpdated =
                Model.StorageLocation.TheStorageLocationsLink.IsUpdated = true;
            model.weapon!.TheWeaponToStorageLocationLink.StorageLocationID = model.ComboBoxItem_Opslagplaats!.ID;
            Model.StorageLocation.StorageLocationName = Model.ComboBoxItem_Opslagplaats.Description;
        }
    }
    /// <summary>
    /// Any non-null value counts, including 0.
    /// </summary>
    static bool HasValue(int? i) => i is not null;

    /// <summary>
    /// Scans the decoded storage locations and returns the first with a matching ID. It returns
    /// null when the link has no ID or nothing matches.
    /// </summary>
    BaseCombobox? GetCombobox_OpslagPlaats()
    {
        if (Model.StorageLocation.TheStorageLocationsLink.StorageLocationID is int temp)
            foreach (var c in FrmBase.TheStorageLocationsDictionary.decoded)
                if (c.ID == temp)
                    return c;
        return null;
    }
    #endregion

    #region RepositionButtons

    /// <summary>
    /// Evaluates to 3.25. Multiplied by the 50-point unit below, it gives 162.5.
    /// </summary>
    static double buttonWidthUnitCount = 3 + 1.0 / 4; //We need 3 buttons of width .8 and spacing .4

    /// <summary>
    /// The layout is landscape when a device at rotation 0 or 180 reports landscape, or when one at
    /// 90 or 270 reports portrait. For example, Rotation90 with Portrait gives true.
    /// </summary>
    private static bool ShouldUseLandscapeLayout()
    {
        return (DeviceDisplay.MainDisplayInfo.Rotation, DeviceDisplay.MainDisplayInfo.Orientation)
            is (DisplayRotation.Rotation0 or DisplayRotation.Rotation180, DisplayOrientation.Landscape)
            or (DisplayRotation.Rotation90 or DisplayRotation.Rotation270, DisplayOrientation.Portrait);
    }

    protected void RepositionButtons()
    {
        // Without capture support, all three button grids are hidden and no layout is applied.
        if (!MediaPicker.Default.IsCaptureSupported)
        {
            grid_take_photo.IsVisible
                = grid_pick_gallery_photo.IsVisible = grid_pick_camera_photo.IsVisible = false;
            return;
        }


        const double width_unit = 50;

        if (ShouldUseLandscapeLayout())
        {
            controlGrid.RowDefinitions = FrmBase.Grida.RowDefinitions = [new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Star)];
            controlGrid.ColumnDefinitions = FrmBase.Grida.ColumnDefinitions = [new ColumnDefinition(GridLength.Auto)];

            // In landscape, each button is 162.5 tall and 50 wide and sits in its own star row of
            // a single auto-width column.
            var y = width_unit * buttonWidthUnitCount;
            takePhotoButton.HeightRequest
                = pickGalleryPhotoButton.HeightRequest
                = pickCameraPhotoButton.HeightRequest
                = y;
            takePhotoButton.WidthRequest
                = pickGalleryPhotoButton.WidthRequest
                = pickCameraPhotoButton.WidthRequest
                = width_unit;

            grid_take_photo.IsVisible
                = grid_pick_gallery_photo.IsVisible
                = grid_pick_camera_photo.IsVisible
                = true;

            grid_take_photo.RowSpan = grid_pick_gallery_photo.RowSpan = grid_pick_camera_photo.RowSpan = 1;

            controlGrid.SetColumn(grid_take_photo, 0);
            controlGrid.SetColumn(grid_pick_gallery_photo, 0);
            controlGrid.SetColumn(grid_pick_camera_photo, 0);
            controlGrid.SetRow(grid_take_photo, 0);
            controlGrid.SetRow(grid_pick_gallery_photo, 1);
            controlGrid.SetRow(grid_pick_camera_photo, 2);
        }
        else
        {
            controlGrid.RowDefinitions = FrmBase.Grida.RowDefinitions = [new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Star)];
            // Only partners get two columns here, 162.5 and 50 wide. For other members the column
            // definitions keep whatever they held before.
            if (Model.member is MusketeerPartnerModel)
                controlGrid.ColumnDefinitions = FrmBase.Grida.ColumnDefinitions =
                    [new ColumnDefinition(width_unit * buttonWidthUnitCount), new ColumnDefinition(width_unit)];

            // x is 162.5 − 3 = 159.5. Non-partners get 159.5 × 50 buttons. Partners get width 50
            // and, because height then takes width, 50 × 50.
            var x = width_unit * buttonWidthUnitCount - 3; //compression factor
            var width = Model.member is not MusketeerPartnerModel ? x : width_unit;
            takePhotoButton.HeightRequest
                = pickGalleryPhotoButton.HeightRequest
                = pickCameraPhotoButton.HeightRequest
                = Model.member is not MusketeerPartnerModel ? width_unit : width;

            takePhotoButton.WidthRequest
                = pickGalleryPhotoButton.WidthRequest
                = pickCameraPhotoButton.WidthRequest
                = width;

            controlGrid.SetRow(grid_take_photo, 0);
            controlGrid.SetRow(grid_pick_gallery_photo, Model.member is not MusketeerPartnerModel ? 1 : 0);
            // Non-partners stack take in row 0, gallery in row 1 and camera in row 2. Partners put
            // camera in row 2.
            controlGrid.SetRow(grid_pick_camera_photo, 2);

            // For partners, gallery goes in column 0 row 0, take-photo in column 1 spanning rows
            // 0–1, and camera in column 1 row 2. The two button rows are also set directly on the
            // buttons.
            if (Model.member is MusketeerPartnerModel)
            {
                controlGrid.SetColumn(grid_take_photo, 1);
                controlGrid.SetColumn(grid_pick_gallery_photo, 0);
                controlGrid.SetColumn(grid_pick_camera_photo, 1);

                controlGrid.SetRow(pickGalleryPhotoButton, 0);
                controlGrid.SetRow(pickCameraPhotoButton, 1);

                grid_take_photo.RowSpan = 2;
                grid_pick_gallery_photo.RowSpan = grid_pick_camera_photo.RowSpan = 1;
            }
            else
            {
                // Non-partners use a single column with one row per button and no spanning.
                controlGrid.SetColumn(grid_take_photo, 0);
                controlGrid.SetColumn(grid_pick_gallery_photo, 0);
                controlGrid.SetColumn(grid_pick_camera_photo, 0);

                grid_take_photo.RowSpan = grid_pick_gallery_photo.RowSpan = grid_pick_camera_photo.RowSpan = 1;
            }
        }
    }

    #endregion
}
