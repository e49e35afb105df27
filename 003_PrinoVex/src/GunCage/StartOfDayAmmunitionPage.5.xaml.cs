/*
 * Prepares the start-of-day ammunition screen. It loads the ammunition for sale in order of barrel
 * weight, then stores the verified shopping basket in the page view model. After that, any basket
 * item whose amount exceeds the known stock of that ammunition is lowered to the stock level once
 * the user has acknowledged an alert. The result is true when these steps finish, or false if any
 * of them throws.
 */
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.Mink3.Controls;
using PrinoVex.Models;
using PrinoVex.Services.Administration;
using Syncfusion.Maui.Picker;
using ReceiptItem = PrinoVex.Models.ReceiptItem;

namespace PrinoVex.GunCage;

public partial class StartOfDayAmmunitionPage : ContentPage
{
	private async Task<bool> setupInformation()
    {
        try
        {
            await loadAmmo();

            await Task.Run(async () =>
            {
                // The verified basket replaces the view model's basket, and the churned flag is
                // reset after every verification.
                _PageViewModel.GunCageShoppingBasket = await App.Engine.Administration.VerifyShoppingBasket();
                _PageViewModel.GunCageShoppingBasketChurned = false;
            });

            // Each receipt item is matched to stored ammunition through its RowGuid.
            foreach (ReceiptItem _ri in _PageViewModel.GunCageShoppingBasket.ReceiptItems)
            {
                Ammunition? _tryFindAmumuntion =
                    await App.Engine.Database.GetAmmunitionByGuid(_ri.RowGuid);

                // A correction happens only when the stock is found, is positive and is below the
                // basket amount. For example, basket 50 and stock 30 becomes 30. Stock 0 or basket
                // 20 leaves the item unchanged.
                if (_tryFindAmumuntion is not null)
                    if (_tryFindAmumuntion.Amount > 0 && _ri.Amount > _tryFindAmumuntion.Amount)
                    {
                        // The alert is awaited before anything changes, so the user sees one alert
                        // for each corrected item.
                        await DisplayAlertAsync("Correcties doorvoeren",
                            "De hoeveelheid munitie in het winkelmandje die voor de verkoop klaarstaat wijkt af van de hoeveelheid munitie in uw magazijnvoorraad. De hoeveelheid in het winkelmandje wijkt dan ook af van het winkelmandje van andere posities, zoals schietbaan, administratelocatie. <br><br> Door dit bericht te bevestigen, wordt uw hoeveelheid in het winkelmandje gelijkgesteld aan de reëele voorraad. Maar er wordt geen munitie geschoten! Het is dan ook mogelijk dat door deze correctie er een tekort ontstaat in uw magazijn. Toch kunt u nu wel verkopen. <br><br> Neem contact op met de piketlocatie voor meer informatie. Bevestig dit bericht om verder te gaan naar het dagelijks opstarten van de magazijnvoorraad.", "Ok");

                        await Task.Run(async () =>
                        {
                            // The in-memory item is set first so that UpdateReceiptItem persists
                            // the corrected amount.
                            _ri.Amount = _tryFindAmumuntion.Amount;
                            await App.Engine.Administration.UpdateReceiptItem(
                                App.Engine.Administration.Instance, _ri, false);
                        });
                    }
            }

            return true;
        }
        catch (Exception _exception)
        {
            return false;
        }
    }	private async Task loadAmmo()
    {
        try
        {
            List<Ammunition> ammunitionStock = await App.Engine.Database.GetAmmunitionForSale(false);

            // Ascending barrel weight sets the order of the stock list.
            ammunitionStock = ammunitionStock.OrderBy(p => p.BarrelWeight).ToList();

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Task.Run(() =>
                {
                }).ConfigureAwait(false);
            });
        }
        catch (Exception _ex)
        {
        }
    }
}
