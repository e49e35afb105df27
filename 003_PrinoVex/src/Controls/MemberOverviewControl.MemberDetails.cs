using PrinoVex.Canteen.Models;
using PrinoVex.Models;

namespace PrinoVex.Controls;

/// <summary>
/// The canteen shows the member found from a card scan.
/// </summary>
public partial class MemberOverviewControl
{
    public void SetMemberDetails(MemberData memberData, EnumCanteenMenuItems menuItem) => MemberData = memberData;
}
