/*
 * Shows one weapon's cleaning row and keeps its not-cleaned count current. The constructor
 * subscribes to the shared database engine's handout-history and shutdown events. A history change
 * for the bound weapon triggers a background recount. The button marks the weapon's returned
 * histories as cleaned, saves them, recounts and then raises OnWeaponCleaned. On shutdown the row
 * unsubscribes and disables its button.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;

namespace PrinoVex.WeaponsManagement.Controls
{
    public partial class WeaponCleaningRowControl : ContentView
    {
        /// <summary>
        /// Event is raised when a weapon is marked as cleaned, this event is fired after the cleaning is stored in the database
        /// </summary>
        public event OnWeaponCleandedHandler? OnWeaponCleaned;

        public delegate void OnWeaponCleandedHandler(WeaponCleaningRowControl source, EventArgs e);

        /// <summary>
        /// Binds two-way with a null default, so the row stays idle until a weapon is assigned.
        /// </summary>
        public static readonly BindableProperty SelectedWeaponProperty =
                BindableProperty.Create(nameof(SelectedWeapon), typeof(WeaponsModel), typeof(WeaponCleaningRowControl), null, BindingMode.TwoWay, propertyChanged: SelectedWeaponPropertyChanged);

        public WeaponsModel? SelectedWeapon
        {
            get => (WeaponsModel?)GetValue(SelectedWeaponProperty);
            set => SetValue(SelectedWeaponProperty, value);
        }

        public WeaponCleaningRowControl()
        {
            InitializeComponent();
            RegisterEventHandlers();
        }

        private void RegisterEventHandlers()
        {
            App.Engine.Database.OnWeaponsHandoutHistoryChanged += Database_OnWeaponsHandoutHistoryChanged;
            App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
        }

        /// <summary>
        /// Detaches from the engine that raised the shutdown event. StopLoading runs on a pool
        /// thread and marshals the button change to the main thread.
        /// </summary>
        private void UnregisterEventHandlers(DatabaseEngine database)
        {
            database.OnWeaponsHandoutHistoryChanged -= Database_OnWeaponsHandoutHistoryChanged;
            database.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
            Task.Run(() => StopLoading()).Forget();
        }

        /// <summary>
        /// Only changes whose WeaponsRowGuid matches the bound weapon trigger a recount. The
        /// recount runs on the thread pool without being awaited.
        /// </summary>
        private void Database_OnWeaponsHandoutHistoryChanged(object? sender, WeaponsHandoutHistory weaponsHandoutHistory)
        {
            if (SelectedWeapon == null)
                return;

            if (SelectedWeapon.RowGuid != weaponsHandoutHistory.WeaponsRowGuid)
                return;

            _ = Task.Run(() => UpdateWeaponCleaningStatus());
        }

        private void Engine_OnDatabaseShutdown(DatabaseEngine database, EventArgs args)
        {
            UnregisterEventHandlers(database);
        }

        private static void SelectedWeaponPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as WeaponCleaningRowControl;
        }

        /// <summary>
        /// After the database shut down the row can no longer store a cleaning: its button is switched off.
        /// </summary>
        private void StopLoading() => MainThread.BeginInvokeOnMainThread(() => ButtonWeaponIsCleaned.IsEnabled = false);

        private async Task UpdateWeaponCleaningStatus()
        {
            // UsageCount holds the number of the weapon's handout records still not cleaned.
            SelectedWeapon!.UsageCount = await App.Engine.Database.GetWeaponNotCleanedCount(SelectedWeapon.RowGuid);
        }

        private async void ButtonWeaponIsCleaned_Clicked(object? sender, EventArgs e)
        {
            if (SelectedWeapon == null)
                return;

            // Each returned history is flagged and saved one after another, each save awaited
            // before the next.
            List<WeaponsHandoutHistory> weaponsHandoutHistories = await App.Engine.Database.GetWeaponsHandoutHistoryByWeaponRowGuid(SelectedWeapon.RowGuid);

            foreach (WeaponsHandoutHistory weaponsHandoutHistory in weaponsHandoutHistories)
            {
                weaponsHandoutHistory.IsCleaned = true;
                await App.Engine.Database.SaveWeaponHandoutHistory(weaponsHandoutHistory, false);
            }

            // The recount comes after every save, so OnWeaponCleaned handlers see the updated
            // count.
            SelectedWeapon.UsageCount = await App.Engine.Database.GetWeaponNotCleanedCount(SelectedWeapon.RowGuid);

            OnWeaponCleaned?.Invoke(this, EventArgs.Empty);
        }
    }
}
