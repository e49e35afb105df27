using PrinoVex.Database.Models.Abstraction;
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// One attendance record of a member on a date.
/// </summary>
[Table(nameof(Attendance))]
public partial class Attendance : DatabaseModelBase, IMemberRelation
{
    public int MemberId { get; set; }
    public DateTime Date { get; set; }
    public int StatusTypeId { get; set; }
    public int ActiveDays { get; set; }
    public int TrainingDays { get; set; }
    public int WazDays { get; set; }
    public string WazNumber { get; set; }
    /// <summary>
    /// New records default to BrivevioLocation as the host and are marked as host records.
    /// </summary>
    public string HostLocation { get; set; } = BrivevioLocation;
    public bool IsHostId { get; set; } = true;
}
