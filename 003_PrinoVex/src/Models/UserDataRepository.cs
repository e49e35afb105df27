namespace PrinoVex.Models;

/// <summary>
/// The user the main page was opened for, by e-mail address.
/// </summary>
public record UserData(string email);
