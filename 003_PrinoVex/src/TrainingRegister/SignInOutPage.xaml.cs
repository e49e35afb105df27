/*
 * Runs a sign-in/sign-out kiosk page: a scanned member ID is looked up, shown in the overview
 * control, and then either opens today's attendance or closes it. The second path optionally goes
 * through a range details page first. Each outcome sets a status message on the shared view model
 * and starts the delay trigger. When the delay ends, OnDelayCompleted returns the page to its
 * scan-ready state. The last scanned member and time are kept on the view model so that an
 * immediate repeat scan is rejected.
 */
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.TrainingRegister;
using PrinoVex.TrainingRegister.Controls;
using PrinoVex.TrainingRegisterViewModels;
using Microsoft.Maui.Controls;

namespace PrinoVex.TrainingRegister
{
    public partial class SignInOutPage : ContentPage
    {
        /// <summary>
        /// Bound as BindingContext; holds visibility flags, the status message and the last-scan
        /// bookkeeping read by every handler.
        /// </summary>
        private readonly SignInOutPageViewModel _PageViewModel;
        /// <summary>
        /// Delay timer shared by all outcomes; SetDelay arms it and its completion event resets the
        /// page.
        /// </summary>
        private readonly TriggerOnDelayCompleted _TriggerOnDelayCompleted;

        /// <summary>
        /// Replaced on every range-reporting sign-out, each with its own completion handler.
        /// </summary>
        private RangeDetailsPage _RangeDetailsPage;

        public SignInOutPage()
        {
            InitializeComponent();
            _PageViewModel = new SignInOutPageViewModel();
            _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();
            // Subscribed once here, so every SetDelay call in this page ends in OnDelayCompleted.
            _TriggerOnDelayCompleted.OnDelayCompleted += OnDelayCompleted;
            BindingContext = _PageViewModel;
            MenuCtrl.OnMenuClickded += (sender, item) => OnMenuItemClick(item);
        }

        /// <summary>
        /// Runs each time the page appears, so the view model also reloads when navigation pops
        /// back from the range details page.
        /// </summary>
        protected override async void OnAppearing()
        {
            await _PageViewModel.Load();
        }

        /// <summary>
        /// Restores scan mode: hides the overview, shows and clears the register control, clears
        /// the overview and reloads the view model.
        /// </summary>
        private async void OnDelayCompleted()
        {
            _PageViewModel.MemberOverviewCtrlIsVisible = false;
            _PageViewModel.RegisterMemberCtrlIsVisible = true;
            RegisterMemberCtrl.ClearForUse();
            await MemberOverviewCtrl.Clear();
            await _PageViewModel.Load();
        }

        private void OnMemberSelected(MemberData memberData)
        {
            RegisterMemberCtrl.SetMemberID(memberData.Lid_nr);
        }

        /// <summary>
        /// Only member_login changes state; the other items break without action here.
        /// </summary>
        private void OnMenuItemClick(EnumTrainingMenuItems item)
        { 
            switch (item)
            {
                case EnumTrainingMenuItems.member_login:
                    _PageViewModel.RegisterMemberCtrlIsVisible = true;
                    MenuCtrl.MenuItemHighlight = EnumTrainingMenuItems.member_login;
                    RegisterMemberCtrl.ClearForUse();
                    break;
                case EnumTrainingMenuItems.list_signed_in_members:
                    break;
                case EnumTrainingMenuItems.report_clear:
                    break;
                case EnumTrainingMenuItems.report_print:
                    break;
            }
        }

        private async void OnMemberScanned(int MemberID)
        {
            // Runs the whole scan on the main thread because it changes bound view-model
            // properties and calls controls directly.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                _PageViewModel.RegisterMemberCtrlIsVisible = false;
                ShooterDataModel data = await App.Engine.Database.GetMemberDataByMemberID(MemberID, true);
                await this._PageViewModel.MemberData.Update(data);
                _PageViewModel.MemberOverviewCtrlIsVisible = true;
                // Blocks a repeat scan of the same member within 20 seconds of the recorded time.
                // For example, last scan 10:00:00 and a rescan at 10:00:15: 10:00:20 > 10:00:15,
                // so it is rejected.
                if ((this._PageViewModel.LastMemberRowIDScanned == data.RowGuid)
                    && (_PageViewModel.LastMemberRowIDScannedTime.AddSeconds(20) > DateTime.Now))
                {
                    _PageViewModel.SetStatusMessage("U heeft te snel achter elkaar gescant...\r\n  wacht 20 seconden.", false);
                    _TriggerOnDelayCompleted.SetDelay(_PageViewModel.DelayTime);
                    return;
                }
                // An attendance already registered for today's date turns this scan into a
                // sign-out attempt.
                bool registered = await App.Engine.Database.IsAttendanceRegistered(data.RowGuid, DateTime.Now.Date);
                if (registered)
                {
                    await SignOut(data);
                    return;
                }
                // A new attendance starts now and takes the status type whose name is looked up
                // below.
                Attendance attendance = new Attendance();
                attendance.MemberRowGuid = data.RowGuid;
                attendance.EntryDate = DateTime.Now;
                AttendanceStatusType attendanceStatusType = await
                            App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
                attendance.StatusTypeRowGuid = attendanceStatusType.RowGuid;

                Attendance a = await App.Engine.Database.SaveAttendance(attendance, false);
                // An ID of 0 after saving is treated as a failed save. The method returns without
                // recording the scan or starting the delay.
                if (a.ID == 0)
                {
                    await DisplayAlertAsync("Schutter niet aangemeld."
                        , "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden", "Okay");
                    return;
                }
                _PageViewModel.SetStatusMessage(await App.Engine.Database.GetAttendanceStatus(a)
                    , false);
                // The scan is recorded only after a successful sign-in, which feeds the 20-second
                // check above.
                this._PageViewModel.LastMemberRowIDScanned = data.RowGuid;
                this._PageViewModel.LastMemberRowIDScannedTime = DateTime.Now;
                this._TriggerOnDelayCompleted.SetDelay(_PageViewModel.DelayTime);
            });
        }

        /// <summary>
        /// Refuses sign-out while the member still has a loaned weapon, sounds an alarm, and
        /// otherwise closes today's signed-in attendance.
        /// </summary>
        private async Task SignOut(ShooterDataModel shooterDataModel)
        {
            if (await HasRentalWeapon(shooterDataModel))
            {
                _PageViewModel.SetStatusMessage("Het clubwapen dient eerst teruggegeven te worden.", false);
                _PageViewModel.LastMemberRowIDScanned = shooterDataModel.RowGuid;
                // Backdating by one minute puts the time outside the 20-second window (T−60s+20s =
                // T−40s < T), so the member can rescan right after returning the weapon.
                _PageViewModel.LastMemberRowIDScannedTime = DateTime.Now.AddMinutes(-1);
                //play sound
                var player = Plugin.Maui.Audio.AudioManager.Current.CreatePlayer(await FileSystem.OpenAppPackageFileAsync("weapon_handedout_alarm.mp3"));
                player.Play();
                this._TriggerOnDelayCompleted.SetDelay(_PageViewModel.DelayTime);
                return;
            }
            var attendance = (await App.Engine.Database.GetAttendanceByMemberRowGuid(shooterDataModel.RowGuid, DateTime.Now.Date
                , (await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid));
            // Sign-out happens only for today's attendance that still has the signed-in status.
            // Without one, nothing is saved and a status message is shown before the page resets.
            if ((attendance != null) && (attendance.ID > 0))
            {
                // The engine flag decides whether range usage is collected before the attendance
                // is closed.
                if (App.Engine.ReportRangeUsage)
                {
                    await ReportRangeUsage(attendance, shooterDataModel);
                }
                else
                {
                    await LogOffMember(attendance);
                }
            }
            else
            {
                _PageViewModel.SetStatusMessage("U bent vandaag al afgemeld.", false);
                _TriggerOnDelayCompleted.SetDelay(_PageViewModel.DelayTime);
            }
        }

        /// <summary>
        /// Sets the exit time and the status type looked up by name, shows the message and starts
        /// the delay, and only then saves. A failed save (ID 0) adds an alert after the reset has
        /// already been scheduled.
        /// </summary>
        private async Task LogOffMember(Attendance attendance)
        {
            attendance.ExitDate = DateTime.Now;
            AttendanceStatusType attendanceStatusType = await App.Engine.Database.GetAttendanceStatusTypeByName("Afgemeld");
            attendance.StatusTypeRowGuid = attendanceStatusType.RowGuid;
            this._PageViewModel.SetStatusMessage("Afgemeld", false);
            _TriggerOnDelayCompleted.SetDelay(_PageViewModel.DelayTime);

            if ((await App.Engine.Database.SaveAttendance(attendance, false)).ID == 0)
            {
                await DisplayAlertAsync("Schutter niet aangemeld."
                    , "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden", "Okay");
            }
        }

        private async Task<bool> HasRentalWeapon(ShooterDataModel shooterDataModel)
        {
            return await App.Engine.Database.HasLoanedWeapon(shooterDataModel.RowGuid);
        }

        /// <summary>
        /// Subscribes a local handler that captures this attendance and member, and then pushes the
        /// page. The handler runs when the page reports completion.
        /// </summary>
        private async Task ReportRangeUsage(Attendance attendance, ShooterDataModel shooterDataModel)
        {
            _RangeDetailsPage = new RangeDetailsPage(new RangeBooking(), _PageViewModel.MemberData);
            _RangeDetailsPage.RangeDetailsCompleted += _RangeDetailsPage_OnSignOut;

            async void _RangeDetailsPage_OnSignOut(RangeBooking e)
            {
                // The details page is popped first, whether or not the input was cancelled.
                await Navigation.PopAsync();
                if (e.Cancelled)
                {
                    // On cancel the attendance stays open. Recording the scan time now makes a
                    // rescan within 20 seconds be rejected.
                    _PageViewModel.SetStatusMessage("Geannuleerd", false);
                    _PageViewModel.LastMemberRowIDScanned = shooterDataModel.RowGuid;
                    _PageViewModel.LastMemberRowIDScannedTime = DateTime.Now;
                    _TriggerOnDelayCompleted.SetDelay(_PageViewModel.DelayTime);
                    return;
                }
                var al = await App.Engine.Database.GetCaliberTypesListAsync();
                // Matches the booking's caliber enum to a caliber type. A new instance is used
                // when none matches, so ca is never null.
                CaliberTypes ca = (al.Where(x => x.CaliberTypeEnum == e.CaliberType)).FirstOrDefault() ?? new CaliberTypes();
                // Copies the booking details onto the open attendance, and then closes it through
                // the normal sign-out path.
                attendance.Amount = e.AmountOfRounds;
                attendance.RangeNumber = e.RangeNumber;
                attendance.RangeType = e.RangeType;
                attendance.Caliber = e.Caliber;
                attendance.Discipline = e.Discipline;
                attendance.RangeStartTime = e.RangeStartTime;
                attendance.RangeEndTime = e.RangeEndTime;
                attendance.CaliberTypeRowGuid = ca.RowGuid;
                attendance.WeaponTypeRowGuid = e.WeaponTypeRowGuid;
                await LogOffMember(attendance);
            }
            await Navigation.PushAsync(_RangeDetailsPage);
        }
    }
}
