/*
 * Drives the page's busy indicator through its view model, and opens a member overview popup after
 * loading that member's data and today's attendance.
 */
namespace PrinoVex.SYTAREX;

public partial class SytarexScoresPage : ContentPage
	{


	/// <summary>
	/// To visualize the busy indicator
	/// </summary>
	private void SetBusyState(string title)
		{
		_PageViewModel.BusyIndicatorIsBusy = true; _PageViewModel.BusyIndicatorTitle = title;
		}

	/// <summary>
	/// To hide the busy indicator
	/// </summary>
	private void SetFreeState(string title)
		{
		_PageViewModel.BusyIndicatorIsBusy = false; _PageViewModel.BusyIndicatorTitle = title;
		}

	private async void ShowMemberOverview(Database.Models.Attendance attendance)
		{
		_PageViewModel.PopupHeight = 250;
		_PageViewModel.PopupWidth = 650;

		var memberData = await App.Engine.Database.GetAttendanceMemberData(attendance);
		// An empty RowGuid means the lookup found no member, so the method returns without showing
		// the popup.
		if (memberData.RowGuid == Guid.Empty) return;

		await _PageViewModel.PopupMemberData.Clear();

		// DateTime.Now.Date is local midnight today, so only today's attendance for this member is
		// loaded.
		_PageViewModel.PopupAttendanceData = await App.Engine.Database.GetAttendanceByMemberGuid(attendance.MemberRowGuid, DateTime.Now.Date);

		ShowMemberOverviewPopup();
		}
	}
