/*
 * Loads a member into the page's view model, switches from the register control to the member
 * overview and records today's attendance if none exists yet. CanLeavePage separately decides
 * whether navigation may proceed.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;

namespace PrinoVex.GunCage;

public partial class CashManagementPage : ContentPage
{
    public CashManagementPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns true at once when all entries are complete; otherwise the user must confirm
    /// abandoning them, and only "Ja" returns true.
    /// </summary>
    async Task<bool> CanLeavePage()
    {
        if(await CashManagementCtrl.AllEntriesComplete()) return true;

        if(await DisplayAlertAsync("Niet alles verwerkt....", "Niet alle ingegeven bedragen zijn verwerkt door op de 'Corrigeren' knop te klikken. Weet u zeker dat u alle wilt AFBREKEN? Alle ingevoerde gegevens worden NIET verwerkt!", "Ja", "Nee")) return true;

        return false;
    }

    async Task LoadMemberAndRegisterAttendance(int memberID)
    {
        var member = await App.Engine.Database.GetMemberDataByMemberID(memberID, true);
        // Clearing precedes Update so the new member data is not wiped.
        await _PageViewModel.Clear();
        await _PageViewModel.MemberData.Update(member);

        _PageViewModel.MemberRowGuid = member.RowGuid;
        _PageViewModel.RegisterMemberCtrlIsVisible = false;
        _PageViewModel.MemberOverviewCtrlIsVisible = true;

        // Checking by the member's RowGuid and today's date keeps repeated loads on one day from
        // adding duplicate attendance.
        if(!await App.Engine.Database.IsAttendanceRegistered(member.RowGuid, DateTime.Now.Date))
        {
            Attendance att = new()
            {
                MemberId = memberID,
                Date = DateTime.Now.Date
            };
            var attAdded = await App.Engine.Database.AddAttendanceAsync(att);

            // An ID of 0 is treated as not added, so no status message is shown.
            if(attAdded.ID != 0)
            {
                _PageViewModel.StatusMessage = await App.Engine.Database.GetAttendanceStatus(attAdded);

                _PageViewModel.GridStatusMessageIsVisible = !string.IsNullOrWhiteSpace(_PageViewModel.StatusMessage);
                _PageViewModel.StatusMessageColor = Colors.Green;
                _TriggerOnDelayCompleted.SetDelay(2000);
            }
        }
    }
}
