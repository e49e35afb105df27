namespace PrinoVex.Database.Models;

/// <summary>
/// The columns the canteen's product management reads and writes (CanteenItemModel); sqlite-net
/// adds them to the table.
/// </summary>
public partial class CanteenItems
{
    public uint Amount { get; set; }
    public string Description { get; set; }
    public string SupplierID { get; set; }
}
