namespace PrinoVex.Database.Models;

/// <summary>
/// The calibre a target (shooting card) belongs to, which the gun cage's basket records on a sale.
/// </summary>
public partial class Target
{
    public Guid CaliberRowGuid { get; set; }
}
