namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCalibersSelectionControl
{
    /// <summary>
    /// Reads the calibres again, after the SYTAREX settings page fetched a new configuration.
    /// </summary>
    public async void ReloadSYTAREXLists() => await Load();
}
