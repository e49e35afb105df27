namespace PrinoVex.Database.Models;

public partial class AmmunitionStock_SOD
{
    /// <summary>The counted amount, under the name the ammunition report reads it.</summary>
    [SQLite.Ignore]
    public uint Quantity => amount;
}
