namespace PrinoVex.Models;

/// <summary>
/// Who may pay on account at the canteen checkout.
/// </summary>
public partial class MemberData
{
    /// <summary>
    /// Board members (chairman, secretary, treasurer and the managers) and volunteers.
    /// </summary>
    public bool IsManagementOrVolunteer() => IsBoardMember || Vrijwilligers;
}
