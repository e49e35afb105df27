using SQLite;

namespace PrinoVex.Database.Models;

// Tables that UpgradeDatabase (DatabaseEngine.UpgradeTables.cs) creates and no other code reads or writes:
// rows with only the base columns.

[Table(nameof(User))]
public class User : DatabaseModelBase;

[Table(nameof(AmmunitionDivisions))]
public class AmmunitionDivisions : DatabaseModelBase;

[Table(nameof(BrivevioUserActivityLog))]
public class BrivevioUserActivityLog : DatabaseModelBase;

[Table(nameof(StoreCategorySubcategory))]
public class StoreCategorySubcategory : DatabaseModelBase;

[Table(nameof(UserRoleActions))]
public class UserRoleActions : DatabaseModelBase;

[Table(nameof(RolesUserRoleActions))]
public class RolesUserRoleActions : DatabaseModelBase;

[Table(nameof(UserTagsUserRoles))]
public class UserTagsUserRoles : DatabaseModelBase;

[Table(nameof(UserSkill))]
public class UserSkill : DatabaseModelBase;
