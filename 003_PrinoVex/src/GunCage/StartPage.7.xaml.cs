/*
 * Handles a shooter's login on the start page. It checks for an attendance record, creates one if
 * the user agrees, and makes sure the record has a status type before reporting success. Login
 * drives the flow and calls the alert helpers for yes/no prompts. When the status type is missing,
 * Login opens the status picker dialog, whose OK handler saves the chosen status and updates the
 * status message. The picker handler and DisplayStatusTypePicker share the attendance through a
 * field, and UI work runs on the main thread through TaskHelpers.RunOnMainThread.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.Models;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using PrinoVex.Interfaces;

namespace PrinoVex.GunCage
{
    public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
    {
        /// <summary>
        /// Attendance that the picker's OK handler saves against; it is replaced on each
        /// DisplayStatusTypePicker call, so the single subscribed handler always targets the latest
        /// record.
        /// </summary>
        private Database.Models.Attendance _StatusPickerAttendance;
        /// <summary>
        /// Set once the OK handler is attached; without it every DisplayStatusTypePicker call would
        /// add another handler, and one OK click would save the status several times.
        /// </summary>
        private bool _StatusPickerHandlerAdded;

        public async Task SetMaxThreads(int threads)
        {
            await App.Engine.Database.SetMaxThreads(threads);
        }

        /// <summary>
        /// Returns true when the shooter ends with an attendance whose ID is positive and whose
        /// status type is set, or when the status picker is opened for it; declining a prompt or a
        /// non-positive ID returns false.
        /// </summary>
        public async Task<bool> Login(ShooterDataModel shooter)
        {
            var Attendance = await App.Engine.Database.CheckAttendance(shooter) ?? null;

            if (Attendance == null)
            {
                // No attendance yet, so the user must agree before a record is created; answering
                // Nej stops the login with false.
                bool MoveForward = await DisplayAlertMissingCorrectStatusType();

                if (!MoveForward)
                    return false;

                await DisplayAlertReminderToExitTheLane();

                Attendance = await App.Engine.Database.MakeAttendanceRecord(shooter);
            }

            // The ID decides the outcome: a record with ID 0 falls to default and fails the login,
            // while ID 12 goes on to the status check.
            switch (Attendance.ID)
            {
                case > 0:
                    // An empty status guid means no status was chosen; the picker is shown, and
                    // its OK handler later does the work the else branch would do.
                    if (Attendance.StatusTypeRowGuid == Guid.Empty)
                    {
                        var SetStatusType = await DisplayAlertLetMeSetStatusType();

                        if (!SetStatusType)
                            return false; // USER SAID NO
                        else
                            return await DisplayStatusTypePicker(Attendance);
                    }
                    else
                    {
                        string StatusMessage = await App.Engine.Database.GetAttendanceStatus(Attendance);

                        _PageViewModel.StatusMessage = StatusMessage;

                        // This path only reveals the green status grid when the shooter has a
                        // loaned weapon; otherwise the message is only stored in the view model.
                        bool HasLoanedWeapon = await App.Engine.Database.HasLoanedWeapon(shooter.RowGuid);

                        if (HasLoanedWeapon)
                            await DisplayAlertStatusMessage();

                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs when the picker's OK is pressed: hides the dialog, stores the chosen status guid on
        /// the attendance and saves it, then mirrors the Login success path by loading the status
        /// message and revealing it when a loaned weapon exists.
        /// </summary>
        private async Task StatusTypePicker_OkButtonClicked(Database.Models.AttendanceStatusType statusType, Database.Models.Attendance attendance)
        {
            _PageViewModel.StatusTypeDialogIsVisible = false;

            // The shooter is reloaded by MemberID so the loaned-weapon lookup uses its RowGuid.
            var Shooter = await App.Engine.Database.GetMemberDataByMemberID(_PageViewModel.Shooter.MemberID, true);

            attendance.StatusTypeRowGuid = statusType.RowGuid;
            attendance = await App.Engine.Database.SaveAttendance(attendance, false);

            // An ID of 0 on the returned record stops here, leaving the dialog closed and the
            // message unchanged.
            if (attendance.ID == 0)
                return;

            _PageViewModel.StatusMessage = await App.Engine.Database.GetAttendanceStatus(attendance);

            bool HasLoanedWeapon = await App.Engine.Database.HasLoanedWeapon(Shooter.RowGuid);

            if (HasLoanedWeapon)
            {
                _PageViewModel.GridStatusMessageIsVisible = true;
                _PageViewModel.StatusMessageColor = Colors.Green;

                _TriggerOnDelayCompleted.SetDelay(10);
            }
        }

        /// <summary>
        /// Display window to set attendance status
        /// </summary>
        public async Task<bool> DisplayStatusTypePicker(Database.Models.Attendance attendance)
        {
            // A null attendance returns false without showing the dialog; otherwise the result is
            // always true.
            if (attendance == null)
                return false;

            return await TaskHelpers.RunOnMainThread(async () =>
            {
                // The handler uses the attendance most recently passed here, so the status picked
                // in the dialog is saved against it.
                _StatusPickerAttendance = attendance;

                if (!_StatusPickerHandlerAdded)
                {
                    _StatusPickerHandlerAdded = true;

                    StatusTypePicker1.OkButtonClicked += async (p, args) =>
                    {
                        var statusType = await App.Engine.Database.GetAttendanceStatusType(args.SelectedItem);

                        await StatusTypePicker_OkButtonClicked(statusType, _StatusPickerAttendance);
                    };
                }

                // The picker's theme follows the app's requested theme each time it opens.
                bool IsLightTheme = (Application.Current.RequestedTheme == AppTheme.Light) ? true : false;

                StatusTypePicker1.IsLightTheme = IsLightTheme;

                _PageViewModel.StatusTypeDialogIsVisible = true;

                var Attendance = await App.Engine.Database.SaveAttendance(attendance);

                return true;
            });
        }

        /// <summary>
        /// Asks whether to set the missing status now; the view model reminder is started with the
        /// open kind and a five-minute span and is not stopped in this method.
        /// </summary>
        private async Task<bool> DisplayAlertLetMeSetStatusType()
        {
            var Attendance = await App.Engine.Database.CheckAttendance((Guid)_PageViewModel.Shooter.MemberID);

            return  await TaskHelpers.RunOnMainThread(async () =>
            {
                _PageViewModel.TakeAReminder((int)EnumTakeAReminder.open, TimeSpan.FromMinutes(5));

                bool Result = await DisplayAlertAsync("FEJL i sæt Attendance status", $"Attendence status FEHLT.\nSer du dette hold venligst øje med {_PageViewModel.Shooter.FirstName} {_PageViewModel.Shooter.LastName} bliver her og vent til at en administrator åbner\nGenstarte denne skærm, hvis problemet ikke løses.\n\nVil du sætte status nu?", "Ja", "Nej");

                return Result;
            });
        }

        private async Task DisplayAlertReminderToExitTheLane()
        {
            await TaskHelpers.RunOnMainThread(async () =>
            {
                await DisplayAlertAsync("Lane ikke klar", $"Skyttebanen er ikke klar.\nSer du dette hold venligst øje med {_PageViewModel.Shooter.FirstName} {_PageViewModel.Shooter.LastName} bliver her og vent lige til at en administrator åbner", "Ok");
            });
        }

        private async Task<bool> DisplayAlertMissingCorrectStatusType()
        {
            var Attendance = await App.Engine.Database.CheckAttendance(_PageViewModel.Shooter);

            return await TaskHelpers.RunOnMainThread(async () =>
            {
                _PageViewModel.TakeAReminder((int)EnumTakeAReminder.go, TimeSpan.FromMinutes(5));

                // The first button is "Ja", so Result is true when "Ja" is pressed.
                bool Result = await DisplayAlertAsync("FEJL i sæt Attendance status", $"Attendence status FEHLT.\nKan personen til at vente lidt, så en administrator kan åbne skydebanen.\nGenstarte denne skærm, hvis problemet ikke løses.\n\nVil du sætte status nu?", "Ja", "Nej");

                // The reminder started above is stopped once the user has answered, whichever
                // button was pressed.
                _PageViewModel.TakeAReminder((int)EnumTakeAReminder.stop);

                return Result;
            });
        }

        /// <summary>
        /// Shows the same green status display as the picker's OK handler, run on the main thread;
        /// it always returns true.
        /// </summary>
        private async Task<bool> DisplayAlertStatusMessage()
        {
            return await TaskHelpers.RunOnMainThread(async () =>
            {
                _PageViewModel.GridStatusMessageIsVisible = true;
                _PageViewModel.StatusMessageColor = Colors.Green;

                _TriggerOnDelayCompleted.SetDelay(10);

                return true;
            });
        }
    }
}
