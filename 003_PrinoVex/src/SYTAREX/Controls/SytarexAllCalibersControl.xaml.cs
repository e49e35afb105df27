/*
 * A MAUI view that fills a calibre combo box and picks its selection. Load runs one call at a
 * time. It empties the list and selection, reads the sorted calibres from the database, and, once
 * both a member and a type Guid are set, keeps only the calibres on that member's cards of that
 * type for the current year. It then selects the only entry or the default calibre. Changing
 * either Guid reloads, changing the default reapplies the selection, and a user's pick is passed
 * on through SytarexCaliberChanged.
 */
using System.Collections.ObjectModel;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Database.Models;
using PrinoVex;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Inputs;
using System;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexAllCalibersControl : ContentView
{
    
    /// <summary>
    /// The creator gives each control its own collection, so Load never clears a list shared with
    /// another instance.
    /// </summary>
    public static readonly BindableProperty SytarexCaliberModelListProperty = BindableProperty.Create(
        nameof(SytarexCaliberModelList),
        typeof(ObservableCollection<SytarexCaliberModel>),
        typeof(SytarexAllCalibersControl),
        null,
        BindingMode.TwoWay,
        defaultValueCreator: bindable => new ObservableCollection<SytarexCaliberModel>());

    public static readonly BindableProperty SytarexCaliberSelectedItemProperty = BindableProperty.Create(
        nameof(SytarexCaliberSelectedItem),
        typeof(SytarexCaliberModel),
        typeof(SytarexAllCalibersControl),
        new SytarexCaliberModel(),
        BindingMode.TwoWay);

    /// <summary>
    /// Setting this Guid reloads the list, because the filter in FilterUsedCalibers depends on it.
    /// </summary>
    public static readonly BindableProperty MemberDataRowGuidProperty = BindableProperty.Create(
        nameof(MemberDataRowGuid),
        typeof(Guid),
        typeof(SytarexAllCalibersControl),
        null,
        BindingMode.TwoWay,
        propertyChanged: MemberDataRowGuidPropertyChanged);

    public static readonly BindableProperty SytarexTypeRowGuidProperty = BindableProperty.Create(
        nameof(SytarexTypeRowGuid),
        typeof(Guid),
        typeof(SytarexAllCalibersControl),
        null,
        BindingMode.TwoWay,
        propertyChanged: SytarexTypeRowGuidPropertyChanged);

    /// <summary>
    /// A new default only reapplies the selection without reloading, and it cannot replace a
    /// calibre that is already selected.
    /// </summary>
    public static readonly BindableProperty DefaultSytarexCaliberRowGuidProperty = BindableProperty.Create(
        nameof(DefaultSytarexCaliberRowGuid),
        typeof(Guid),
        typeof(SytarexAllCalibersControl),
        null,
        BindingMode.TwoWay,
        propertyChanged: DefaultSytarexCaliberRowGuidPropertyChanged);

    public ObservableCollection<SytarexCaliberModel> SytarexCaliberModelList
    {
        get => (ObservableCollection<SytarexCaliberModel>)GetValue(SytarexCaliberModelListProperty);
        set => SetValue(SytarexCaliberModelListProperty, value);
    }

    public SytarexCaliberModel SytarexCaliberSelectedItem
    {
        get => (SytarexCaliberModel)GetValue(SytarexCaliberSelectedItemProperty);
        set => SetValue(SytarexCaliberSelectedItemProperty, value);
    }

    public Guid MemberDataRowGuid
    {
        get => (Guid)GetValue(MemberDataRowGuidProperty);
        set => SetValue(MemberDataRowGuidProperty, value);
    }

    public Guid SytarexTypeRowGuid
    {
        get => (Guid)GetValue(SytarexTypeRowGuidProperty);
        set => SetValue(SytarexTypeRowGuidProperty, value);
    }

    public Guid DefaultSytarexCaliberRowGuid
    {
        get => (Guid)GetValue(DefaultSytarexCaliberRowGuidProperty);
        set => SetValue(DefaultSytarexCaliberRowGuidProperty, value);
    }

    public delegate void SytarexCaliberChangedHandler(SytarexAllCalibersControl source, SytarexCaliberModel sytarexCaliber);

    /// <summary>
    /// With a count of one, only one Load fills SytarexCaliberModelList at a time; the other
    /// triggers wait their turn.
    /// </summary>
    private readonly SemaphoreSlim _SempaphoreSlim_Load = new SemaphoreSlim(1, 1);

    public SytarexAllCalibersControl()
    {
        InitializeComponent();
        Loaded += SytarexAllCalibersControl_Loaded;
        Unloaded += SytarexAllCalibersControl_Unloaded;
    }

    private async void SytarexAllCalibersControl_Loaded(object? sender, EventArgs e)
    {
        // Loads on appear, also with no calibre chosen yet (a new type needs the list to choose
        // its default calibre from); the Guid properties trigger Load themselves when set.
        await Load();
    }

    private void SytarexAllCalibersControl_Unloaded(object? sender, EventArgs e)
    {
    }

    /// <summary>
    /// Raised from the combo box's SelectionChanged with the bound SytarexCaliberSelectedItem, not
    /// with the event arguments.
    /// </summary>
    public event SytarexCaliberChangedHandler? SytarexCaliberChanged;

    private async static void MemberDataRowGuidPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (SytarexAllCalibersControl)bindable;
        await control.Load();
    }

    private async static void SytarexTypeRowGuidPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (SytarexAllCalibersControl)bindable;
        await control.Load();
    }

    private async static void DefaultSytarexCaliberRowGuidPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (SytarexAllCalibersControl)bindable;
        // SetSelection only reads the list, so it needs no lock.
        control.SetSelection();
    }

    private void ComboBoxSytarexCaliber_SelectionChanged(object? sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        if (SytarexCaliberChanged != null)
        {
            SytarexCaliberChanged(this, SytarexCaliberSelectedItem);
        }
    }

    public async Task Load()
    {
        try
        {
            await LockLoad();

            comboBoxSytarexCaliber.SelectedIndex = -1; // Direct doorgeven van het geselecteerde item en daarna de selectie opnieuw doen lukt niet
            // A new model has an empty RowGuid, which SetSelection treats as no selection.
            SytarexCaliberSelectedItem = new();
            SytarexCaliberModelList.Clear();

            List<Caliber> items = await App.Engine.Database.GetCalibersAndSortAsync();
            // The filter uses the local clock's year, so cards from earlier years do not count.
            var sytarexYear = DateTime.Now.Year;

            items = await FilterUsedCalibers(items, sytarexYear);

            foreach (var item in items)
            {
                SytarexCaliberModel i = await SytarexCaliberModel.FromCaliber(item);
                SytarexCaliberModelList.Add(i);
            }

            // A single remaining calibre is chosen directly on the combo box, whatever the default
            // is.
            if (SytarexCaliberModelList.Count == 1)
            {
                comboBoxSytarexCaliber.SelectedItem = SytarexCaliberModelList[0];
            }

            SetSelection();
        }
        finally
        {
            UnlockLoad();
        }
    }

    private async Task LockLoad()
    {
        // The semaphore is polled with a 1 ms timeout, then the method yields for 100 ms, so the
        // UI thread is never blocked for long; the finally in Load always releases it.
        while (!_SempaphoreSlim_Load.Wait(1))
        {
            await Task.Delay(100);
        }
    }

    private void UnlockLoad()
    {
        _SempaphoreSlim_Load.Release();
    }

    protected override async void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // Assigning a new list triggers a full reload into that list.
        if (propertyName == SytarexCaliberModelListProperty.PropertyName)
        {
            await Load();
        }
        else if (propertyName == SytarexCaliberSelectedItemProperty.PropertyName)
        {
            // The call is queued on the main thread instead of running inside the property change
            // that triggered it.
            MainThread.BeginInvokeOnMainThread(() => SetSelection());
        }
    }

    private async Task<List<Caliber>> FilterUsedCalibers(List<Caliber> items, int sytarexYear)
    {
        // While either Guid is still empty, every calibre is offered unfiltered.
        if (SytarexTypeRowGuid == Guid.Empty || MemberDataRowGuid == Guid.Empty)
        {
            return items;
        }

        var usedCalibers = new List<Caliber>();

        var cards = await App.Engine.Database.GetSytarexCardByMemberRowGuid(MemberDataRowGuid, sytarexYear);

        cards = cards.Where(i => i.SytarexTypeRowGuid == SytarexTypeRowGuid).ToList();

        // Walking items rather than cards keeps the database order and adds a calibre once, even
        // if it is on several cards. For example, with items A, B and C and cards of this type for
        // C and A, the result is A and C.
        foreach (var item in items)
        {
            if (cards.Where(i => i.CaliberRowGuid == item.RowGuid && i.SytarexTypeRowGuid == SytarexTypeRowGuid).Count() > 0)
            {
                usedCalibers.Add(item);
            }
        }

        return usedCalibers;
    }

    /// <summary>
    /// Resets the selection and the list to select from (the SYTAREX card clears its calibre choices).
    /// </summary>
    public void Clear()
    {
        // The empty model set here queues SetSelection, but with an empty list the default is not
        // found and the selection stays empty.
        SytarexCaliberModelList.Clear();
        SytarexCaliberSelectedItem = new();
    }

    public void SetSelection()
    {
        // An existing selection always wins; the default is applied only while the selected item
        // has an empty RowGuid (or none: the combo box clears it when its index is reset).
        if ((SytarexCaliberSelectedItem?.RowGuid ?? Guid.Empty) != Guid.Empty)
        {
            return;
        }

        // If the default is not in the list, an empty model stands in.
        var sytarexCaliber = SytarexCaliberModelList.Where(i => i.RowGuid == DefaultSytarexCaliberRowGuid).FirstOrDefault() ?? new SytarexCaliberModel();

        // Assigning only on a real change prevents a loop: each assignment queues SetSelection
        // again through OnPropertyChanged. If both RowGuids are empty, nothing is set and the
        // chain stops.
        if ((SytarexCaliberSelectedItem?.RowGuid ?? Guid.Empty) != sytarexCaliber.RowGuid)
        {
            SytarexCaliberSelectedItem = sytarexCaliber;
        }
    }
    
} // End of class
