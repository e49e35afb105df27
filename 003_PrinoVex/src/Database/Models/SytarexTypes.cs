using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// SYTAREX type lookup row holding only a name and a description.
/// </summary>
[Table(nameof(SytarexTypes))]
public class SytarexTypes : DatabaseModelBase
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string Code { get; set; } = "";
    /// <summary>
    /// Guid.Empty here means no parent has been set.
    /// </summary>
    public Guid LinkToParentUid { get; set; } = new();
    public bool Obsolete { get; set; } = false;
    public bool MultipleCalibersAllowed { get; set; }
    public Guid DefaultSytarexCaliber { get; set; }

    /// <summary>
    /// The key under the name the SYTAREX settings page reads.
    /// </summary>
    [Ignore]
    public int? RowID { get => ID; set => ID = value ?? 0; }

    /// <summary>
    /// Records the SYTAREX type of the shooting data sheet with this token and serial number.
    /// </summary>
    public static void Set(string tkn, string ser, int sytarexTypeID) => PrinoVex.Services.ShootingData.SytarexTypeOfSheet[(tkn, ser)] = sytarexTypeID;
}
