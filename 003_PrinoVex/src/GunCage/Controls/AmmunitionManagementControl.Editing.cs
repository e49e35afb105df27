/*
 * Lets the user browse stored ammunition, load one item into an edit form, save it, or mark it
 * deleted. Load reads calibers, categories and ammunition from the database, converts each
 * ammunition row, and then replaces the three bound collections on the main thread. Selecting a
 * list item makes it AmmunitionStock, the edited item. HandleSave parses four numeric entries,
 * builds a database row keyed by AmmunitionStock.RowGuid, saves it, then resets AmmunitionStock
 * and reloads. Deleting asks for confirmation, flags the stored row as deleted, and reloads.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Inputs.DropDownControls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmmunitionManagementControl : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered under the name "AmmunitionCategoryList" so that bindings find it through the
        /// matching property. The single default collection given here is shared as the default by
        /// every instance until Load assigns a new one.
        /// </summary>
        public static readonly BindableProperty AmmunitionCategoryProperty =
            BindableProperty.Create(
                "AmmunitionCategoryList",
                typeof(ObservableCollection<AmmunitionCategoryModel>),
                typeof(AmmunitionManagementControl),
                new ObservableCollection<AmmunitionCategoryModel>(),
                BindingMode.TwoWay);
    
        /// <summary>
        /// Registered under the name "CaliberList". HandleSave reads the chosen caliber from the
        /// combo box, not from this list.
        /// </summary>
        public static readonly BindableProperty CaliberModelProperty =
            BindableProperty.Create(
                "CaliberList",
                typeof(ObservableCollection<CaliberModel>),
                typeof(AmmunitionManagementControl),
                new ObservableCollection<CaliberModel>(),
                BindingMode.TwoWay);

        /// <summary>
        /// Set in the constructor from App.Logger. HandleSave uses it to record the text of an
        /// entry that failed to parse.
        /// </summary>
        private readonly ILogger<AmmunitionManagementControl> _Log;

        /// <summary>
        /// Backs AmmunitionList, which Load replaces with a new collection on each reload.
        /// </summary>
        public static readonly BindableProperty AmmunitionModelListProperty =
            BindableProperty.Create(
                "AmmunitionList",
                typeof(ObservableCollection<AmmunitionModel>),
                typeof(AmmunitionManagementControl),
                new ObservableCollection<AmmunitionModel>(),
                BindingMode.TwoWay);

        /// <summary>
        /// Backs AmmunitionStock. Its RowGuid decides which stored row a save or delete acts on.
        /// </summary>
        public static readonly BindableProperty AmmunitionModelProperty =
            BindableProperty.Create(
                "AmmunitionStock",
                typeof(AmmunitionModel),
                typeof(AmmunitionManagementControl),
                new AmmunitionModel(),
                BindingMode.TwoWay);

        public AmmunitionManagementControl()
        {
            InitializeComponent();
            _Log = App.Logger.CreateLogger<AmmunitionManagementControl>();
            // Load is started without being awaited, so the constructor returns before any data
            // arrives. Until Load's main-thread step runs, the three lists keep their defaults.
            _ = Load();
        }

        /// <summary>
        /// Fills the caliber and category choices and the list of ammunition from the database.
        /// </summary>
        public async Task Load()
        {
            // The three reads run one after another. Each ammunition row is converted in turn, so
            // the list keeps the order the database returned.
            var calibers = await App.Engine.Database.GetCalibers();
            var categories = await App.Engine.Database.GetAmmunitionCategories();
            var ammunition = new List<AmmunitionModel>();
            foreach (var item in await App.Engine.Database.GetAmmunition())
                ammunition.Add(await AmmunitionModel.Convert(item));

            // The bound collections are assigned on the main thread because the UI observes them.
            // Each list is replaced whole rather than changed item by item.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                CaliberList = new(calibers.Select(CaliberModel.ToCaliberModel));
                AmmunitionCategoryList = new(categories.Select(AmmunitionCategoryModel.FromDatabaseModel));
                AmmunitionList = new(ammunition);
            });
        }

        private void OnListViewSelectionChanged(object? sender, ItemSelectionChangedEventArgs? e)
        {
            try
            {
                // Events from anything other than an SfListView that has a selection behavior are
                // ignored.
                if (sender is not SfListView ListView || ListView.SelectionBehavior == null) return;

                var SelectedItemsList = ListView.SelectionBehavior.SelectedItem;

                // A selection that is not an AmmunitionModel, such as null after deselecting,
                // leaves the edited item unchanged.
                if (SelectedItemsList is not AmmunitionModel SelectedItem) return;

                // The selected list object itself becomes AmmunitionStock, so a later save or
                // delete uses its RowGuid.
                SetValue(AmmunitionModelProperty, SelectedItem);
            }
            catch (Exception Ex)
            {
            }
        }

        public ObservableCollection<AmmunitionCategoryModel> AmmunitionCategoryList
        {
            get => (ObservableCollection<AmmunitionCategoryModel>) GetValue(AmmunitionCategoryProperty);
            set => SetValue(AmmunitionCategoryProperty, value);
        }
    
        public ObservableCollection<CaliberModel> CaliberList
        {
            get => (ObservableCollection<CaliberModel>) GetValue(CaliberModelProperty);
            set => SetValue(CaliberModelProperty, value);
        }

        public ObservableCollection<AmmunitionModel> AmmunitionList
        {
            get => (ObservableCollection<AmmunitionModel>) GetValue(AmmunitionModelListProperty);
            set => SetValue(AmmunitionModelListProperty, value);
        }

        /// <summary>
        /// The edited item, which the form fields bind to; a save replaces it with the stored item.
        /// </summary>
        public AmmunitionModel AmmunitionStock
        {
            get => (AmmunitionModel) GetValue(AmmunitionModelProperty);
            set => SetValue(AmmunitionModelProperty, value);
        }

        private async void HandleSave(object sender, EventArgs args)
        {
            // A disabled button does nothing, even if the handler is still raised.
            if (((ImageButton)sender).IsEnabled is false) return;
            double price = 0d;
            bool priceFailed = false;
            Exception priceError = null;
            try
            {
                // double.Parse follows the current culture, so whether "12,50" or "12.50" is
                // accepted depends on it. Empty, null or non-numeric text throws, and the
                // exception is caught below.
                price = double.Parse(EntryPrice.Text);
            }
            catch (Exception ex)
            {
                priceFailed = true;
                priceError = ex;
            }
            if (priceFailed)
            {
                // Each of the four parse steps logs, alerts and returns on failure. Nothing is
                // saved unless all four parse.
                _Log.LogError(priceError, "Conversion of the value is not possible. Input: {entry_price}", EntryPrice.Text);
                await App.Page.DisplayAlertAsync("Prijs is onjuist ingevoerd: \r\n\r\n", "Prijs: " + EntryPrice.Text, "Okay");
                return;
            }
            uint amount = 0u;
            bool amountFailed = false;
            Exception amountError = null;
            try
            {
                // uint.Parse also rejects a negative value such as "-5", and throws for values
                // above 4294967295. Both cases take the failure path below.
                amount = uint.Parse(this.EntryAmmunitionAmmount.Text);
            }
            catch (Exception ex)
            {
                amountFailed = true;
                amountError = ex;
            }
            if (amountFailed)
            {
                _Log.LogError(amountError, "Conversion of the value is not possible. Input: {entry_ammunition}", EntryAmmunitionAmmount.Text);
                await App.Page.DisplayAlertAsync("Aantal is onjuist ingevoerd: \r\n\r\n", "Aantal patronen: " + EntryAmmunitionAmmount.Text, "Okay");
                return;
            }
            uint count = 0u;
            bool countFailed = false;
            Exception countError = null;
            try
            {
                count = uint.Parse(this.EntryQuantityPerUnit.Text);
            }
            catch (Exception ex)
            {
                countFailed = true;
                countError = ex;
            }
            if (countFailed)
            {
                _Log.LogError(countError, "Conversion of the value is not possible. Input: {entry_quantity}", EntryQuantityPerUnit.Text);
                await App.Page.DisplayAlertAsync("Aantal per eenheid/doos is onjuist ingevoerd: \r\n\r\n", "Aantal: " + EntryQuantityPerUnit.Text, "Okay");
                return;
            }
            uint order = 0u;
            bool orderFailed = false;
            Exception orderError = null;
            try
            {
                order = uint.Parse(this.EntryDisplayOrder.Text);
            }
            catch (Exception ex)
            {
                orderFailed = true;
                orderError = ex;
            }
            if (orderFailed)
            {
                _Log.LogError(orderError, "Conversion of the value is not possible. Input: {entry_display_order}", EntryDisplayOrder.Text);
                await App.Page.DisplayAlertAsync("Sorteervolgorde is onjuist ingevoerd: \r\n\r\n", "Sorteervolgorde: " + EntryDisplayOrder.Text, "Okay");
                return;
            }
            // A missing combo selection becomes a new model. Only the caliber is required, through
            // its RowGuid check; an unselected category passes with the RowGuid of a new
            // AmmunitionCategoryModel.
            CaliberModel caliberModel = comboBoxCaliber.SelectedItem as CaliberModel ?? new CaliberModel();
            AmmunitionCategoryModel CategoryModel = comboBoxAmmunitionCategory.SelectedItem as AmmunitionCategoryModel ?? new AmmunitionCategoryModel();
            if (caliberModel.RowGuid == Guid.Empty)
            {
                await App.Page.DisplayAlertAsync("Selecteer alle velden...", "Kaliber is niet geselecteerd.", "Okay");
                return;
            }

            // The new row reuses the edited item's RowGuid, which ties this save to the item
            // loaded into the form.
            Ammunition ammunition = new()
            {
                Amount = (int)amount,
                AmountPerUnit = count,
                AmmunitionCategoryRowGuid = CategoryModel.RowGuid,
                CaliberRowGuid = caliberModel.RowGuid,
                Barcode = this.EntryBarcode.Text,
                Vendor = this.EntryAmmunitionsVendor.Text,
                Description = this.EntryAmmunitionDescription.Text,
                Grain = this.EntryGrain.Text,
                Price = price,
                DisplayOrder = (int)order,
                RowGuid = AmmunitionStock.RowGuid
            };
            // The database ID is looked up by RowGuid and set on the row before saving, so an item
            // that is already stored is saved under its existing ID.
            var resultAmmunitionStockId = await App.Engine.Database.GetAmmunitionId(AmmunitionStock.RowGuid);
            ammunition.ID = resultAmmunitionStockId;
            ammunition = await App.Engine.Database.SaveAmmunition(ammunition, false);
            // A null result or an empty RowGuid from the save counts as failure; the form and list
            // are then left as they were.
            if (ammunition == null || ammunition.RowGuid == Guid.Empty)
            {
                await App.Page.DisplayAlertAsync("Actie", "Het opslaan is niet gelukt. \r\n\r\nNeem contact op met support.", "Okay");
                return;
            }
            // The list is reloaded with the saved item and the form starts a new one, so the next
            // item typed is stored beside it.
            this.AmmunitionStock = new();
            // Load re-reads all three lists, so the saved values come back from the database
            // rather than from the form.
            await Load();
        }

        private async void OnDeleteButtonClicked(object? sender, EventArgs e)
        {
            // Answering "No" returns with nothing changed.
            if (await App.Page.DisplayAlertAsync("Delete ammunition",
                    "Are you sure you want to delete ammunition type: '" + AmmunitionStock.Description + "'",
                    "Yes", "No") == false) return;

            // The list is reloaded only when a row was actually flagged.
            if (await DeleteDatabase()) await Load();
        }

        /// <summary>
        /// Marks the stored item of the form deleted; an item never stored (or none chosen) is
        /// not found, and false is returned.
        /// </summary>
        async Task<bool> DeleteDatabase()
        {
            // The stored row is fetched by the RowGuid of the edited item.
            Ammunition stored = await App.Engine.Database.GetAmmunitionByGuid(AmmunitionStock.RowGuid);
            // Returning here keeps AmmunitionStock as it was, so the form still shows the item.
            if (stored.RowGuid == Guid.Empty) return false;
            // The row is kept and saved again with IsDeleted set, rather than being removed.
            stored.IsDeleted = true;
            await App.Engine.Database.SaveAmmunition(stored, false);
            // The form is cleared only after the flagged row has been saved.
            AmmunitionStock = new();
            return true;
        }
    }
}
