using SQLite;

namespace PrinoVex.Database.Models;

/// <summary>
/// Caliber row; the null-forgiving initializer silences the nullable warning, but Name still has no
/// value until it is set.
/// </summary>
[Table(nameof(Caliber))]
public class Caliber : DatabaseModelBase
{
    public string Name { get; set; } = null!;
    public ushort KalCode { get; set; }
    public bool Active { get; set; }
    public int CaliberType { get; set; }
    public bool IsCreateDefaultAmmo { get; set; }
}
