/*
 * A MAUI view that lists the database's weapons sorted by Available and then WeaponClubNumber, and
 * briefly shows the owning member when a weapon is selected. The constructor starts an initial
 * load and subscribes to the database's weapon-change and shutdown events. Each change event waits
 * on a one-permit semaphore, then adds or updates a single model and re-sorts the bound collection
 * on the main thread. On shutdown the handlers are removed and the list view's data source is
 * cleared.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using PrinoVex.Controls;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsOverviewControl : ContentView
{
    private readonly ILogger<WeaponsOverviewControl> _Log;

    public ObservableCollection<WeaponsModel> WeaponsList
    {
        get => (ObservableCollection<WeaponsModel>)GetValue(WeaponsModelProperty);
        set => SetValue(WeaponsModelProperty, value);
    }

    public WeaponsModel? SelectedWeapon
    {
        get => (WeaponsModel?)GetValue(SelectedWeaponProperty);
        set => SetValue(SelectedWeaponProperty, value);
    }

    public MemberData? MemberData
    {
        get => (MemberData?)GetValue(MemberDataProperty);
        set => SetValue(MemberDataProperty, value);
    }

    /// <summary>
    /// Each control that never sets WeaponsList gets its own default collection instance.
    /// </summary>
    public static readonly BindableProperty WeaponsModelProperty =
        BindableProperty.Create("WeaponsList", typeof(ObservableCollection<WeaponsModel>),
            typeof(WeaponsOverviewControl),
            null, BindingMode.TwoWay,
            defaultValueCreator: _ => new ObservableCollection<WeaponsModel>());

    /// <summary>
    /// The default WeaponsModel is built once, when the static field initializes, so every control
    /// that never sets SelectedWeapon starts from that same instance.
    /// </summary>
    public static readonly BindableProperty SelectedWeaponProperty =
        BindableProperty.Create("SelectedWeapon", typeof(WeaponsModel), typeof(WeaponsOverviewControl),
            new WeaponsModel(), BindingMode.TwoWay);

    public static readonly BindableProperty MemberDataProperty =
        BindableProperty.Create("MemberData", typeof(MemberData), typeof(WeaponsOverviewControl),
            null, BindingMode.TwoWay);

    /// <summary>
    /// Holds one permit, so two change events never run Update at the same time.
    /// </summary>
    private readonly SemaphoreSlim _SempaphoreSlim_Update;

    public WeaponsOverviewControl()
    {
        try
        {
            _Log = App.Logger.CreateLogger<WeaponsOverviewControl>();
            InitializeComponent();
            _SempaphoreSlim_Update = new(1);

            RegisterEventHandlers();
            // The task is discarded, so the constructor returns before the list is filled, and
            // faults inside LoadWeapons do not reach the catch below.
            _ = LoadWeapons();
        }
        catch (Exception e)
        {
            var frame = new System.Diagnostics.StackTrace(true).GetFrame(0);
            var parameters = frame?.GetMethod()?.GetParameters();
            var asyncCaller = parameters is { Length: 4 }
                ? string.Concat(" AsyncCaller: ", parameters[2].DefaultValue, " LineNumber: ", parameters[3].DefaultValue)
                : null;
            // The null-conditional call is needed because CreateLogger itself may have thrown,
            // leaving _Log unassigned.
            _Log?.LogError(e, "{Details}",
                new
                {
                    e.Message, frame?.GetMethod()?.Name, CallerFilePath = System.IO.Path.GetFileName(frame?.GetFileName() ?? "-"),
                    Line = frame?.GetFileLineNumber(), asyncCaller
                });
        }
    }


    /// <summary>
    /// Added items are handled in order. An item without a member clears MemberData, hides the
    /// member panel and ends the loop. Otherwise the member is loaded and shown for three seconds,
    /// so several added items take three seconds each.
    /// </summary>
    private async void ListViewWeapons_OnSelectionChanged(object? sender, ItemSelectionChangedEventArgs e)
    {
        if (e.AddedItems == null)
            return;

        foreach (var added in e.AddedItems)
        {
            var weapon = (WeaponsModel)added;
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation(weapon.FullWeaponDetail);
            if (Guid.Empty == weapon.MemberRowGuid)
            {
                MemberData = new();
                MemberOverviewCtrl.IsVisible = false;
                return;
            }

            var data = await App.Engine.Database.GetMemberDataByMemberGuid(weapon.MemberRowGuid);
            var result = await MemberData.Create(data);
            MemberData = result;
            MemberOverviewCtrl.IsVisible = true;
            await Task.Delay(3000);
            MemberOverviewCtrl.IsVisible = false;
        }
    }

    private async Task LoadWeapons()
    {
        // The collection is bound to the list view, so it is cleared and later filled on the main
        // thread, while conversion runs off it.
        await MainThread.InvokeOnMainThreadAsync(() => WeaponsList.Clear());
        var all = await App.Engine.Database.GetAllWeaponsAsync(true);
        var list = new List<WeaponsModel>();
        foreach (var data in all)
        {
            list.Add(await WeaponsModel.Convert(data));
        }

        list = list.OrderBy(a => a.Available).ThenBy(b => b.WeaponClubNumber).ToList();
        await MainThread.InvokeOnMainThreadAsync(() => list.ForEach(WeaponsList.Add));
    }

    private async Task LockUpdate()
    {
        // Each wait times out after 1 ms and the loop then yields for 5 ms, so a waiting caller
        // does not block its thread.
        while (!_SempaphoreSlim_Update.Wait(1))
            await Task.Delay(5);
    }

    private void UnlockUpdate() => _SempaphoreSlim_Update.Release();

    private async void Database_OnWeaponsChanged(object? sender, PrinoVex.Database.Models.Weapons weapon)
    {
        await LockUpdate();
        try
        {
            await Update(weapon);
        }
        finally
        {
            UnlockUpdate();
        }
    }

    private void Engine_OnDatabaseShutdown(DatabaseEngine s, EventArgs args) => UnregisterEventHandlers(s);

    private async Task Update(PrinoVex.Database.Models.Weapons w)
    {
        var item = WeaponsList.Where(a => a.RowGuid == w.RowGuid).ToList().FirstOrDefault() ??
                   new WeaponsModel();
        // An empty RowGuid means the previous line found no match. The incoming weapon is then
        // converted and appended; otherwise the existing model is updated in place on the main
        // thread.
        if (Guid.Empty == item.RowGuid)
        {
            item = await WeaponsModel.Convert(w);
            await MainThread.InvokeOnMainThreadAsync(() => WeaponsList.Add(item));
        }
        else
        {
            await MainThread.InvokeOnMainThreadAsync(async () => await item.Update(w));
        }

        await MainThread.InvokeOnMainThreadAsync(
            () =>
            {
                // Each item of a sorted snapshot is moved to the next slot. For example, [C, A, B]
                // sorts to [A, B, C]. A moves from 1 to 0, giving [A, C, B]; B moves from 2 to 1,
                // giving [A, B, C]; C is already at 2.
                var nPos = 0;
                WeaponsList.OrderBy(a => a.Available).ThenBy(b => b.WeaponClubNumber).ToList().ForEach(weapon =>
                {
                    // An item that is no longer in the collection is skipped, and nPos does not
                    // advance.
                    if (WeaponsList.IndexOf(weapon) == -1)
                        return;
                    WeaponsList.Move(WeaponsList.IndexOf(weapon), nPos);
                    nPos++;
                });
            });
    }

    private void RegisterEventHandlers()
    {
        App.Engine.Database.OnWeaponsChanged += Database_OnWeaponsChanged;
        App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
    }

    private void UnregisterEventHandlers(DatabaseEngine s)
    {
        s.OnWeaponsChanged -= Database_OnWeaponsChanged;
        s.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
        // After the handlers are detached, the list's data source is cleared on the main thread,
        // so the view no longer shows the collection.
        Task.Run(() =>
        {
            _ = MainThread.InvokeOnMainThreadAsync(
                () =>
                {
                    ListViewWeapons.IsVisible = true;
                    ListViewWeapons.ClearValue(SfListView.DataSourceProperty);
                });
        }).Forget();
    }
}
