/*
 * Shows today's sales in a list and reloads them whenever the database raises its sales-changed
 * event. The constructor starts the first load on a background task and then subscribes to the
 * database's sales-changed and shutdown events. Each change event cancels a load that is still
 * running, swaps in a fresh token source and starts a new load. On shutdown both handlers are
 * removed and the current token is cancelled. Selecting a receipt row looks up its member and
 * shows the member overview for three seconds.
 */
using System.Collections.ObjectModel;
using PrinoVex.Controls;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage.Controls;

public partial class SalesOverviewControl : ContentView
{
    #region 'BindableProperty' definitions
    /// <summary>
    /// ReceiptItemProperty region
    /// </summary>
    public static readonly BindableProperty ReceiptItemModelProperty = BindableProperty.Create(
        "ReceiptItemList",
        typeof(ObservableCollection<ReceiptItem>),
        typeof(SalesOverviewControl),
        new ObservableCollection<ReceiptItem>(),
        BindingMode.TwoWay);

    public ObservableCollection<ReceiptItem> ReceiptItemList
    {
        get => (ObservableCollection<ReceiptItem>)GetValue(ReceiptItemModelProperty);
        set => SetValue(ReceiptItemModelProperty, value);
    }

    /// <summary>
    /// MemberData region
    /// </summary>
    public static readonly BindableProperty MemberDataProperty = BindableProperty.Create(
        "MemberData",
        typeof(MemberData),
        typeof(SalesOverviewControl),
        default(MemberData),
        BindingMode.TwoWay);

    public MemberData MemberData
    {
        get => (MemberData)GetValue(MemberDataProperty);
        set => SetValue(MemberDataProperty, value);
    }

    #endregion

    private readonly ILogger<SalesOverviewControl> _Log;
    private Task _SalesDataChangedTask;
    private CancellationTokenSource _SalesDataChangedTaskToken;

    /// <summary>
    /// Both handlers must be removed again in UnregisterEventHandlers, since the database engine
    /// holds a reference to this control while subscribed.
    /// </summary>
    /// <summary>
    /// Shows today's sales and follows every change to them.
    /// </summary>
    public SalesOverviewControl()
    {
        // Must run first so that named elements such as listViewReceipt and MemberOverviewCtrl
        // exist before any handler touches them.
        InitializeComponent();
        _Log = App.Logger.CreateLogger<SalesOverviewControl>();
        _SalesDataChangedTaskToken = new CancellationTokenSource();
        // The first load starts before the handlers are subscribed. A change event that arrives
        // while it runs finds it incomplete and cancels it.
        _SalesDataChangedTask = Task.Run(async () => await Load(_SalesDataChangedTaskToken.Token));
        RegisterEventHandlers();
    }

    /// <summary>
    /// Cancels only the source currently held in the field, so only the load holding that token
    /// stops.
    /// </summary>
    private void LocalDisposing() => _SalesDataChangedTaskToken.Cancel();

    private void RegisterEventHandlers()
    {
        App.Engine.Database.OnSalesDataChanged += Database_OnSalesDataChanged;
        App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
    }

    private void UnregisterEventHandlers()
    {
        App.Engine.Database.OnSalesDataChanged -= Database_OnSalesDataChanged;
        App.Engine.Database.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
        Task.Run(LocalDisposing).Forget();
    }

    private void Engine_OnDatabaseShutdown(DatabaseEngine sender, EventArgs args)
    {
        // Removes both handlers and, through UnregisterEventHandlers, cancels the running load.
        UnregisterEventHandlers();
    }

    private async void Database_OnSalesDataChanged(DatabaseEngine sender, EventArgs args)
    {
        // A cancelled source cannot be reset, so a new one is created whenever a running load is
        // cancelled; if the last load has finished, the existing source is reused.
        if (!_SalesDataChangedTask.IsCompleted)
        {
            _SalesDataChangedTaskToken.Cancel();
            _SalesDataChangedTaskToken = new CancellationTokenSource();
        }

        // Passing the token to Task.Run as well means a load cancelled before it is scheduled
        // never starts.
        _SalesDataChangedTask = Task.Run(async () => await Load(_SalesDataChangedTaskToken.Token), _SalesDataChangedTaskToken.Token);
    }

    private async Task Load(CancellationToken token)
    {
        // Queries by today's date at midnight; the false argument is passed through as given.
        var result = await App.Engine.Database.GetSalesData(DateTime.Now.Date, false);
        var receiptItem = new ReceiptItem();
        ReceiptItemList.Clear();
        foreach (var data in result)
        {
            // The token is checked after each add, so one more row is added after a cancel and
            // earlier rows remain.
            ReceiptItemList.Add(await ReceiptItem.FromItem(data));
            if (token.IsCancellationRequested)
                break;
        }
    }

    private async void ListViewTransactionOnSelectionChanged(object? sender, ItemSelectionChangedEventArgs e)
    {
        // A null AddedItems clears the member shown and hides the receipt list.
        if (e.AddedItems is null)
        {
            MemberData = new MemberData();
            listViewReceipt.IsVisible = false;
            return;
        }
        foreach (var item in e.AddedItems)
        {
            var receiptItem = (ReceiptItem)item;
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("{Name}", receiptItem.LineItemName);
            // Rows with no member Guid are skipped, so only receipts tied to a member open the
            // overview.
            if (Guid.Empty == receiptItem.MemberRowGuid)
                continue;
            var memberByLid = await App.Engine.Database.GetMemberDataByMemberGuid(receiptItem.MemberRowGuid);
            MemberData = await MemberData.Create(memberByLid);
            MemberOverviewCtrl.IsVisible = true;
            // Each selected item with a member is shown for 3000 ms in turn. For example, two such
            // items keep the overview up about six seconds, with the second member replacing the
            // first.
            await Task.Delay(3000);
            MemberOverviewCtrl.IsVisible = false;
        }
    }
}
