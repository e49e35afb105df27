using PrinoVex.Models;
using PrinoVex.SYTAREX.Controls;
using FluentFTP;
using Microsoft.Extensions.Logging;

namespace PrinoVex.SYTAREX;

/// <summary>
/// The scores page's members that its code calls under these names and no file declares (the menu's
/// and the message queue's handler forms, the restart, the member check, the popup and the upload
/// progress), and the menu dispatch and the member load moved from SytarexScoresPage.cs and
/// SytarexScoresPage.3.xaml.cs, whose other members stay out of the build (README).
/// </summary>
public partial class SytarexScoresPage
{
    private void MenuCtrl_OnMenuClickded(MenuControl source, EnumSytarexMenuItems menuItem) => OnMenuItemReceived(menuItem);

    private void MenuCtrl_OnMenuClickded(EnumSytarexMenuItems menuItem) => OnMenuItemReceived(menuItem);

    // "<< Terug": the page closes itself, as the other pushed pages do, then detaches and tells its opener.
    private async void MenuCtrl_OnClose(MenuControl source, EventArgs args)
    {
        await Navigation.PopAsync();
        MenuCtrl_OnClose();
    }

    /// <summary>
    /// The keypad types the score of the score card's chosen target; the back key takes off its
    /// last digit.
    /// </summary>
    private void MenuCtrl_OnKeyPressed(MenuControl source, int number) => SytarexScoreCardCtrl.KeyPressed(number);

    private void MenuCtrl_OnBackSpace(MenuControl source, EventArgs args) => SytarexScoreCardCtrl.BackSpace();

    private void MessageQueue_AttendanceDataChanged(Core.MessageQueue source, Database.Models.Attendance attendance) => MessageQueue_AttendanceDataChanged(attendance);

    /// <summary>
    /// The menu locations past the login (card type, submit) need a loaded member.
    /// </summary>
    private bool IsValideMenuLocation(EnumSytarexMenuItems menuItem) => _PageViewModel.MemberData.RowGuid != Guid.Empty;

    private Task Restart() => ClearPageAsync();

    private void OnPageCleared() => RegisterMemberCtrl.SetFocus();

    private void ShowMemberOverviewPopup()
    {
        MainThread.BeginInvokeOnMainThread(() => _PageViewModel.MemberOverviewPopupCtrlIsVisible = true);
        _TriggerPopupHide.SetDelay(3000);
    }

    private void TriggerPopupHide_OnDelayCompleted() =>
        MainThread.BeginInvokeOnMainThread(() => _PageViewModel.MemberOverviewPopupCtrlIsVisible = false);

    private void OnFtpUploadProgress(FtpProgress progress) =>
        _PageViewModel.BusyIndicatorTitle = $"PDF versturen... {progress.Progress:0}%";

    private async void OnMenuItemReceived(EnumSytarexMenuItems menuItem)
    {
        await MoveToMenuPosition(menuItem);
    }

    private async Task MoveToMenuPosition(EnumSytarexMenuItems menuItem)
    {
        this._PageViewModel.RegisterMemberCtrlIsVisible = false;
        this._PageViewModel.MemberOverviewCtrlIsVisible = false;
        this._PageViewModel.SignedInMembersIsVisible = false;
        // Every panel is hidden first, so each branch only has to switch on its own panels and an
        // unknown item leaves nothing visible.
        this._PageViewModel.SytarexTypesSelectionCtrlIsVisible = false;
        this._PageViewModel.GridSytarexScoreCardCtrlIsVisible = false;

        switch (menuItem)
        {
            case EnumSytarexMenuItems.select_sytarex_type:
                // Both card type choice and registration check the submit location; when it is not
                // valid the member goes back to login instead.
                if (this.IsValideMenuLocation(EnumSytarexMenuItems.submit))
                {
                    this._PageViewModel.MemberOverviewCtrlIsVisible = true;
                    this._PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.select_sytarex_type;
                    this._PageViewModel.SytarexTypesSelectionCtrlIsVisible = true;
                }
                else
                {
                    this.MenuCtrl.MemberLogin();
                }
                break;

            case EnumSytarexMenuItems.submit:
                if (this.IsValideMenuLocation(EnumSytarexMenuItems.submit))
                {
                    this._PageViewModel.MemberOverviewCtrlIsVisible = true;
                    this._PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.submit;
                    // This recursive call hides all panels again, so the overview and active item
                    // set just above are reset and then handled by the member_login case.
                    await MoveToMenuPosition(EnumSytarexMenuItems.member_login);
                }
                else
                {
                    this.MenuCtrl.MemberLogin();
                }
                break;

            case EnumSytarexMenuItems.member_login:
                // A member number of 0 means nobody is logged in, so the restart is only done for
                // a logged-in member; the view model is cleared in both cases.
                if (this._PageViewModel.MemberData.Lid_nr != 0)
                {
                    await Restart();
                }

                await this._PageViewModel.Clear();

                this._PageViewModel.RegisterMemberCtrlIsVisible = true;
                this._PageViewModel.SignedInMembersIsVisible = true;
                this._PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.member_login;
                // Queued on the main thread, so the login menu is shown only after this switch and
                // the current UI update have finished.
                MainThread.BeginInvokeOnMainThread(() => this.MenuCtrl.MemberLogin());
                break;

            default:
                // Items without a case are only logged, and all panels stay hidden.
                this._Log.LogInformation("Menu item not implemented: {menu_item}", [menuItem]);
                break;
        }
    }

    private async Task LoadMemberByMemberID(int MemberID)
    {
        var shooterDataModel = await App.Engine.Database.GetMemberDataByMemberID(MemberID, true);
        // Clear runs before the scorecard is pointed at MemberData, so the control receives
        // the reset instance.
        await _PageViewModel.Clear();
        SytarexScoreCardCtrl.MemberData = _PageViewModel.MemberData;
        await _PageViewModel.SetMemberByRowGuid(shooterDataModel.RowGuid);
        await _PageViewModel.MemberDataUpdate(shooterDataModel);

        _PageViewModel.RegisterMemberCtrlIsVisible = false;
        _PageViewModel.MemberOverviewCtrlIsVisible = true;
        _PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.select_sytarex_type;
        _TriggerOnDelayCompleted.SetDelay(10);
    }
}
