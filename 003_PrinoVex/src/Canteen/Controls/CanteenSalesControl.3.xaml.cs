/*
 * Routes canteen sales input into the shopping basket: amounts chosen in a picker, scanned
 * barcodes and taps on basket rows. An item is added through AddToShoppingBasket, and
 * AddToShoppingBasketComplete runs only when that call returns true. A scanned item is also posted
 * to Firebase as current balance. Tapping a basket row removes it and reopens the favourites
 * control for that product.
 */
#nullable disable
using PrinoVex.Canteen.Args;
using PrinoVex.Canteen.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Syncfusion.Maui.ListView;
using System;

namespace PrinoVex.Canteen.Controls
{
    public partial class CanteenSalesControl : ContentView
    {


        private async void ProductAmountSelected(object sender, ProductSelectedEventArgs args)
        {
            // If the add returns false, completion is skipped and the view is left unchanged.
            if (await AddToShoppingBasket(args.CanteenItemRowGuid, args.Amount))
            {
                AddToShoppingBasketComplete();
            }
        }

        /// <summary>
        /// CodeScanned Event Control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CodeScannedTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                // Whitespace is trimmed so padded scanner input still matches, and the callback
                // runs with the matched item.
                await App.Engine.Database.FindCanteenBarcode(e.NewTextValue.Trim(),
                async (canteenItem) =>
                {
                    //onbeschikbaar kantine product mag niet verkocht worden.
                    if (!(await App.Engine.Database.CheckAvailibilityOfCanteenItem(canteenItem.RowGuid)))
                    {
                        await (await PopupButtonMessage.ShowPopupAsync("Kantine saldo", "Item is niet beschikbaar", "OK")).Popup();
                        return;
                    }

                    // A scan always adds one unit, and Firebase is updated only after the basket
                    // accepts it.
                    if (await AddToShoppingBasket(canteenItem.RowGuid, 1))
                    {
                        AddToShoppingBasketComplete();
                        await AddCanteenAmountToFirebase(canteenItem.RowGuid, 1, AmountType.CurentBalance);
                    }

                });
            }
        }

        /// <summary>
        /// CanteenItemPressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void cmdCanteenItemPressed(object sender, TappedEventArgs args)
        {
            SfListView listView = sender as SfListView;

            if (listView is null)
            {
                return;
            }

            // If no ReceiptItem is selected, an empty one is used, so the steps below run on
            // default metadata.
            ReceiptItem receiptItem = listView.SelectedItem as ReceiptItem ?? new ReceiptItem();

            CanteenShoppingBasket.RemoveProduct(receiptItem);

            CanteenMetaData meta = (receiptItem.MetaData is null ? null : JsonConvert.DeserializeObject<CanteenMetaData>(receiptItem.MetaData)) ?? new CanteenMetaData();

            CanteenItems canteenItems = await App.Engine.Database.GetCanteenItemByGuid(meta.ItemGuid);


            // The count is taken after the removal above, so the tapped row is no longer included.
            CanteenShoppingBasket.CountItems(meta.CanteenItemRowGuid, out uint countProductInBasket);

            // More can be added only while stock exceeds the basket count: with Amount 5, a basket
            // count of 3 gives true and 5 gives false.
            await CanteenFavoriteItemsCtrl.Show(meta.CanteenItemRowGuid, canteenItems.Amount > 0 && countProductInBasket < canteenItems.Amount);


        }

        private async void SetClubAddress()
        {
            // The zip code and city are joined with one space into a single display line.
            ZipCity = App.Engine.ClubSettings.ZipCode + " " + App.Engine.ClubSettings.City;
            Address = App.Engine.ClubSettings.Address;
        }
    }
}
