/*
 * Lets the user pick a target and a quantity from two grids of buttons and records each choice in
 * a shared shopping-basket model. Load reads the targets from the database, keeps the visible ones
 * in AvailableTargets and builds one button per target, plus one extra button that only raises
 * ShowSytarexCardsEvent. Clicking a target button sets SelectedTarget and calls UpdateAmount,
 * which builds the buttons for quantities 1 to 6. Each quantity choice goes into the basket
 * through AddTarget, and Update then refreshes SalesPrice and raises OnItemsChangedEvent. A change
 * of the basket's ammunition properties reloads the targets, and _LoadLock keeps those reloads
 * from overlapping.
 */
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PrinoVex.GunCage.Controls;

public partial class TargetsHandoutControl : ContentView
{
    private readonly ILogger<TargetsHandoutControl> _Log;

    /// <summary>
    /// Two-way bindable basket that selections are written into; the CLR setter below also
    /// subscribes to its PropertyChanged so ammunition changes trigger a reload.
    /// </summary>
    public static readonly BindableProperty GunCageShoppingBasketProperty = BindableProperty.Create(
        nameof(GunCageShoppingBasket),
        typeof(GunCageShoppingBasketModel),
        typeof(TargetsHandoutControl),
        null, BindingMode.TwoWay);

    /// <summary>
    /// Registered under the name "AvailableTargets" and read and written through the
    /// AvailableTargets property; Load refills this collection in place rather than replacing it.
    /// </summary>
    public static readonly BindableProperty TargetListProperty = BindableProperty.Create(
        "AvailableTargets",
        typeof(ObservableCollection<TargetModel>),
        typeof(TargetsHandoutControl),
        new ObservableCollection<TargetModel>(),
        BindingMode.TwoWay);

    public static readonly BindableProperty SelectedTargetProperty = BindableProperty.Create(
        "SelectedTarget",
        typeof(TargetModel),
        typeof(TargetsHandoutControl),
        new TargetModel(),
        BindingMode.TwoWay);

    public static readonly BindableProperty SalesPriceProperty = BindableProperty.Create(
        "SalesPrice",
        typeof(Double),
        typeof(TargetsHandoutControl),
        0.0,
        BindingMode.TwoWay);

    /// <summary>
    /// Quantity of the selected target; set to 1 when a target is picked, then by a quantity button
    /// or the entry text.
    /// </summary>
    public static readonly BindableProperty TargetQuantityProperty = BindableProperty.Create(
        "TargetQuantity",
        typeof(uint),
        typeof(TargetsHandoutControl),
        Convert.ToUInt32(0.0),
        BindingMode.TwoWay);

    public static readonly BindableProperty ButtonNextIsVisibleProperty = BindableProperty.Create(
        "ButtonNextIsVisible",
        typeof(Boolean),
        typeof(TargetsHandoutControl),
        false,
        BindingMode.TwoWay);

    /// <summary>
    /// Raised only by ButtonNext_Clicked, with EventArgs.Empty.
    /// </summary>
    public event NextHandler? NextEvent;
    public delegate void NextHandler(TargetsHandoutControl source, EventArgs args);

    /// <summary>
    /// Raised by Update after SalesPrice has been recalculated, so handlers see the new price.
    /// </summary>
    public event OnItemsChangedHandler? OnItemsChangedEvent;
    public delegate void OnItemsChangedHandler(TargetsHandoutControl source, EventArgs args);


    /// <summary>
    /// Raised only by the extra button that Load appends after the target buttons.
    /// </summary>
    public event ShowSytarexCardsHandler? ShowSytarexCardsEvent;
    public delegate void ShowSytarexCardsHandler(TargetsHandoutControl source, EventArgs args);

    /// <summary>
    /// Hold the currently highlighted target and quantity buttons; they start as unattached
    /// placeholder buttons so clearing the old highlight never needs a null check.
    /// </summary>
    private BrivevioButton _SelectedButtonAvailableTargets = new BrivevioButton();
    private BrivevioButton _SelectedButtonUpdateAmount = new BrivevioButton();

    /// <summary>
    /// Binary semaphore (initial and maximum count 1) shared by LoadLock and LoadUnLock.
    /// </summary>
    private readonly Semaphore _LoadLock;


    public TargetsHandoutControl()
    {
        _LoadLock = new Semaphore(1, 1);
        _Log = App.Logger.CreateLogger<TargetsHandoutControl>();        

        InitializeComponent();
        ButtonNextIsVisible = false;
    }

    public GunCageShoppingBasketModel GunCageShoppingBasket
    {
        get
        {
            return (GunCageShoppingBasketModel)GetValue(GunCageShoppingBasketProperty);
        }

        // Unsubscribes the old basket before storing the new one, so a replaced basket no longer
        // triggers reloads of this control.
        set
        {
            if (GunCageShoppingBasket != null)
                GunCageShoppingBasket.PropertyChanged -= GunCageShoppingBasket_PropertyChanged;
            SetValue(GunCageShoppingBasketProperty, value);
            value.PropertyChanged += GunCageShoppingBasket_PropertyChanged;
        }
    }

    public ObservableCollection<TargetModel> AvailableTargets
    {
        get
        {
            return (ObservableCollection<TargetModel>)GetValue(TargetListProperty);
        }

        set
        {
            SetValue(TargetListProperty, value);
        }
    }

    public TargetModel SelectedTarget
    {
        get
        {
            return (TargetModel)GetValue(SelectedTargetProperty);
        }

        set
        {
            SetValue(SelectedTargetProperty, value);
            // Queued on the main thread without waiting; the lambda reads SelectedTarget when it
            // runs, so the Next button shows only if the target current at that moment has a
            // non-empty RowGuid.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.ButtonNext.IsVisible = SelectedTarget.RowGuid != Guid.Empty;
            });
        }
    }

    public double SalesPrice
    {
        get
        {
            return (Double)GetValue(SalesPriceProperty);
        }

        set
        {
            SetValue(SalesPriceProperty, value);
        }
    }

    public uint TargetQuantity
    {
        get
        {
            return (uint)GetValue(TargetQuantityProperty);
        }

        set
        {
            SetValue(TargetQuantityProperty, value);
        }
    }

    public bool ButtonNextIsVisible
    {
        get
        {
            return (bool)GetValue(ButtonNextIsVisibleProperty);
        }

        set
        {
            SetValue(ButtonNextIsVisibleProperty, value);
        }
    }

    public void ButtonNext_Clicked(object? sender, EventArgs e)
    {
        if (NextEvent != null)
            NextEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Resets the selection, quantity and price and removes all quantity buttons; the target
    /// buttons stay in place.
    /// </summary>
    public async Task Clear()
    {
        await MainThread.InvokeOnMainThreadAsync(new Action(() =>
        {
            this.SelectedTarget = new TargetModel();
            this.TargetQuantity = 0;
            this.SalesPrice = 0;
            this.GridTargetAmount.Clear();
            this.GridTargetAmount.RowDefinitions.Clear();
            this.GridTargetAmount.ColumnDefinitions.Clear();
        }));
    }

    /// <summary>
    /// Runs in three main-thread steps, with the database read between them happening off the main
    /// thread; the first step drops both highlights and empties AvailableTargets before refilling.
    /// </summary>
    public async Task Load()
    {
        await MainThread.InvokeOnMainThreadAsync(new Action(() =>
        {
            _SelectedButtonAvailableTargets.BorderColor = null;
            _SelectedButtonAvailableTargets.BorderWidth = 0;
            _SelectedButtonUpdateAmount.BorderColor = null;
            _SelectedButtonUpdateAmount.BorderWidth = 0;
            this.AvailableTargets.Clear();
        }));

        List<Target> targets = await App.Engine.Database.GetTargetsAsync();
        await MainThread.InvokeOnMainThreadAsync(new Action(() =>
        {
            foreach (Target target in targets)
            {
                // Targets with IsVisible false get no button and are not in AvailableTargets.
                if (target.IsVisible == false)
                    continue;

                this.AvailableTargets.Add(TargetModel.Convert(target));
            }
        }));

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            this.GridTargets.Clear();
            this.GridTargets.RowDefinitions.Clear();
            this.GridTargets.ColumnDefinitions.Clear();

            this.GridTargets.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });

            // The +1 counts the extra button. Example: 4 visible targets give itemCount 5 and
            // numberRows 1, so with the first row there are 2 rows; the extra button lands at
            // index 4, row 1, column 1. With no targets, itemCount is 1 and the extra button sits
            // alone at row 0, column 0.
            int itemCount = this.AvailableTargets.Count + 1;
            int numberRows = itemCount / 3;
            for (int index = 0; index < numberRows; index++)
            {
                this.GridTargets.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });
            }

            for (int itemIndex = 0; itemIndex < itemCount - 1; itemIndex++)
            {
                TargetModel target = this.AvailableTargets[itemIndex];
                this.AddButton(itemIndex, target, 3, false);
            }

            // The extra button always takes the last index and has an empty RowGuid, which is how
            // the non-extra click handler would skip it.
            this.AddButton(itemCount - 1, new TargetModel() { TargetName = "SYTAREX Kaarten", RowGuid = Guid.Empty }, 3, true);
        });
    }

    /// <summary>
    /// Places a button at index in a grid with the given number of columns, filling left to right
    /// and then top to bottom.
    /// </summary>
    private void AddButton(int index, TargetModel target, int columns, bool isSytarexButton)
    {
        // Only the first `columns` buttons add a star-width column, so the grid gets at most that
        // many equal columns. Example with 3 columns: index 5 goes to row 1, column 2.
        if (index < columns)
            this.GridTargets.AddColumnDefinition(new ColumnDefinition() { Width = GridLength.Star });

        int row = index / columns;
        int column = index % columns;
        BrivevioButton button = new BrivevioButton()
        {
            Text = target.TargetName,
            RowGuid = target.RowGuid,
            FontSize = 20
        };

        if (isSytarexButton)
        {
            // Moves the green highlight to this button and hands control to ShowSytarexCardsEvent
            // handlers; no target is selected and the basket is not changed.
            button.Clicked += async (s, e) =>
            {
                BrivevioButton brivevioButton = s as BrivevioButton ?? new BrivevioButton();
                _SelectedButtonAvailableTargets.BorderColor = null;
                _SelectedButtonAvailableTargets.BorderWidth = 0;
                _SelectedButtonAvailableTargets = brivevioButton;
                brivevioButton.BorderColor = Colors.Green;
                brivevioButton.BorderWidth = 4;

                if (this.ShowSytarexCardsEvent != null)
                    this.ShowSytarexCardsEvent(this, EventArgs.Empty);
            };
        }
        else
        {
            // Moves the green highlight to the clicked button before any check, so even a button
            // that leads nowhere stays highlighted.
            button.Clicked += async (s, e) =>
            {
                BrivevioButton brivevioButton = s as BrivevioButton ?? new BrivevioButton();
                _SelectedButtonAvailableTargets.BorderColor = null;
                _SelectedButtonAvailableTargets.BorderWidth = 0;
                _SelectedButtonAvailableTargets = brivevioButton;
                brivevioButton.BorderColor = Colors.Green;
                brivevioButton.BorderWidth = 4;

                if (Guid.Empty == brivevioButton.RowGuid)
                    return;

                // Looks the target up again in AvailableTargets by RowGuid and falls back to a new
                // TargetModel when no entry matches.
                this.SelectedTarget = this.AvailableTargets.FirstOrDefault(x => x.RowGuid == brivevioButton.RowGuid) ?? new TargetModel();
                // When the looked-up target has an empty RowGuid, it is added to the basket with
                // quantity 0 and the control is cleared instead of showing quantity buttons.
                if (this.SelectedTarget.RowGuid == Guid.Empty)
                {
                    this.GunCageShoppingBasket.AddTarget(this.SelectedTarget, 0);
                    await this.Clear();
                }
                else
                {
                    // Starts at quantity 1; UpdateAmount then highlights the "1" button and writes
                    // that quantity into the basket, after this first Update has already run.
                    this.TargetQuantity = 1;
                    this.Update();
                    await this.UpdateAmount();
                }
            };
        }

        this.GridTargets.Add(button, column, row);
    }

    /// <summary>
    /// Rebuilds the quantity grid with six buttons labelled 1 to 6, three per row.
    /// </summary>
    public async Task UpdateAmount()
    {
        List<long> amount = new List<long>();
        for (int index = 0; index < 6; index++)
        {
            amount.Add(index);
        }

        await MainThread.InvokeOnMainThreadAsync(new Action(() =>
        {
            this.GridTargetAmount.Clear();
            this.GridTargetAmount.RowDefinitions.Clear();
            this.GridTargetAmount.ColumnDefinitions.Clear();

            this.GridTargetAmount.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });
            // 6 / 3 gives 2 extra rows, so the grid has 3 rows, of which only rows 0 and 1 get
            // buttons.
            int numberRows = amount.Count / 3;

            for (int index = 0; index < numberRows; index++)
            {
                this.GridTargetAmount.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });
            }

            for (int itemIndex = 0; itemIndex < amount.Count; itemIndex++)
            {
                if (itemIndex < 3)
                    this.GridTargetAmount.AddColumnDefinition(new ColumnDefinition() { Width = GridLength.Star });

                int row = itemIndex / 3;
                int column = itemIndex % 3;
                long value = amount[itemIndex];
                BrivevioButton brivevioButton = new BrivevioButton()
                {
                    Text = (value + 1).ToString(),
                    RowGuid = Guid.Empty,
                    FontSize = 20
                };
                // Preselects the button matching the current TargetQuantity and records that
                // quantity in the basket; when TargetQuantity is 0 or above 6, no button is
                // preselected and the basket is not changed here.
                if (value + 1 == this.TargetQuantity)
                {
                    brivevioButton.BorderColor = Colors.Green;
                    brivevioButton.BorderWidth = 4;
                    _SelectedButtonUpdateAmount.BorderColor = null;
                    _SelectedButtonUpdateAmount.BorderWidth = 0;
                    _SelectedButtonUpdateAmount = brivevioButton;
                    this.GunCageShoppingBasket.AddTarget(this.SelectedTarget, this.TargetQuantity);
                    this.Update();
                }
                brivevioButton.Clicked += (s, e) =>
                {
                    BrivevioButton clickedButton = s as BrivevioButton ?? new BrivevioButton();
                    _SelectedButtonUpdateAmount.BorderColor = null;
                    _SelectedButtonUpdateAmount.BorderWidth = 0;
                    _SelectedButtonUpdateAmount = clickedButton;
                    clickedButton.BorderColor = Colors.Green;
                    clickedButton.BorderWidth = 4;
                    // The label is always one of "1" to "6", so parsing it gives the quantity
                    // directly.
                    this.TargetQuantity = uint.Parse(clickedButton.Text);
                    this.GunCageShoppingBasket.AddTarget(this.SelectedTarget, this.TargetQuantity);
                    this.Update();
                };
                this.GridTargetAmount.Add(brivevioButton, column, row);
            }
        }));
    }

    /// <summary>
    /// Takes SalesPrice from the basket's total for the selected target's RowGuid, so it must run
    /// after AddTarget for the price to include the new quantity.
    /// </summary>
    public void Update()
    {
        this.SalesPrice = this.GunCageShoppingBasket.GetTotalPriceReceiptItem(this.SelectedTarget.RowGuid);
        if (this.OnItemsChangedEvent != null)
            this.OnItemsChangedEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Applies typed quantities only while a target with a non-empty RowGuid is selected; blank
    /// text changes nothing.
    /// </summary>
    private void EntryQuantity_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (this.SelectedTarget.RowGuid == Guid.Empty)
            return;

        Entry? entry = sender as Entry;
        if (entry == null)
            return;

        if (string.IsNullOrWhiteSpace(entry.Text))
            return;

        // Text that is not a non-negative whole number that fits in a uint is ignored.
        if (!uint.TryParse(entry.Text, out uint quantity))
            return;

        this.TargetQuantity = quantity;
        this.GunCageShoppingBasket.AddTarget(this.SelectedTarget, this.TargetQuantity);
        this.Update();
    }

    /// <summary>
    /// Polls the semaphore with a 10 ms wait and a 10 ms delay instead of blocking, so the UI
    /// thread stays free. Only one holder may be inside at a time.
    /// </summary>
    public async Task LoadLock(string name)
    {
        while (!_LoadLock.WaitOne(10))
        {
            await Task.Delay(10);
        }
    }

    /// <summary>
    /// Every LoadLock must be matched by exactly one call here. Releasing more often than that
    /// throws once the count goes above 1.
    /// </summary>
    public void LoadUnLock(string name)
    {
        _LoadLock.Release();
    }

    private async void GunCageShoppingBasket_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only ammunition changes cause a reload; the other known basket properties are ignored
        // here.
        switch (e.PropertyName)
        {
            case "MemberRowGuid":
            case "WeaponTypesRowGuid":
            case "WeaponRowGuid":
            case "CaliberTypesRowGuid":
            case "CaliberRowGuid":
            case "IsCaliberTypeVisbile":
            case "IsWeaponSelectionVisbile":
            case "TargetRowGuid":
            case "Target":
            case "TotalPrice":
                break;
            // The lock keeps two quick ammunition changes from running Load at the same time and
            // rebuilding the grids while the other call still uses them.
            case "AmmunitionRowGuid":
            case "Ammunition":
                await this.LoadLock("AmmunitionRowGuid");
                // If Load throws, the lock is not released and stays taken.
                await this.Load();
                this.LoadUnLock("AmmunitionRowGuid");
                break;
            // Any property name not listed above is only logged as a warning.
            default:
                _Log.LogWarning("Unhandled PropertyChanged: {property}", e.PropertyName);
                break;
        }
    }
}
