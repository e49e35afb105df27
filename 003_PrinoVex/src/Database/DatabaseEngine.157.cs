/*
 * Saves an attendance record after reconciling it with stored data. The incoming record gives way
 * to a newer stored one, picks up member details, and has its flag and notes restored from history
 * when they don't match. It then publishes the change unless it came from NetMQ, persists it, and
 * either raises an alert for pending records or writes a history entry. Finally it deletes a
 * superseded connected record and raises OnAttendanceChanged.
 */
using System;
using System.Data.SqlTypes;
using PrinoVex.Database.Models;
using PrinoVex.Database.DbEventArgs;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Dispatching;
using Microsoft.VisualBasic;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
    : IDisposable
{
    #region Messageing and Information

    #region Attendance

    public async Task<Attendance> AddAttendance(Attendance attendance, bool FromNetMQ = false)
    {
        await ScrubAttendance();

        bool changed = false;

        IsNewerRecordResponse res = await IsNewerRecord(attendance);
        // When the incoming record is not newer, the stored entry replaces it and changed is set,
        // so no history entry is written later.
        if (res.IsNewerRecord is false)
        {
            attendance = res.Entry;

            changed = true;
        }

        await ScrubAttendance();

        #region Assign Member Information

        if (attendance.MemberRowGuid != Guid.Empty)
        {
            Member? member = await GetMember(attendance.MemberRowGuid);
            if (member is not null)
            {
                attendance.SetMemberDetails(member);
            }

            await ScrubAttendance();
        }


        #endregion

        AttendanceStatusType type = await GetAttendanceStatusType(attendance);
        switch(type)
        {
            case AttendanceStatusType.Flagged:
            case AttendanceStatusType.Unknown:
            {
                // A flagged record with blank notes, or an unflagged one with notes, is kept. A
                // flagged record with notes, or an unflagged one with blank notes, takes Flagged
                // and Notes from the history for its RowGuid.
                switch (attendance.Flagged)
                {
                    case true when attendance.Notes.IsNullOrWhiteSpace() is true:
                    case false when attendance.Notes.IsNullOrWhiteSpace() is false:
                        break;

                    default:
                    {
                        AttendanceHistory history = await GetAttendanceHistory(attendance.RowGuid);

                        attendance.Flagged = history.Flagged;
                        attendance.Notes   = history.Notes;
                    }
                    break;
                }

                break;
            }
        }


        await ScrubAttendance();

        // Skipped for records that came from the queue, so a received update is not published back
        // to it.
        if (FromNetMQ is false) App.Engine.MessageQueue.AttendanceDataUpdated (attendance);


        attendance = await AddOrUpdate(attendance);

        if (attendance.IsPending && attendance.IsDeleted is false)
        {
            FireAttendanceAlert(attendance);

            _Log.LogInformation("Unable to SaveMember to the database.");
        }
        else if (changed is false)
        {
            AttendanceHistory history = CreateAttendanceHistory(attendance);
            await AddOrUpdate(history);
        }

        if (attendance.IsPending is false)
        {
            int? id = await GetConnectedAttendanceRecordId(attendance);
            if (id.HasValue)
            {
                var entry = await GetAttendance(id.Value);
                // A connected record is deleted only when its data differs from this record and it
                // is not already deleted.
                if (entry.IsDataUpdated(attendance) is true)
                {
                    if (entry.IsDeleted is false)
                    {
                        await DeleteAttendance(entry, false);

                        await ScrubAttendance();

                    }
                }
            }
        }

        await ScrubAttendance();

        OnAttendanceChanged?.Invoke(this, new AttendanceChangedEventArgs() { Attendance = attendance });

        return attendance;
    }

    #endregion


    #endregion
}
