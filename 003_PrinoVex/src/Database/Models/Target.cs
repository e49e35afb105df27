/*
 * Target product row with name, dimensions, description, website, barcode, a double Price,
 * visibility, read-only and protected flags, and a MemberRowGuid.
 */
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(Target))]
public partial class Target : DatabaseModelBase
{
    public string Dimensions { get; set; }
    public string Description { get; set; }
    public string Website { get; set; }
    public string TargetName { get; set; }
    public double Price { get; set; }
    public string Barcode { get; set; }
    public bool IsVisible { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsProtected { get; set; }
    public Guid MemberRowGuid { get; set; }
}
