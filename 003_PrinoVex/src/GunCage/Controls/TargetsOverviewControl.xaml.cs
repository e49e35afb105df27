/*
 * Shows the database's targets as a bindable list and keeps it in step with the database. The
 * constructor subscribes to the engine's target-change and shutdown events. A change queues a
 * reload on the control's dispatcher. Shutdown unsubscribes and empties the list. All collection
 * edits run on the UI thread.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel;
using System.Collections.ObjectModel;

namespace PrinoVex.GunCage.Controls;

public partial class TargetsOverviewControl : ContentView
{
    public static readonly BindableProperty TargetListProperty = BindableProperty.Create(nameof(TargetsList), typeof(ObservableCollection<TargetModel>), typeof(TargetsOverviewControl), new ObservableCollection<TargetModel>(), BindingMode.TwoWay);

    private void RegisterEventHandlers()
    {
        App.Engine.Database.OnTargetsChanged += Database_OnTargetsChanged;
        App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
    }

    /// <summary>
    /// Uses the engine passed with the shutdown event, so it unsubscribes from the engine that
    /// raised it.
    /// </summary>
    private void UnregisterEventHandlers(Database.DatabaseEngine engine)
    {
        engine.OnTargetsChanged -= Database_OnTargetsChanged;
        engine.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;

        // The background task only queues the clear, because ClearTargets hands the actual Clear
        // to the dispatcher.
        Task.Run(ClearTargets).Forget();
    }

    /// <summary>
    /// A changed target reloads the overview.
    /// </summary>
    private void Database_OnTargetsChanged(object? sender, EventArgs e) => Dispatcher.Dispatch(async () => await Load());

    private void Engine_OnDatabaseShutdown(Database.DatabaseEngine engine, EventArgs args) => UnregisterEventHandlers(engine);

    private void ClearTargets()
    {
        Dispatcher.Dispatch(() => TargetsList.Clear());
    }

    public TargetsOverviewControl()
    {
        InitializeComponent();
        RegisterEventHandlers();
    }

    private async Task Load()
    {
        // The list is emptied before the query is awaited, so it stays empty until the fetch
        // finishes.
        await MainThread.InvokeOnMainThreadAsync(() => TargetsList.Clear());

        var targets = await App.Engine.Database.GetTargetsAsync();

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // All additions run inside one main-thread call, so every change notification is
            // raised on the UI thread.
            foreach (var target in targets)
                TargetsList.Add(TargetModel.Convert(target));
        });
    }

    async void OnLoad(ContentView param)
    {
        await Load();
    }

    public ObservableCollection<TargetModel> TargetsList
    {
        get => (ObservableCollection<TargetModel>)GetValue(TargetListProperty);
        set => SetValue(TargetListProperty, value);
    }
}
