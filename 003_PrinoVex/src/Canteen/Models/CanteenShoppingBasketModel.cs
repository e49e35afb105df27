/*
 * Keeps a canteen basket of receipt lines for one member, with a running total. Every add, remove
 * or clear changes ReceiptItems and then calls UpdateTotalPrice, which rebuilds TotalPrice from
 * the lines. New lines take the current MemberRowGuid and logged-on user, so the member should be
 * set before items are added. Setting a different member raises OnMemberChanged on the main
 * thread.
 */
using System.Collections.ObjectModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
namespace PrinoVex.Canteen.Models;

public partial class CanteenShoppingBasketModel : ObservableObject
{
    public delegate void MemberChanged(CanteenShoppingBasketModel source, EventArgs args);

    public event MemberChanged OnMemberChanged;

    public ObservableCollection<ReceiptItem> ReceiptItems = new();

    [ObservableProperty]
    private Guid _memberRowGuid = Guid.Empty;

    [ObservableProperty]
    private double _totalPrice;

    partial void OnMemberRowGuidChanged(Guid value)
    {
        // The event is posted to the main thread so handlers may touch the UI, and it carries null
        // args.
        MainThread.BeginInvokeOnMainThread(() => OnMemberChanged?.Invoke(this, null));
    }

    public void Clear()
    {
        // Clearing the member fires OnMemberChanged when a member was set.
        MemberRowGuid = Guid.Empty;
        ReceiptItems.Clear();
        UpdateTotalPrice();
    }

    public async Task AddItemAsync(CanteenItems canteenItem, uint amount, string metaData = "")
    {
        var receiptItem = await ReceiptItem.FromItem(canteenItem, MemberRowGuid, App.Engine.LoggedOnUser.RowGuid, amount);
        receiptItem.MetaData = metaData;

        ReceiptItems.Add(receiptItem);
        UpdateTotalPrice();
    }

    /// <summary>
    /// A product typed by its name: the catalogue's product of that name goes in, one piece.
    /// </summary>
    public string AddArticle
    {
        // The task is discarded, so the line shows up after the setter returns and any exception
        // is lost.
        set => _ = AddArticleAsync(value);
    }

    private async Task AddArticleAsync(string lineItemName)
    {
        CanteenItems item = await App.Engine.Database.GetCanteenItemByLineItemNameAsync(lineItemName);
        // Unknown names are ignored. The metadata stores the catalogue guid, which GetItemQuantity
        // searches for later.
        if (item != null && item.RowGuid != Guid.Empty)
            await AddItemAsync(item, 1, Newtonsoft.Json.JsonConvert.SerializeObject(new CanteenMetaData { ItemGuid = item.RowGuid }));
    }

    public void AddDeposit(double amount)
    {
        // Only zero is skipped, so negative amounts still add a line.
        if (amount == 0)
            return;

        ReceiptItems.Add(new ReceiptItem
        {
            LineItemName = "Tegoed aanvullen",
            ItemType = ReceiptItem.eItemType.top_up_amount,
            Quantity = 1,
            PricePerItem = amount,
            MemberRowGuid = MemberRowGuid,
            LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid
        });

        UpdateTotalPrice();
    }

    public void RemoveItem(ReceiptItem item)
    {
        ReceiptItems.Remove(item);
        UpdateTotalPrice();
    }

    public void RemoveItem(Guid rowGuid)
    {
        var receiptItem = ReceiptItems.FirstOrDefault(r => r.RowGuid == rowGuid) ?? new ReceiptItem();
        // A missing row gives a placeholder, and this guard exits when its RowGuid is empty.
        if (receiptItem.RowGuid == Guid.Empty)
            return;

        ReceiptItems.Remove(receiptItem);
        UpdateTotalPrice();
    }

    public double GetItemTotalPrice(Guid rowGuid)
    {
        var receiptItem = ReceiptItems.FirstOrDefault(r => r.RowGuid == rowGuid);
        if (receiptItem == null)
            return 0;

        // For example, 2.50 × 3 gives 7.50, and an unknown guid gives 0.
        return receiptItem.PricePerItem * receiptItem.Quantity;
    }

    public void UpdateTotalPrice()
    {
        // The total restarts at zero and adds each line, so lines of 7.50 and 10 give 17.50.
        TotalPrice = 0;

        using var enumerator = ReceiptItems.GetEnumerator();
        while(enumerator.MoveNext())
        {
            var receiptItem = enumerator.Current;
            TotalPrice += receiptItem.TotalPrice;
        }        
    }

    public uint GetItemQuantity(Guid itemRowGuid)
    {
        // Lines whose metadata text contains the guid are counted. Two such lines of quantity 1
        // give 2.
        uint currentAmount = (uint)ReceiptItems.Where(w => w.MetaData.Contains(itemRowGuid.ToString())).Sum(s => (long)s.Quantity);

        return currentAmount;
    }
}
