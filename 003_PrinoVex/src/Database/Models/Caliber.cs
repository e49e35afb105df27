/*
 * Caliber row; with no #nullable disable in this file, Name starts as null! and Code as an empty
 * string, and KalCode is a ushort.
 */
using SQLite;

namespace PrinoVex.Database.Models;

[Table(nameof(Caliber))]
public class Caliber : DatabaseModelBase
{
    public string Name { get; set; } = null!;
    public ushort KalCode { get; set; }
    public bool Active { get; set; }
    public int CaliberType { get; set; }
    public bool IsCreateDefaultAmmo { get; set; }
    public string Code { get; set; } = "";
    public string Description { get; set; }
}
