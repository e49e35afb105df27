/*
 * Builds the content of a data template for the member page: a new MemberOverviewControl whose
 * member and attendance properties follow the view model's popup properties through compiled typed
 * bindings, with its busy indicator idle. Each call returns a fresh control with its own bindings.
 */
using System;
using Microsoft.Maui.Controls.Internals;
using PrinoVex.Controls;
using PrinoVex.ViewModels;

namespace PrinoVex.ViewsMobile
{
    public partial class MemberPage : global::Microsoft.Maui.Controls.ContentPage
    {
        private sealed partial class nw
        {
            internal object LoadDataTemplate()
            {
                var memberOverviewControl = new MemberOverviewControl();
                // A separate name scope per created control keeps names registered in one template
                // instance apart from another's.
                var nameScope = new NameScope();
                NameScope.SetNameScope(memberOverviewControl, nameScope);

                // The getter returns the value with true, marking it resolved even for a null view
                // model; the setter writes back only to a non-null view model, and the handler
                // entry names the property whose change notifications refresh the binding.
                var memberDataBinding = new TypedBinding<MemberPageViewModel, global::PrinoVex.Models.MemberData>(
                    viewModel => (viewModel?.PopupMemberData, true),
                    (viewModel, value) => { if (viewModel is not null) viewModel.PopupMemberData = value; },
                    new[]
                    {
                        Tuple.Create<Func<MemberPageViewModel, object>, string>(viewModel => viewModel?.PopupMemberData, "PopupMemberData"),
                    });
                memberOverviewControl.SetBinding(MemberOverviewControl.MemberDataProperty, memberDataBinding);

                // Same pattern as the member binding, for the attendance record.
                var attendanceBinding = new TypedBinding<MemberPageViewModel, global::PrinoVex.Database.Models.Attendance>(
                    viewModel => (viewModel?.PopupAttendanceData, true),
                    (viewModel, value) => { if (viewModel is not null) viewModel.PopupAttendanceData = value; },
                    new[]
                    {
                        Tuple.Create<Func<MemberPageViewModel, object>, string>(viewModel => viewModel?.PopupAttendanceData, "PopupAttendanceData"),
                    });
                memberOverviewControl.SetBinding(MemberOverviewControl.AttendanceProperty, attendanceBinding);

                // Fixed values, not bindings: the indicator starts off with a constant title.
                memberOverviewControl.SetValue(MemberOverviewControl.BusyIndicatorIsBusyProperty, false);
                memberOverviewControl.SetValue(MemberOverviewControl.BusyIndicatorTitleProperty, "Loading...");
                return memberOverviewControl;
            }
        }
    }
}
