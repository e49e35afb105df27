#if WINDOWS
using PrinoVex.Communication.Firewall;
#endif
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Core;

internal partial class Engine
{
    /// <summary>
    /// Purging runs alongside the rest of startup, so later steps must not depend on it being done.
    /// </summary>
    public async Task Start()
    {
        // Clean up old data without waiting for it.
        //
        PurgeBeforeStart().Forget();

        // Refresh the passwords.
        //
        await CommunicationsPasswordRefresh();
        // Both refreshes finish before the settings load, so the settings are read with the
        // current passwords.
        await DatabasePasswordRefresh();

        // Load the settings.
        //
        InstantiateNew();
        await LoadDefaultSettings();

        await InitializeLabelPrinter();

        // Start the Message Queue.
        //
        MessageQueue.Start();

        // Start the mail pump, which sends the queued mails.
        //
        await StartEmailServiceAsync();

        //  Check the connection.
        //
        VerifyInternetConnectivity();

        // Runs after the settings, printer and queue are up, so each open attendance gets the
        // current time as its exit date and a reminder per record. The status names must match the
        // stored names exactly.
        await CheckEndOfDayAtAppStart();

        // The one-minute cycle checks for the end of the day (CheckForEndOfDayAsync).
        Start60SecondTimer();

#if WINDOWS
        try
        {
            // A failure here is only logged, so the Started event below still fires.
            CheckRules.Start();
        }
        catch (Exception ex)
        {
            _Log?.LogError(ex, "Error starting firewall check rules.");
        }
#endif

        // Let everyone know the engine has started.
        //
        OnEngineStarted?.Invoke(this, EventArgs.Empty);
    }

    private async Task CheckEndOfDayAtAppStart()
    {
        AttendanceStatusType? signedInStatusType;
        List<Attendance> attendances;

        // Get the attendances that are still signed in.
        //
        signedInStatusType = await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
        // Only records whose status is the signed-in type are fetched; with none found the loop
        // does nothing.
        attendances = await App.Engine.Database.GetAttendanceDataByStatus(signedInStatusType.RowGuid);

        // Check every attendace record.
        //
        foreach (Attendance attendance in attendances)
        {
            AttendanceStatusType? attStatusType;

            // We assume the user forgot to log out.
            //
            attendance.ExitDate = DateTime.Now;

            // Get the status ID so we can sign off.
            //
            attStatusType = await App.Engine.Database.GetAttendanceStatusTypeByName("Afgemeld");

            // Set data.
            //
            attendance.StatusTypeRowGuid = attStatusType.RowGuid;

            // Terug rapporteer voor de reden van uitloggen.
            //
            attendance.Discipline = "Afgemeld (EOD)";

            // Save the updated Attendance to the local database.
            //
            await App.Engine.Database.SaveAttendance(attendance);

            // Also send out the reminders.
            //
            AsyncCheckUp(attendance);
        }
    }
}
