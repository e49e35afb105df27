/*
 * Pairs the Lid_NR value and a member row Guid with a last-changed date.
 */
using System;

namespace PrinoVex.Communication.Models;

public class MemberChangedDateResponse
{
    public int Lid_NR { get; set; }

    public DateTime lastChangedDate { get; set; }

    public Guid MemberRowGuid { get; set; }
}
