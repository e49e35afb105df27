/*
 * Loads this target's current result card and sets which controls show by comparing its card
 * number with the highest in stored and basket results.
 */
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Database;
using Microsoft.Maui.Controls;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexScoreCardResultControl : Grid
{
    public async Task LoadData()
    {
        var card = await App.Engine.Database.GetSytarexResultsCurrentAsync(SytarexCardRowGuid, TargetNumber);
        SytarexScore = SytarexScoreCardResultModel.FromDatabaseModel(card);

        var ExistingCards = await App.Engine.Database.GetResultsBySytarexCard(SytarexCardRowGuid);
        // Basket results whose CardNumber equals TargetNumber are added before the highest is
        // picked.
        foreach (var SytarexResultElement in from el in GunCageShoppingBasket.SytarexResults where TargetNumber == el.CardNumber select el)
        {
            ExistingCards.Add(SytarexResultElement);
        }

        // With no results the highest card is 0, so card 1 counts as next.
        var result = ExistingCards.OrderBy(f => f.CardNumber).LastOrDefault() ?? new SytarexResults() { CardNumber = 0 };

        // Example: highest 3 and this card 4 shows hand-out and hides the score.
        ButtonHandOutIsVisible = result.CardNumber + 1 == SytarexScore.CardNumber;
        LabelScoreIsVisible = !ButtonHandOutIsVisible;

        if (!ButtonHandOutIsVisible && SytarexScore.Score == 0)
        {
            // An unscored card with no hand-out date may still be handed out unless it is beyond
            // the next number.
            ButtonHandOutIsVisible = SytarexScore.CardHandOutDate <= DateTime.MinValue && !(result.CardNumber + 1 < SytarexScore.CardNumber);
            if (SytarexScore.CardHandOutDate.Date == DateTime.Now.Date)
                ButtonPrintAgainIsVisible = !ButtonHandOutIsVisible;
        }
    }
}
