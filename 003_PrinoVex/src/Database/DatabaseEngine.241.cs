/*
 * Opens a local SQLite file and prepares its schema. InitAsync runs first and tells two cases
 * apart by whether the Settings table was just created or migrated. On a fresh database it creates
 * the remaining tables and seeds default categories and settings. Otherwise it walks the version
 * range from the stored Settings row towards the newest patch and runs schema upgrades. The other
 * query methods use the same shared connection, which stays null until InitAsync has assigned it,
 * and they report progress through the optional status callback.
 */
using Microsoft.Extensions.Logging;
using SQLite;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Relative file name, so the database file's location depends on the process's working
    /// directory.
    /// </summary>
    private readonly string dbPath = "database.db3";

    public delegate void StatusMessageChangedHandler(DatabaseEngine database, string? NewStatusMessage);
    public delegate void DatabaseReadyHandler(DatabaseEngine database);

    private SQLiteAsyncConnection _database;
    /// <summary>
    /// Null until InitAsync has run, so callers must check it before use.
    /// </summary>
    public SQLiteAsyncConnection? QueryConnection => _database;

    /// <summary>
    /// Optional status callback, invoked with a short message before each phase of initialisation
    /// or upgrade.
    /// </summary>
    private StatusMessageChangedHandler? pub;
    private DatabaseReadyHandler? doneReady;
    private CancellationToken _token;
    private Task? _initTask;

/// <summary>
/// Starts closing the shared connection, if one was ever opened.
/// </summary>
public void Dispose()
    {
        _database?.CloseAsync();
    }

/// <summary>
/// Returns false when the Settings table cannot be created, an upgrade step fails, or canteen
/// upgrading fails. Cancellation surfaces as an OperationCanceledException rather than a false
/// result.
/// </summary>
public async Task<bool> InitAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        cancellationToken.ThrowIfCancellationRequested();

        pub?.Invoke(this, "Connecting to database...");
        _database = new SQLiteAsyncConnection(dbPath, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.PrivateCache);

        pub?.Invoke(this, "Lifting temporal locks on database...");
        // Switches the journal to write-ahead logging before any table work, so that every later
        // statement runs under that mode.
        await _database.ExecuteAsync("PRAGMA journal_mode=WAL;");

        pub?.Invoke(this, "Performing database upgrade...");

        bool firstRun = false;
        // The last manifest entry is the target schema that every upgrade compares against.
        DatabasePatchDto today = DatabaseUpgradeManifest.Patches[^1];

        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            CreateTableResult dbres = await _database.CreateTableAsync<Settings>();
            // Created or Migrated both count as a first run, so the default-seeding branch below
            // handles either case.
            firstRun = dbres == CreateTableResult.Created || dbres == CreateTableResult.Migrated;
        }
        catch (Exception ex)
        {
            _Log.LogError("Failed to create Settings table: {Error}", ex.Message);
            return false;
        }

        if(!firstRun)
        {
            // A missing Settings row is treated as the first patch's version, so upgrades start
            // from the beginning.
            var current = await _database.Table<Settings>().FirstOrDefaultAsync() ?? DatabaseUpgradeManifest.Patches[0].ToSetting();

            var same = current.LatestVersion == today.SchemaVersion;
            var outdated = !same && current.CompatibleClient > today.ClientVersion;
            
            // Each value yielded between the stored version and the target version is one upgrade
            // step; when they are equal, the work depends on what Range yields.
            foreach (var to in Range(current.LatestVersion, today.SchemaVersion))
            {
                try
                {
                    _Log.LogInformation("Upgrading from {Version} to {Patch}", to.ToVersionString(true, true), today.ToVersionString(true, true));

                    // Clamps the step to a valid manifest index, for example a step of 7 with 5
                    // patches picks index 4, and a negative step picks index 0.
                    var from = DatabaseUpgradeManifest.Patches[Math.Max(0, Math.Min(DatabaseUpgradeManifest.Patches.Length - 1, (short)to))];
                    _Log.LogInformation("Found inconsistency! Upgrading database from {up} to {to}...", from.ToVersionString(true,true), today.ToVersionString(true, true));

                    cancellationToken.ThrowIfCancellationRequested();

                    // The canteen upgrade runs only for steps whose patch differs from the target
                    // in canteen support.
                    if(from.HasCanteen != today.HasCanteen)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (!await UpgradeCanteenItemsAsync())
                            return false;
                    }
                }
                catch (Exception ex)
                {
                    _Log.LogError("Upgrade failed at version {version}: {Error}", current, ex.Message);
                    return false;
                }
                finally
                {
                    // A cancellation check here throws out of the finally block, so it escapes
                    // InitAsync instead of being turned into a false result by the catch above.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            // The stored version is rewritten only when it differed from the target, leaving an
            // up-to-date row untouched.
            if (!same)
            {
                current.LatestVersion = today.ToSetting().LatestVersion;
                await _database.InsertOrReplaceAsync(current);
            }

            _Log.LogInformation("Database upgraded out of the box! Found latest version {VV}", today.SchemaVersion.Value.ToString("D10"));

            return true;
        }

        cancellationToken.ThrowIfCancellationRequested();

        pub?.Invoke(this, "Creating default database tables...");
        // Each table is created in its own transaction, so a failure rolls back only that table,
        // logs it, and lets the later tables still be attempted.
        await _database.RunInTransactionAsync(transaction =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            var table = transaction.CreateTable<CanteenItems>();
            if(table != CreateTableResult.Created && table != CreateTableResult.Migrated)
            {
                _Log.LogError("Failed to create CanteenItems table during first run");
                transaction.Rollback();
                return;
            }
        });

        cancellationToken.ThrowIfCancellationRequested();
        await _database.RunInTransactionAsync(transaction =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            var table = transaction.CreateTable<ShooterDataModel>();
            if (table != CreateTableResult.Created && table != CreateTableResult.Migrated)
            {
                _Log.LogError("Failed to create ShooterData table during first run");
                transaction.Rollback();
                return;
            }
        });
        cancellationToken.ThrowIfCancellationRequested();
        await _database.RunInTransactionAsync(transaction =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            var table = transaction.CreateTable<Ammunition>();
            if (table != CreateTableResult.Created && table != CreateTableResult.Migrated)
            {
                _Log.LogError("Failed to create Ammunition table during first run");
                transaction.Rollback();
                return;
            }
        });

        pub?.Invoke(this, "Populating AmmunitionCategories...");
        await _database.CreateTableAsync<AmmunitionCategories>();
        // When no Settings row exists yet, existing categories are left unchanged.
        bool alwaysReplaceCategory = (await _database.Table<Settings>().FirstOrDefaultAsync())?.AlwaysReplaceCategory ?? false;
        // Sorting on IsForSale puts categories with false ahead of those with true, so they are
        // inserted or updated first.
        foreach (var item in AmmunitionCategories.Default.OrderBy(x => x.IsForSale))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Existence is checked by primary key, so a default whose Id is already stored is
            // updated or skipped and never inserted twice.
            bool exists = await _database.FindAsync<AmmunitionCategories>(item.Id) != null;

            if (!exists)
            {
                _Log.LogInformation("Need to populate {category} into Ammunition category...", item);
                await _database.InsertAsync(item);
            }
            else if (alwaysReplaceCategory)
            {
                _Log.LogInformation("Category {category} exists, but always replace is on...", item);
                await _database.UpdateAsync(item);
            }
            else
                _Log.LogInformation("Did not add {category}, it already exists in Ammunition categories", item);
        }

        cancellationToken.ThrowIfCancellationRequested();
        pub?.Invoke(this, "Populating Settings...");
        bool settingsExists = (await _database.Table<Settings>().FirstOrDefaultAsync() ?? null) != null;

        if (!settingsExists)
        {
            _Log.LogInformation("Need to populate {asd} into Setting...", DatabaseUpgradeManifest.Patches[0]);
            // Fresh databases get the first patch's settings as their starting row.
            await _database.InsertAsync(DatabaseUpgradeManifest.Patches[0].ToSetting());
        }

        cancellationToken.ThrowIfCancellationRequested();

        return true;
    }

    /// <summary>
    /// Treats Created or Migrated as success. It then numbers DisplayOrder from 1 in the order rows
    /// are read back, for example three rows get 1, 2 and 3.
    /// </summary>
    private async Task<bool> UpgradeCanteenItemsAsync()
    {
        pub?.Invoke(this, "Upgrading database...");

        var canteenTable = await _database.CreateTableAsync<CanteenItems>();
        bool created = canteenTable == CreateTableResult.Migrated || canteenTable == CreateTableResult.Created;

        if (!created)
            _Log.LogError("Failed to create CanteenItems table during upgrade from 0.0.25");

        if (created)
        {
            List<CanteenItems> oldItems = await _database.Table<CanteenItems>().ToListAsync();
            uint i = 1;
            foreach (var item in oldItems)
            {
                item.DisplayOrder = i++;
                await _database.UpdateAsync(item);
            }
        }
        else
            _Log.LogError("Failed to change schema CanteenItems table during upgrade from 0.0.25");

        return created;
    }

    public async Task<List<AmmunitionCategories>?> QueryAmmunitionCategories()
    {
        if (_database == null)
            return null;
        // Returns every category row, or null when InitAsync has not yet opened the connection.
        return await _database.QueryAsync<AmmunitionCategories>("SELECT * FROM AmmunitionCategories");
    }

    public async Task<Settings?> GetSettings()
    {
        if (_database == null || _database.GetConnection() == null)
            return null;

        Settings? setting = await _database.Table<Settings>().FirstOrDefaultAsync();
        // A missing row is seeded from the first patch, so later calls find it; this call returns
        // the value read before seeding.
        if (setting == null)
            _ = await _database.InsertAsync(DatabaseUpgradeManifest.Patches[0].ToSetting());
        return setting;

    }
}
