using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// Weapon category holding only a name.
/// </summary>
[Table(nameof(WeaponCategory))]
public class WeaponCategory : DatabaseModelBase
{
    public string Name { get; set; }
}
