
/*
 * Menu steps for the Sytarex module: member login, submit, type selection, and caliber selection
 * variants per type; not_set is the zero default.
 */
namespace PrinoVex.Models;

public enum EnumSytarexMenuItems
{
    not_set,
    member_login,
    submit,
    select_sytarex_type,
    type_select_caliber_select_gf,
    type_select_caliber_select_pf,
    type_select_caliber_select_work,
    all_types_select,
    all_types_select_caliber_new_gf,
    all_types_select_caliber_new_pf,
    all_types_select_caliber_new_work,
    all_types_select_caliber_old_work,
    sytarexCaliberKeuze
}
