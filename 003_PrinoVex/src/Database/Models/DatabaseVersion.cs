using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// Schema version row; a null Version means no version has been recorded.
/// </summary>
[Table(nameof(DatabaseVersion))]
public class DatabaseVersion : DatabaseModelBase
{
    public int? Version { get; set; }
    public DateTime ReleaseDate { get; set; }
}
