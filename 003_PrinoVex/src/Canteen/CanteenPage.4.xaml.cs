/*
 * Handles the canteen page's barcode scanning: a scanned code is looked up as a shooter, today's
 * attendance for that shooter is fetched, and either a non-member registration path or a member
 * overview popup follows. A busy indicator on the page view model wraps the lookup, and the
 * popup's member data, attendance, status, food option and size are all set on that shared view
 * model before ShowMemberOverviewPopup is called.
 */
using PrinoVex.Canteen.Models;
using PrinoVex.Canteen.PageViewModels;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Canteen
{
    public partial class CanteenPage : ContentPage, IContentPageBusyIndicator, IDisposable
    {
        /// <summary>
        /// Runs as async void, so callers cannot await it; it puts the page on the submit menu item
        /// and moves to its position.
        /// </summary>
        private async void initialize()
        {
            _PageViewModel.ActiveMenuItem = EnumCanteenMenuItems.submit;
            await MoveToMenuPosition(_PageViewModel.ActiveMenuItem);
        }

        private async Task RunBusyIndicator(string title, Action action)
        {
            _PageViewModel.BusyIndicatorIsBusy = true;
            _PageViewModel.BusyIndicatorTitle = title;

            action();
            // The fixed 500 ms pause keeps the indicator visible even when the action finishes at
            // once.
            await Task.Delay(500);
            _PageViewModel.BusyIndicatorIsBusy = false;
        }
        /// <summary>
        /// Any exception from the awaited action is written to debug output and swallowed; the
        /// finally block clears the busy flag whether or not it failed.
        /// </summary>
        private async Task RunBusyIndicator(string title, Func<Task> action)
        {
            _PageViewModel.BusyIndicatorIsBusy = true;
            _PageViewModel.BusyIndicatorTitle = title;
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                _PageViewModel.BusyIndicatorIsBusy = false;
            }
        }
        /// <summary>
        /// A barcode with no matching shooter record ends here without any message to the user.
        /// </summary>
        private async void BarcodeScannedEventHandler(object? sender, Models.EventArgs.BarcodeScannedEventArgs e)
        {
            await RunBusyIndicator("Gegevens ophalen Yggdrasil", new Func<Task>(async () =>
            {
                ShooterDataModel? shooterDataModel = await App.Engine.Database.GetShooterModelAsync(e.Barcode);
                if (shooterDataModel != null)
                    await searchMemberDatabase(shooterDataModel);
            }));
        }
        private async Task searchMemberDatabase(ShooterDataModel shooterDataModel)
        {
            DateTime date = DateTime.Now;
            // Only today's date is passed, so attendances from earlier days are not found and
            // nothing is shown.
            Attendance attendance = await App.Engine.Database.GetAttendanceByMemberGuid(shooterDataModel.RowGuid, date.Date);
            if (attendance != null)
            {
                MemberData memberData = await App.Engine.Database.GetShooterModelAsync(attendance.MemberRowGuid);
                // An empty member guid on the attendance marks it as a non-member event.
                if (Guid.Empty == attendance.MemberRowGuid)
                {
                    // this is referring to a non-member attendance event.
                    bool isMemberShip = await App.Engine.Database.HasEvenMembership(shooterDataModel.Barcode);
                    // Registration is started only when no membership is found for the barcode;
                    // otherwise nothing further happens.
                    if (!isMemberShip)
                        registerMember(shooterDataModel.Barcode);
                }

                else
                {
                    // The previous popup data is cleared before the new member object replaces it.
                    await _PageViewModel.PopupMemberData.Clear();
                    _PageViewModel.PopupMemberData = memberData;

                    _PageViewModel.PopupAttendanceEventStatus = await App.Engine.Database.GetAttendanceStatus(attendance);

                    _PageViewModel.PopupAttendanceData = attendance;
                    // Each member popup opens with breakfast selected and at 250 by 650.
                    _PageViewModel.PopupFood = EnumFoodOption.Breakfast;
                    _PageViewModel.PopupHeight = 250;
                    _PageViewModel.PopupWidth = 650;
                    ShowMemberOverviewPopup();
                }
            }
        }

        #region evaluate & refresh
        private void EvaluateViewUsedSpace(Attendance attendance)
        {
            // Work is queued on the UI thread and not awaited, so the caller returns before the
            // popup opens.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                _PageViewModel.PopupHeight = 250;
                _PageViewModel.PopupWidth = 650;
                MemberData memberData = await App.Engine.Database.GetAttendanceMemberData(attendance);
                // An empty member guid clears the existing popup data instead of assigning the
                // returned object.
                if (Guid.Empty == memberData.RowGuid)
                    await _PageViewModel.PopupMemberData.Clear();
                else
                    _PageViewModel.PopupMemberData = memberData;

                // The attendance is fetched again by member guid for today rather than reusing the
                // passed object.
                _PageViewModel.PopupAttendanceData = await App.Engine.Database.GetAttendanceByMemberGuid(attendance.MemberRowGuid, DateTime.Now.Date);
                ShowMemberOverviewPopup();
            });
        }
        #endregion
    }

}
