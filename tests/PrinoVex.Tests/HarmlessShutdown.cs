using System.Runtime.CompilerServices;

namespace PrinoVex.Tests;

/// <summary>
/// The end of day on the WinUI platform runs the operating system's `shutdown`
/// (Core/Engine.Shutdown.cs). Before any test runs, a `shutdown` of the test run's own, which only
/// notes its arguments, stands first on PATH, so no test powers off the machine it runs on.
/// </summary>
internal static class HarmlessShutdown
{
    public static string Folder { get; } = Path.Combine(Path.GetTempPath(), "PrinoVexTestPath-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void PutFirstOnPath()
    {
        Directory.CreateDirectory(Folder);
        string script = Path.Combine(Folder, "shutdown");
        File.WriteAllText(script, "#!/bin/sh\necho \"$@\" >> \"$(dirname \"$0\")/shutdown.log\"\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("PATH", Folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }
}
