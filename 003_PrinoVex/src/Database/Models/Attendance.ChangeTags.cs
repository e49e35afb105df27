using SQLite;

namespace PrinoVex.Database.Models;

/// <summary>
/// The change tags (DataSettingTags names) a live-sync attendance carries, which the SYTAREX scores
/// page reads; a stored attendance has none.
/// </summary>
public partial class Attendance
{
    [Ignore]
    public string Settings { get; set; } = string.Empty;
}

/// <summary>
/// The kinds of change a live-sync record is tagged with.
/// </summary>
public enum DataSettingTags
{
    INSERT,
    DELETE
}
