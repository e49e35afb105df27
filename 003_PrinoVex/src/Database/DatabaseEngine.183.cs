/*
 * Saves user roles and attendance status types through the shared database handle, with each write
 * wrapped in a LockDb/UnlockDb pair inside try/finally. A user role is always inserted as a new
 * row, and after a successful local insert it is sent through the message queue. Records that
 * arrived from NetMQ are not sent on again. An attendance status type is updated or inserted based
 * on its ID, whether it came from NetMQ, and the IsNewerRecord result.
 */
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    // ##########
    // UserRoles.
    // ##########
    public async Task<UserRoles> SaveUserRole(UserRoles userRole, bool FromNetMQ = false)
    {
        if (userRole.ID != 0)
        {
            // SaveUserRole may only be inserts as we don't get new SAINT numbers anymore anyway!
            _Log.LogInformation("SaveUserRole(). Reset the ID to 0 for UserRoleID: {user_role}", userRole.ID);
            userRole.ID = 0;
        }

        // LockDb and UnlockDb are paired in a try/finally, so UnlockDb runs even if InsertAsync
        // throws.
        await LockDb("SaveUserRole");

        int rowsChanged;
        try
        {
            // The insert returns a row count that decides the branch below.
            rowsChanged = await _database.InsertAsync(userRole);
        }
        finally
        {
            UnlockDb("SaveUserRole");
        }

        // Only exactly one inserted row counts as success; zero or any other count goes to the
        // logging branch.
        if (1 == rowsChanged)
        {
            // A role that came in from NetMQ is stored but not published again.
            if (FromNetMQ == false)
            {
                App.Engine.MessageQueue.UserRoleUpdate(userRole);
            }
        }
        else
        {
            _Log.LogInformation("Unable to SaveMember to the database.");
            if (_Log.IsEnabled(LogLevel.Information))
            {
            }
        }

        return userRole;
    }

    // ###################
    // AttendanceStatuses.
    // ###################
    public async Task<AttendanceStatusType> SaveAttendanceStatusType(AttendanceStatusType attendanceStatusType, bool FromNetMQ = false)
    {
        try
        {
            // The check runs for every save, but its result only changes the outcome for NetMQ
            // records.
            var response = await IsNewerRecord(attendanceStatusType, FromNetMQ);

            // Local saves with an ID always update. NetMQ records update only when IsNewerRecord
            // reports them newer; older ones with an ID are skipped and the rest are inserted.
            if (attendanceStatusType.ID != 0 && (FromNetMQ == false || response.IsNewerRecord))
            {
                await LockDb("SaveAttendanceStatusType");

                try
                {
                    await _database.UpdateAsync(attendanceStatusType);
                }
                finally
                {
                    UnlockDb("SaveAttendanceStatusType");
                }
            }
            else
            {
                // A NetMQ record with an ID that is not newer is returned unchanged, with nothing
                // written.
                if (attendanceStatusType.ID != 0 && FromNetMQ)
                {
                    _Log.LogInformation("SaveUserRole(). Received a user role with a DB ID whereas expected 0!");
                    return attendanceStatusType;
                }

                // This line always sees an ID of 0, because a nonzero ID has either been updated
                // above or returned early.
                attendanceStatusType.ID = 0;

                await LockDb("SaveAttendanceStatusType");
                try
                {
                    await _database.InsertAsync(attendanceStatusType);
                }
                finally
                {
                    UnlockDb("SaveAttendanceStatusType");
                }
            }
        }
        catch (Exception ex)
        {
            // Failures from the check, the lock or the write are logged and then rethrown
            // unchanged.
            if (_Log.IsEnabled(LogLevel.Error))
            {
                _Log.LogError(ex, "SaveAttendanceStatusType() failed.");
            }
            throw;
        }

        return attendanceStatusType;
    }
}
