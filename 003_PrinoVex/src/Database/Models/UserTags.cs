namespace PrinoVex.Database.Models;

[Serializable]
public class UserTags : DatabaseModelBase
{
    /// <summary>
    /// Both links default to new Guids, so they match nothing until set.
    /// </summary>
    public Guid UserTagTypesGuid { get; set; } = Guid.NewGuid();
    public Guid UserSettingGuid { get; set; } = Guid.NewGuid();
    public bool IsSystemRoleAssigned { get; set; } = false;
    public Guid MemberRowGuid { get; set; }
    public DateTime Created { get; set; }
}
