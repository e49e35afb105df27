using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;

namespace PrinoVex.Helpers;

public class PowerMonitorHelper
{
    private readonly Microsoft.Extensions.Logging.ILogger<PowerMonitorHelper> _Log;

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
                    // Resume the message queue.
                    App.Engine.MessageQueue.Resume();
                    break;
                }



            case PowerModes.Suspend:
                {
                    _Log.LogInformation("System going to sleep.");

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
