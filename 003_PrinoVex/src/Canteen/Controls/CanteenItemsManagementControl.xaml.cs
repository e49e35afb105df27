/*
 * Shows canteen products from the database in a list, with entry fields for editing one selected
 * product. Construction clears the form and queues a load. Each save, cancel or delete ends with
 * Reset followed by Load, so both the form and the list are rebuilt from the database. Toggling
 * the deleted-items checkbox reloads the list but keeps the form as it is. The list, the selection
 * and the deleted-items flag are bindable properties. A one-slot semaphore makes each LoadAsync
 * finish its Clear and Add calls before the next one starts.
 */
using PrinoVex.Canteen.Models;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.ListView;
using System.Collections.ObjectModel;


namespace PrinoVex.Canteen.Controls
{
    public partial class CanteenItemsManagementControl : ContentView
    {
        public static readonly BindableProperty CanteenItemListProperty = BindableProperty.Create(nameof(CanteenItemList), typeof(ObservableCollection<CanteenItemModel>), typeof(CanteenItemsManagementControl), new ObservableCollection<CanteenItemModel>(), BindingMode.TwoWay);
        public static readonly BindableProperty SelectedCanteenItemProperty = BindableProperty.Create(nameof(SelectedCanteenItem), typeof(CanteenItemModel), typeof(CanteenItemsManagementControl), new CanteenItemModel(), BindingMode.TwoWay);
        public static readonly BindableProperty ShowDeletedItemsProperty = BindableProperty.Create(nameof(ShowDeletedItems), typeof(bool), typeof(CanteenItemsManagementControl), false, BindingMode.TwoWay);

        /// <summary>
        /// One slot, so at most one LoadAsync clears and refills the list at a time.
        /// </summary>
        private readonly SemaphoreSlim _SempaphoreSlim_Load = new(1, 1);

        public ObservableCollection<CanteenItemModel> CanteenItemList
        {
            get => (ObservableCollection<CanteenItemModel>)GetValue(CanteenItemListProperty);
            set => SetValue(CanteenItemListProperty, value);
        }

        public CanteenItemModel SelectedCanteenItem
        {
            get => (CanteenItemModel)GetValue(SelectedCanteenItemProperty);
            set => SetValue(SelectedCanteenItemProperty, value);
        }

        public bool ShowDeletedItems
        {
            get => (bool)GetValue(ShowDeletedItemsProperty);
            set => SetValue(ShowDeletedItemsProperty, value);
        }


        public CanteenItemsManagementControl()
        {
            InitializeComponent();
            Reset();
            Load();
        }
       

        private void Load()
        {
            // Fire-and-forget: exceptions from the load are not observed here; the list is filled on
            // the UI thread.
            MainThread.BeginInvokeOnMainThread(() => LoadAsync());
        }

        private async Task LockLoad()
        {
            // Wait(1) holds the UI thread for at most 1 ms; if the slot is taken, the await yields
            // for 100 ms before retrying, so a load queued behind a running one retries about
            // every 101 ms until UnlockLoad frees the slot.
            while (!_SempaphoreSlim_Load.Wait(1))
            {
                await Task.Delay(100);
            }
        }

        private void UnlockLoad()
        {
            _SempaphoreSlim_Load.Release();
        }

        private async Task LoadAsync()
        {
            await LockLoad();
            try
            {
                // The list is cleared while the lock is held, so it ends up holding only this
                // query's rows. The filter reads ShowDeletedItems at this moment, and deleted rows
                // are included only while that flag is true.
                CanteenItemList.Clear();
                var items = await App.Engine.Database.GetCanteenItemsAsync(new Database.Options.CanteenItemsFilterOptions
                {
                    FilterDeletedItems = !this.ShowDeletedItems
                });
                foreach (var item_ in items)
                {
                    CanteenItemList.Add(Canteen.Models.CanteenItemModel.ImportFrom(item_));
                }
            }
            finally
            {
                // Released in finally, so a failed query does not leave later loads waiting
                // forever.
                UnlockLoad();
            }
        }

        /// <summary>
        /// Empties the three entry fields and replaces the selection with a fresh model, so that
        /// later code reading SelectedCanteenItem never gets null.
        /// </summary>
        private void Reset()
        {
            EntryPricePerItem.Text = string.Empty;
            EntryLineItemName.Text = string.Empty;
            EntryAmount.Text = string.Empty;
            SelectedCanteenItem = new Canteen.Models.CanteenItemModel();
        }


        private void SetSelectedItem(object? o)
        {
            // Only a list view sender changes the selection; if nothing is selected, or the item
            // is not a CanteenItemModel, the selection falls back to an empty model instead of
            // null.
            if(o is SfListView sfListView)
            {
                SelectedCanteenItem = sfListView.SelectedItem as CanteenItemModel ?? new CanteenItemModel();
            }
        }

        /// <summary>The product chosen in the list fills the form.</summary>
        private void LstViewCanteenItems_SelectionChanged(object? sender, ItemSelectionChangedEventArgs e) => SetSelectedItem(sender);

        private void CheckBoxShowDeletedItems_CheckedChanged(object? sender, CheckedChangedEventArgs e)
        {
            // Reloads the list using the current ShowDeletedItems value; the form fields are not
            // reset.
            Load();
        }

        async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The stored record is looked up by the selected model's RowGuid and passed to
                // ImportAs on that model before the model is validated.
                var item = await App.Engine.Database.GetCanteenItemByGuid(SelectedCanteenItem.RowGuid);
                SelectedCanteenItem.ImportAs(item);

                if(SelectedCanteenItem.IsValid() == false)
                {
                    // The button stays disabled while the alert is open; the finally block
                    // re-enables it on every path, including when a database call throws.
                    ButtonSave.IsEnabled = false;
                    await App.Page.DisplayAlertAsync("Onvoldoende gegevens", "Voor het toevoegen of aanpassen van een product dient er tenminste de volgende gegevens ingevoerd te zijn:\r\n\r\n* Product naam\r\n* Prijs", "Okay");
                }
                else
                {
                    // After the save, the form is emptied and the list is reloaded so that it
                    // shows the stored state.
                    await App.Engine.Database.SaveCanteenItem(item, false);

                    Reset();

                    Load();
                }
            }
            finally
            {
                ButtonSave.IsEnabled = true;
            }
        }

        private void ButtonCancel_Clicked(object? sender, EventArgs e)
        {
            Reset();

            Load();
        }

        async void ButtonDelete_Clicked(object? sender, EventArgs e)
        {
            var ask = await App.Page.DisplayAlertAsync("Weet je zeker....", $"De volgende bewerking is onomkeerbaar, waarna na het verwijderen van dit item U deze niet meer terug kan zetten. Als een volgend item wordt toegevoegd met dezelfde naam dan zal in jaarrapport 2 kantine verkopen worden opgenomen met mogelijk dezelfde naam. \r\n\r\nWeet u zeker dat u het volgende item wilt verwijderen: {SelectedCanteenItem.LineItemName}", "Ja", "Nee");

            // DisplayAlertAsync returns true only for the Ja button, so choosing Nee leaves the
            // item and the form untouched.
            if (ask)
            {
                var item = await App.Engine.Database.GetCanteenItemByGuid(SelectedCanteenItem.RowGuid);
                await App.Engine.Database.DeleteCanteenItem(item);
                Reset();
                Load();
            }
        }
    } 
}
