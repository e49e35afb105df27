/*
 * Finance module menu actions; not_set is zero, the default value.
 */
using PrinoVex.Canteen.Models;

namespace PrinoVex.FinancialManagement.Models;

public enum EnumFinanceMenuItems
{
    not_set,
    logout,
    year_end_report
}
