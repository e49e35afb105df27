/*
 * Keeps a receipt view in step with the shopping basket model given as binding context, and sends
 * typed search text to a host page for manual entry. Each binding context change moves the
 * collection subscription to the new basket's receipt items, and every change to that list
 * recomputes the total and the checkout button's visibility. The completion callback of a manual
 * entry request adds the article to the basket and schedules a refocus of the barcode field.
 */
namespace PrinoVex.Canteen.Controls;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Canteen.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Popup;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CanteenSalesControl : ContentView
{
    public static readonly BindableProperty ReceiptItemModelProperty;

    public static readonly BindableProperty CanteenShoppingBasketProperty;

    public static readonly BindableProperty SalesDateTextProperty;

    public static readonly BindableProperty TotalSalesProperty;

    public static readonly BindableProperty AddressProperty;

    public static readonly BindableProperty ZipCityProperty;

    private readonly TriggerOnDelayCompleted _TriggerFocusBarcode = null;
    private readonly TriggerOnDelayCompleted _TriggerClearBarcodeField = null;

    private void GridReceipt_Loaded(Object sender, EventArgs e)
    {
        ButtonCheckout.IsVisible = ReceiptItemList.Count() > 0;
    }
    protected override void OnBindingContextChanged()
    {
        CanteenShoppingBasketModel newValue = (CanteenShoppingBasketModel)BindingContext;

        // Unsubscribe from the previous basket's list first, or its changes would keep updating
        // this control.
        if (ReceiptItemList != null)
            ReceiptItemList.CollectionChanged -= ReceiptItemList_CollectionChanged;

        // Keeps the bindable basket property equal to the new binding context, including null.
        SetValue(CanteenShoppingBasketProperty, newValue);

        if (newValue != null)
        {
            ReceiptItemList = newValue.ReceiptItems;

            ReceiptItemList.CollectionChanged
                += ReceiptItemList_CollectionChanged;
        }

        base.OnBindingContextChanged();
    }


    private void ReceiptItemList_CollectionChanged(object sender,
        NotifyCollectionChangedEventArgs e)
    {

        ButtonCheckout.IsVisible = ReceiptItemList.Count() > 0;

        // The total is rebuilt from zero on every change: items priced 2.50 and 1.25 give 3.75.
        TotalSales = 0;

        IEnumerator<ReceiptItem> itemEnumerator = ReceiptItemList.GetEnumerator();

        try
        {
            while (itemEnumerator.MoveNext())
            {
                TotalSales += itemEnumerator.Current.TotalPrice;
            }
        }
        catch (Exception)
        {
        }
    }

    public event RequestTextEntryHandler RequestTextEntry;
    public event NextHandler Next;

    private void EntrySearchProduct_Loaded(
        object sender,
        EventArgs e
    )
    {
        EntrySearchProduct.Focus();
    }

    private async void EntrySearchProduct_TextChanged(
        object sender,
        TextChangedEventArgs args
    )
    {
        // A cleared field that does not have focus raises no request.
        if (EntrySearchProduct.Text == string.Empty && !EntrySearchProduct.IsFocused)
        {
            return;
        }

        // Cancels any pending barcode refocus while the user is typing.
        _TriggerFocusBarcode.Cancel();

        ManualEntryDataModel manualEntryData = new ManualEntryDataModel
        {
            Entry = EntrySearchProduct,
            Title = "Voer een omschrijving in...",
        };

        // Runs later, when the host page reports finished text: the article is set on the basket,
        // the field is cleared, and refocus is scheduled after a 250 delay.
        manualEntryData.OnTextEntryCompleted += async (sender, data) =>
        {
            var shoppingBasket = (CanteenShoppingBasketModel)BindingContext;

            shoppingBasket.AddArticle = data;

            EntrySearchProduct.Text = string.Empty;

            _TriggerFocusBarcode.SetDelay(250);
        };

        // Copied to a local so the null check and the call use the same handler.
        RequestTextEntryHandler eventHandler = RequestTextEntry;

        if (eventHandler is null)
        {
            return;
        }

        // The host page shows the keyboard; the article is added only through
        // OnTextEntryCompleted.
        eventHandler(this, manualEntryData);
    }
}
