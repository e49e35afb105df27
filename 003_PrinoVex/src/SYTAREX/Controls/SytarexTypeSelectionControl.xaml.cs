using System.Collections.ObjectModel;
using PrinoVex.SYTAREX.Models;

namespace PrinoVex.SYTAREX.Controls;

/// <summary>
/// The choice of a SYTAREX type: a picker over the types in the database, telling its page the
/// type chosen.
/// </summary>
public partial class SytarexTypeSelectionControl : ContentView
{
    public delegate void SytarexTypeChangedHandler(SytarexTypeModel sytarexType);

    public event SytarexTypeChangedHandler? OnSytarexTypeChanged;

    readonly ObservableCollection<SytarexTypeModel> _SytarexTypes = new();

    public SytarexTypeSelectionControl()
    {
        InitializeComponent();
        SytarexTypePicker.ItemsSource = _SytarexTypes;
        ReloadSYTAREXLists();
    }

    /// <summary>
    /// Reads the SYTAREX types in use from the database again; the choice is emptied.
    /// </summary>
    public async void ReloadSYTAREXLists()
    {
        List<SytarexTypeModel> sytarexTypes = new();
        foreach (var sytarexType in (await App.Engine.Database.GetSytarexTypes()).Where(t => !t.IsDeleted))
            sytarexTypes.Add(await SytarexTypeModel.FromSytarexTypeAsync(sytarexType));

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            _SytarexTypes.Clear();
            foreach (var sytarexType in sytarexTypes)
                _SytarexTypes.Add(sytarexType);
        });
    }

    public Task Clear() => MainThread.InvokeOnMainThreadAsync(() => SytarexTypePicker.SelectedIndex = -1);

    private void SytarexTypePicker_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (SytarexTypePicker.SelectedItem is SytarexTypeModel sytarexType)
            OnSytarexTypeChanged?.Invoke(sytarexType);
    }
}
