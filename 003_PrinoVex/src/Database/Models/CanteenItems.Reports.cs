namespace PrinoVex.Database.Models;

public partial class CanteenItems
{
    /// <summary>The item's row key, under the name the canteen sales report reads it.</summary>
    [SQLite.Ignore]
    public Guid Guid => RowGuid;
}
