/*
 * Fills the ammunition list with items for sale, either all of them or only those matching the
 * basket's caliber. A timer tick waits out a countdown before searching the entered barcode, and
 * keeps the search entry focused.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.GunCage.Controls;


public partial class MunitionHandoutControl : ContentView
{
    private async Task LoadData()
    {
        await MainThread.InvokeOnMainThreadAsync(() => AmmunitionCollectionView.Clear());

        var ammunitionForSale = new List<Ammunition>();
        // An empty caliber guid means no caliber is chosen, so the unfiltered query is used.
        if (Guid.Empty == GunCageShoppingBasket.CaliberRowGuid)
            ammunitionForSale = await App.Engine.Database.GetAmmunitionForSale(false);
        else
            ammunitionForSale = await App.Engine.Database.GetAmmunitionForSaleByCaliber(GunCageShoppingBasket.CaliberRowGuid);

        // add Ammunition for sale
        foreach (var item in ammunitionForSale)
        {
            var ammunitionForSaleModel = new AmmunitionModel();
            AmmunitionCollectionView.Add(await ammunitionForSaleModel.FillModel(item));
        }

        await MainThread.InvokeOnMainThreadAsync(ShowAmmunitionCollection);
    }

    private async Task<bool> TryEnterLoadLock()
    {
        // Waits at most 50 ms for the handle and returns false on timeout instead of blocking.
        if (_LoadLock.WaitOne(50))
            return true;

        return false;
    }

    private async void BarcodeTimer_Tick(object? sender, EventArgs e)
    {
        // Starting from 5, five ticks count down to 0. The sixth tick searches if text is present,
        // otherwise it only resets the countdown to 5.
        if (_BarcodeTimeOutCounter > 0)
        {
            _BarcodeTimeOutCounter--;
        }
        else if (string.IsNullOrWhiteSpace(EntrySearchProduct.Text))
        {
            _BarcodeTimeOutCounter = 5;
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(SearchBarcodeProduct);
            _BarcodeTimeOutCounter = 5;
        }

        if (!EntrySearchProduct.IsFocused)
            await MainThread.InvokeOnMainThreadAsync(FocusSearchProduct);
    }
}
