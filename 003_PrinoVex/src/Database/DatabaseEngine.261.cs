/*
 * Declares the change notifications the database engine raises and the startup steps that create
 * its SQLite tables and seed fixed rows. CreateTables makes the core tables and sets
 * _RequiresDataPopulation, which the populate methods check before inserting anything, so it must
 * run before them. PopulateStaticTables then inserts the built-in user roles and member categories
 * into tables it finds new or empty. CreateWeaponTables reports whether both weapon-related tables
 * were created or migrated.
 */
using SQLite;
using PrinoVex.Database.Models;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Interfaces;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Every event starts with an empty anonymous handler, so raising it with no subscribers does
    /// nothing and needs no null check.
    /// </summary>
    public event DatabaseShutdownHandler DatabaseShutdownEvent = delegate { };

    public event UserTagChangedHandler UserTagChangedEvent = delegate { };

    public delegate void UserTagTypeChangedHandler(DatabaseEngine source, Guid UserTagTypeRowGuid);

    public event UserTagTypeChangedHandler UserTagTypeChangedEvent = delegate { };

    public delegate void GuestsChangedHandler(DatabaseEngine source, Guid MemberRowGuid);

    public event GuestsChangedHandler GuestsChangedEvent = delegate { };

    public delegate void StatusMessageChangedHandler(string message); // delegate declaration

    public event StatusMessageChangedHandler StatusMessageChangedEvent = delegate { };

    public event StartCompleted StartCompletedEvent = delegate { };

    public delegate void WeaponsChanged(DatabaseEngine source, Weapons weapon);
    
    public event WeaponsChanged WeaponsChangedEvent = delegate { };

    public event AmmunitionChanged AmmunitionChangedEvent = delegate { };

    
    public event CanteenItemsChanged CanteenItemsChangedEvent = delegate { };

    public delegate void TargetsChanged(DatabaseEngine source, EventArgs args);
    
    public event TargetsChanged TargetsChangedEvent = delegate { };

    
    public event SalesDataChanged SalesDataChangedEvent = delegate { };

    public delegate void WeaponsHandoutHistoryChanged(DatabaseEngine source, WeaponsHandoutHistory weaponsHandoutHistory);

    public event WeaponsHandoutHistoryChanged WeaponsHandoutHistoryChangedEvent = delegate { };

    public event SytarexResultsChanged SytarexResultsChangedEvent = delegate { };

    public delegate void OnSettingsChangedHandler(DatabaseEngine source, Setting setting);

    public event OnSettingsChangedHandler OnSettingsChangedEvent = delegate { };

    public event DbIsObsoleteHandler DatabaseIsObsoleteEvent = delegate { };

    public bool CanDispose { get; set; } = true;

    private async Task<bool> CreateTables()
    {
        await _database.CreateTableAsync<Weapons>();
        await _database.CreateTableAsync<CaliberTypes>();
        await _database.CreateTableAsync<CanteenItems>();
        // Creating ShooterDataModel and UserRoles here gets them made before a populate method
        // runs. Those methods then see an existing table and seed it only when it is still empty.
        await _database.CreateTableAsync<ShooterDataModel>();

        // True only when UserRoles did not exist before this call; an existing table gives another
        // result and so false, even if that table is still empty.
        bool userRolesCreated = await _database.CreateTableAsync<UserRoles>() == CreateTableResult.Created;

        // Set unconditionally, even when every table already existed; the populate methods insert
        // nothing while this is false.
        _RequiresDataPopulation = true;

        return userRolesCreated;
    }

    /// <summary>
    /// Returns true only when the handout history table and the Weapons table were each created or
    /// migrated.
    /// </summary>
    private async Task<bool> CreateWeaponTables()
    {
        CreateTableResult result = await _database.CreateTableAsync<WeaponsHandoutHistory>();
        bool isSuccess = result == CreateTableResult.Migrated || result == CreateTableResult.Created;

        // If CreateTables ran first, this call finds the Weapons table already present.
        result = await _database.CreateTableAsync<Weapons>();
        // This uses a non-short-circuit &. If Weapons already matched its schema, the result is
        // false even when the history table succeeded.
        isSuccess = (result == CreateTableResult.Migrated || result == CreateTableResult.Created) & isSuccess;

        return isSuccess;
    }

    /// <summary>
    /// Seeds UserRoles first, then the member categories, each only when its table is created by
    /// the call here or is still empty. The return value reflects only the member category seeding; seeding roles
    /// alone returns false.
    /// </summary>
    private async Task<bool> PopulateStaticTables()
    {
        const string methodName = nameof(PopulateStaticTables);
        // Stays false when only the roles are seeded, when the gate flag is false, or when an
        // exception hits before the member categories are inserted.
        bool wasSomethingModified = false;

        try
        {
            if (_RequiresDataPopulation)
            {
                // The || short-circuits, so CountAsync runs only when the table already existed.
                // An existing UserRoles table with two rows is skipped, while one with zero rows
                // is seeded again.
                if (await _database.CreateTableAsync<UserRoles>() == CreateTableResult.Created || await _database.Table<UserRoles>().CountAsync() == 0)
                {
                    string CurrentMethodName = ReflectionHelpers.GetCurrentMethodName();

                    _logger.LogInformation("[{methodName}.{CurrentMethodName}] UserRole table     was created!", methodName, CurrentMethodName);
                    _logger.LogInformation("[{methodName}.{CurrentMethodName}] UserRole table     adding built-in roles", methodName, CurrentMethodName);

                    // Both built-in roles are owned by _SystemDefaultRowGuid, and Admin is
                    // inserted before the ordinary user role.
                    var roles = new UserRoles("Admin", _SystemDefaultRowGuid, UserRoles.RoleNumbers.Admin);

                    await _database.InsertAsync(roles);

                    roles = new UserRoles("User", _SystemDefaultRowGuid, UserRoles.RoleNumbers.Basic);
                    await _database.InsertAsync(roles);

                    _logger.LogInformation("[{methodName}.{CurrentMethodName}] UserRole table     built-in roles added", methodName, CurrentMethodName);
                }

                // Same created-or-empty test as for roles, so a rerun never duplicates existing
                // member categories.
                if (await _database.CreateTableAsync<ShooterDataModel>() == CreateTableResult.Created || await _database.Table<ShooterDataModel>().CountAsync() == 0)
                {
                    await _database.InsertAsync(new ShooterDataModel("Lid", 0, 1));

                    await _database.InsertAsync(new ShooterDataModel("Jeugd", 4, 2, 30.0f, 35));
                    await _database.InsertAsync(new ShooterDataModel("Reserve", 0, 3, 12.5f, 15));
                    await _database.InsertAsync(new ShooterDataModel("Senior", 15, 4, 37.5f, 40));
                    
                    wasSomethingModified = true;
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is swallowed and only its message is logged; rows inserted before the
            // failure stay, because no transaction wraps the inserts.
            _logger.LogCritical("[{methodName}] Unexpected exception {ex}", methodName, ex.Message);
        }

        return wasSomethingModified;
    }
}
