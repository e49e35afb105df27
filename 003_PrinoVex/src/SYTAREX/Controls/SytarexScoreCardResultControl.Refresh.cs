/*
 * Refreshes the score card: it takes the load semaphore, sets the card text, clears the card when
 * no row is selected, and otherwise loads the matching basket result.
 */
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexScoreCardResultControl
{
    private async Task RefreshCardAsync()
    {
        await LockLoad();

        SetCardText();
        if (!SaleMode)
        {
            ButtonHandOutIsVisible = false;
            LabelScoreIsVisible = false;
        }

        if (Guid.Empty == SytarexCardRowGuid)
        {
            await ClearCard();
            return;
        }

        // When several results match, each overwrites the score, so the last one wins.
        foreach (SytarexResults sytarexResult in GunCageShoppingBasket.SytarexResults.Where(IsCurrentSytarexResult))
            SytarexScore = SytarexScoreCardResultModel.FromDatabaseModel(sytarexResult);

        // The label shows exactly when the hand-out button is hidden.
        LabelScoreIsVisible = !ButtonHandOutIsVisible;
    }

    private async Task LockLoad()
    {
        // Tries the semaphore for 1 ms, then awaits 100 ms before retrying rather than blocking.
        while (!_SempaphoreSlim_Load.Wait(1))
            await Task.Delay(100);
    }
}
