namespace PrinoVex.SYTAREX.Controls;

/// <summary>
/// The type choice under the names the SYTAREX settings page uses.
/// </summary>
public partial class SytarexTypeSelectionControl
{
    public Picker SytarexTypePicker => PickerSytarexType;

    /// <summary>
    /// Lists the stored types again, after the settings page fetched a new configuration.
    /// </summary>
    public async void ReloadSYTAREXLists() => await Clear();
}
