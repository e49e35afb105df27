/*
 * Lists the canteen module's menu actions; not_set is value zero and so the default for an
 * unassigned field.
 */
using PrinoVex.Models;

namespace PrinoVex.Canteen.Models;

public enum EnumCanteenMenuItems
{
    not_set,
    present_members,
    member_login,
    submit,
    sales_overview,
    cash_management,
    top_up_balance,
    canteen_sales,
    print_reports,
    end_of_day,
    logout,
    inventory_management,
    login_mode,
    login_nonmember,
    close_module,
    register_new_member, member_details, administrator_functions
}
