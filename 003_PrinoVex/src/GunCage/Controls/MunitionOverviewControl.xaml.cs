using System.Collections.ObjectModel;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;

namespace PrinoVex.GunCage.Controls
{
    /// <summary>
    ///     <para>Munition Overview that allows the user to fill in all munition supplies for the shift.</para>
    /// </summary>
    public partial class MunitionOverviewControl
    {
        /// <summary>
        /// Define the <see cref="AmmunitionModelListProperty"/>, so we can pair it with the Observeable Collection.
        /// </summary>
        public static readonly BindableProperty AmmunitionModelListProperty = BindableProperty.Create(
            nameof(AvailableAmmunition),
            typeof(ObservableCollection<AmmunitionModel>),
            typeof(MunitionOverviewControl),
            new ObservableCollection<AmmunitionModel>(),
            BindingMode.TwoWay);

        public MunitionOverviewControl()
        {
            InitializeComponent();
       
            RegisterEventHandlers();
        }

        /// <summary>
        /// Reference the <see cref="AvailableAmmunition"/> Observeable Collection.
        /// </summary>
        public ObservableCollection<AmmunitionModel> AvailableAmmunition
        {
            get => (ObservableCollection<AmmunitionModel>)GetValue(AmmunitionModelListProperty);
            set => SetValue(AmmunitionModelListProperty, value);
        }

        /// <summary>
        /// Reload the ammunition overview.
        /// </summary>
        protected async void LoadAmmunition()
        {
            // Being async void, an exception from Load is not returned to the caller.
            await Load();
        }

        /// <summary>
        /// Load all ammunition that is for sale into <see cref="AvailableAmmunition"/>.
        /// </summary>
        private async Task Load()
        {
            // Clearing first, on the main thread, means the list is briefly empty while the
            // database is read; the clear must not run off the UI thread because the bound
            // ObservableCollection drives the list view.
            await MainThread.InvokeOnMainThreadAsync(() => AvailableAmmunition.Clear());
            // LOAD ALL AMMUNITION FROM PROVIDED DATABASE.
            List<Ammunition> ammunitionStock = await App.Engine.Database.GetAmmunition();
            // Adds happen on the main thread one at a time, so rows appear as each category lookup
            // finishes; an ammunition row whose category is not for sale is skipped.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // ONLY EXTRACT SPECIFIC COLUMNS TO DISPLAY ON THE CLIENT (YOU DON'T WANT TO TRANSMIT THE WHOLE DATABASE OBJECT)
                foreach (Ammunition ammunition in ammunitionStock)
                {
                    // One category lookup per ammunition row, so a stock of 40 rows costs 40 extra
                    // queries on top of the first one.
                    AmmunitionCategories GetAmmunition = await App.Engine.Database.GetAmmunitionCategoryByGuid(ammunition.AmmunitionCategoryRowGuid);
                    if (GetAmmunition.IsForSale)
                    {
                        // IF THE MUNITION IS A SELLING OBJECT...
                        this.AvailableAmmunition.Add(await AmmunitionModel.Convert(ammunition));
                    }
                }
            });
        }

        /// <summary>
        /// A changed ammunition stock reloads the overview.
        /// </summary>
        private void Database_OnAmmunitionChanged(DatabaseEngine source, Ammunition ammunition) => Task.Run(LoadAmmunition).Forget();

        private void RegisterEventHandlers()
        {
            // REGISTER EVENT HANDLERS SO THE UI CAN BE UPDATED BY AN INCOMING ASYNC PROCESS OR EVENT.
            App.Engine.Database.OnAmmunitionChanged += Database_OnAmmunitionChanged;
            // Both events are hooked on every construction, so each new instance adds another pair
            // of handlers to the engine until shutdown removes them.
            App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
        }

        /// <summary>
        /// Called when the database is about to shut down or disconnect.
        /// </summary>
        /// <param name="engine"></param>
        private void Engine_OnDatabaseShutdown(DatabaseEngine engine, EventArgs args)
        {
            UnregisterEventHandlers(engine);
        }

        /// <summary>
        /// Unregister the event handlers when the database is about to shut down or disconnect.
        /// </summary>
        /// <param name="engine"></param>
        private void UnregisterEventHandlers(DatabaseEngine? engine)
        {
            // UNREGISTER THE EVENT HANDLERS FROM THE DATABASE THAT IS SHUTTING DOWN.
            engine.OnAmmunitionChanged -= Database_OnAmmunitionChanged;
            engine.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
            // After unhooking, the reload runs on a pool thread without being awaited, so any
            // exception it raises is not seen here.
            Task.Run(LoadAmmunition).Forget();
        }
    }
}
