/*
 * Loads today's sales records from the database, converts each to a ReceiptItem and fills the
 * bindable ReceiptItemList shown by a list view. The list is shown only when at least one row was
 * loaded, and MemberData is reset to an empty instance after each load. The database's
 * sales-changed and shutdown events are subscribed and unsubscribed as a pair. Unsubscribing also
 * starts LocalDisposing on a background task that is not awaited.
 */
using System.Collections.ObjectModel;
using PrinoVex.Database.Utilities;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage.Controls;

public partial class SalesOverviewCompactControl : ContentView
{
    #region 'BindableProperty' definitions
    /// <summary>
    /// ReceiptItemProperty region
    /// </summary>
    public static readonly BindableProperty ReceiptItemModelProperty = BindableProperty.Create(
        "ReceiptItemList",
        typeof(ObservableCollection<ReceiptItem>),
        typeof(SalesOverviewCompactControl),
        new ObservableCollection<ReceiptItem>());

    /// <summary>
    /// Backed by ReceiptItemModelProperty, which is registered under the name "ReceiptItemList" so
    /// XAML bindings to this name resolve to it.
    /// </summary>
    public ObservableCollection<ReceiptItem> ReceiptItemList
    {
        get => (ObservableCollection<ReceiptItem>)GetValue(ReceiptItemModelProperty);
        set => SetValue(ReceiptItemModelProperty, value);
    }
    public static readonly BindableProperty MemberDataProperty = BindableProperty.Create(
        "MemberData",
        typeof(MemberData),
        typeof(SalesOverviewCompactControl),
        default(MemberData));

    public MemberData MemberData
    {
        get => (MemberData)GetValue(MemberDataProperty);
        set => SetValue(MemberDataProperty, value);
    }

    #endregion AttributeProperty

    /// <summary>
    /// Token source and task for the running background load; cancelling the source stops the load
    /// loop at its next check.
    /// </summary>
    private CancellationTokenSource _SalesDataChangedTaskToken;
    private Task _SalesDataChangedTask;

    private void RegisterEventHandlers()
    {
        App.Engine.Database.OnSalesDataChanged += Database_OnSalesDataChanged;
        App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
    }
    private void UnregisterEventHandlers()
    {
        App.Engine.Database.OnSalesDataChanged -= Database_OnSalesDataChanged;
        App.Engine.Database.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
        // LocalDisposing runs on the thread pool and is not awaited, so unsubscribing returns at
        // once.
        Task.Run(LocalDisposing).Forget();
    }

    private async Task LoadDuplicateDataFromDatabase(CancellationToken token)
    {
        // Today's date is formatted by ToProDataFormat and used as the text filter for the sales
        // query.
        var dateString = DateTime.Now.Date.ToProDataFormat();
        var result = await App.Engine.Database.GetSalesData(filterDate: dateString);
        var dialysis = new ReceiptItem();
        // Cleared before adding, so each load replaces the previous rows instead of appending to
        // them.
        ReceiptItemList.Clear();
        foreach (var data in result)
        {
            // Checked before each conversion, so rows already added stay in the list after a
            // cancel.
            if (token.IsCancellationRequested)
                break;
            var item = await dialysis.Convert(data);
            ReceiptItemList.Add(item);
            // Shown while rows are added; once the loop ends it stays visible only if rows
            // were added.
            ListReceiptItems.IsVisible = true;
        }

        MemberData = new MemberData();
        // For example, a day with zero sales leaves the loop unrun and hides the list.
        ListReceiptItems.IsVisible = ReceiptItemList.Count > 0;
    }
}
