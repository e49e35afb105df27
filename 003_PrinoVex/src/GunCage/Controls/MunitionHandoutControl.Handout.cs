using System.Collections.ObjectModel;
using System.ComponentModel;
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.GunCage.Controls;

public partial class MunitionHandoutControl : ContentView
{
    private readonly ILogger<MunitionHandoutControl> _Log;

    public MunitionHandoutControl()
    {
        InitializeComponent();
        BindingContext = this;

        _TriggerFocusBarcode = new TriggerOnDelayCompleted(2500);
        _TriggerFocusBarcode.DelayCompleted += (_, _) =>
        {
            OnItemsChanged?.Invoke(sender: this, EventArgs.Empty);
            FocusBarcode(500);
        };

        _TriggerClearBarcodeField = new TriggerOnDelayCompleted(500);
        _TriggerClearBarcodeField.DelayCompleted += (_, _) => { EntrySearchProduct.Text = string.Empty; };

        _Log = App.Logger.CreateLogger<MunitionHandoutControl>();
    }

    public static readonly BindableProperty GunCageShoppingBasketProperty =
        BindableProperty.Create(
            nameof(GunCageShoppingBasket),
            typeof(GunCageShoppingBasketModel),
            typeof(MunitionHandoutControl),
            null,
            BindingMode.TwoWay);

    public static readonly BindableProperty AmmunitionModelListProperty =
        BindableProperty.Create(
            nameof(AvailableAmmunition),
            typeof(ObservableCollection<AmmunitionModel>),
            typeof(MunitionHandoutControl),
            new ObservableCollection<AmmunitionModel>(),
            BindingMode.TwoWay);

    public static readonly BindableProperty SelectedAmmunitionProperty =
        BindableProperty.Create(
            nameof(SelectedAmmunition),
            typeof(AmmunitionModel),
            typeof(MunitionHandoutControl),
            new AmmunitionModel(),
            BindingMode.TwoWay);

    public static readonly BindableProperty AmmunitionQuantityProperty =
        BindableProperty.Create(
            nameof(AmmunitionQuantity),
            typeof(uint),
            typeof(MunitionHandoutControl),
            0u,
            BindingMode.TwoWay);

    public static readonly BindableProperty AmmunitionSelectedProperty = BindableProperty.Create(
        nameof(AmmunitionSelected),
        typeof(bool),
        typeof(TargetsHandoutControl),
        false,
        BindingMode.TwoWay);

    public delegate void NextHandler(object sender, EventArgs e);

    public delegate void OnItemsChangedHandler(object sender, EventArgs e);

    public event NextHandler NextClicked;

    public event OnItemsChangedHandler OnItemsChanged;

    private readonly TriggerOnDelayCompleted _TriggerFocusBarcode;
    private readonly TriggerOnDelayCompleted _TriggerClearBarcodeField;
    private uint _SelectedQuantity;
    private Semaphore _LoadLock = new(1, 1);
    private BrivevioButton _selectedButtonAmmunitionAmount;
    private BrivevioButton _selectedButtonAmmunitionType;
    private bool _TrainingAmmunition;
    private int _BarcodeTimeOutCounter;

    public AmmunitionModel SelectedAmmunition
    {
        get => (AmmunitionModel)GetValue(SelectedAmmunitionProperty);
        set => SetValue(SelectedAmmunitionProperty, value);
    }

    public ObservableCollection<AmmunitionModel> AvailableAmmunition
        => (ObservableCollection<AmmunitionModel>)GetValue(AmmunitionModelListProperty);

    public uint AmmunitionQuantity
    {
        get => (uint)GetValue(AmmunitionQuantityProperty);
        set => SetValue(AmmunitionQuantityProperty, value);
    }

    private bool AmmunitionSelected
    {
        get => (bool)GetValue(AmmunitionSelectedProperty);
        set => SetValue(AmmunitionSelectedProperty, value);
    }

    public GunCageShoppingBasketModel GunCageShoppingBasket
    {
        get => (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty);
        set => SetValue(GunCageShoppingBasketProperty, value);
    }

    public void FocusBarcode(int delay)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _Log.LogInformation("Setting focus delay on barcode entry: {delay} ms.", delay);
            _TriggerFocusBarcode.SetDelay(delay);
        });
    }

    public bool CanBeStored(bool isNext)
    {
        return true;
    }

    public void OnStore(bool isNext)
    {
        if (isNext)
        {
            GunCageShoppingBasket.AddAmmunition(SelectedAmmunition, AmmunitionQuantity, _TrainingAmmunition, false);
        }
    }

    private void buttonDeleteBarcode_Clicked(object sender, EventArgs e)
    {
        _TriggerClearBarcodeField.SetDelay(500);
    }


    /// <summary>
    /// Loads the ammunition for sale, for the basket's calibre when one is chosen.
    /// </summary>
    public async Task Load()
    {
        if (!await LoadLock(nameof(Load)))
            return;
        try
        {
            AvailableAmmunition.Clear();
            SelectedAmmunition = new AmmunitionModel();
            AmmunitionQuantity = 0;
            if (Guid.Empty == GunCageShoppingBasket.CaliberRowGuid)
            {
                foreach (Ammunition item in await App.Engine.Database.GetAmmunitionForSale(false))
                    AvailableAmmunition.Add(await AmmunitionModel.Convert(item));
            }
            else
            {
                await PerformUpdateUI();
            }
            BuildAmmunitionGrid();
        }
        finally
        {
            LoadUnLock(nameof(Load));
        }
    }

    private Task<bool> LoadLock(string name) => Task.FromResult(_LoadLock.WaitOne(50));

    private void LoadUnLock(string name) => _LoadLock.Release();

    public void Clear()
    {
        SelectedAmmunition = new AmmunitionModel();
        AmmunitionQuantity = 0;
        _TrainingAmmunition = false;
        EntryQuantity.Text = string.Empty;
    }

    /// <summary>
    /// Puts the ammunition in the basket; the stock is reduced when the basket is paid.
    /// </summary>
    private void AddToShoppingBasket(AmmunitionModel ammunition, uint quantity, bool trainingAmmunition)
    {
        GunCageShoppingBasket.AddAmmunition(ammunition, quantity, trainingAmmunition, false);
        OnItemsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void EntryQuantity_TextChanged(object sender, TextChangedEventArgs e)
    {
        AmmunitionQuantity = uint.TryParse(e.NewTextValue, out uint quantity) ? quantity : 0u;
        _SelectedQuantity = AmmunitionQuantity;
        AmmunitionSelected = AmmunitionQuantity > 0 && SelectedAmmunition.RowGuid != Guid.Empty;
    }

    private void ButtonNext_Clicked(object sender, EventArgs e)
    {
        if (!AmmunitionSelected)
            return;
        OnStore(true);
        OnItemsChanged?.Invoke(this, EventArgs.Empty);
        Clear();
        NextClicked?.Invoke(this, EventArgs.Empty);
    }
}
