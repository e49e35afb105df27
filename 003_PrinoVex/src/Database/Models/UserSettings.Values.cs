/*
 * Adds a setting's value, kept as a string with an integer type code, plus its name and last
 * update time.
 */
using PrinoVex.Models;
using SQLite;

namespace PrinoVex.Database.Models;

[Serializable]
public partial class UserSettings
{
    public string Value { get; set; } = string.Empty;
    public int Type { get; set; } = 0;
    public string Name { get; set; } = string.Empty;
    public DateTime LastUpdatedUTC { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// ArrayLength starts at 1 even when CanHaveMultipleValuesAsArray is false, and nothing here
    /// ties the two together.
    /// </summary>
    public bool CanHaveMultipleValuesAsArray { get; set; } = false;
    public int ArrayLength { get; set; } = 1;
}
