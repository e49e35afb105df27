namespace PrinoVex.WeaponsManagement.Models;

/// <summary>
/// not_set is the default, meaning no weapons menu item selected.
/// </summary>
public enum EnumWeaponMenuItems
{
    not_set,
    logout
}
