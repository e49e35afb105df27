/*
 * Attendance status lookup row with long and short text, an AttendanceStatus that starts as
 * Unknown, and a MinimumUserLevel starting at 0.
 */
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(AttendanceStatusType))]
public partial class AttendanceStatusType : DatabaseModelBase
{
    public string Description { get; set; }
    public string ShortDescription { get; set; }
    public AttendanceStatus AttendanceStatus { get; set; } = AttendanceStatus.Unknown;
    public int MinimumUserLevel { get; set; } = 0;
}
