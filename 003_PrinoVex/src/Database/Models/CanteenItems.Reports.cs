namespace PrinoVex.Database.Models;

public partial class CanteenItems
{
    /// <summary>The item's row key, under the name the canteen sales report reads it.</summary>
    [SQLite.Ignore]
    public Guid Guid => RowGuid;

    /// <summary>How many the item holds (its Amount), as the canteen report's item table prints it.</summary>
    [SQLite.Ignore]
    public uint Denomination => Amount;

    /// <summary>The price the item sells for (PricePerItem).</summary>
    [SQLite.Ignore]
    public double SoldPrice => PricePerItem;
}
