/*
 * Rebuilds the Minutes list with every shooter whose latest attendance status is the one named
 * "Aangemeld", sorted by full name. Database reads run asynchronously, each change to Minutes is
 * marshalled onto the main thread, and BusyIndicatorTitle reports the current phase.
 */
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Controls;

public partial class SignedInMembersControl : ContentView
{
    private async Task Sort()
    {
        var aangemeld = await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
        // Both status GUIDs are also kept in the control's fields.
        _Aangemeld = aangemeld.RowGuid;

        var afgemeld = await App.Engine.Database.GetAttendanceStatusTypeByName("Afgemeld");
        _Afgemeld = afgemeld.RowGuid;

        // Cleared first so that each call rebuilds the list instead of appending to the previous
        // one.
        await MainThread.InvokeOnMainThreadAsync(() => Minutes.Clear());

        var statusForAangemeld = await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld");
        var attendances = await App.Engine.Database.GetAttendanceByLastStatus(statusForAangemeld.RowGuid);

        var members = new List<MemberData>();

        foreach (var attendance in attendances)
        {
            var shooter = await App.Engine.Database.GetShooter(attendance.ShooterRowGuid);
            members.Add(await MainThread.InvokeOnMainThreadAsync(() => new MemberData(shooter.RowGuid, shooter.FullName())));
        }

        BusyIndicatorTitle = "Sorteren...";

        // Uses the default culture-aware string comparison, so "Bakker" sorts before "de Vries"
        // regardless of case.
        members = members.OrderBy(x => x.Name).ToList();

        BusyIndicatorTitle = "Tonen aanwezig...";

        foreach (var member in members)
        {
            await MainThread.InvokeOnMainThreadAsync(() => Minutes.Add(member));
        }

        // The check skips building the interpolated message when debug logging is off.
        if (_Log.IsEnabled(LogLevel.Debug))
        {
            _Log.LogDebug($"[SORT]: {members.Count} members signed in");
        }
    }
}
