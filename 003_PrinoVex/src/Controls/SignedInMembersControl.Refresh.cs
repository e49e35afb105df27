/*
 * Keeps the member tiles in FlexLayoutCtrl current: attendance events are passed to
 * UpdateAttendance, layout updates run on the main thread, and RefreshMember rebuilds one member's
 * tile by removing it and adding it back through Add.
 */
using System;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using PrinoVex.Controls;
using Controls = Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using PrinoVex.Database.Models;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.Database;
using Syncfusion.Maui.Popup;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.Controls;

public partial class SignedInMembersControl : ContentView
{
    private async Task UpdateOnMainThreadAsync()
    {
        // Layout changes touch UI elements, so UpdateLayoutOnMainThread runs on the main thread
        // even when called from a background task.
        await MainThread.InvokeOnMainThreadAsync(UpdateLayoutOnMainThread);
    }

    private async void OnAttendanceChanged(object? sender, AttendanceChangedEventArgs args)
    {
        await UpdateAttendance(args);
    }

    public async void RefreshMember(Guid MemberRowGuid)
    {
        IView? memberView = null;
        SignedInMembersInterface? signedInMembers = null;

        foreach (IView child in FlexLayoutCtrl.Children)
        {
            signedInMembers = child as SignedInMembersInterface;
            // Children that aren't member tiles or hold no member data are skipped; the loop stops
            // at the first match, so only one tile per row GUID is refreshed.
            if (signedInMembers is not null && signedInMembers.GetMemberData() is not null && signedInMembers.GetMemberData().RowGuid == MemberRowGuid)
            {
                memberView = child;
                break;
            }
        }

        // The old tile is removed before the member is added again, so the refreshed tile is not
        // shown beside the old one; a member without a tile gets none.
        if (memberView is not null)
            await RemoveFromFlexControl(memberView);

        // The tile is rebuilt from the member data object the removed tile held.
        if (memberView is not null)
            await Add(signedInMembers!.GetMemberData());
    }
}
