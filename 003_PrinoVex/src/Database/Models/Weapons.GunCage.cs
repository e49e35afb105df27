namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// The columns of a club weapon that the gun cage and the weapons management read and write
/// (WeaponsModel.Convert/Update, WeaponsManagementControl).
/// </summary>
public partial class Weapons
{
    public string WeaponRegistration { get; set; }
    public string WeaponVendor { get; set; }
    public string WeaponModel { get; set; }
    public Guid WeaponCategoryRowGuid { get; set; }
    public Guid CaliberRowGuid { get; set; }
    /// <summary>The photo as base64 text (WeaponsModel.Base64Image).</summary>
    public string Photo { get; set; }
}
