/*
 * Persists the standalone and gun-cage flags after a completed database restore and asks for a
 * restart; for an attendance reset it loads member details and today's attendance into the view
 * model, then shows the attendance popup.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Popup;
using System.Runtime.CompilerServices;

namespace PrinoVex.ViewsMobile;
public partial class MemberPage : ContentPage
{
    async private void RestoreDatabase(Models.RestoreResultsArgs e)
    {
        // An incomplete restore saves no settings and shows no alert.
        if (e.Completed)
        {
            await App.Engine.Database.SaveSetting(new Setting { Key = "StandAloneMode", Value = e.IsStandAlone ? "1" : "0" }, false);
            await App.Engine.Database.SaveSetting(new Setting { Key = "IsGunCage", Value = e.IsGunCage ? "1" : "0" }, false);

            await DisplayAlertAsync("App afsluiten", "Database is succesvol teruggezet. U dient de applicatie te sluiten en opnieuw op te starten. Swipe de applicatie nu weg.", "Okay");
        }
    }

    private void EventReset(Attendance attendance)
    {
        // Runs on the main thread because it sets bound view-model properties and opens the popup.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            _PageViewModel.PopupHeight = 250;
            _PageViewModel.PopupWidth = 650;

            var memberData = await App.Engine.Database.GetAttendanceMemberData(attendance);
            // An empty RowGuid means no member was found, so existing popup member data is cleared
            // rather than replaced.
            if (Guid.Empty == memberData.RowGuid)
                await _PageViewModel.PopupMemberData.Clear();
            else
                _PageViewModel.PopupMemberData = memberData;

            // DateTime.Now.Date is local midnight today, so only today's attendance is fetched.
            var result = await App.Engine.Database.GetAttendanceByMemberGuid(attendance.MemberRowGuid, DateTime.Now.Date);

            _PageViewModel.PopupAttendanceData = result;

            PopupAttendance.ShowRelativeToView(ScrollViewMemberPage, PopupRelativePosition.AlignBottomRight, double.NaN, double.NaN);
        });
    }
}
