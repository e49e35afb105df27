using SQLite;

namespace PrinoVex.Database.Models;

/// <summary>
/// The member's name as the letters sign it: call name, infix and surname (not stored).
/// </summary>
public partial class ShooterDataModel
{
    [Ignore]
    public string? DisplayName => string.Join(" ", new[] { Roepnaam, Tussenvoegsel, Name }.Where(i => !string.IsNullOrWhiteSpace(i)));
}
