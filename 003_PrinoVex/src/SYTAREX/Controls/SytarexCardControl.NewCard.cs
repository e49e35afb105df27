/*
 * Creates a new card for this control's member, using the selected type and caliber, and can also
 * hand out and print the first card. The flow stops without saving if no caliber is selected or
 * the user declines the confirmation. The card is saved first, because the result record links to
 * the saved card's RowGuid.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.SYTAREX.Controls
{
    public partial class SytarexCardControl : ContentView
    {
        public async Task CreateNewCard()
        {
            // Without a selected caliber there is nothing to create, so no lookups or saves
            // happen.
            if (CaliberRowGuid == Guid.Empty)
                return;

            var sytarexType = await App.Engine.Database.GetSytarexTypesByRowGuid(SytarexTypeRowGuid);

            var caliber = await App.Engine.Database.GetCaliberByRowGuid(CaliberRowGuid);

            // Only types that allow several calibers show the confirmation; choosing "Terug"
            // returns false and aborts before saving.
            if (sytarexType.MultipleCalibersAllowed)
            {
                bool detailsCorrect = await App.Page.DisplayAlertAsync("SYTAREX kaart details...",
                    $"SYTAREX Type: {sytarexType.Name}\nKaliber: {caliber.Name}\nControleer de gegevens goed en wanneer deze kloppen klik op 'Verder'.",
                    "Verder", "Terug");
                if (!detailsCorrect)
                    return;
            }

            // The card is stamped with the current calendar year and numbered 1.
            var sytarexCard = new SytarexCards()
            {
                MemberRowGuid = MemberDataRowGuid,
                SytarexTypeRowGuid = sytarexType.RowGuid,
                CaliberRowGuid = caliber.RowGuid,
                SytarexYear = DateTime.Now.Year,
                SytarexCardNumber = 1,
            };

            // The returned card replaces the local one, so its RowGuid is what the result below
            // refers to.
            sytarexCard = await App.Engine.Database.SaveSytarexCards(sytarexCard, false);

            bool giveCardrAlongWithNewOne = await App.Page.DisplayAlertAsync("SYTAREX kaart uitgeven...", "Geeft u ook meteeen de eerste kaart mee aan de schutter?", "Ja", "Nee");

            if (giveCardrAlongWithNewOne == true)
            {
                var sytarexResult = new SytarexResults()
                {
                    MemberRowGuid = MemberDataRowGuid,
                    SytarexTypeRowGuid = sytarexType.RowGuid,
                    SytarexCardRowGuid = sytarexCard.RowGuid,
                    CardNumber = 1,
                    Score = 0,
                    CardHandOutDate = DateTime.Now,
                };

                await App.Engine.Database.SaveSytarexResults(sytarexResult, false);

                await App.Engine.Print(sytarexResult);

                // Set only when the first card was handed out and printed.
                _CardCompleted = true;
            }
        }
    }
}
