/*
 * Adds canteen products to the shopping basket, first checking the requested amount against the
 * item's stock plus what the basket already holds. A product button's handler adds one unit at a
 * time, hides the button once no further unit fits, and then sets a delay on _TriggerFocusBarcode.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrinoVex.Canteen.Args;
using PrinoVex.Canteen.Models;
using PrinoVex.Database.Models;
using PrinoVex.CustomControls;

namespace PrinoVex.Canteen.Controls;

public partial class CanteenSalesControl : ContentView
{
    public async Task<bool> TryAddProduct(Guid canteenItemRowGuid, uint amount)
    {
        CanteenItems canteenItem;
        canteenItem = await App.Engine.Database.GetCanteenItemByGuid(canteenItemRowGuid);
        var canteenMetaData = new CanteenMetaData()
        {
            ItemGuid = canteenItemRowGuid,
        };
        uint itemsInBasket = CanteenShoppingBasket.GetItemQuantity(canteenItemRowGuid);
        // A stock Amount of zero skips the limit; for example, stock 5 with 3 in the basket allows
        // adding 2.
        if (canteenItem.Amount == 0 || itemsInBasket + amount <= canteenItem.Amount)
        {
            await CanteenShoppingBasket.AddItemAsync(canteenItem, amount, JsonConvert.SerializeObject(canteenMetaData));
        }
        else
        {
            // The alert runs on the main thread, and nothing is added.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await App.Page.DisplayAlertAsync("Foutmelding", $"Er kunnen niet meer dan {canteenItem.Amount} stuks van dit product worden toegevoegd aan het winkelmandje. Er is onvoldoende voorraad om meer items toe te voegen.", "OK");
            });
            return false;
        }
        // True only when stock is limited and room remains; stock 5, basket 3, adding 2 returns
        // false.
        return canteenItem.Amount != 0 && itemsInBasket + amount < canteenItem.Amount;
    }

    private async void OnProductSelectedHandler(object sender, ProductSelectedEventArgs args)
    {
        {
            // An exact type match, so subclasses of BrivevioButton are ignored.
            if (sender.GetType() == typeof(BrivevioButton))
            {
                var source = sender as BrivevioButton;
                {
                    var result = await TryAddProduct(args.ProductGuid, 1);
                    if (!result)
                    {
                        source.IsVisible = false;
                    }
                    // Runs whether or not the add succeeded.
                    _TriggerFocusBarcode.SetDelay(250);
                }
            }
        }
    }
}
