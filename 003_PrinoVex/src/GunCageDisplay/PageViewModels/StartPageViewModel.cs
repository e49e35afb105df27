/*
 * Backs a page showing a member, a selected weapon, a sales receipt and the state of a Mollie
 * payment. Member and weapon records are fetched by row GUID from the engine's database and
 * converted into display models, and receipt items replace the bound list. Payment updates are
 * applied on the UI thread and surface as events when the payment ends. The `[ObservableProperty]`
 * fields generate the bound properties that raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.GunCageDisplay.PageViewModels;

internal partial class StartPageViewModel : ObservableObject
{
    public delegate void OnTerminatedHandler(StartPageViewModel source, EventArgs e);
    public event OnTerminatedHandler? OnTerminated;

    public delegate void OnPaymentCompletedHandler(StartPageViewModel source, EventArgs e);
    public event OnPaymentCompletedHandler? OnPaymentCompleted;

    [ObservableProperty]
    private MemberData? _memberData;

    [ObservableProperty]
    private bool _memberOverviewCtrlIsVisible;

    [ObservableProperty]
    private WeaponsModel? _selectedWeapon;

    [ObservableProperty]
    private bool _salesReceiptCtrlIsVisible = false;

    [ObservableProperty]
    private string? _salesDateText;

    [ObservableProperty]
    private MolliePaymentUpdate _molliePaymentUpdate = new();

    public ObservableCollection<ReceiptItem> ReceiptItemList { get; set; } = new();

    public async Task LoadMemberDataAsync(Guid rowGuid)
    {
        var result = await App.Engine.Database.GetMemberDataByMemberGuid(rowGuid);
        // The lookup runs even for an empty GUID; only the overview's visibility depends on the
        // GUID.
        MemberData = await MemberData.Create(result);
        MemberOverviewCtrlIsVisible = rowGuid != Guid.Empty;
    }

    public async Task LoadReceiptItemsAsync(List<ReceiptItem> receiptItems)
    {
        // Clearing first makes each call replace the shown receipt instead of appending to it.
        ReceiptItemList.Clear();
        foreach (var item in receiptItems)
        {
            // This changes the caller's own item objects, not copies.
            item.LabelFontSize = 24d;
            ReceiptItemList.Add(item);
        }
        // An empty list hides the receipt control.
        SalesReceiptCtrlIsVisible = ReceiptItemList.Count > 0;

        return;
    }

    public async Task LoadWeaponAsync(Guid rowGuid)
    {
        var result = await App.Engine.Database.GetWeaponByGuid(rowGuid);
        SelectedWeapon = await WeaponsModel.Convert(result);
    }

    public async Task UpdatePaymentAsync(
        MolliePaymentUpdate molliePaymentUpdate)
    {
        // The update is queued for the main thread, so this method returns before it is applied
        // and before any event fires.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            // This is assigned before the events are raised, so handlers read the new update.
            MolliePaymentUpdate = molliePaymentUpdate;
            if (molliePaymentUpdate.Terminated)
            {
                OnTerminated?.Invoke(this, EventArgs.Empty);
            }

            // This is checked on its own, so one update can raise both events, with terminated
            // first.
            if (molliePaymentUpdate.PaymentCompleted)
            {
                OnPaymentCompleted?.Invoke(this, EventArgs.Empty);
            }
        });
    }
}
