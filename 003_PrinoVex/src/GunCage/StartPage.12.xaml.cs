/*
 * Resets the gun-cage hand-out screen after SYTAREX results are submitted or aborted, checks
 * whether a member may get a SYTAREX card, and moves weapon and munition submission onto the UI
 * thread. The reset hides every panel, pauses, clears each control and the view model, then
 * returns to member login and refreshes page state.
 */
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.ViewModels;
using PrinoVex.Interfaces;
using PrinoVex.Models;

namespace PrinoVex.GunCage;

public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
{
    #region INITIALIZE
    private async Task ActionContinueSubmitSytarexResults(bool isAborted)
    {
        // The panels are hidden before their contents are cleared, so the clears below run while
        // nothing is shown.
        _PageViewModel.RegisterMemberCtrlShow = false;
        _PageViewModel.WeaponsHandoutCtrlShow = false;
        _PageViewModel.WeaponsRequireManage = false;
        _PageViewModel.MunitionHandoutCtrlShow = false;
        _PageViewModel.MunitionRequireManage = false;
        _PageViewModel.TargetsHandoutCtrlShow = false;
        _PageViewModel.TargetsRequireManage = false;
        _PageViewModel.StatusMessageCtrlShow = false;
        await Task.Delay(500);

        RegisterMemberCtrl.ClearForUse();
        WeaponsHandoutCtrl.Clear();
        MunitionHandoutCtrl.Clear();
        await TargetsHandoutCtrl.Clear();
        SytarexCardCtrl.Clear();
        // isAborted is passed on so the view model can tell an aborted hand-out from a finished
        // one.
        await _PageViewModel.Clear(isAborted);
        await WeaponHandInCtrl.Clear();
        await StatusMessageCtrl.Clear();
        DialogViewReceipt.IsOpen = false;

        await Task.Delay(500);
        // The checkout control is cleared last, after a second half-second pause.
        await CheckoutCtrl.Clear();
        // Returns the flow to member login, so the next member starts from a fresh basket.
        await MoveToMenuPosition(EnumTrainingMenuItems.member_login);

        // RefreshPageState is only queued here, so InitializeControls on the next line can run
        // before it.
        MainThread.BeginInvokeOnMainThread(RefreshPageState);
        InitializeControls();
    }
    #endregion

    #region LOCAL_TASKS
    private async Task TestIfSytarexCardsAvailableForBin()
    {
        // An SYTAREX result already in the basket blocks a second card for this hand-out, so the
        // database is not queried.
        if (_PageViewModel.GunCageShoppingBasket.SytarexResults.Count > 0)
        {
            await App.Page.DisplayAlertAsync("SYTAREX-kaarten", "Er is al een SYTAREX kaart aangemaakt. Klik op 'Afronden' of ga verder met het uitgeven van een wapen, munitie of losse kaarten. Na het klikken op 'Afronden' zal er automatisch een label worden geprint.", "Okay");
            return;
        }

        // Only cards for the current calendar year count, so last year's card does not open the
        // SYTAREX control.
        var sytarexCards = await App.Engine.Database.GetSytarexCardByMemberRowGuid(_PageViewModel.GunCageShoppingBasket.MemberRowGuid, DateTime.Now.Year);
        if (sytarexCards.Count > 0)
        {
            _PageViewModel.SytarexCardCtrlShow = true;
            return;
        }

        // With no card for this year, only a warning is shown and the SYTAREX control stays hidden.
        await App.Page.DisplayAlertAsync("Geen SYTAREX-kaarten", "Er zijn geen SYTAREX-kaarten gevonden voor deze schutter. Er dient minimaal 1 kaart te zijn om verder te kunnen gaan met de uitgifte van munitie.", "Okay");
    }

    private async Task CodingSubmitButtonForWeaponAndMunition()
    {
        // Awaiting InvokeOnMainThreadAsync makes the caller wait until the submit work has
        // finished on the UI thread.
        await MainThread.InvokeOnMainThreadAsync(SubmitWeaponAndMunitionOnMainThread);
    }

    /// <summary>
    /// Being async void, callers can't await the move to the submit position.
    /// </summary>
    private async void NavigateToSubmit()
    {
        _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.submit;
        await MoveToMenuPosition(_PageViewModel.ActiveMenuItem);
    }
    #endregion
}
