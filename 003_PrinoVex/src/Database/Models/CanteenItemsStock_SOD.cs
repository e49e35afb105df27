/*
 * Row pairing an int CanteenItem with an int Balance, a double Stock and an int ResultValue.
 */
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(CanteenItemsStock_SOD))]
public partial class CanteenItemsStock_SOD : DatabaseModelBase
{
    public int CanteenItem { get; set; }
    public int Balance { get; set; }
    public double Stock { get; set; }
    public int ResultValue { get; set; }
}
