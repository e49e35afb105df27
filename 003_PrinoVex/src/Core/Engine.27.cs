/*
 * Checks canteen stock against a fixed threshold. It loads every canteen item and the canteen
 * managers once, then builds one email message for each item at four units or fewer, addressed to
 * all managers.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Send;

namespace PrinoVex.Core;

internal partial class Engine
{
    private async Task OnMinimumStockReached()
    {
        List<CanteenItems> items = await App.Engine.Database.GetCanteenItems();
        // Fetched once before the loop, so every message shares the same recipient list.
        List<ShooterDataModel> managers = await App.Engine.Database.GetCanteenManagers();

        foreach (CanteenItems item in items)
        {
            // The limit is inclusive: an item with 4 units gets a message, one with 5 is skipped.
            if (item.Amount > 4)
            {
                continue;
            }

            // The subject and body embed the item's description and current amount.
            BrivevioEmailMessage msg = new BrivevioEmailMessage()
            {
                Subject = "Voorraadmelding kantinevoorraad: " + item.Description,
                Body = "De voorraad van: " + item.Description + " is onder de minimale voorraad gekomen. <br/><br/>Huidige voorraad: " + item.Amount + " stuks.<br/><br/>Gelieve tijdig nieuwe " + item.Description + " te bestellen / aan te vullen (FiFO => First In First Out). Dus alle nieuwe producten achter de oude producten zodat het oudste product als eerste wordt verkocht. Dit voorkomt producten die over de datum gaan.<br/><br/>",
                To = managers.Select(c => c.Mail).ToList(),
            };
        }
    }
}
