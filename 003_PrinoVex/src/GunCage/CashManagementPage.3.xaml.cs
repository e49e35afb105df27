/*
 * Code-behind for a member search and attendance page. OnAppearing subscribes to change
 * notifications from the view model and its MemberData, focuses the search bar and shows
 * instructions. The handlers react to an empty member RowGuid, incomplete data or no search
 * results by calling MoveToOverview or MoveToMemberForm with a colour, a message and 2000 ms.
 * RegisterAttendance loads a member into MemberData, switches the visible controls and records at
 * most one attendance per calendar day.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.PageViewModels;
using PrinoVex.GunCage.UserControls;
using PrinoVex.UserControls;
using PrinoVex.Views;
using PrinoVex.Views.Common;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.GunCage
{
    public partial class CashManagementPage : ContentPage
    {
        private System.ComponentModel.PropertyChangedEventHandler _pageViewModelHandler;
        private System.ComponentModel.PropertyChangedEventHandler _memberDataHandler;

        /// <summary>
        /// Each handler wraps its method in Task.Run, so the raiser of the notification does not
        /// wait for it.
        /// </summary>
        protected override async void OnAppearing()
        {
            // The handlers are created once, added on each appearance and removed again when the page disappears.
            _pageViewModelHandler ??= async (sender, e) => await Task.Run(() => _PageViewModel_PropertyChanged(sender, e));
            _memberDataHandler ??= async (sender, e) => await Task.Run(() => MemberData_PropertyChanged(sender, e));
            // Removing before adding keeps at most one subscription each, even if OnAppearing runs
            // twice without OnDisappearing in between. Removing a handler that is not attached
            // does nothing.
            _PageViewModel.PropertyChanged -= _pageViewModelHandler;
            _PageViewModel.MemberData.PropertyChanged -= _memberDataHandler;
            _PageViewModel.PropertyChanged += _pageViewModelHandler;
            _PageViewModel.MemberData.PropertyChanged += _memberDataHandler;
            this.searchBar.Focus();

            // The instruction text is reset to black on every appearance and replaces any earlier
            // status.
            this._PageViewModel.StatusMessage = "U kunt in onderstaand zoekvak een PIAN-nummer, naam of postcode intoetsen; na het invoeren van 3 of meer karakters worden resultaten weergegeven";
            this._PageViewModel.StatusMessageColor = Color.FromArgb("#000");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The fields are still null if the page disappears before it has ever appeared.
            if (_pageViewModelHandler != null)
            {
                _PageViewModel.PropertyChanged -= _pageViewModelHandler;
            }
            if (_memberDataHandler != null)
            {
                _PageViewModel.MemberData.PropertyChanged -= _memberDataHandler;
            }
        }

        private async void MemberData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // No property name is checked, so every change reported while RowGuid is Guid.Empty
            // starts the message-then-form sequence again.
            if (this._PageViewModel.MemberData.RowGuid == Guid.Empty)
            {
                //Als de RowGuid van een lid leeg is dan is geen resultaat gevonden, en dat moet eerst duidelijk worden gemaakt.
                //Daarna moet meteen verder worden gegaan naar het registreren van het lid.
                await Task.Run(() => MoveToOverview(Colors.Red, "Resultaat niet gevonden; formulier wordt geopend zodat u direct lid kunt registreren", 2000));
                // This is awaited after the 2000 ms overview message, so the form opens only after
                // that message.
                await Task.Run(() => MoveToMemberForm());
            }
        }

        private async void _PageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PageViewModel.IncompleteMemberData) && this._PageViewModel.IncompleteMemberData == true)
            {
                await Task.Run(() => MoveToMemberForm(Colors.Red, "U bent niet aangemeld omdat de relevante gegevens niet zijn ingevuld", 2000));
            }
            // The incomplete-data check above and this no-results check each test their own
            // property name.
            if (e.PropertyName == nameof(PageViewModel.NoResultsFound) && this._PageViewModel.NoResultsFound == true)
            {
                Color textColor = Colors.Black;
                string msg = "Geen zoekresultaten gevonden";
                int milliseconds = 2000;
                await Task.Run(() => MoveToOverview(textColor, msg, milliseconds));
            }
        }

        /// <summary>
        /// Callers must pass a non-null member, because RowGuid is read straight away.
        /// </summary>
        private async Task RegisterAttendance(ShooterDataModel member)
        {
            await this._PageViewModel.MemberData.Update(member);
            this._PageViewModel.MemberRowGuid = member.RowGuid;
            this._PageViewModel.RegisterMemberCtrlIsVisible = false;
            this._PageViewModel.MemberOverviewCtrlIsVisible = true;

            // DateTime.Now.Date is midnight today, so a member who signed in at 09:00 is not
            // registered again at 14:30, but is registered again the next day.
            if (!await App.Engine.Database.IsAttendanceRegistered(member.RowGuid, DateTime.Now.Date))
            {
                DatabaseEngine database = App.Engine.Database;
                Attendance attendance = new Attendance();
                attendance.MemberRowGuid = member.RowGuid;
                attendance.EntryDate = DateTime.Now;
                // The status row is looked up by its name on each registration.
                AttendanceStatusType statusType = await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
                attendance.StatusTypeRowGuid = statusType.RowGuid;

                Attendance savedAttendance = await database.SaveAttendance(attendance, false);
                // An ID of 0 means the save produced no stored record, so an alert is shown
                // instead of a status.
                if (savedAttendance.ID == 0)
                {
                    await this.DisplayAlertAsync("Schutter niet aangemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden", "Okay");
                }
                else
                {
                    this._PageViewModel.StatusMessage = await App.Engine.Database.GetAttendanceStatus(savedAttendance);
                    // The status grid is shown only when the returned message is not blank.
                    this._PageViewModel.GridStatusMessageIsVisible = !string.IsNullOrWhiteSpace(this._PageViewModel.StatusMessage);
                    this._PageViewModel.StatusMessageColor = Colors.Green;
                    this._TriggerOnDelayCompleted.SetDelay(2000);
                }
            }
        }
    }
}
