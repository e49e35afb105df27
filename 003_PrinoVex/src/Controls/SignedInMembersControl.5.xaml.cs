/*
 * Loads attendance records whose latest status is "Aangemeld", turns each record's shooter into
 * MemberData and adds them to the control while a busy indicator runs.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Controls;

public partial class SignedInMembersControl : ContentView
{
    public async Task Initialized()
    {
        this._Aangemeld = (await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid;
        this._Afgemeld = (await App.Engine.Database.GetAttendanceStatusTypeByName("Afgemeld")).RowGuid;

        this.BusyIndicatorRunning = true;
        this.BusyIndicatorTitle = "Laden...";
        // Clears earlier entries so a reload starts from an empty control.
        await ClearFlexControl();

        var members = (await App.Engine.Database.GetAttendanceByLastStatus((await App.Engine.Database.GetAttendanceStatusTypeByName("Aangemeld")).RowGuid));
        List<MemberData> memberDatas = [];
        this.BusyIndicatorTitle = "Wie is er nog?";

        foreach (var item in members)
        {
            // Uses the shooter already on the record, otherwise fetches it by ShooterGuid.
            var sd = item!.Shooter?? (await App.Engine.Database.GetShooterWithName(item.ShooterGuid!));
            memberDatas.Add(await MemberData.Convert(sd));
        }

        // Adding starts only after every member has been converted.
        foreach (var member in memberDatas)
            await Add(member);

        this.BusyIndicatorRunning = false;
    }
}
