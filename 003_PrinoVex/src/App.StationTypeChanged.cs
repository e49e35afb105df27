namespace PrinoVex;

public partial class App
{
    /// <summary>
    /// Raised when the station's roles change (the engine's OnRolesChanged: the saved station type
    /// was loaded or set); the station type controls then load the saved types again.
    /// </summary>
    public static event Action? StationTypeChangedEvent;

    static App() => Engine.OnRolesChanged += (source, args) => StationTypeChangedEvent?.Invoke();
}
