/*
 * Weapon inventory row with identity and club numbers, caliber and category as ints plus Guid
 * links, lending, checkout and maintenance state, location fields, and sale and archive dates; it
 * declares IWeaponOwnership and ICaliberRelation.
 */
using PrinoVex.Database.Models.Abstraction;
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(Weapons))]
public partial class Weapons : DatabaseModelBase,
    IWeaponOwnership,
    ICaliberRelation
{
    public string Name { get; set; }
    public string SerialNumber { get; set; }
    public string Manufacturer { get; set; }
    public string Contact { get; set; }
    public int CaliberId { get; set; }
    public int Identifier { get; set; }
    public int WeaponCategory { get; set; }
    public bool Hidden { get; set; }
    /// <summary>
    /// LastSoldAtDate and ArchivedDate have no initializer, so when unset they stay
    /// DateTime.MinValue.
    /// </summary>
    public DateTime LastSoldAtDate { get; set; }
    public bool IsLent { get; set; }
    public string AdpikLocation { get; set; }
    public int RivmLokatie { get; set; }
    public int WeaponHandoutStatus { get; set; }
    public DateTime ArchivedDate { get; set; }
    /// <summary>
    /// Available, IsCheckedOut, IsLent and the Status and WeaponHandoutStatus columns are stored
    /// independently; setting one changes none of the others.
    /// </summary>
    public bool Available { get; set; }
    public bool IsCheckedOut { get; set; }
    public bool MaintenanceEnabled { get; set; }
    public Guid MemberRowGuid { get; set; }
    public string Status { get; set; }
    public string Barcode { get; set; }
    public int WeaponClubNumber { get; set; }
    public Guid WeaponsHandoutHistoryRowGuid { get; set; }
    public int WapenID { get; set; }
    public int WeaponActualOrder { get; set; }
    public Guid CaliberTypesRowGuid { get; set; }
    public Guid WeaponTypesRowGuid { get; set; }
}
