/*
 * Menu actions of the training module, covering member login, handing out and handing in weapons,
 * munition and targets, sales and cash, ammo, scores and reports; not_set is the zero default.
 */
using PrinoVex.Canteen.Models;

namespace PrinoVex.Models;

public enum EnumTrainingMenuItems
{
    not_set,
    member_login,
    handout_weapon,
    handout_munition,
    handout_targets,
    submit,
    handin_weapon,
    sales_overview,
    cash_management,
    top_up_balance,
    ammo_management,
    sytarex_scores,
    add_ammo,
    list_signed_in_members,
    report_clear,
    report_print,
    dummy_for_property_changed_memberlogin_1,
    dummy_for_property_changed_weapon_2,
    dummy_for_property_changed_munition_3,
    dummy_for_property_changed_targets_4,
    dummy_for_property_changed_submit_5,
    dummy_for_property_changed_topup_6,
    dummy_for_property_changed_iccscores_7,
    accordion
}
