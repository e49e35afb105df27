using SQLite;

namespace PrinoVex.Database.Models;

[Serializable]
public class UserTagTypes: DatabaseModelBase
{
    /// <summary>
    /// ConstName = the Nickname for use in the programming code. i.e: For "Administrator" it will be "Admin"
    /// Name = The visible name for the user.
    /// </summary>
    public string ConstName { get; set; } = string.Empty;
    /// <summary>
    /// ConstName is the code-side key; Name is shown to the user.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to zero when no role is given.
    /// </summary>
    public int IdRole { get; set; } = 0;
    public string Description { get; set; } = string.Empty;
    public string Abbreviation { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
}
