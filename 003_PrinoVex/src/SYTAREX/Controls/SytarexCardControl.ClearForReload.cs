/*
 * Resets this card for a reload by clearing its ten score card result controls, and holds a static
 * change callback for the shopping basket value.
 */
using PrinoVex.Models;
using System.Threading.Tasks;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    private async Task ClearForReload()
    {
        // Each clear is awaited before the next starts, so the controls empty one at a time from 1
        // to 10, and an exception from one leaves the later ones uncleared.
        await SytarexScoreCardResultCtrl1.ClearCard();
        await SytarexScoreCardResultCtrl2.ClearCard();
        await SytarexScoreCardResultCtrl3.ClearCard();
        await SytarexScoreCardResultCtrl4.ClearCard();
        await SytarexScoreCardResultCtrl5.ClearCard();
        await SytarexScoreCardResultCtrl6.ClearCard();
        await SytarexScoreCardResultCtrl7.ClearCard();
        await SytarexScoreCardResultCtrl8.ClearCard();
        await SytarexScoreCardResultCtrl9.ClearCard();
        await SytarexScoreCardResultCtrl10.ClearCard();
    }

    private static async void OnShoppingBasketChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SytarexCardControl)
        {
            var basket = newValue as GunCageShoppingBasketModel;
        }
    }
}
