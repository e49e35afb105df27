using System.Collections.ObjectModel;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage.Controls;

public partial class SalesOverviewCompactControl : ContentView
{
    private readonly ILogger<SalesOverviewCompactControl> _Log = App.Logger.CreateLogger<SalesOverviewCompactControl>();
    /// <summary>
    /// The default collection is created once here, so every control that never sets
    /// ReceiptItemList shares that same instance.
    /// </summary>
    public static readonly BindableProperty ReceiptItemModelProperty = BindableProperty.Create(propertyName: "ReceiptItemList", returnType: typeof(ObservableCollection<ReceiptItem>), declaringType: typeof(SalesOverviewControl), defaultValue: new ObservableCollection<ReceiptItem>(), defaultBindingMode: BindingMode.TwoWay);
    public static readonly BindableProperty MemberDataProperty = BindableProperty.Create(propertyName: "MemberData", returnType: typeof(MemberData), declaringType: typeof(SalesOverviewControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

    private Task _SalesDataChangedTask = Task.CompletedTask;
    private CancellationTokenSource _SalesDataChangedTaskToken = new();

    public ObservableCollection<ReceiptItem> ReceiptItemList
    {
        get => (ObservableCollection<ReceiptItem>)GetValue(ReceiptItemModelProperty);
        set => SetValue(ReceiptItemModelProperty, value);
    }

    public MemberData MemberData
    {
        get => (MemberData)GetValue(MemberDataProperty);
        set => SetValue(MemberDataProperty, value);
    }

    public SalesOverviewCompactControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A new handler means the control is being attached: handlers are registered and a fresh
    /// load starts. A handler removed unregisters this instance from the database events.
    /// </summary>
    protected override void OnHandlerChanging(HandlerChangingEventArgs args)
    {
        if(args.NewHandler is not null)
        {
            // A load still running gets cancelled, and its token is replaced so the new load does
            // not start already cancelled.
            if(_SalesDataChangedTask.IsCompleted is false)
            {
                // Cancel a possibly running task
                _SalesDataChangedTaskToken.Cancel();

                // Create a new cancellation token
                _SalesDataChangedTaskToken = new CancellationTokenSource();
            }

            RegisterEventHandlers();

            // And start a task that reloads the data from the database
            _SalesDataChangedTask = Task.Run(async () => await Load(_SalesDataChangedTaskToken.Token), _SalesDataChangedTaskToken.Token);
        }
        else
        {
            // Unregister *this* instance from the event
            UnregisterEventHandlers(App.Engine.Database);
        }

        base.OnHandlerChanging(args);
    }

    private void RegisterEventHandlers()
    {
        App.Engine.Database.OnSalesDataChanged += Database_OnSalesDataChanged;
        App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
    }

    private void UnregisterEventHandlers(DatabaseEngine database)
    {
        database.OnSalesDataChanged -= Database_OnSalesDataChanged;
        database.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;

        // Stop a possibly running load
        Task.Run(() => _SalesDataChangedTaskToken.Cancel()).Forget();
    }

    /// <summary>
    /// A sale booked anywhere reloads the list; a load still running is cancelled first.
    /// </summary>
    private void Database_OnSalesDataChanged(DatabaseEngine source, EventArgs args)
    {
        _SalesDataChangedTaskToken.Cancel();
        _SalesDataChangedTaskToken = new CancellationTokenSource();
        _SalesDataChangedTask = Task.Run(async () => await Load(_SalesDataChangedTaskToken.Token), _SalesDataChangedTaskToken.Token);
    }

    private void Engine_OnDatabaseShutdown(DatabaseEngine database, EventArgs args)
    {
        UnregisterEventHandlers(database);
    }

    /// <summary>
    /// Loads only today's sales, from midnight of DateTime.Now.Date. The list is cleared before the
    /// first item arrives, so no sales leaves it empty.
    /// </summary>
    private async Task Load(CancellationToken token)
    {
        // Get the data
        var SalesData = await App.Engine.Database.GetSalesData(DateTime.Now.Date, false);

        // Create a 'converter'
        var Convert = new ReceiptItem();

        // Then update this view
        ReceiptItemList.Clear();

        // And convert the database model to UI model
        foreach(var item in SalesData)
        {
            var Item = await ReceiptItem.FromItem(item);

            // Add to the sales list
            ReceiptItemList.Add(Item);

            // Make sure its okay to continue
            if(token.IsCancellationRequested) break;
        }
    }

    private async void SalesOverviewListViewItem_ItemSelectionChanged(object? sender, ItemSelectionChangedEventArgs e)
    {
        if(e.AddedItems is null)
        {
            MemberData = new MemberData();
            listViewReceipt.IsVisible = false;
            return;
        }

        foreach(ReceiptItem item in e.AddedItems)
        {
            if(_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation(item.LineItemName);
            }

            // Lines without a linked member are logged but show no member details.
            if(item.MemberRowGuid == Guid.Empty) continue;

            var Member = await App.Engine.Database.GetMemberDataByMemberGuid(item.MemberRowGuid);

            MemberData = await MemberData.Create(Member);

            MemberOverviewCtrl.IsVisible = true;

            // Each selected member stays visible for 3 seconds in turn, so selecting two members
            // takes about 6 seconds.
            await Task.Delay(3000);
            MemberOverviewCtrl.IsVisible = false;
        }
    }
}
