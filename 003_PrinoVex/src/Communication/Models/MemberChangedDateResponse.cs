using System;

namespace PrinoVex.Communication.Models;

/// <summary>
/// Pairs a member's numeric id and Guid with its change date.
/// </summary>
internal class MemberChangedDateResponse
{
    public int MemberId { get; set; }

    public DateTime ChangedDate { get; set; }

    public Guid MemberGuid { get; set; }
}
