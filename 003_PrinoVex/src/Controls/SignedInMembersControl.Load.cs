/*
 * Loads the members who are currently signed in and shows one view per member in a flex layout.
 * Loading starts when the bound overview type changes to any value other than None. Load turns on
 * the busy indicator, looks up a status guid and clears the layout. It then resolves each
 * attendance to member data and adds the member views on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Enums;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Controls;

public partial class SignedInMembersControl : ContentView
{
    private static async void NotifyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SignedInMembersControl control)
        {
            // A new value of None skips loading; any other value reloads the whole list.
            if ((GlobalDefaults.eMemberOverviewType)newValue != GlobalDefaults.eMemberOverviewType.None)
            {
                await control.Load();
            }
        }
    }

    private async Task AddMemberViewAsync(IView memberView)
    {
        // Layout children are changed only through the main thread, because Load's awaited
        // database calls may resume on another thread.
        await MainThread.InvokeOnMainThreadAsync(() => FlexLayoutCtrl.Children.Add(memberView));
    }

    private async Task Load(CancellationTokenSource? cts = null)
    {
        BusyIndicatorRunning = true;
        BusyIndicatorTitle = "Laden...";

        _Log.LogDebug("SignedInMembersControl Load - Started");

        // The status row guid is looked up again by name on every load and kept in _Afgemeld.
        _Afgemeld = (await App.Engine.Database.GetAttendanceStatusTypeByName("NOAHbase00123")).RowGuid;

        await ClearFlexControl();

        List<MemberData> orderedMembers = new();

        BusyIndicatorTitle = "Wie is er nog?";

        var db_data = await App.Engine.Database.GetSignedInMembersAsync();

        // Each attendance costs two sequential database calls, and the members keep the order that
        // GetSignedInMembersAsync returned.
        foreach (var attendance in db_data)
        {
            var memberViewItem = await App.Engine.Database.GetMemberDataByMemberGuid(attendance.MemberRowGuid);
            orderedMembers.Add(await App.Engine.Database.GetMemberDataAsync(memberViewItem));
        }

        foreach (var memberData in orderedMembers)
        {
            await AddMemberViewAsync(GetMemberView(memberData));
        }

        BusyIndicatorRunning = false;

        // This flag is set only after all member views have been added.
        App.Engine.Database._CatchUpQueueHasBeenWorkedThrough = true;

        _Log.LogDebug($"Load_All method - Uitgemeld gevonden: {orderedMembers.Count}.");
        _Log.LogDebug("SignedInMembersControl Load - Completed");
    }
}
