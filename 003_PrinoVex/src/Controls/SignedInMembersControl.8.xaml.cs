/*
 * Handles a newly added attendance: finds the view for its activity and, when it is a signed-in
 * members view, loads today's member data and marks that view red unless the status equals
 * _Aangemeld.
 */
using System;
using PrinoVex.Database;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace PrinoVex.Controls
{
	public partial class SignedInMembersControl : ContentView
	{
		public delegate void OnClickedHandler(SignedInMembersControl source, Models.MemberData memberData);

        private async void OnAttendanceAdded(object sender, AttendanceChangedEventArgs args)
		{
            IView? view = GetView(args.Attendance.ActivityRowGuid);

            // A null view or a view of another type is ignored.
            if (view is SignedInMembersInterface signedInMemberInterface)
            {
                // The date passed is always today, whatever the attendance's own timing.
                Models.MemberData memberData = await MemberDataLogic.GetMemberDataByMemberRowGuidAsync(signedInMemberInterface._ActivityRowGuid ,args.Attendance.MemberRowGuid, DateTime.Today);
                ((SignedInMembersInterface)view)._IsRed =
                    args.Attendance.StatusTypeRowGuid == _Aangemeld ? false : true;
            }
        }
    }
}
