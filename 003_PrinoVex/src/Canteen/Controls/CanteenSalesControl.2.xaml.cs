/*
 * Runs the canteen sales screen, built in code, with a product-picking column on the left and a
 * live receipt preview on the right. The bound CanteenShoppingBasket is shared two-way with the
 * manual-entry tab. Picking a favorite adds it to that basket inside a list transaction, then
 * moves focus to the manual tab. Checkout asks for a customer and payment type, prints through
 * POSFiscalPrinter and then empties the basket. SetTotalSales refreshes the total, address and
 * date labels after each basket change.
 */
using PrinoVex.Canteen.Models;
using PrinoVex.Converters;
using PrinoVex.Models;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.TabView;
using System.Collections.ObjectModel;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.Canteen.Controls;

public partial class CanteenSalesControl : ContentView
{

    /// <summary>
    /// Any replacement of the basket, from this side or through the two-way binding on the
    /// manual-entry control, recomputes the total.
    /// </summary>
    public static readonly BindableProperty CanteenShoppingBasketProperty =
       BindableProperty.Create(nameof(CanteenShoppingBasket), typeof(CanteenShoppingBasketModel), typeof(CanteenSalesControl),
           default(CanteenShoppingBasketModel),
           propertyChanged: OnCanteenShoppingBasketChanged
       );


    public CanteenShoppingBasketModel CanteenShoppingBasket
    {
        get => (CanteenShoppingBasketModel)GetValue(CanteenShoppingBasketProperty);
        set => SetValue(CanteenShoppingBasketProperty, value);
    }

    /// <summary>
    /// Assigned in InitializeComponent, so the null-forgiving initializers hold only once the
    /// constructor has run.
    /// </summary>
    private SfTabView tabView = null!;
    private CanteenFavoriteItemsControl CanteenFavoriteItemsCtrl = null!;
    private CanteenManualEntryControl CanteenManualEntryCtrl = null!;
    private Button ButtonCheckout = null!;
    private Entry EntrySearchProduct = null!;
    private Grid GridReceipt = null!;
    private SfListView ListReceiptItems = null!;


    /// <summary>
    /// The view tree is built before the shell is notified, so every field is assigned by the time
    /// the notification is sent.
    /// </summary>
    public CanteenSalesControl()
    {
        InitializeComponent();
        AppShell.BroadcastReceiverSetShowSearchDialog(this, new EventArgs());
    }

    /// <summary>
    /// Builds the whole tree: a 0.7/0.3 star split, so on 1000 units of width the sales side gets
    /// 700 and the receipt 300. GridReceipt row 5 starts at zero height, and checkout uses that
    /// height as its busy flag. The same currency converter instance formats the bound total.
    /// </summary>
    private void InitializeComponent()
    {
        var currencyConverter = new CurrencyToDouble();
        Resources = new ResourceDictionary { { "currencyConverter", currencyConverter } };

        CanteenFavoriteItemsCtrl = new CanteenFavoriteItemsControl
        {
            Margin = new Thickness(10),
            VerticalOptions = LayoutOptions.Start
        };
        HandlerProperties.SetDisconnectPolicy(CanteenFavoriteItemsCtrl, HandlerDisconnectPolicy.Manual);
        CanteenFavoriteItemsCtrl.OnProductSelected += CanteenFavoriteItemsCtrl_OnProductSelected;

        CanteenManualEntryCtrl = new CanteenManualEntryControl
        {
            Margin = new Thickness(10),
            VerticalOptions = LayoutOptions.Start
        };
        CanteenManualEntryCtrl.SetBinding(CanteenManualEntryControl.CanteenShoppingBasketProperty,
            new Binding(nameof(CanteenShoppingBasket), BindingMode.TwoWay, source: this));
        CanteenManualEntryCtrl.OnManualEntryFocused += CanteenManualEntryCtrl_OnManualEntryFocused;

        tabView = new SfTabView();
        tabView.Items.Add(new SfTabItem
        {
            Header = "Snelkeuze",
            Content = new ScrollView { Content = CanteenFavoriteItemsCtrl }
        });
        tabView.Items.Add(new SfTabItem
        {
            Header = "Overige",
            Content = CanteenManualEntryCtrl
        });

        ButtonCheckout = new Button { Text = "Afrekenen", IsVisible = false };
        ButtonCheckout.Clicked += ButtonCheckout_Clicked;

        EntrySearchProduct = new Entry
        {
            Placeholder = "Zoek product...",
            IsVisible = true,
            Margin = new Thickness(5)
        };
        EntrySearchProduct.TextChanged += EntrySearchProduct_TextChanged;

        var salesGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(0))
            },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        salesGrid.Add(tabView, 0, 0);
        salesGrid.Add(ButtonCheckout, 0, 1);
        salesGrid.Add(EntrySearchProduct, 0, 2);

        var salesColumn = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        salesColumn.Add(salesGrid, 0, 0);

        static Label ReceiptLabel(string text, bool alignEnd)
        {
            var label = new Label
            {
                Text = text,
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Teal,
                FontSize = 12
            };
            if (alignEnd)
            {
                label.HorizontalOptions = LayoutOptions.End;
                label.HorizontalTextAlignment = TextAlignment.End;
            }
            return label;
        }

        ListReceiptItems = new SfListView
        {
            AutoFitMode = AutoFitMode.DynamicHeight,
            IsScrollingEnabled = true,
            ItemTemplate = new DataTemplate(() =>
            {
                var nameLabel = new Label { FontSize = 12 };
                nameLabel.SetBinding(Label.TextProperty, nameof(ReceiptItem.Name));
                return nameLabel;
            })
        };
        ListReceiptItems.SetBinding(SfListView.ItemsSourceProperty, new Binding(nameof(ReceiptItemList), source: this));
        ListReceiptItems.SelectionChanged += ListReceiptItems_SelectionChanged;

        var receiptDividerGrid = new Grid
        {
            Padding = new Thickness(0),
            ColumnSpacing = 10,
            RowSpacing = 10,
            Margin = new Thickness(2),
            RowDefinitions = { new RowDefinition(GridLength.Auto) },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        receiptDividerGrid.Add(ReceiptLabel("", false), 0, 0);
        receiptDividerGrid.Add(ReceiptLabel("", true), 1, 0);
        receiptDividerGrid.Add(ReceiptLabel("-----------------", true), 2, 0);

        var totalSalesLabel = ReceiptLabel("", true);
        totalSalesLabel.SetBinding(Label.TextProperty,
            new Binding(nameof(TotalSales), converter: currencyConverter, source: this));

        var receiptTotalGrid = new Grid
        {
            Padding = new Thickness(0),
            ColumnSpacing = 10,
            RowSpacing = 10,
            Margin = new Thickness(2),
            RowDefinitions = { new RowDefinition(GridLength.Auto) },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        receiptTotalGrid.Add(ReceiptLabel("Totaal", false), 0, 0);
        receiptTotalGrid.Add(ReceiptLabel("", true), 1, 0);
        receiptTotalGrid.Add(totalSalesLabel, 2, 0);

        var receiptItemsGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        receiptItemsGrid.Add(ListReceiptItems, 0, 0);
        receiptItemsGrid.Add(receiptDividerGrid, 0, 1);
        receiptItemsGrid.Add(receiptTotalGrid, 0, 2);

        var addressLabel = new Label { HorizontalOptions = LayoutOptions.Center };
        addressLabel.SetBinding(Label.TextProperty, new Binding(nameof(Address), source: this));
        var zipCityLabel = new Label { HorizontalOptions = LayoutOptions.Center };
        zipCityLabel.SetBinding(Label.TextProperty, new Binding(nameof(ZipCity), source: this));
        var salesDateLabel = new Label { HorizontalOptions = LayoutOptions.Center };
        salesDateLabel.SetBinding(Label.TextProperty, new Binding(nameof(SalesDateText), source: this));

        GridReceipt = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(0)),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        GridReceipt.Add(new Label { Text = "BRIVEVIO Telkamer", HorizontalOptions = LayoutOptions.Center }, 0, 0);
        GridReceipt.Add(addressLabel, 0, 1);
        GridReceipt.Add(zipCityLabel, 0, 2);
        GridReceipt.Add(new Label { Text = "", HorizontalOptions = LayoutOptions.Center }, 0, 3);
        GridReceipt.Add(salesDateLabel, 0, 4);
        GridReceipt.Add(new Label { Text = "--------------------------", HorizontalOptions = LayoutOptions.Center }, 0, 5);
        GridReceipt.Add(receiptItemsGrid, 0, 6);

        var receiptColumn = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        receiptColumn.Add(GridReceipt, 0, 0);

        var mainGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.7, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.3, GridUnitType.Star))
            }
        };
        mainGrid.Add(salesColumn, 0, 0);
        mainGrid.Add(receiptColumn, 1, 0);

        var rootGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        rootGrid.Add(mainGrid, 0, 0);

        Content = rootGrid;
    }


    /// <summary>
    /// Passing -1 makes SetTotalSales take the total from the basket list rather than from a given
    /// value.
    /// </summary>
    private static void OnCanteenShoppingBasketChanged(
        BindableObject bindable,
        object oldValue,
        object newValue)
    {
        var ctrl = (CanteenSalesControl)bindable;
        ctrl.SetTotalSales(-1);
    }

    /// <summary>
    /// For a set product, a cancelled selection (null) or a zero SetSelectionDelta ends the handler
    /// with no change. The quantity added is SetSelectionDelta when positive, else SetCount. For
    /// example, SetCount 3 with delta 2 adds 2, and SetCount 1 with delta 0 adds 1.
    /// </summary>
    private async void CanteenFavoriteItemsCtrl_OnProductSelected(CanteenProductModel product)
    {
        System.Diagnostics.Debug.Assert(CanteenShoppingBasket != null);
        
        if (product.SetCount > 1)
        {
            var productSetSelection = await Communicator.ExecuteSalesSelectProductSet(product, DbViewModelCatalog.DbViewModel.Connection);
            if (productSetSelection == null)
                return;

            if (product.SetSelectionDelta == 0)
                return;
        }
        


        try
        {

            // This return also skips the tab switch and total refresh below.
            if (product.SetCount < 1)
                return; // product count is obviously <= 0!

            CanteenShoppingBasket.CanteenProductList.StartTransaction(@lock: true); //prevents post
            CanteenShoppingBasket.AddOrUpdateBasketItem(product,
                product.SetSelectionDelta > 0 ? product.SetSelectionDelta : product.SetCount);
            CanteenShoppingBasket.CanteenProductList.CommitTransaction(flush: true); //prevents post
            Toast.Make($"{product.SetCount}x {product.Name} is toegevoegd",
                CommunityToolkit.Maui.Core.ToastDuration.Short, 20).Show();
            FavoriteLib.SetCount(product.CanteenProductGroup2FavoriteId);
        }
        catch (Exception exc)
        {
            // Control continues after the error, so the tab still switches and the total is still
            // refreshed.
            Communicator.ExecuteShowExceptionError(CanteenManualEntryCtrl, "Afrekenen Fout.", exc.Message);
        }

        // Reached after a successful add or a caught exception, but not after the early returns
        // above.
        tabView.SelectedIndex = 1; //switch naar Overige tab
        CanteenManualEntryCtrl.FocusOnNumberOfRecs();
        SetTotalSales(-1);
    }

    private void CanteenManualEntryCtrl_OnManualEntryFocused(CanteenProductModel? product)
    {
        if(product != null)
        {
            // Checks only in debug builds that a focused product arrives while the Overige tab is
            // selected. Release builds do nothing here.
            System.Diagnostics.Debug.Assert(tabView.SelectedIndex == 1);
        }
    }

    private async void ButtonCheckout_Clicked(object? sender, EventArgs e)
    {
        // Row 5 is set to Auto while a receipt is being printed, so a second click during printing
        // returns at once.
        if (GridReceipt.RowDefinitions[5].Height.Value > 0)
            return; //prevents double click

        if (CanteenShoppingBasket.CanteenProductList.Count <= 0)
        {
            return;
        }
        var dbViewModel = DbViewModelCatalog.DbViewModel; //may not be null here
        // CHH is the default payment type. The override stays null when the dialog returns CHH,
        // and holds the chosen type otherwise.
        var original_payment_type = PaymentTypesEnum.CHH;

        var chooseCustomerCmd = await Communicator.ExecuteChooseAMemberforAGroup(CanteenManualEntryCtrl,
            dbViewModel,
            original_payment_type);
        if (chooseCustomerCmd == null)
        {
            return; //leave
        }
        PaymentTypesEnum selectedPaymentType = chooseCustomerCmd.selectedPaymentType;

        PaymentTypesEnum? overridepaymentType = null;
        if(selectedPaymentType != original_payment_type)
        {
            overridepaymentType = selectedPaymentType;
        }

        GridReceipt.RowDefinitions[5].Height = GridLength.Auto;
        ButtonCheckout.IsVisible = false;
        try
        {
            // Without a customer number nothing is printed, the busy flag and button are restored,
            // and the basket is kept.
            int? customerno = chooseCustomerCmd?.SelectedFinAdmLedgeraccountModel?.Debiteurnr;
            if (customerno == null)
            {
                var exc = new OutOfRangeException("SelectedFinAdmLedgeraccountModel is null");
                Communicator.ExecuteShowExceptionError(CanteenManualEntryCtrl, "CanteenSalesControl MakeReceipt failed", exc.Message);
                GridReceipt.RowDefinitions[5].Height = new GridLength(0);
                ButtonCheckout.IsVisible = true;
                return;
            }
            //REM: Optional Tip: before the payment transaction starts, we need to open the cash drawer - so the visitor can pay in cash.
            await POSFiscalPrinter.PrintPaymentReceiptAndOpenWallet(new(chooseCustomerCmd.SelectedFullName,
                (int)customerno,
                new CanteenReceiptModel([.. CanteenShoppingBasket.CanteenProductList],
                CanteenShoppingBasket.PaymentMethod,
                overridepaymentType,
                original_payment_type)));
            // Runs only after printing completes, so a failed print leaves the basket intact for
            // another attempt.
            CanteenShoppingBasket.ClearShoppingBasket(true);
            SetTotalSales(-1);
        }
        catch (Exception exc)
        {
            // The printer is force-closed before the error is shown.
            POSFiscalPrinter.CloseFiscalPrinterForced();
            Communicator.ExecuteShowExceptionError(CanteenManualEntryCtrl, "CanteenSalesControl MakeReceipt failed", exc.Message);
        }

        // Restores the busy flag and the button after both success and a caught failure.
        GridReceipt.RowDefinitions[5].Height = new GridLength(0);
        ButtonCheckout.IsVisible = true;
    }

    /// <summary>
    /// A value of zero or more is used as given; any negative value means the total is read from
    /// the basket's Totals. The header labels are also refreshed from the manual-entry control, and
    /// the date is set to today as year-month-day.
    /// </summary>
    private void SetTotalSales(double value)
    {
        if (value >= 0)
            TotalSales = value;
        else
            TotalSales = CanteenShoppingBasket.CanteenProductList.Totals;

        Address = CanteenManualEntryCtrl.Address;
        ZipCity = CanteenManualEntryCtrl.ZipCity;
        SalesDateText = DateTime.Now.ToString("yyyy-MM-dd");
    }

    private string _address = "";
    private string _zipCity = "";
    private string _salesDateText = "";
    /// <summary>
    /// Each setter raises a change notification even when the value is unchanged, so the bound
    /// receipt labels always redraw.
    /// </summary>
    public string Address { get => _address; set { _address = value; OnPropertyChanged(); } }
    public string ZipCity { get => _zipCity; set { _zipCity = value; OnPropertyChanged(); } }
    public string SalesDateText { get => _salesDateText; set { _salesDateText = value; OnPropertyChanged(); } }

    public ObservableCollection<ReceiptItem> ReceiptItemList { get; set; } = [];


    /// <summary>
    /// Matching is a case-insensitive substring test under the current culture, so "cola" matches
    /// "Coca-Cola". Each keystroke builds a new filtered collection and leaves ReceiptItemList
    /// untouched.
    /// </summary>
    private void EntrySearchProduct_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Clearing the search box restores the full receipt list.
        if (string.IsNullOrEmpty(e.NewTextValue))
        {
            ListReceiptItems.ItemsSource = ReceiptItemList;
            ListReceiptItems.Refresh();
            return;
        }

        ObservableCollection<ReceiptItem> newReceiptItems = [];
        foreach (ReceiptItem item in ReceiptItemList)
        {
            if (item.Name.Contains(e.NewTextValue, StringComparison.CurrentCultureIgnoreCase))
                newReceiptItems.Add(item);
        }
        ListReceiptItems.ItemsSource = newReceiptItems;
        ListReceiptItems.Refresh();
    }

    private void ListReceiptItems_SelectionChanged(object? sender, ItemSelectionChangedEventArgs e)
    {
        
    }
}
