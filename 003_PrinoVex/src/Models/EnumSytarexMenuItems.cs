
namespace PrinoVex.Models;

/// <summary>
/// not_set is the default before a menu item is chosen.
/// </summary>
public enum EnumSytarexMenuItems
{
    not_set,
    member_login,
    submit,
    select_sytarex_type,
    sytarexCaliberKeuze
}
