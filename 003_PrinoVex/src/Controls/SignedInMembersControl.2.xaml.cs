/*
 * Builds the tile shown for one signed-in member and adds it to this view's flex layout.
 * GetVariables picks one control by member kind: a guest match shooter tile, a plain short-name
 * label for two fixed member numbers, a picture tile when the engine's overview type is Picture,
 * or an overview tile otherwise. Every branch except the label first looks up the attendance
 * status type named "Aangemeld" and then the member's attendance for today with that status, so
 * the tile can show it.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Controls;

public partial class SignedInMembersControl : ContentView
{
    public SignedInMembersControl()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Two awaited database lookups run before most tiles are added, so the tile appears only after
    /// both complete.
    /// </summary>
    public async Task GetVariables(MemberData memberData)
    {
        View control = new Label() { Text = "You should not see me!" };

        // The guest check comes first, so a guest whose member number matches one of the two
        // numbers below still gets a guest tile.
        if (memberData.IsGuestMatchShooter)
        {
            GuestMatchShooterControl guestMatchShooterControl = new GuestMatchShooterControl();
            guestMatchShooterControl.GuestMatchShooter = memberData.GetGuestMatchShooter();
            // Binding context is the member data itself, so bindings inside the guest tile resolve
            // against MemberData.
            guestMatchShooterControl.BindingContext = memberData;

            DatabaseEngine db = App.Engine.Database;
            AttendanceStatusType attendanceStatusTypeAangemeld = await db.GetAttendanceStatusTypeByName("Aangemeld");

            // DateTime.Now.Date drops the time part, so attendance is matched on today's local
            // date; when none exists the tile receives null as is.
            Attendance? attendance = await db.GetAttendanceByMemberRowGuid(memberData.RowGuid, DateTime.Now.Date, attendanceStatusTypeAangemeld.RowGuid);

            guestMatchShooterControl.Attendance = attendance;

            guestMatchShooterControl.BusyIndicatorIsBusy = false;
            guestMatchShooterControl.BusyIndicatorTitle = "Loading...";
            // A tap runs guestMatchShooterControl_Clicked, while the tile's own OnClicked event
            // goes to a separate handler; both are wired.
            guestMatchShooterControl.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    guestMatchShooterControl_Clicked();
                })
            });


            GuestMatchShooterControl tempInstance = guestMatchShooterControl;
            guestMatchShooterControl = null;

            // Subscribe to event
            tempInstance.OnClicked += guestMatchShooterControl_OnClicked;


            control = tempInstance;
        }
        else if (memberData.Lid_nr == 987123 || memberData.Lid_nr == 987124)
        {
            // These two member numbers get only a text label, with no attendance lookup and no tap
            // handling.
            control = new Label() { Text = memberData.ShortName };
        }
        else if (App.Engine.MemberOverviewType == GlobalDefaults.eMemberOverviewType.Picture)
        {
            MemberPictureControl tempPictureInstance = new MemberPictureControl();
            tempPictureInstance.MemberData = memberData;

            MemberPictureControl pictureControl = tempPictureInstance;
            tempPictureInstance = null;

            DatabaseEngine db = App.Engine.Database;
            AttendanceStatusType attendanceStatusTypeAangemeld = await db.GetAttendanceStatusTypeByName("Aangemeld");

            Attendance? attendance = await db.GetAttendanceByMemberRowGuid(memberData.RowGuid, DateTime.Now.Date, attendanceStatusTypeAangemeld.RowGuid);

            pictureControl.Attendance = attendance;

            pictureControl.BusyIndicatorIsBusy = false;
            // User tags show or hide per the engine's ShowUserTags setting at build time.
            pictureControl.UserTagDataIsVisible = App.Engine.ShowUserTags;
            pictureControl.BusyIndicatorTitle = "Loading...";
            pictureControl.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    memberPictureControl_Clicked();
                })
            });


            MemberPictureControl.OnClickedHandler OnClickedHandler = new MemberPictureControl.OnClickedHandler(memberPictureControl_OnClicked);

            // Subscribe to event
            pictureControl.OnClicked += OnClickedHandler;

            control = pictureControl;
        }
        else
        {
            // This fallback tile gets attendance but no tap gesture or click event.
            MemberOverviewControl overviewControl = new MemberOverviewControl();
            overviewControl.MemberData = memberData;

            DatabaseEngine db = App.Engine.Database;
            AttendanceStatusType attendanceStatusTypeAangemeld = await db.GetAttendanceStatusTypeByName("Aangemeld");

            Attendance? attendance = await db.GetAttendanceByMemberRowGuid(memberData.RowGuid, DateTime.Now.Date, attendanceStatusTypeAangemeld.RowGuid);

            overviewControl.Attendance = attendance;

            control = overviewControl;
        }

        await this.AddToFlexControl(control);
    }
}
