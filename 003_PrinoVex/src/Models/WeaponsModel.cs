/*
 * Holds the displayable state of one weapon as observable properties, filled from a database
 * weapon record. Convert builds a new instance and Update refreshes an existing one: both copy the
 * record's scalar fields, assign Base64Image so the photo is rebuilt, then query
 * App.Engine.Database for the usage count, category name and caliber name. Changes to the club
 * number, vendor, model or caliber name run UpdateFullWeaponDetail, which keeps FullWeaponDetail
 * and IsVisible in step with those fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Core;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace PrinoVex.Models;

public partial class WeaponsModel : ObservableObject
{
    [ObservableProperty]
    public partial bool Available { get; set; } = false;

    [ObservableProperty]
    public partial string FullWeaponDetail { get; set; } = null!;

    [ObservableProperty]
    public partial Guid RowGuid { get; set; } = Guid.Empty;

    [ObservableProperty]
    public partial string WeaponRegistration { get; set; } = null!;

    [ObservableProperty]
    public partial int WeaponClubNumber { get; set; } = 0;

    [ObservableProperty]
    public partial string WeaponVendor { get; set; } = null!;

    [ObservableProperty]
    public partial string WeaponModel { get; set; } = null!;

    [ObservableProperty]
    public partial string CaliberName { get; set; } = null!;

    [ObservableProperty]
    public partial Guid CaliberRowGuid { get; set; } = Guid.Empty;

    [ObservableProperty]
    public partial bool MaintenanceEnabled { get; set; } = false;

    [ObservableProperty]
    public partial bool IsCheckedOut { get; set; } = false;

    [ObservableProperty]
    public partial Guid CaliberTypeRowGuid { get; set; } = Guid.Empty;

    [ObservableProperty]
    public partial string WeaponCategoryName { get; set; } = null!;

    [ObservableProperty]
    public partial Guid WeaponCategoryRowGuid { get; set; } = Guid.Empty;

    [ObservableProperty]
    public partial string Barcode { get; set; } = null!;

    [ObservableProperty]
    public partial ImageSource WeaponPhoto { get; set; } = null!;

    [ObservableProperty]
    public partial Guid WeaponTypeRowGuid { get; set; } = Guid.Empty;

    [ObservableProperty]
    public partial int UsageCount { get; set; } = 0;

    [ObservableProperty]
    public partial bool IsVisible { get; set; } = false;

    [ObservableProperty]
    public partial Guid MemberRowGuid {  get; set; } = Guid.Empty;

    /// <summary>
    /// Raw photo text as received; WeaponPhoto holds the image derived from it.
    /// </summary>
    private string? _Base64Image = null;

    /// <summary>
    /// Base64 string of the weapon photo; setting it updates WeaponPhoto
    /// </summary>
    public string? Base64Image
    {
        get => _Base64Image;
        set
        {
            // Stored before the empty check, so the getter returns what was assigned even when the
            // placeholder image is shown.
            _Base64Image = value;

            // Check for empty string.
            if (string.IsNullOrWhiteSpace(_Base64Image))
            {
                // Null, empty or whitespace-only input shows the shared NoPersonImage instead of
                // attempting a conversion.
                WeaponPhoto = Engine.NoPersonImage;
                return;
            }

            WeaponPhoto = ConversionHelper.ConvertBase64ToImage(_Base64Image);
        }
    }

    #region Static Methods

    /// <summary>
    /// Convert a DbContext record of Weapons into a Model
    /// </summary>
    /// <param name="weapon">Database record</param>
    /// <returns>Model instance</returns>
    public static async Task<WeaponsModel> Convert(PrinoVex.Database.Models.Weapons weapon)
    {
        // Any failure, including a failed database lookup below, is logged and yields a fallback
        // model instead of throwing to the caller.
        try
        {
         
            // The object initializer already fires the change hooks for club number, vendor and
            // model, so FullWeaponDetail is first built while CaliberName is still null.
            WeaponsModel model = new WeaponsModel()
            {
                RowGuid = weapon.RowGuid,
                WeaponRegistration = weapon.WeaponRegistration,
                WeaponClubNumber = weapon.WeaponClubNumber,

                WeaponVendor = weapon.WeaponVendor,
                WeaponModel = weapon.WeaponModel,

                Available = weapon.Available,
                MaintenanceEnabled = weapon.MaintenanceEnabled,
                IsCheckedOut = weapon.IsCheckedOut,

                Barcode = weapon.Barcode,

                WeaponCategoryRowGuid = weapon.WeaponCategoryRowGuid,
                CaliberRowGuid = weapon.CaliberRowGuid,

                WeaponTypeRowGuid = weapon.WeaponTypesRowGuid,
                CaliberTypeRowGuid = weapon.CaliberTypesRowGuid,

                MemberRowGuid = weapon.MemberRowGuid,

                Base64Image = weapon.Photo
            };
            // The lookups run one after another, each awaited before the next starts.
            model.UsageCount = await App.Engine.Database.GetWeaponNotCleanedCount(weapon.RowGuid);
            
            var weapon_category = await App.Engine.Database.GetWeaponCategoryByGuid(weapon.WeaponCategoryRowGuid);
            // If no category is found, WeaponCategoryName keeps its null default.
            if (weapon_category != null)
                model.WeaponCategoryName = weapon_category.Name;

            var caliber = await App.Engine.Database.GetCaliberByRowGuid(weapon.CaliberRowGuid);
            // Setting CaliberName fires its change hook, which rebuilds FullWeaponDetail with the
            // caliber included.
            if (caliber != null)
                model.CaliberName = caliber.Name;

            return model;
            
        }
        catch (Exception ex)
        {
            App.Engine.LogFactory.CreateLogger<WeaponsModel>().LogError(ex, "WeaponsModel.Convert: Exception converting Weapons to WeaponsModel for RowGuid {rowguid}", weapon.RowGuid);
            // The fallback carries only RowGuid; every string property keeps its null default and
            // the photo stays unset.
            return new WeaponsModel() { RowGuid = weapon.RowGuid };
        }
    }

    #endregion Static Methods

    #region Public Methods

    /// <summary>
    /// Refresh this model from a DbContext record of Weapons
    /// </summary>
    /// <param name="weapon">Database record</param>
    public async Task Update(PrinoVex.Database.Models.Weapons weapon)
    {
        // RowGuid is not reassigned here, so the model keeps its identity. Unlike Convert, nothing
        // here catches exceptions, so they reach the caller.
        WeaponRegistration = weapon.WeaponRegistration;
        WeaponClubNumber = weapon.WeaponClubNumber;

        WeaponVendor = weapon.WeaponVendor;
        WeaponModel = weapon.WeaponModel;

        Available = weapon.Available;
        MaintenanceEnabled = weapon.MaintenanceEnabled;
        IsCheckedOut = weapon.IsCheckedOut;

        Barcode = weapon.Barcode;

        WeaponCategoryRowGuid = weapon.WeaponCategoryRowGuid;
        CaliberRowGuid = weapon.CaliberRowGuid;

        WeaponTypeRowGuid = weapon.WeaponTypesRowGuid;
        CaliberTypeRowGuid = weapon.CaliberTypesRowGuid;

        MemberRowGuid = weapon.MemberRowGuid;

        Base64Image = weapon.Photo;

        // The same three lookups as in Convert, repeated after every refresh.
        UsageCount = await App.Engine.Database.GetWeaponNotCleanedCount(weapon.RowGuid);

        var weapon_category = await App.Engine.Database.GetWeaponCategoryByGuid(weapon.WeaponCategoryRowGuid);
        // When a lookup returns null, the previously shown category name is kept rather than
        // cleared.
        if (weapon_category != null)
            WeaponCategoryName = weapon_category.Name;

        var caliber = await App.Engine.Database.GetCaliberByRowGuid(weapon.CaliberRowGuid);
        if (caliber != null)
            CaliberName = caliber.Name;
    }

    #endregion Public Methods

    #region Partials

    /// <summary>
    /// The generated setters call these hooks only when the new value differs from the old one, so
    /// an unchanged field does not rebuild the detail text.
    /// </summary>
    partial void OnCaliberNameChanged(string value)
    {
        UpdateFullWeaponDetail();
    }

    partial void OnWeaponClubNumberChanged(int value)
    {
        UpdateFullWeaponDetail();
    }

    partial void OnWeaponModelChanged(string value)
    {
        UpdateFullWeaponDetail();
    }

    partial void OnWeaponVendorChanged(string value)
    {
        UpdateFullWeaponDetail();
    }

    #endregion Partials

    #region Private Methods

    private void UpdateFullWeaponDetail()
    {
        // In the custom format "000 - ", the zeros pad to three digits and the " - " is copied as
        // written. For example, club number 7, vendor Glock, model 17 and caliber 9mm give " #007
        // - Glock 17 ( 9mm)".
        FullWeaponDetail = " #" + WeaponClubNumber.ToString("000 - ") + WeaponVendor + " " + WeaponModel + " ( " + CaliberName + ")";
        // The text always begins with " #", so this check never finds it blank and sets IsVisible
        // to true.
        IsVisible = !string.IsNullOrWhiteSpace(FullWeaponDetail);
    }

    #endregion Private Methods
}
