/*
 * Shows the overview popup for a chosen club member along with that member's attendance for today,
 * and loads a member by ID into the score card view. Both paths fill the shared _PageViewModel,
 * which the popup and SytarexScoreCardCtrl read from.
 */
using PrinoVex.Database.Models;
using PrinoVex.GunCage;
using PrinoVex.SYTAREX.PageViewModels;
using PrinoVex.Models;
using Microsoft.Extensions.Logging.Abstractions;
using Syncfusion.Maui.Inputs;
using System.Security.Cryptography;

namespace PrinoVex.SYTAREX
{
    public partial class SytarexScoresPage : ContentPage, IDisposable
    {
        public async void OnSelectMemberClicked(object sender, EventArgs e)
        {
            // Without member data for the logged-in user, the score table cannot load, so the
            // handler stops after showing the message.
            if (App.Users.GetCurrentUser().MemberData == null)
            {
                App.ShowMessage("Kon niet controleren of de ingelogde gebruiker lid is van de vereniging. Scoretabel kan niet worden ingeladen!");
                return;
            }

            _PageViewModel.MemberData = new();
            var memberData = await SelectMemberPopup.ShowMemberSelectionPopup(false);
            // An empty RowGuid counts as no selection, so the popup data stays unchanged.
            if (System.Guid.Empty == memberData.RowGuid)
                return;

            _PageViewModel.PopupMemberData = memberData;

            var attendance = new Attendance()
            {
                MemberRowGuid = memberData.RowGuid,
                EntryDate = DateTime.Now
            };

            // Only the member's RowGuid and today's date are used for the lookup.
            _PageViewModel.PopupAttendanceData = await App.Engine.Database.GetAttendanceByMemberGuid(attendance.MemberRowGuid, DateTime.Now.Date);
            ShowMemberOverviewPopup();
        }

        private async Task LoadMemberByMemberID(int MemberID)
        {
            var shooterDataModel = await App.Engine.Database.GetMemberDataByMemberID(MemberID, true);
            // The view model is cleared before its MemberData is handed to the score card control.
            await _PageViewModel.Clear();
            SytarexScoreCardCtrl.MemberData = _PageViewModel.MemberData;
            await _PageViewModel.SetMemberByRowGuid(shooterDataModel.RowGuid);
            await _PageViewModel.MemberDataUpdate(shooterDataModel);

            // Hides registration and shows the member overview, then moves the menu to choosing
            // the type.
            _PageViewModel.RegisterMemberCtrlIsVisible = false;
            _PageViewModel.MemberOverviewCtrlIsVisible = true;
            _PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.select_sytarex_type;
            _TriggerOnDelayCompleted.SetDelay(10);
        }
    }
}
