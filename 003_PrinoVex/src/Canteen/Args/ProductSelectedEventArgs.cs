/*
 * Event data carrying a product identifier and an unsigned quantity.
 */
namespace PrinoVex.Canteen.Args;

public class ProductSelectedEventArgs: EventArgs
{
    public uint Quantity { get; set; }
    public Guid ProductGuid { get; set; }
}
