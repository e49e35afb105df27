/*
 * Contains two engine steps driven by the terminal's mode and the logged-on member. The first
 * reads two stored settings, then shuts the app down when it runs as a payment processor or an
 * attendance kiosk, and otherwise only logs. The second closes today's open attendance record of
 * the logged-on member and saves it.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System.Net.NetworkInformation;

namespace PrinoVex.Core
{
  using Settings = PrinoVex.Models.Settings;

  internal partial class Engine
  {
    private async Task IndividualRFIDScan()
    {
      try
      {
        Setting _LastWeaponRequestUserRFIDTag = await App.Engine.Database.GetSettingByGuid(Guid.Parse(Settings.SettingLastWeaponRequestUserRFIDTag));
        Setting _LastWeaponRequestTime = await App.Engine.Database.GetSettingByGuid(Guid.Parse(Settings.SettingLastWeaponRequestTime));
        // The payment-processor check comes first, so a terminal flagged both ways takes this
        // branch.
        if (IsPaymentProcessor)
        {
          _Log?.LogInformation("Remote shutdown requested as this canteen terminal is running in kiosk mode.");
          await ShutdownApp();
        }
        else if (IsAttendanceKiosk)
        {
          await ShutdownApp();
        }
        else
        {
          _Log?.LogInformation("Canteen manager need to shutdown the client themselves. Connections will be closed though...");
        }
      }
      catch (Exception ex)
      {
        _Log?.LogError(ex, "Error while ...; Message:'{Exception}'.", ex.Message);

        // A failure still ends the app, using different arguments from the mode branches.
        await ShutdownApp(false, false, true);
      }
    }

    private async Task SignOutWeaponsManager()
    {
      // An empty guid means no member is logged on, so nothing happens.
      if (Guid.Empty != App.Engine.LoggedOnUser.RowGuid)
      {
        AttendanceStatusType _SignedOnStatus = await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
        Guid _SignedOnStatusGuid = _SignedOnStatus.RowGuid;
        Attendance _Attendance = await App.Engine.Database.GetAttendanceByMemberRowGuid(App.Engine.LoggedOnUser.RowGuid, DateTime.Now.Date, _SignedOnStatusGuid);
        // An ID of 0 is treated as no open record found for today.
        if (_Attendance.ID == 0)
        {
          _Log?.LogInformation("SignOutWeaponsManager failed; user printing multiple times?");
        }
        else
        {
          _Attendance.ExitDate = DateTime.Now;
          _Attendance.StatusTypeRowGuid = (await App.Engine.Database.GetAttendanceStatusTypeByName("Afgemeld")).RowGuid;
          _Attendance.Discipline = "Bestuurslid van Dienst";
          // An ID of 0 from the save is treated as failure, and the user is shown a message.
          if ((await App.Engine.Database.SaveAttendance(_Attendance, false)).ID == 0)
          {
            // The message is marshalled to the main thread because it is UI work.
            await MainThread.InvokeOnMainThreadAsync(() => ShowSignOutWeaponsManagerFailed());
          }
        }
      }
    }
  }
}
