using PrinoVex.Canteen.Models;
using PrinoVex.Classes;
using PrinoVex.Security.Api;
using PrinoVex.TrainingSessions.Models;

namespace PrinoVex.FinancialManagement.Models;

/// <summary>
/// not_set is the default, meaning no finance menu item selected.
/// </summary>
public enum EnumFinanceMenuItems
{
    not_set,
    logout,
    year_end_report
}
