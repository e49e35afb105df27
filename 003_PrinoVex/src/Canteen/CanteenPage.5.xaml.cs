/*
 * Registers a shooter's attendance for today from the canteen page. It checks for an existing
 * record on the current date; if none exists, it builds one, sets a status looked up by name and
 * saves it. Success is shown as the view model's status message and failure as an alert, while an
 * earlier registration only sets a status message.
 */
using PrinoVex.Canteen.PageViewModels;
using PrinoVex;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Interfaces;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Canteen;

public partial class CanteenPage : ContentPage, IContentPageBusyIndicator, IDisposable
{
    #region Public Methods

    public async Task RegisterShootAttendance(ShooterDataModel shooterDataModel)
    {
        // Only the date part is compared, so each member gets at most one registration per
        // calendar day.
        if (!await App.Engine.Database.IsAttendanceRegistered(shooterDataModel.RowGuid, DateTime.Now.Date))
        {
            Attendance attendanceData = new()
            {
                MemberRowGuid = shooterDataModel.RowGuid,
                EntryDate = DateTime.Now
            };

            attendanceData.StatusTypeRowGuid = (await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid;

            var registeredShooter = await App.Engine.Database.SaveAttendance(attendanceData, false);

            // The save counts as successful only when both a nonzero ID and a non-empty row GUID
            // come back.
            if (registeredShooter.ID != 0 && registeredShooter.RowGuid != Guid.Empty)
            {
                (this.BindingContext as CanteenPageViewModel).StatusMessage = $"Schutter {shooterDataModel.FullName} aangemeld.";
            }
            else
            {
                await this.DisplayAlertAsync("Schutter niet aangemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het aanmelden", "Okay");
            }
        }
        else
        {
            // The resource string is filled with the status word and the shooter's full name.
            string wasRegisteredText = string.Format(Strings.AlreadyRegistered, "Aanwezig", shooterDataModel.FullName);

            (this.BindingContext as CanteenPageViewModel).StatusMessage = wasRegisteredText;
        }
    }

    #endregion Public Methods
}
