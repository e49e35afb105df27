/*
 * Decides whether the start page may move on: a loaded member must be confirmed, and an
 * unfinished, visible weapons handout needs the user's consent to leave. Confirmation dialogs run
 * on the main thread, and the handlers pass restart and menu choices on.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace PrinoVex.GunCage;

public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
{
    private async Task<bool> CanProceedWithMemberAsync()
    {
        // A member number of zero means no member is loaded, so no prompt is shown.
        if (_PageViewModel.MemberData.Lid_nr == 0)
            return false;

        if (await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync<bool>(AskConfirmMemberAsync))
            return true;

        return false;
    }

    private async void OnRestartRequested()
        => await Restart(false);

    private async Task<bool> CanLeaveWeaponsHandoutAsync()
    {
        if (!_PageViewModel.WeaponsHandoutCtrlIsVisible)
            return true;

        if (WeaponsHandoutCtrl.IsHandoutCompleted())
            return true;

        if (await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync<bool>(AskLeaveWeaponsHandoutAsync))
            return true;

        // Declining brings the handout back into view and blocks leaving.
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(ShowWeaponsHandoutAsync);
        return false;
    }

    private async void OnMenuItemSelected(EnumTrainingMenuItems menuItem)
        => await MoveToMenuPosition(menuItem);
}
