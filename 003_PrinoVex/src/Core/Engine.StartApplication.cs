/*
 * Loads default settings if the database start has not completed, and at startup records version
 * tracking, then starts the engine only after a passing license check.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Core;

internal partial class Engine
{
    public async void LoadDatabase()
    {
        if (!DbStartCompleted)
        {
            await LoadDefaultSettings();
        }
    }

    public async Task StartApplication()
    {
        string StartupLog = string.Empty;
        try
        {
            StartupLog += "Start VersionTracking\r\n";
            VersionTracking.Track();

            // A failed license check skips engine start without error.
            if (await IsLicenseValid())
            {
                await App.Engine.Start();
            }
        }
        catch (Exception ex)
        {
            // Exceptions from tracking, license check or engine start stop here; with no logger
            // they pass silently.
            _Log?.LogError(ex, "");
        }
    }
}
