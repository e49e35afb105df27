/*
 * Holds a weapon's details: bow, numeral, type, category name and guid, model and equipment guids,
 * two security flags, process id, remarks, availability, and current and previous member guids.
 */
using SQLite;

namespace PrinoVex.Database.Models;

[Serializable]
public partial class Weapons
{
    public string Bow { get; set; } = string.Empty;
    public int Numeral { get; set; } = 0;
    public string Type { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    /// <summary>
    /// CategoryGuid starts as a fresh random guid, unlike ModelGuid and EquipmentNumber, which
    /// start as Guid.Empty.
    /// </summary>
    public Guid CategoryGuid { get; set; } = Guid.NewGuid();
    public Guid ModelGuid { get; set; } = Guid.Empty;
    public Guid EquipmentNumber { get; set; } = Guid.Empty;
    public bool SecurityFirst { get; set; } = false;
    public bool SecuritySecond { get; set; } = true;
    public string ProcessId { get; set; } = string.Empty;
    public string ToString { get; set; } = string.Empty;
    public Guid CurrentMember { get; set; } = Guid.Empty;
    public Guid CurrentItemGuid { get; set; } = Guid.Empty;
    /// <summary>
    /// A new record starts unavailable until IsAvailable is set.
    /// </summary>
    public bool IsAvailable { get; set; } = false;
    public Guid PreviousMember { get; set; } = Guid.Empty;
    public string Remarks { get; set; } = string.Empty;
}
