using System.Runtime.CompilerServices;

namespace PrinoVex;

/// <summary>
/// Names the calling method in a log line.
/// </summary>
internal static class AppLogging
{
    public static string TraceCall([CallerMemberName] string caller = "") => caller;
}

/// <summary>
/// The texts the main page shows on Apple devices.
/// </summary>
internal static class iOSSpecific
{
    public const string login_with_your_pin_code = "Log in met uw PIN-code";
}
