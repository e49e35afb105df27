using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// SYTAREX card lookup row holding only a name and a description.
/// </summary>
[Table(nameof(SytarexCards))]
public partial class SytarexCards : DatabaseModelBase
{
    public string Name { get; set; }
    public string Description { get; set; }
    public Guid SytarexTypeRowGuid { get; set; }
    public Guid MemberRowGuid { get; set; }
    public Guid CaliberRowGuid { get; set; }
    public int SytarexYear { get; set; }
    public int SytarexCardNumber { get; set; }
}
