
/*
 * Range choices; besides not_set, the values NoneSelected, Cancelled and Undefined are each
 * distinct.
 */
namespace PrinoVex.Models;

public enum EnumRangeType
{
    not_set,
    Handgun,
    Rifle,
    Rifle25Mtr,
    JustForCoffee,
    Cancelled,
    NoneSelected,
    RifleAndHandGun,
    Undefined

}
