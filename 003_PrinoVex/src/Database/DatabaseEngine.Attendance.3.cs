/*
 * Adds the attendance change event, the flag that gates data seeding, and a second seeding routine
 * for member categories and user roles. The routine does nothing unless _RequiresDataPopulation is
 * true. Even then it inserts rows only into a table that CreateTableAsync reports as newly created
 * in this very call.
 */
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public event AttendanceChanged AttendanceChangedEvent = delegate { };

    /// <summary>
    /// Starts false; CreateTables sets it to true, and until then both populate methods return
    /// false without touching the database.
    /// </summary>
    private bool _RequiresDataPopulation = false;

    private async Task<bool> PopulateStaticAttendanceTables()
    {
        const string methodName = nameof(PopulateStaticAttendanceTables);
        bool WasSomethingModified = false;

        try
        {
            if (_RequiresDataPopulation)
            {
                // Unlike PopulateStaticTables there is no empty-table check, so a table that
                // already exists, even an empty one, receives no rows.
                if (await _database.CreateTableAsync<ShooterDataModel>() == CreateTableResult.Created)
                {
                    await _database.InsertAsync(new ShooterDataModel("Lid", 0, 1));
                    await _database.InsertAsync(new ShooterDataModel("Jeugd", 4, 2, 30.0f, 35));
                    await _database.InsertAsync(new ShooterDataModel("Reserve", 0, 3, 12.5f, 15));
                    await _database.InsertAsync(new ShooterDataModel("Senior", 15, 4, 37.5f, 40));
                    
                    WasSomethingModified = true;
                }

                // Users
                if (await _database.CreateTableAsync<UserRoles>() == CreateTableResult.Created)
                {
                    string CurrentMethodName = ReflectionHelpers.GetCurrentMethodName();

                    _logger.LogInformation("[{methodName}.{CurrentMethodName}] UserRole table     was created!", methodName, CurrentMethodName);
                    _logger.LogInformation("[{methodName}.{CurrentMethodName}] UserRole table     adding built-in roles", methodName, CurrentMethodName);

                    var roles = new UserRoles("Admin", _SystemDefaultRowGuid, UserRoles.RoleNumbers.Admin);

                    await _database.InsertAsync(roles);

                    roles = new UserRoles("User", _SystemDefaultRowGuid, UserRoles.RoleNumbers.Basic);
                    await _database.InsertAsync(roles);

                    _logger.LogInformation("[{methodName}.{CurrentMethodName}] UserRole table     built-in roles added", methodName, CurrentMethodName);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogCritical("[{methodName}] Unexpected exception {ex}", methodName, ex.Message);
        }

        // Reflects only the member category seeding; seeding just the roles, or an exception
        // before that flag is set, yields false.
        return WasSomethingModified;
    }
}
