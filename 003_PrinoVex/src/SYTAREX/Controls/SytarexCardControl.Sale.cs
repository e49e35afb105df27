/*
 * Handles the caliber and card-sale steps of the card control. A chosen caliber sets
 * CaliberRowGuid. In sale mode, the card is then looked up for the current member, type and year;
 * otherwise readiness is rechecked. Handing out a card records a zero-score result and adds the
 * matching product to the shopping basket, then hides and clears the control.
 */
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;
using Microsoft.Maui.Controls;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    private async Task DoLoad(SytarexCaliberModel sytarexCaliber)
    {
        // A null caliber leaves CaliberRowGuid unchanged, whereas StartSale resets it.
        if (sytarexCaliber == null)
            return;

        CaliberRowGuid = sytarexCaliber.RowGuid;

        await CheckForReady();
    }

    private async void StartSale(SytarexCaliberModel sytarexCaliber)
    {
        // Clearing both guids here keeps a stale card from staying linked to a caliber that was
        // deselected.
        if (sytarexCaliber == null || sytarexCaliber.RowGuid == Guid.Empty)
        {
            CaliberRowGuid = Guid.Empty;
            SytarexCardRowGuid = Guid.Empty;
            return;
        }

        CaliberRowGuid = sytarexCaliber.RowGuid;

        if (SaleMode)
        {
            // The lookup keys on member, type, the chosen caliber and the current calendar year,
            // so the member and type guids must already be set.
            SytarexCards sytarexCard = await App.Engine.Database.GetSytarexCard(MemberDataRowGuid, SytarexTypeRowGuid, CaliberRowGuid, DateTime.Now.Year, 1);
            SytarexCardRowGuid = sytarexCard.RowGuid;
        }
        else
        {
            await CheckForReady();
        }
    }

    private static async void OnBindablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        SytarexCardControl control = bindable as SytarexCardControl;
    }

    private async void OnTarget(uint targetNumber)
    {
        // Each handed-out card gets a fresh result row with score 0, stamped with the hand-out
        // time and tied to the current card guid.
        SytarexResults sytarexResults = new SytarexResults()
        {
            RowGuid = Guid.NewGuid(),
            MemberRowGuid = MemberDataRowGuid,
            SytarexTypeRowGuid = SytarexTypeRowGuid,
            SytarexCardRowGuid = SytarexCardRowGuid,
            CardNumber = targetNumber,
            Score = 0,
            CardHandOutDate = DateTime.Now
        };
        GunCageShoppingBasket.AddSytarexResult(sytarexResults);

        // Card numbers below 6 are sold as the "SYTAREX competitiekaart" product; 6 and up as "Extra
        // competitiekaart". Each call adds one to the amount already in the basket, so handing out
        // card 3 when two are present sets it to 3.
        if (targetNumber < 6)
        {
            TargetModel target = TargetModel.Convert(await App.Engine.Database.GetTargetByName("SYTAREX competitiekaart"));
            uint amount = GunCageShoppingBasket.GetAmountPerUnitTarget(target) + 1;

            GunCageShoppingBasket.AddTarget(target, amount);
        }
        else
        {
            TargetModel target = TargetModel.Convert(await App.Engine.Database.GetTargetByName("Extra competitiekaart"));
            uint amount = GunCageShoppingBasket.GetAmountPerUnitTarget(target) + 1;

            GunCageShoppingBasket.AddTarget(target, amount);

            OnItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        // The control is hidden before Clear resets its state for the next sale.
        Show = false;

        Clear();
    }
}
