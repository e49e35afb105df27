using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// Target type with free-text size, description and website.
/// </summary>
[Table(nameof(Target))]
public class Target : DatabaseModelBase
{
    public string Dimensions { get; set; }
    public string Description { get; set; }
    public string Website { get; set; }
}
