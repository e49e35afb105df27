/*
 * Row shape for the Ammunition table, with stock amounts, reorder settings, bullet flags and sale
 * data; the table is named with nameof, so renaming the class also renames the table it reads and
 * writes.
 */
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(Ammunition))]
public partial class Ammunition : DatabaseModelBase
{
    public int Manufacturer { get; set; }
    public int Caliber { get; set; }
    public decimal Weight { get; set; }
    public int Amount { get; set; }
    public int ReOrderBy { get; set; }
    public int ReOrderDay { get; set; }
    public bool IsHollowPointBullet { get; set; }
    public bool IsPractiseBullet { get; set; }
    public string Description { get; set; }
    public Guid CaliberRowGuid { get; set; }
    public Guid AmmunitionCategoryRowGuid { get; set; }
    public bool IsForSale { get; set; }
    public int DisplayOrder { get; set; }
    public string Brand { get; set; }
}
