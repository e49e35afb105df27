/*
 * Row with a nullable int Version, release and upgrade dates, a database number and an app package
 * version string.
 */
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(DatabaseVersion))]
public partial class DatabaseVersion : DatabaseModelBase
{
    public int? Version { get; set; }
    public DateTime ReleaseDate { get; set; }
    public int DatabaseNumber { get; set; }
    public DateTime UpgradeDate { get; set; }
    public string AppPackageVersion { get; set; }
}
