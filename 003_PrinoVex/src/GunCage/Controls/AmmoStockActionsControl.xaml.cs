/*
 * Shows, for one caliber, how much ammunition is in stock and how much is for sale, and moves a
 * chosen amount from stock to for-sale. Setting Caliber calls Load, which queries both records on
 * a background task and then writes the caliber name and amounts into the two-way string
 * properties on the main thread. The move button uses the records cached by the last load and
 * reloads once the move completes.
 */
namespace PrinoVex.GunCage.Controls;

public partial class AmmoStockActionsControl : ContentView
{
    /// <summary>
    /// Changing this property is what triggers a reload of both amounts.
    /// </summary>
    public static readonly BindableProperty CaliberProperty = BindableProperty.Create(propertyName: nameof(Caliber), returnType: typeof(Database.Models.Caliber), declaringType: typeof(AmmoStockActionsControl), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: CaliberPropertyChanged);
    public static readonly BindableProperty StockCaliberProperty = BindableProperty.Create(nameof(StockCaliber), typeof(string), typeof(AmmoStockActionsControl), null, BindingMode.TwoWay);
    public static readonly BindableProperty AmountInStockProperty = BindableProperty.Create(nameof(AmountInStock), typeof(string), typeof(AmmoStockActionsControl), null, BindingMode.TwoWay);
    public static readonly BindableProperty ForSaleCaliberProperty = BindableProperty.Create(nameof(ForSaleCaliber), typeof(string), typeof(AmmoStockActionsControl), null, BindingMode.TwoWay);
    public static readonly BindableProperty ForSaleStockProperty = BindableProperty.Create(nameof(ForSaleStock), typeof(string), typeof(AmmoStockActionsControl), null, BindingMode.TwoWay);
    /// <summary>
    /// Zero is the default and makes the move button do nothing.
    /// </summary>
    public static readonly BindableProperty AmountToTransferProperty = BindableProperty.Create(nameof(AmountToTransfer), typeof(uint), typeof(AmmoStockActionsControl), (uint)0, BindingMode.TwoWay);

    /// <summary>
    /// Replaced on every load, and read by the move button for its row identifiers.
    /// </summary>
    private Database.Models.Ammunition _AmmunitionsForSale;
    private Database.Models.Ammunition _AmmunitionInStock;

    public Database.Models.Caliber Caliber
    {
        get => (Database.Models.Caliber)GetValue(CaliberProperty);
        set => SetValue(CaliberProperty, value);
    }

    public string StockCaliber
    {
        get => (string)GetValue(StockCaliberProperty);
        set => SetValue(StockCaliberProperty, value);
    }

    public string AmountInStock
    {
        get => (string)GetValue(AmountInStockProperty);
        set => SetValue(AmountInStockProperty, value);
    }

    public string ForSaleCaliber
    {
        get => (string)GetValue(ForSaleCaliberProperty);
        set => SetValue(ForSaleCaliberProperty, value);
    }

    public string ForSaleStock
    {
        get => (string)GetValue(ForSaleStockProperty);
        set => SetValue(ForSaleStockProperty, value);
    }

    public uint AmountToTransfer
    {
        get => (uint)GetValue(AmountToTransferProperty);
        set => SetValue(AmountToTransferProperty, value);
    }

    public AmmoStockActionsControl()
    {
        InitializeComponent();
    }

    private static void CaliberPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is AmmoStockActionsControl control)
        {
            control.Load();
        }
    }

    private void Load()
    {
        // Not awaited, so the caller returns before the amounts update, and the UI thread is not
        // blocked by the queries.
        Task.Run(SetAmmunitionInStock);
    }

    private async Task SetAmmunitionInStock()
    {
        var ammunitionForSale = await App.Engine.Database.GetAmmunitionForSaleByCaliber(Caliber.RowGuid, true);
        var ammunitionInStock = await App.Engine.Database.GetAmmunitionStockByCaliber(Caliber.RowGuid);

        // When no row exists, a new Ammunition is kept instead of null, so its Amount and RowGuid
        // can still be read.
        _AmmunitionsForSale = ammunitionForSale.FirstOrDefault() ?? new Database.Models.Ammunition();
        _AmmunitionInStock = ammunitionInStock.FirstOrDefault() ?? new Database.Models.Ammunition();

        // The bindable properties feed the bound view, so they are set on the main thread.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            StockCaliber = Caliber.Name;
            AmountInStock = _AmmunitionInStock.Amount.ToString();

            ForSaleCaliber = Caliber.Name;
            ForSaleStock = _AmmunitionsForSale.Amount.ToString();
        });
    }

    private void ButtonMoveStock_Clicked(object sender, EventArgs e)
    {
        if (AmountToTransfer != 0)
        {
            Task.Run(async () =>
            {
                // AmountToTransfer is read inside the task when it runs, not at the moment of the
                // click.
                await App.Engine.Database.MoveAmmunitionStockToForSale(_AmmunitionInStock.RowGuid, _AmmunitionsForSale.RowGuid, AmountToTransfer);
                // Runs only after the move has finished, so the reload shows the updated counts.
                Load();
            });
        }
    }
}
