/*
 * Describes a user role by name, code name, definition, numeric id, role name, description and
 * level. Nullable checks are off, and no defaults are set, so the strings start as null.
 */
using PrinoVex.Models;
using SQLite;
using PrinoVex.Interfaces;

namespace PrinoVex.Database.Models;

#nullable disable

[Serializable]
public class UserRoles : DatabaseModelBase
{
    public string Name { get; set; }
    public string ConstName { get; set; }
    public string Definition { get; set; }
    public int IDRole { get; set; }
    public string RoleName { get; set; }
    public string RoleDescription { get; set; }
    public int RoleLevel { get; set; }
}
