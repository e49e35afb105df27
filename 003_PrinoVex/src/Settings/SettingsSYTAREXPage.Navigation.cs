using FluentFTP;
using PrinoVex.Models;

namespace PrinoVex.Settings;

/// <summary>
/// The page's steps that its menu, register control and transfers call: leaving the page, starting
/// over for the next member, opening the member whose number was entered, and the counts and
/// progress it shows.
/// </summary>
public partial class SettingsSYTAREXPage
{
    /// <summary>
    /// Leaves the page the way it came (the SYTAREX types management control pushes it) and tells
    /// its listeners.
    /// </summary>
    private async Task Close()
    {
        OnClose?.Invoke(this, EventArgs.Empty);
        await Navigation.PopAsync();
    }

    /// <summary>
    /// Starts over for the next member: the register control and the type choice are emptied.
    /// </summary>
    private async Task Restart()
    {
        RegisterMemberCtrl.Reset();
        await SytarexTypeSelectionCtrl.Clear();
        SytarexCalibersSelectionCtrl.Clear();
    }

    /// <summary>
    /// A menu step can be taken from any other step; taking the step the page is on is not.
    /// </summary>
    private bool IsValideMenuLocation(EnumSytarexMenuItems menuItem) => _PageViewModel.ActiveMenuItem != menuItem;

    private async void ShowSignedInMembers() =>
        _PageViewModel.MembersRegistered = (await App.Engine.Database.GetSignedInMembersAsync()).Count.ToString();

    /// <summary>
    /// The member number entered on the register control opens that member, and the page moves on
    /// to the choice of SYTAREX type.
    /// </summary>
    private async Task OpenMemberAsync(int memberID)
    {
        await _PageViewModel.MemberDataUpdate(await App.Engine.Database.GetMemberDataByMemberID(memberID));
        await MoveToMenuPosition(EnumSytarexMenuItems.select_sytarex_type);
    }

    /// <summary>
    /// After the delay the page shows its current menu step again.
    /// </summary>
    private void TriggerOnDelayCompleted_OnDelayCompleted() =>
        MainThread.BeginInvokeOnMainThread(async () => await MoveToMenuPosition(_PageViewModel.ActiveMenuItem));

    private void UploadProgress(FtpProgress progress) =>
        _PageViewModel.BusyIndicatorTitle = $"PDF versturen... {progress.Progress:F0}%";
}
