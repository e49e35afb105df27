using Database.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send;
using Syncfusion.Maui.Popup;
using System.Runtime.CompilerServices;
using System.Text;
using static PrinoVex.Models.PrintManager;

namespace PrinoVex.GunCage;

public partial class StartOfDayAmmunitionPage : ContentPage
{
    /// <summary>
    /// Save all ammunition updates and close the start of day window
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void SavePageClicked(object sender, EventArgs e)
    {
        App.Engine.IsBusy = true;
        App.Engine.IsBusyMessage = "Wacht tot. de startstok klaar is...";

        var ammunitionStock = await App.Engine.Database.GetAmmunition();

        // Sorted by DisplayOrder so the reloaded list shows rows in display order.
        ammunitionStock = ammunitionStock.OrderBy(x => x.DisplayOrder).ToList();

        // Without a start-of-day change there is no reload, no e-mail, and the basket is kept; the
        // page only closes.
        if (changedAmmo) //start of day change?
        {
            // The report is built from the edited list before the list is reloaded.
            await SaveChangedAmmunition();

            Task saveAmmunition = MainThread.InvokeOnMainThreadAsync(async () =>
            {
                _PageViewModel.AmmunitionList.Clear();
                foreach (var item in ammunitionStock)
                    _PageViewModel.AmmunitionList.Add(await Models.AmmunitionModel.Convert(item));
            });

            //start of day loopt af
            await saveAmmunition;
        }

        await Task.Delay(200); //add delay for the rest call

        App.Engine.IsBusy = false;
        closeThisPopup?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Report the changed ammunition amounts by e-mail and clear the shopping basket
    /// </summary>
    private async Task<bool> SaveChangedAmmunition()
    {
        string text = "";
        // ToList takes a copy, so the loop does not walk the collection that is being refilled.
        foreach (var item in _PageViewModel.AmmunitionList.ToList())
        {
            var prevValue = await App.Engine.Database.GetAmmoByString(item.InternalID);

            // One line per type, e.g. "- X: Vorige aantal was: 50 -> nieuw aantal 40".
            text += $"- {item.ReceiptDetails}: Vorige aantal was: {prevValue.Amount} -> nieuw aantal {item.Amount}\n";
        }

        //E-mail rapport versturen
        await new MailTemplates().Send_SOD_AmmunitionChange(text);

        // The basket is emptied only after the mail call returns.
        await _PageViewModel.GunCageShoppingBasket.Clear(false);

        return true;
    }
}
