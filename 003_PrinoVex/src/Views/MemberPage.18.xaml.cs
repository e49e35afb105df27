/*
 * Gives the member page its view model and builds a template whose overview control binds popup
 * member and attendance data.
 */
using PrinoVex.Controls;
using PrinoVex.ViewModels;

namespace PrinoVex.Views
{
    public partial class MemberPage : ContentPage
    {
        public MemberPage()
        {
            InitializeComponent();
            BindingContext = new MemberPageViewModel();
        }

        private static DataTemplate CreateMemberOverviewTemplate()
        {
            return new DataTemplate(() =>
            {
                var memberOverview = new MemberOverviewControl();
                // Path strings resolve against the binding context the created control receives,
                // not against the page.
                memberOverview.SetBinding(MemberOverviewControl.MemberDataProperty, "PopupMemberData");
                memberOverview.SetBinding(MemberOverviewControl.AttendanceProperty, "PopupAttendanceData");
                // Fixed values rather than bindings: each new control starts not busy.
                memberOverview.SetValue(MemberOverviewControl.BusyIndicatorIsBusyProperty, false);
                memberOverview.SetValue(MemberOverviewControl.BusyIndicatorTitleProperty, "Loading...");
                return memberOverview;
            });
        }
    }
}
