/*
 * Fetches the member's cards for the current year, assigns each one the view model's new type
 * RowGuid in memory, then awaits Close.
 */
using PrinoVex.Database.Models;
using PrinoVex.Services;
using System.Runtime.CompilerServices;

namespace PrinoVex.Settings;
public partial class SettingsSYTAREXPage : ContentPage, IDisposable
{
    private async void LoadSYTAREXData()
    {
        DateTime CurrentDate = DateTime.Now;
        // The year comes from the local clock, so the result depends on the machine's time zone
        // around New Year.
        List<SytarexCards> lstCards = await App.Engine.Database.GetSytarexCardByMemberRowGuid(_PageViewModel.MemberData.RowGuid, CurrentDate.Year);
        foreach (SytarexCards card in lstCards)
        {
            card.SytarexTypeRowGuid = _PageViewModel.NewSytarexType.RowGuid;
        }

        await Close();
    }
}
