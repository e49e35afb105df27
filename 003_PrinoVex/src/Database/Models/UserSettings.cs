/*
 * Per-user settings and login row with theme and accent colour, biometric, range-master and
 * password-reset flags, user level and role id, credential strings, PIN, validity date and active
 * flag, linked by MemberId and Lid_NR.
 */
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(UserSettings))]
public partial class UserSettings : DatabaseModelBase
{
    /// <summary>
    /// The Light and Blue defaults apply only to new objects; rows loaded from the table take the
    /// stored values.
    /// </summary>
    public ApplicationTheme ApplicationTheme { get; set; } = ApplicationTheme.Light;
    public AccentColor AccentColor { get; set; } = AccentColor.Blue;
    public bool EnableBiometricIdentification { get; set; } = false;
    public bool IsLicensedRangeMaster { get; set; } = false;
    public bool MustResetPassword { get; set; } = false;
    public int CurrentFilter { get; set; }
    public int UserLevel { get; set; }
    public int LineType { get; set; } = 0;
    public DateTime LastLogin { get; set; }
    public bool IsDummyId { get; set; }
    public int MemberId { get; set; } = 0;
    public string HashedPassword { get; set; }
    public string Salt { get; set; }
    public string SecondaryEmailAddress { get; set; }
    public int Lid_NR { get; set; }
    public string UserName { get; set; }
    public int UserRoleID { get; set; }
    public string PinCode { get; set; }
    public DateTime ValidUntil { get; set; }
    public bool Active { get; set; }
}
