/*
 * Shows a sales receipt: a bound list of receipt items, their summed total, the sale date and the
 * club's address lines. When the item list is replaced, the property-changed callback moves the
 * CollectionChanged subscription from the old list to the new one and recomputes the total. Later
 * adds and removes recompute it through the same handler. Address and zip/city are filled from the
 * club settings at construction, and the remove button only forwards the list view's selected item
 * to subscribers of RemoveItemCommand.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using PrinoVex.Models;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage.Controls
{
    public partial class SalesReceiptControl : ContentView
    {
        /// <summary>
        /// Subscribers get this control and the item to remove; the control never edits the list
        /// itself, so a handler must remove the item from ReceiptItemList, and the total then
        /// follows through CollectionChanged.
        /// </summary>
        public delegate void RemoveItemHandler(SalesReceiptControl source, object item);
        public event RemoveItemHandler RemoveItemCommand;
        public static readonly BindableProperty ReceiptItemModelProperty = BindableProperty.Create("ReceiptItemList", typeof(ObservableCollection<ReceiptItem>), typeof(SalesReceiptControl), null, BindingMode.TwoWay, propertyChanged: ReceiptItemListChanged);
        /// <summary>The registered name is ReceiptItemList: XAML finds the property by that name.</summary>
        public static readonly BindableProperty ReceiptItemListProperty = ReceiptItemModelProperty;
        public static readonly BindableProperty SalesDateTextProperty = BindableProperty.Create("SalesDateText", typeof(string), typeof(SalesReceiptControl), null, BindingMode.TwoWay);
        /// <summary>
        /// The default is read from App.Engine.ClubSettings when the static fields are initialised,
        /// so App.Engine must exist before this type is first used.
        /// </summary>
        public static readonly BindableProperty AddressProperty = BindableProperty.Create("Address", typeof(string), typeof(SalesReceiptControl), App.Engine.ClubSettings.Address, BindingMode.TwoWay);
        public static readonly BindableProperty ZipCityProperty = BindableProperty.Create("ZipCity", typeof(string), typeof(SalesReceiptControl), null, BindingMode.TwoWay);
        public static readonly BindableProperty TotalSalesProperty = BindableProperty.Create("TotalSales", typeof(double), typeof(SalesReceiptControl), null, BindingMode.TwoWay);
        public static readonly BindableProperty LabelFontSizeProperty = BindableProperty.Create("LabelFontSize", typeof(double), typeof(SalesReceiptControl), 12.0, BindingMode.TwoWay);
        public ObservableCollection<ReceiptItem> ReceiptItemList
        {
            get
            {
                return (ObservableCollection<ReceiptItem>)base.GetValue(ReceiptItemModelProperty);
            }
            set
            {
                this.SetValue(ReceiptItemModelProperty, value);
            }
        }

        /// <summary>
        /// A list set by the page's binding does not pass the setter: the total follows the list
        /// from here.
        /// </summary>
        private static void ReceiptItemListChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SalesReceiptControl)bindable;
            // Detaching from the replaced list stops its later changes from recomputing this
            // control's total.
            if (oldValue is ObservableCollection<ReceiptItem> oldList) // unsubscribe the handler first
            {
                oldList.CollectionChanged -= control.ReceiptItemList_CollectionChanged;
            }
            if (newValue is ObservableCollection<ReceiptItem> newList) // only need to subscribe once, after a new ReceiptItemList is set
            {
                newList.CollectionChanged += control.ReceiptItemList_CollectionChanged;
                // Recomputing here makes an already filled list show its sum at once, e.g. items
                // with TotalPrice 10.5 and 4.5 give 15. A null new list leaves TotalSales at its
                // last value.
                control.UpdateSalesTotal();
            }
        }
        public string SalesDateText
        {
            get
            {
                return (string)base.GetValue(SalesDateTextProperty);
            }
            set
            {
                this.SetValue(SalesDateTextProperty, value);
            }
        }
        public string Address
        {
            get
            {
                return (string)base.GetValue(AddressProperty);
            }
            set
            {
                this.SetValue(AddressProperty, value);
            }
        }
        public string ZipCity
        {
            get
            {
                return (string)base.GetValue(ZipCityProperty);
            }
            set
            {
                this.SetValue(ZipCityProperty, value);
            }
        }
        public double TotalSales
        {
            get
            {
                return (double)base.GetValue(TotalSalesProperty);
            }
            set
            {
                this.SetValue(TotalSalesProperty, value);
            }
        }
        public double LabelFontSize
        {
            get
            {
                return (double)base.GetValue(LabelFontSizeProperty);
            }
            set
            {
                this.SetValue(LabelFontSizeProperty, value);
            }
        }
        public SalesReceiptControl()
        {
            this.InitializeComponent();
            LoadClubAddress();
        }

        private async void LoadClubAddress()
        {
            // Zip code and city are joined by one space, e.g. "1234" and "Town" give "1234 Town".
            ZipCity = App.Engine.ClubSettings.ZipCode + " " + App.Engine.ClubSettings.City;
            Address = App.Engine.ClubSettings.Address;
        }

        private void ReceiptItemList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, including Reset and Move, triggers a full recount.
            UpdateSalesTotal();
        }

        private void UpdateSalesTotal()
        {
            // The sum is rebuilt from zero rather than adjusted by the change. Each += writes
            // through the bindable property, so bound views are notified at every intermediate
            // sum.
            this.TotalSales = 0;
            foreach (var item in ReceiptItemList)
            {
                this.TotalSales += item.TotalPrice;
            }            
        }

        /// <summary>
        /// The named list view ListReceiptItems, not a receipt item, is passed as the item
        /// argument; the method reads the selection from it.
        /// </summary>
        private void RemoveItemBtn_Clicked(object sender, EventArgs e) => RemoveItemBtnClicked(this, ListReceiptItems);

        public void RemoveItemBtnClicked(SalesReceiptControl source, object item)
        {
            // Any argument that is not an SfListView returns without raising the event.
            var listView = item as SfListView;
            if (listView == null)
            {
                return;
            }
            // With no ReceiptItem selected, a freshly created ReceiptItem is sent instead, so
            // handlers always receive a non-null item.
            if (listView.SelectedItem is not ReceiptItem selectedItem)
            {
                selectedItem = new ReceiptItem();
            }
            RemoveItemCommand?.Invoke(this, selectedItem);
        }
    }
}
