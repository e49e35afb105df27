using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// SYTAREX result row pairing a result text with its maximum value.
/// </summary>
[Table(nameof(SytarexResults))]
public partial class SytarexResults : DatabaseModelBase
{
    public string Result { get; set; }
    public int MaxValue { get; set; }
    public Guid SytarexTypeRowGuid { get; set; }
    public Guid SytarexCardRowGuid { get; set; }
    public Guid MemberRowGuid { get; set; }
    public uint CardNumber { get; set; }
    public long TimeElapsedMilliseconds { get; set; }
}
