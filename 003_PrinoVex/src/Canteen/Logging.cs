using Microsoft.Extensions.Logging;

namespace PrinoVex.Canteen;

/// <summary>
/// Writes an exception the canteen catches to the application's log.
/// </summary>
public static class Logging
{
    public static void LogError(Exception ex) => App.Logger?.CreateLogger("Canteen").LogError(ex, "{Message}", ex.Message);
}
