/*
 * Loads a chosen shooter into the start page: it resets the page, ties the shopping basket to the
 * shooter and registers attendance for today if none exists yet. It then either opens the weapon
 * handout menu or refreshes the shown member data.
 */
using PrinoVex.Database.Models;
using PrinoVex.Interfaces;
using PrinoVex.Models;

namespace PrinoVex.GunCage
{
    public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
    {
        // Shows the overview for the given shooter and registers today's attendance when needed
        private async Task LoadShooterAsync(ShooterDataModel shooter)
        {
            await _PageViewModel.ResetPage(false);

            _PageViewModel.GunCageShoppingBasket.MemberRowGuid = shooter.RowGuid;
            _PageViewModel.RegisterMemberCtrlIsVisible = false;
            _PageViewModel.MemberOverviewCtrlIsVisible = true;

            // The check uses only today's date, so loading the same shooter again that day saves
            // no second attendance.
            if (!await App.Engine.Database.IsAttendanceRegistered(shooter.RowGuid, DateTime.Now.Date))
            {
                var attendance = await App.Engine.Database.SaveAttendance(new Attendance
                {
                    MemberRowGuid = shooter.RowGuid,
                    EntryDate = DateTime.Now,
                    StatusTypeRowGuid = (await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid
                }, false);

                // A null result means no attendance was saved. The member data is still shown, but
                // the loaned-weapon check below is skipped.
                if (attendance == null)
                {
                    await DisplayAlertAsync("Schutter niet aangemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden", "Okay");
                    await _PageViewModel.UpdateMemberData(shooter);
                    return;
                }
            }

            // A shooter who still has a loaned weapon goes straight to the handout screen
            if (await App.Engine.Database.HasLoanedWeapon(shooter.RowGuid))
            {
                _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.handout_weapon;
                // This path sets a delay on the trigger and returns without calling
                // UpdateMemberData.
                _TriggerOnDelayCompleted.SetDelay(10);
                return;
            }

            await _PageViewModel.UpdateMemberData(shooter);
        }
    }
}
