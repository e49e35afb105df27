namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// The columns of an ammunition type that the gun cage sells by (AmmunitionModel.Convert): a box
/// holds AmountPerUnit rounds and costs Price.
/// </summary>
public partial class Ammunition
{
    public string Vendor { get; set; }
    public string Barcode { get; set; }
    public double Price { get; set; }
    public string Grain { get; set; }
    public uint AmountPerUnit { get; set; }
}
