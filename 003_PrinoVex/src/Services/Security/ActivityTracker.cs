using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Services.Security;

/// <summary>
/// Records what the user did: each action's name goes to the log.
/// </summary>
internal static class ActivityTracker
{
    public static Task TrackEventAsync([CallerMemberName] string activity = "")
    {
        App.Logger?.CreateLogger(nameof(ActivityTracker)).LogInformation("Activity: {Activity}", activity);
        return Task.CompletedTask;
    }
}
