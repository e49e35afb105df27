namespace PrinoVex.Services;

/// <summary>
/// The settings service the activation page keeps; the page calls nothing of it yet.
/// </summary>
public class SettingsService
{
}
