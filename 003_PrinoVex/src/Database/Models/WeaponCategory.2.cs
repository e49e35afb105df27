using PrinoVex.UserControls;
using SQLite;

namespace PrinoVex.Database.Models;

[Serializable]
public class WeaponCategory : BaseModelOld
{
    public string Name { get; set; } = string.Empty;
    public string Notation { get; set; } = string.Empty;
    /// <summary>
    /// Zero is the default, so a category with no limit set applies none.
    /// </summary>
    public int AgeLimit { get; set; } = 0;
}
