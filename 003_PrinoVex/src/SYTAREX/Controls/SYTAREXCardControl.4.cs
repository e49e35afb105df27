using PrinoVex.Models;
using System.Threading.Tasks;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    /// <summary>
    /// Clears all ten result panels one after another, awaiting each, so a panel starts clearing
    /// only after the previous one has finished.
    /// </summary>
    private async Task ClearScoreCardResultsForReloadAsync()
    {
        // If any ClearForReload throws, the panels after it are not cleared.
        await SytarexScoreCardResultCtrl1.ClearForReload();
        await SytarexScoreCardResultCtrl2.ClearForReload();
        await SytarexScoreCardResultCtrl3.ClearForReload();
        await SytarexScoreCardResultCtrl4.ClearForReload();
        await SytarexScoreCardResultCtrl5.ClearForReload();
        await SytarexScoreCardResultCtrl6.ClearForReload();
        await SytarexScoreCardResultCtrl7.ClearForReload();
        await SytarexScoreCardResultCtrl8.ClearForReload();
        await SytarexScoreCardResultCtrl9.ClearForReload();
        await SytarexScoreCardResultCtrl10.ClearForReload();
    }

    private static async void OnShoppingBasketChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SytarexCardControl)
        {
            // The "as" cast yields null when the new value is null or not a
            // GunCageShoppingBasketModel.
            var basket = newValue as GunCageShoppingBasketModel;
        }
    }
}
