/*
 * Keeps the flex layout of signed-in member views in step with kiosk attendance changes. An
 * attendance with the _Afgemeld status removes the view whose member data matches that member. Any
 * other status adds a view, unless the member already has one or the attendance is in the
 * database's AttendanceClear collection. New members are looked up by member guid and wrapped with
 * MemberData.Create before Add.
 */
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Controls;

/// <summary>
/// Control that shows what members are currently signed in.
/// </summary>
public partial class SignedInMembersControl : ContentView
{
  #region Event handlers

  /// <summary>
  ///   On kiosk attendance changed
  /// </summary>
  /// <param name="args"></param>
  private async Task OnKioskAttendanceChanged(AttendanceChangedEventArgs args)
  {
    _Log.LogInformation("aantal elementen {Aantal}", FlexLayoutCtrl.Children.Count);
    if (args.Attendance.StatusTypeRowGuid == _Afgemeld)
    {
      IView? toRemove = null;
      foreach (var element in FlexLayoutCtrl.Children)
      {
        if (element is SignedInMembersInterface sii && sii.GetMemberData() is not null)
        {
          if (sii.GetMemberData().RowGuid == args.Attendance.MemberRowGuid)
          {
            // The loop keeps scanning after a match, so if several children match, the last one
            // found is removed.
            toRemove = element;
          }
        }
      }
      if (toRemove is not null)
      {
        await RemoveFromFlexControl(toRemove);
        return;
      }
      // Reached when no child matches the member, so nothing is removed.
      _Log.LogInformation("How did this happen? I moet worden verwijderd! - {StatusTypeRowGuid}", args.Attendance.StatusTypeRowGuid);
      return;
    }

    // Nieuw member aangemeld, dus toevoegen.

    {
      // Loops over a copy of the children list; a matching member ends the handler without adding
      // a second view.
      foreach (var child in FlexLayoutCtrl.Children.ToList())
      {
        if (child is SignedInMembersInterface sii)
        {
          _Log.LogInformation("{sii} {Guid}", sii, sii.GetMemberData().RowGuid);
          if (sii.GetMemberData().RowGuid == args.Attendance.MemberRowGuid)
          {
            _Log.LogInformation("Member is already signed in!");
            return;
          }
        }
      }
    }
    // Member is nog niet ingetekend, dus controleren of de member bekend is (want anders toevoegen doet niets).
    var shooter = await App.Engine.Database.GetMemberDataByMemberGuid(args.Attendance.MemberRowGuid);
    var member = await MemberData.Create(shooter!);
    if (member is not null)
    {
      _Log.LogInformation("Member found {member}", member);
      // Checked only after the lookup, so a cleared attendance still costs a database call but
      // adds nothing.
      if (App.Engine.Database.AttendanceClear.Contains(args.Attendance))
      {
        _Log.LogInformation("This attendance is already cleared");
        return;
      }
      await Add(member);
    }
  }
  #endregion Event handlers

}
