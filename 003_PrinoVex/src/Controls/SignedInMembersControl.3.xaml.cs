/*
 * Builds the card shown for one signed-in member, choosing the control type from
 * MemberOverviewType. Each branch loads today's attendance record for the member, using the
 * attendance status found by the name literal passed to GetAttendanceStatusTypeByName. It attaches
 * that record to the control and wires both a tap command and an OnClicked handler. Guest match
 * shooters are passed on as their bare control, while other members are wrapped in a bordered card
 * sized by their guest count. Either result then goes to
 * MemberOverviewControl_OnClickedAddMemberView.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.Models;
using PrinoVex.ViewModels;

using Syncfusion.Maui.Popup;

namespace PrinoVex.Controls;

public partial class SignedInMembersControl : ContentView
{
    /// <summary>
    /// The status lookup is awaited before the attendance lookup because the attendance query needs
    /// the status RowGuid, and the view is handed on only after every awaited query finishes.
    /// </summary>
    private async Task getInformationAsync(MemberData memberData)
    {
        View memberView;

        switch (MemberOverviewType)
        {
            case GlobalDefaults.eMemberOverviewType.GuestMatchShooter:
            {
                GuestMatchShooterControl guestMatchShooterControl = new GuestMatchShooterControl { MemberData = memberData, };
                var databaseEngine = App.Engine.Database;
                var id = memberData.RowGuid;
                // Date strips the time of day, so the attendance query is matched against the
                // current local day.
                var now = DateTime.Now.Date;
                var attendanceStatus = await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
                var attendance = await databaseEngine.GetAttendanceByMemberRowGuid(id, now, attendanceStatus.RowGuid);

                databaseEngine = null;
                guestMatchShooterControl.Attendance = attendance;

                guestMatchShooterControl.BusyIndicatorIsBusy = false;
                guestMatchShooterControl.BusyIndicatorTitle = "Loading...";
                guestMatchShooterControl.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnGuestMatchShooterControlClick), });

                guestMatchShooterControl.OnClicked += GuestMatchShooterControl_OnClickedAsync;
                memberView = guestMatchShooterControl;
                break;
            }
            default:
            {
                var memberOverviewControl = new MemberOverviewControl { MemberData = memberData, };
                var databaseEngine = App.Engine.Database;
                var id = memberData.RowGuid;
                var now = DateTime.Now.Date;
                var attendanceStatus = await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
                var attendance = await databaseEngine.GetAttendanceByMemberRowGuid(id, now, attendanceStatus.RowGuid);

                databaseEngine = null;
                memberOverviewControl.Attendance = attendance;

                memberOverviewControl.BusyIndicatorIsBusy = false;
                memberOverviewControl.BusyIndicatorTitle = "Loading...";
                memberOverviewControl.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnMemberOverviewControlClick), });

                memberOverviewControl.OnClicked += MemberOverviewControl_OnClickedAsync;
                // Height starts at 250 and grows by 200 per guest: with 2 guests the card is 250 +
                // 2 * 200 = 650 high. That value is used as both the height request and the
                // maximum height.
                var cardHeight = 250;
                var guestCount = await memberOverviewControl.GetGuestCount();
                cardHeight += guestCount * 200;
                // Width is half the flex layout's current width minus 10, floored at 500: a layout
                // 800 wide gives 390, which is raised to 500.
                var cardWidth = FlexLayoutCtrl.Width / 2 - 10;
                if (cardWidth < 500)
                    cardWidth = 500;

                memberView = new SignedInMembersBorder
                {
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(5d, 5d, 0d, 0d), },
                    Stroke = Colors.Black,
                    BackgroundColor = Colors.DarkGray,
                    StrokeThickness = 1,
                    Margin = new Thickness(5),
                    Padding = new Thickness(5),
                    MaximumWidthRequest = 500,
                    HeightRequest = cardHeight,
                    MaximumHeightRequest = cardHeight,
                    WidthRequest = cardWidth,
                    Content = memberOverviewControl,
                };
                break;
            }
        }

        // Both switch branches assign memberView before this point, so the call always receives a
        // control.
        await MemberOverviewControl_OnClickedAddMemberView(memberView);
    }
}
