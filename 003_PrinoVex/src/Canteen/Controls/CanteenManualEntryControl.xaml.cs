/*
 * Lets the user type a description and a cash price and add them to the bound shopping basket as
 * one line. On add, it looks up a template canteen item by a fixed name, overwrites the item's
 * price, amount and name with the entered values, and passes JSON metadata holding the item's
 * guid. It then resets the inputs with Clear. Focus on the price entry is reported through
 * ManualEntryFocused, and a button shows or hides the numeric keypad.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using PrinoVex.CustomControls;
using PrinoVex.Canteen.Models;
using PrinoVex.Database.Models;
using Newtonsoft.Json;

namespace PrinoVex.Canteen.Controls;

public partial class CanteenManualEntryControl : ContentView, INotifyPropertyChanged
{
    #region Nested types

    public delegate void OnManualEntryFocusedHandler(
        CanteenManualEntryControl source, 
        Entry entry);

    #endregion

    #region Bindable property

    /// <summary>
    /// Defaults to 0 and supplies the price of the added line; Clear sets it back to 0.
    /// </summary>
    public static readonly BindableProperty CashValueProperty =
        BindableProperty.Create(
            nameof(CashValue), 
            typeof(double), 
            typeof(CanteenManualEntryControl),
            0d, 
            BindingMode.OneWay);

    /// <summary>
    /// Defaults to null, yet AddManualEntry_OnClicked calls AddItemAsync on it, so it must be set
    /// before an entry is added.
    /// </summary>
    public static readonly BindableProperty CanteenShoppingBasketProperty =
        BindableProperty.Create(
            nameof(CanteenShoppingBasket), 
            typeof(CanteenShoppingBasketModel),
            typeof(CanteenManualEntryControl), 
            null, 
            BindingMode.OneWay );
    
    #endregion
    
    #region Constructor

    public CanteenManualEntryControl()
    {
        this.InitializeComponent();
    }
    
    #endregion
    
    #region Events

    public event OnManualEntryFocusedHandler? ManualEntryFocused;

    #endregion
    
    #region Properties

    public CanteenShoppingBasketModel CanteenShoppingBasket
    {
        get => (CanteenShoppingBasketModel)GetValue(CanteenShoppingBasketProperty);
        set => SetValue(CanteenShoppingBasketProperty, value);
    }

    public double CashValue
    {
        get => (double)GetValue(CashValueProperty);
        set => SetValue(CashValueProperty, value);
    }

    #endregion

    #region Public method

    public void Clear()
    {
        this.BrivevioEntryDescription.Text = string.Empty;
        this.CashValue = 0;
    }

    #endregion
    
    #region Private method

    private void ShowNumericControl_OnClicked(
        object? sender, 
        EventArgs e)
    {
        this.NumericCtrl.IsVisible = !this.NumericCtrl.IsVisible;
        // The keypad types into the entry that had the focus last: the price.
        App.Engine.HadFocus = this.BrivevioEntryPrice;
    }
    
    private async void AddManualEntry_OnClicked(
        object? sender, 
        EventArgs e)
    {
        // The keypad is hidden before the awaited lookup starts.
        this.NumericCtrl.IsVisible = false;

        var row = await App.Engine.Database.GetCanteenItemByLineItemNameAsync(
            "Handmatige invoer");

        // An empty RowGuid means no template row was found, so nothing is added and the inputs
        // keep their values.
        if (row.RowGuid == Guid.Empty)
            return;
            
        // The guid is taken before LineItemName is overwritten, so the basket line still refers to
        // the template item.
        var metaData = new CanteenMetaData()
        {
            ItemGuid = row.RowGuid
        };
        
        row.PricePerItem = this.CashValue;
        row.Amount = 1;
        row.LineItemName = this.BrivevioEntryDescription.Text;
        
        await this.CanteenShoppingBasket.AddItemAsync(
            row, 
            1, 
            JsonConvert.SerializeObject(metaData));
        
        // Runs only after a successful add.
        this.Clear();
    }

    private async void BrivevioEntryPrice_OnFocused(
        object? sender, 
        FocusEventArgs e)
    {
        var entry = (Entry?)sender;

        // The event is raised only for a non-null sender.
        if (entry != null)
            this.ManualEntryFocused?.Invoke(this, entry);
    }
    
    #endregion
}
