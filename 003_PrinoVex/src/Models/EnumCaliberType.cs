/*
 * Caliber classes, small or large, with not_set as the zero default.
 */
namespace PrinoVex.Models;

public enum EnumCaliberType
{
    not_set,
    small_caliber,
    large_caliber
}
