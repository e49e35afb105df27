/*
 * Canteen product row with name, supplier id, reference code and barcode, a sales price and a
 * per-item price held as separate doubles, a display order, and favourite and kiosk-mode flags.
 */
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(CanteenItems))]
public partial class CanteenItems : DatabaseModelBase
{
    public string Name { get; set; }
    public double SalesPrice { get; set; }
    public int Supplier { get; set; }
    public string ReferenceCode { get; set; }
    public string LineItemName { get; set; }
    public double PricePerItem { get; set; }
    public int DisplayOrder { get; set; }
    public bool Favorite { get; set; }
    public bool KioskMode { get; set; }
    public string Barcode { get; set; }
}
