/*
 * Weapon category row with a name, a notation defaulting to an empty string, an age limit starting
 * at 0, a description and an experience level.
 */
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(WeaponCategory))]
public class WeaponCategory : DatabaseModelBase
{
    public string Name { get; set; }
    public string Notation { get; set; } = string.Empty;
    public int AgeLimit { get; set; } = 0;
    public string Description { get; set; }
    public int ExperienceLevel { get; set; }
}
