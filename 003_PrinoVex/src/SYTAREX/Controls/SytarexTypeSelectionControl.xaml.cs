using PrinoVex.SYTAREX.Models;

namespace PrinoVex.SYTAREX.Controls;

/// <summary>
/// The SYTAREX type choice the scores and settings pages name (SytarexTypeSelectionCtrl) and no file
/// declares: it lists the stored SYTAREX types and tells its host which one was chosen.
/// </summary>
public partial class SytarexTypeSelectionControl : ContentView
{
    public delegate void SytarexTypeChangedHandler(SytarexTypeModel sytarexType);

    public event SytarexTypeChangedHandler? OnSytarexTypeChanged;

    public SytarexTypeSelectionControl()
    {
        InitializeComponent();
        _ = Clear();
    }

    /// <summary>
    /// Lists the stored types again, with none chosen.
    /// </summary>
    public async Task Clear()
    {
        var sytarexTypes = new List<SytarexTypeModel>();
        foreach (var sytarexType in await App.Engine.Database.GetSytarexTypes())
            sytarexTypes.Add(await SytarexTypeModel.FromSytarexTypeAsync(sytarexType));

        await MainThread.InvokeOnMainThreadAsync(() => PickerSytarexType.ItemsSource = sytarexTypes);
    }

    private void PickerSytarexType_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (PickerSytarexType.SelectedItem is SytarexTypeModel sytarexType)
            OnSytarexTypeChanged?.Invoke(sytarexType);
    }
}
