using PrinoVex.Canteen.Models;
using PrinoVex.Classes;
using PrinoVex.Security.Api;
using PrinoVex.TrainingSessions.Models;

namespace PrinoVex.Models;

/// <summary>
/// not_set is the default, meaning no training menu item selected.
/// </summary>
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
    accordion
}
