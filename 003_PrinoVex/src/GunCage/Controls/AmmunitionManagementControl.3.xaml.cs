/*
 * Reads ammunition stock and ammunition categories from the app database and shows them in this
 * view's controls. Each loader awaits the database first, then switches to the main thread before
 * touching any control. The constructor starts only the stock list, and pull-to-refresh reloads
 * that same list.
 */
using System.Collections.ObjectModel;
using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Maui.Picker;

namespace PrinoVex.GunCage.Controls;

public partial class AmmunitionManagementControl : ContentView
{
    public AmmunitionManagementControl()
    {
        // Must run before any loading, because the loaders use the named elements it creates.
        InitializeComponent();
        // Not awaited, so the constructor returns before the stock arrives.
        _ = LoadAmmunitionsList();
    }

    /// <summary>
    /// Awaits the two category loads, then the stock list, one after another.
    /// </summary>
    private async Task LoadData()
    {
        await LoadAmmunitionCategories();
        await LoadCalibers();
        await LoadAmmunitionsList();
    }

    private async Task LoadAmmunitionsList()
    {
        var ammunitionStock = await App.Engine.Database.GetAmmunition();

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var ammunitionList = new ObservableCollection<Ammunition>();

            foreach (var item in ammunitionStock)
            {
                ammunitionList.Add(item);
            }

            // Cleared first so the control binds freshly to the new collection.
            Ammunitions.ItemsSource = null;
            Ammunitions.ItemsSource = ammunitionList;
            // AmmunitionsId is switched on only half a second after the new list is bound.
            await Task.Delay(500);
            AmmunitionsId.IsEnabled = true;
        });
    }

    /// <summary>
    /// Each category becomes a ComboBoxItem whose Text is its name and whose Value is its Id.
    /// </summary>
    private async Task LoadCalibers()
    {
        List<AmmunitionCategories> categories = await App.Engine.Database.GetAmmunitionCategories();
        
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            ObservableCollection<ComboBoxItem> items = new ObservableCollection<ComboBoxItem>();

            foreach (var item in categories)
            {
                items.Add(new ComboBoxItem()
                {
                    Text = item.Category,
                    Value = item.Id
                });
            }
            
            AmmunitionCategory.DataSource = items;
        });
    }
    
    private async void AmmunitionsId_OnRefreshing(object? sender, RefreshingEventArgs e)
    {
        _ = LoadAmmunitionsList(); 
        // Runs before the reload finishes, so the refresh indicator hides while data may still be
        // loading.
        AmmunitionsId.IsRefreshing = false;
    }
}
