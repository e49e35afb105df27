/*
 * Lists weapons for cleaning: Load reads all weapons from the app database, converts each to a
 * WeaponsModel, sorts them and publishes them into the bindable WeaponsList on the main thread.
 * When a row reports a cleaning, the whole list is reloaded, and list selection is pushed out
 * through the two-way SelectedWeapon property.
 */
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PrinoVex.WeaponsManagement.Controls;

public partial class WeaponCleaningControl : ContentView
{
    /// <summary>
    /// The default collection is one instance, made once, and shared by every control whose
    /// WeaponsList is never set.
    /// </summary>
    public static readonly BindableProperty WeaponsModelProperty = BindableProperty.Create("WeaponsList", typeof(ObservableCollection<WeaponsModel>), typeof(WeaponCleaningControl), defaultValue: new ObservableCollection<WeaponsModel>(), BindingMode.TwoWay);
    public static readonly BindableProperty SelectedWeaponProperty = BindableProperty.Create("SelectedWeapon", typeof(WeaponsModel), typeof(WeaponCleaningControl), defaultValue: new WeaponsModel(), BindingMode.TwoWay);

    public WeaponCleaningControl()
	{
		InitializeComponent();
        // Load is not awaited, so the constructor returns before any weapons arrive.
        Load();
    }

    public async Task Load()
    {
        // Collection changes go to the main thread because Load also runs from Task.Run.
        MainThread.BeginInvokeOnMainThread(() => WeaponsList.Clear());
        var weapons = await App.Engine.Database.GetAllWeaponsAsync(true);
        var list = new List<WeaponsModel>();
        foreach (var item in weapons)
        {
            list.Add(await WeaponsModel.Convert(item));
        }
        // Ascending by Available, then by UsageCount descending: among equal Available, usage 5
        // comes before usage 2.
        list = list.OrderBy(w => w.Available).ThenByDescending(w => w.UsageCount).ToList();
        MainThread.BeginInvokeOnMainThread(() => ObservableCollectionHelper.AddRange(WeaponsList, list));
    }

    public WeaponsModel SelectedWeapon
    {


        get => (WeaponsModel)GetValue(SelectedWeaponProperty);
        set => SetValue(SelectedWeaponProperty, value);
    }
    private void WeaponCleaningRowControl_OnWeaponCleanded(WeaponCleaningRowControl source, EventArgs e)
    {
        // Reloads off the UI thread.
        Task.Run(() => Load());
    }

    private void ListViewWeapons_SelectionChanged(object sender, Syncfusion.Maui.ListView.ItemSelectionChangedEventArgs e)
    {
        // A cleared selection fails this test, so SelectedWeapon keeps its last value.
        if(ListViewWeapons.SelectedItem is WeaponsModel selected)
        {
            SelectedWeapon = selected;

        }
    }

    public ObservableCollection<WeaponsModel> WeaponsList
    {
        get => (ObservableCollection<WeaponsModel>)GetValue(WeaponsModelProperty);
        set
        {
            SetValue(WeaponsModelProperty, value);
        }
    }
}
