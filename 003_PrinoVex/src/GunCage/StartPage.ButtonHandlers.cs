/*
 * Routes the start page's button, text-box, tap, clock and control events to page actions;
 * handlers either await one page method or set the view model's active menu item and then move to
 * it.
 */
using PrinoVex.Helpers;
using PrinoVex.Interfaces;
using PrinoVex.Models;

namespace PrinoVex.GunCage;

public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator {
  private async void SytarexCardsBtn_ClickedAsync(object sender, EventArgs e) {
    await this.ShowSytarexCards();
  } // void

  private async void SubmitBtn_ClickedAsync(object sender, EventArgs e) {
    // Set first so MoveToMenuPosition gets submit as its target.
    this._PageViewModel.ActiveMenuItem = PrinoVex.Models.EnumTrainingMenuItems.submit;
    await this.MoveToMenuPosition(this._PageViewModel.ActiveMenuItem);
  } // void

  private async void RemoveWpnTxtBx_Completed(object sender, EventArgs e) {
    // Hides the status message, then returns to the already active menu item without changing it.
    this._PageViewModel.GridStatusMessageIsVisible = false;
    await this.MoveToMenuPosition(this._PageViewModel.ActiveMenuItem);
  } // void

  private async void RestartBtn_ClickedAsync(object sender, EventArgs e) {
    await this.Restart(false);
  } // void

  private async void DepoMunitionClock_TimeElapsedAsync(object sender, EventArgs e) {
    // Loads the handout control only while the basket has no weapon row (empty Guid); the move to
    // handout_munition happens either way.
    if (Guid.Empty == this._PageViewModel.GunCageShoppingBasket.WeaponRowGuid) {
      await this.MunitionHandoutCtrl.Load();
    } // if

    this._PageViewModel.ActiveMenuItem = PrinoVex.Models.EnumTrainingMenuItems.handout_munition;
    await this.MoveToMenuPosition(this._PageViewModel.ActiveMenuItem);
  } // void

  private async void SytarexCardsTapGesture_TappedAsync(object sender, EventArgs e) {
    await this.ShowSytarexCards();
  } // void

  private async void TargetsHandoutCtrl_ShowSytarexCardsEvent(Controls.TargetsHandoutControl source, EventArgs args) {
    await this.ShowSytarexCards();
  } // void
} // class
