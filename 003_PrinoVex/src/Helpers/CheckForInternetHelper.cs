/*
 * Tracks whether the device has usable internet access as one flag, seeded from
 * Connectivity.Current at construction and then kept up to date by a handler on the static
 * ConnectivityChanged event. Callers read IsInternetConnected, can force a fresh poll with
 * UpdateInternetConnected, and must call Dispose to detach the handler.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Networking;
namespace PrinoVex.Helpers;
#nullable disable
internal class CheckForInternetHelper : IDisposable
{
    private readonly ILogger<CheckForInternetHelper> _Log;
    private bool _InternetConnected;
    public CheckForInternetHelper()
    {
        _InternetConnected = Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
    }

    public bool IsInternetConnected => _InternetConnected;

    /// <summary>
    /// Re-reads only NetworkAccess, so it drops the profile-based overrides the event handler
    /// applies; for example, a Bluetooth-only connection reported as Internet becomes true again.
    /// </summary>
    public void UpdateInternetConnected() => _InternetConnected = Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

    private void Connectivity_ConnectivityChanged(object sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
    {
        // Constrained access counts as connected; any state other than Internet or
        // ConstrainedInternet counts as disconnected, and Internet itself sets the flag
        // back to connected.
        if (e.NetworkAccess == NetworkAccess.ConstrainedInternet)
        {
            if (_Log?.IsEnabled(LogLevel.Information) == true)
            {
                _Log.LogInformation("Internet access is available but is limited.");
            }
            _InternetConnected = true;
        }
        else if (e.NetworkAccess != NetworkAccess.Internet)
        {
            if (_Log?.IsEnabled(LogLevel.Information) == true)
            {
                _Log.LogInformation("Internet access has been lost.");
            }
            _InternetConnected = false;
        }
        else
        {
            _InternetConnected = true;
        }

        Console.Write("Connections active: ");
        // Runs after the access check and can only clear the flag. A Bluetooth profile, or any
        // profile not listed below such as Unknown, forces false even when access is Internet,
        // while cellular, Ethernet and WiFi leave the flag as already set.
        foreach (var profile in e.ConnectionProfiles)
        {
            switch (profile)
            {
                case ConnectionProfile.Bluetooth:
                    Console.Write("Bluetooth");
                    _InternetConnected = false;
                    break;
                case ConnectionProfile.Cellular:
                    Console.Write("Cell");
                    break;
                case ConnectionProfile.Ethernet:
                    Console.Write("Ethernet");
                    break;
                case ConnectionProfile.WiFi:
                    Console.Write("WiFi");
                    break;
                default:
                    _InternetConnected = false;
                    break;
            }
        }

        if (_Log?.IsEnabled(LogLevel.Information) == true)
        {
            _Log.LogInformation("--");
        }
    }
    #region IDisposable Support
    public void Dispose()
    {
        // ConnectivityChanged is static, so without this the event keeps the instance reachable
        // and the handler keeps firing after disposal.
        Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
    }
    #endregion
}
