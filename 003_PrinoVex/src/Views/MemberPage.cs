/*
 * Fills the page view model with a member's details and today's attendance, then opens the
 * attendance popup below the scroll view; after a completed restore, it saves three mode flags as
 * "1"/"0" settings and tells the user to restart.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Syncfusion.Maui.Popup;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
	async void ShowAttendancePopup(Attendance attendance)
	{
		_PageViewModel!.PopupHeight = 250;
		_PageViewModel.PopupWidth = 650;
		var memberData = await App.Engine.Database.GetAttendanceMemberData(attendance);
		// A result with an empty RowGuid clears the existing popup member data instead of
		// replacing it.
		if (memberData.RowGuid == Guid.Empty)
			await _PageViewModel.PopupMemberData.Clear();
		else
			_PageViewModel.PopupMemberData = memberData;

		// DateTime.Now.Date drops the time part, so only the current local day's records are
		// requested.
		_PageViewModel.PopupAttendanceData = await App.Engine.Database.GetAttendanceByMemberGuid(attendance.MemberRowGuid, DateTime.Now.Date);
		PopupAttendance.ShowRelativeToView(ScrollViewMemberPage, PopupRelativePosition.AlignBottomRight);
	}

	internal async void RestoreResultsArgs(RestoreResultsArgs e)
	{
		// An incomplete restore saves nothing and shows no alert.
		if (e.Completed)
		{
			await App.Engine.Database.SaveSetting(new Setting() { Key = "StandAloneMode", Value = e.IsStandAlone ? "1" : "0" }, false);
			await App.Engine.Database.SaveSetting(new Setting() { Key = "IsGunCage", Value = e.IsGunCage ? "1" : "0" }, false);
			await App.Engine.Database.SaveSetting(new Setting() { Key = "IsAttendanceKiosk", Value = e.IsAttendanceKiosk ? "1" : "0" }, false);
			await DisplayAlert("App afsluiten", "Database is succesvol teruggezet. U dient de applicatie te sluiten en opnieuw op te starten. Swipe de applicatie nu weg.", "Okay");
		}
	}
}
