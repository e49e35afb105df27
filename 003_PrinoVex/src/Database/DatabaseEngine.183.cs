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
        // Every save is an insert, so any incoming ID is cleared and SQLite assigns a new one; an
        // existing row is never updated here.
        if (userRole.ID != 0)
        {
            // SaveUserRole may only be inserts as we don't get new SAINT numbers anymore anyway!
            _Log.LogInformation("SaveUserRole(). Reset the ID to 0 for UserRoleID: {user_role}", userRole.ID);
            userRole.ID = 0;
        }

        // LockDb and UnlockDb are not in a try/finally here, so if InsertAsync throws, UnlockDb is
        // skipped.
        await LockDb("SaveUserRole");

        var rowsChanged = await _database.InsertAsync(userRole);

        UnlockDb("SaveUserRole");

        // The queue is only notified when exactly one row was written. A failed insert returns the
        // role unchanged with its ID still 0.
        if (1 == rowsChanged)
        {
            // Records that arrived over NetMQ are not announced again, so they do not loop back
            // between devices.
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
}
