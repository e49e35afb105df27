using PrinoVex.AutomatedEmail;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using PrinoVex.Utils;
using System.Runtime.CompilerServices;
using Windows.Media.AppBroadcasting;

namespace PrinoVex.Settings;
public partial class SettingsSYTAREXPage : ContentPage, IDisposable
{
    private async void LoadSYTAREXData()
    {
        // The year comes from the local clock, so only cards of this machine's current calendar
        // year are loaded.
        DateTime CurrentDate = DateTime.Now;
        List<SytarexCards> lstCards = await App.Engine.Database.GetSytarexCardByMemberRowGuid(_PageViewModel.MemberData.RowGuid, CurrentDate.Year);
        foreach (SytarexCards ic in lstCards)
        {
            ic.SytarexTypeRowGuid = _PageViewModel.NewSytarexType.RowGuid;
        }

        // The page closes even when no cards were found.
        await Close();
    }
}
