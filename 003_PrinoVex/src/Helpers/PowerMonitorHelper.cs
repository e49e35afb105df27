using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;

namespace PrinoVex.Helpers;

public class PowerMonitorHelper
{
    private readonly Microsoft.Extensions.Logging.ILogger<PowerMonitorHelper> _Log;

    /// <summary>
    /// Set by App: its OnSleep and OnResume, run when the system suspends or resumes.
    /// </summary>
    public Action? SuspendingHandler { get; set; }
    public Action? ResumingHandler { get; set; }

    public PowerMonitorHelper(Microsoft.Extensions.Logging.ILogger<PowerMonitorHelper> log)
    {
        _Log = log;
        // The power events come from Windows; elsewhere the platform raises sleep and resume.
        if (OperatingSystem.IsWindows())
        {
            SystemEvents.PowerModeChanged += OnPowerMonitorStateChange;
        }
    }

    /// <summary>
    /// Handles SystemEvents.PowerModeChanged. The event signature returns void, so this is async
    /// void, and the raiser does not wait for the queue suspend to finish before the handler
    /// returns.
    /// </summary>
    private async void OnPowerMonitorStateChange(object? sender, PowerModeChangedEventArgs e)
    {
        switch (e.Mode)
        {

            case PowerModes.Resume:
                {
                    _Log.LogInformation("System waking up.");
                    ResumingHandler?.Invoke();
                    // Resume the message queue.
                    App.Engine.MessageQueue.Resume();
                    break;
                }



            case PowerModes.Suspend:
                {
                    _Log.LogInformation("System going to sleep.");
                    SuspendingHandler?.Invoke();

                    // Suspend the message queue.
                    await App.Engine.MessageQueue.Suspend(false);

                    break;
                }

            // Any other mode, such as StatusChange, is only logged and leaves the queue as it is.
            default:
                {
                    _Log.LogInformation($"Other power mode change: {e.Mode}");
                    break;
                }
        }
    }
}
