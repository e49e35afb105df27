using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// Canteen item with its sales price and supplier key.
/// </summary>
[Table(nameof(CanteenItems))]
public class CanteenItems : DatabaseModelBase
{
    public string Name { get; set; }
    public double SalesPrice { get; set; }
    public int Supplier { get; set; }
    public string ReferenceCode { get; set; }
}
