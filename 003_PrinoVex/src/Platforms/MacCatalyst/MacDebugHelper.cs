/*
 * Debug helpers for the Mac Catalyst build. ForceAppRestart asks the system to destroy every
 * connected scene session in two passes, with a forced garbage collection between them.
 * LogToSystemLog writes timestamped messages to the console from the main dispatch queue.
 */
using Foundation;
using UIKit;

namespace PrinoVex.Platforms.MacCatalyst;

/// <summary>
/// Helper class voor macOS debug functionaliteit
/// </summary>
public static class MacDebugHelper
{
    /// <summary>
    /// Forceert een herstart van de applicatie
    /// </summary>
    public static void ForceAppRestart()
    {
        // Scene sessions exist from iOS 13, so both destruction passes are guarded; older systems
        // only log a message in the second pass.
        if (OperatingSystem.IsIOSVersionAtLeast(13))
        {
            // Modern manier om alle vensters te sluiten voor iOS 13+
            foreach (var scene in UIApplication.SharedApplication.ConnectedScenes.ToArray())
            {
                if (scene.Session != null)
                {
                    // Destruction is requested with null options, and any error is only written to
                    // the console.
                    UIApplication.SharedApplication.RequestSceneSessionDestruction(scene.Session,
                        null, (error) =>
                    {
                        // Handle potential error
                        Console.WriteLine("Fout tijdens scene destruction: " + error);
                    });
                }
            }
        }
        
        // Collects and waits for pending finalizers before the second destruction pass runs.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        
        if (OperatingSystem.IsIOSVersionAtLeast(13))
        {
            UIApplication.SharedApplication.ConnectedScenes.ToArray().ToList().ForEach(scene =>
            {
                if (scene.Session != null)
                {
                    UIApplication.SharedApplication.RequestSceneSessionDestruction(scene.Session, null, error =>
                    {
                        // Handle potential error
                        Console.WriteLine("Fout tijdens scene destruction: " + error);
                    });
                }
            });
        }
        else
        {
            // Fallback voor oudere iOS versies
            Console.WriteLine("App wordt geforceerd gesloten voor emu herstart...");
        }
    }
    
    public static void CheckForNotifications()
    {
    }
    
    /// <summary>
    /// Logt naar het systeem voor betere debugging op macOS
    /// </summary>
    public static void LogToSystemLog(string message)
    {
        try
        {
            // Explicitly use CoreFoundation to avoid ambiguity
            CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() => {
                // The timestamp is taken when the block runs on the main queue, not when
                // LogToSystemLog is called, so queued messages can show a later time.
                Console.WriteLine($"[DEBUG][{DateTime.Now:HH:mm:ss.fff}] {message}");
            });
        }
        catch (Exception ex)
        {
            // Only a failure to dispatch is caught here; an exception inside the queued block is
            // not.
            Console.WriteLine($"Fout bij loggen naar systeem: {ex.Message}");
        }
    }
}
