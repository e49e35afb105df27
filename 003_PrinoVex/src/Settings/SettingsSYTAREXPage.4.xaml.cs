/*
 * Rewrites the caliber on the loaded member's SYTAREX cards that have the newly selected type,
 * then logs and saves each card. The member, new type and new caliber come from the page view
 * model, and while matching cards are processed, view-model selections are cleared when the new
 * choice has an empty id.
 */
using Microsoft.Extensions.Logging;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.ViewModels;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.ListView.Helpers;
using Syncfusion.Maui.Popup;
using System.Linq;

namespace PrinoVex.Settings;

public partial class SettingsSYTAREXPage : ContentPage, IDisposable
{
    private async void UpdateSytarexCards()
    {
        // Without a loaded member that has a non-empty id, nothing is queried or saved.
        if (this._PageViewModel.MemberData != null && this._PageViewModel.MemberData.RowGuid != Guid.Empty)
        {
            List<SytarexCards> memberCards = await App.Engine.Database.SelectWhere<SytarexCards>((iacc) => iacc.IDCode.Equals(this._PageViewModel.MemberData.Lid_nr));

            // Only cards whose type id equals the new type id are changed; if none match, both
            // loops are skipped and nothing is saved.
            List<SytarexCards> typeCards = memberCards.Where((Iidx) => this._PageViewModel.NewSytarexType.RowGuid == Iidx.TypeRowGuid).ToList();

            foreach (SytarexCards card in typeCards)
            {
                if (Guid.Empty == this._PageViewModel.NewSytarexCaliber.RowGuid)
                {
                    this._PageViewModel.SytarexCaliber = this._PageViewModel.TempCaliber = null;
                }

                // An empty new caliber id is written as it is, so the card's caliber becomes
                // unset.
                card.CaliberRowGuid = this._PageViewModel.NewSytarexCaliber.RowGuid;

                if (Guid.Empty == this._PageViewModel.NewSytarexType.RowGuid)
                {
                    this._PageViewModel.SytarexType = null;
                }

                if (card.TypeRowGuid == Guid.Empty) card.TypeRowGuid = this._PageViewModel.NewSytarexType.RowGuid;
            }

            // Saving happens in a second pass with one awaited save per card, and because the log
            // reads the view model after the first loop, a selection cleared there is logged as
            // null.
            foreach (SytarexCards card in typeCards)
            {
                this._Log.LogWarning("Updating SYTAREX card for member {MemberName} ({MemberID}), SYTAREX Type: {SytarexType} -> {NewSytarexType}, Caliber: {Caliber} -> {NewCaliber}",
                     this._PageViewModel.MemberData.FullName, this._PageViewModel.MemberData.Lid_nr, this._PageViewModel.SytarexType?.Name, this._PageViewModel.NewSytarexType.Name, this._PageViewModel.SytarexCaliber?.Name, this._PageViewModel.NewSytarexCaliber.Name);

                await App.Engine.Database.SaveSytarexCard(card, false)
                    ;
            }
        }
    }
}
