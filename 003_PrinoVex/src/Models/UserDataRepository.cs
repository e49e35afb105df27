namespace PrinoVex.Models;

/// <summary>
/// The user the main page was opened for, by e-mail address.
/// </summary>
public record UserData(string email)
{
    /// <summary>Backup and restore are offered to a system administrator only.</summary>
    public bool autoLogout { get; init; }
}

public static class UserDataRepository
{
    public static UserData GetUserFromEmail(string email) =>
        new(email) { autoLogout = App.Engine.LoggedOnUser.SystemAdministrator && App.Engine.LoggedOnUser.E_Mail == email };
}
