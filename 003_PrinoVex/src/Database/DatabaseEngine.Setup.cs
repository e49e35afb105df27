using System.Globalization;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using SQLite;

namespace PrinoVex.Database;

// Start, first install, upgrade and shutdown of the database, as the app engine and the login and
// activation pages call them.
public partial class DatabaseEngine
{
  /// <summary>
  /// The form the app engine opens the database with: the file and its key. The key reaches the
  /// connection through App.Engine.DatabasePassword, which is the value the engine passes here.
  /// </summary>
  public DatabaseEngine(string DbPath, string databasePassword)
    : this((App.Engine.LogFactory ?? NullLoggerFactory.Instance).CreateLogger<DatabaseEngine>(), DbPath)
  {
  }

  public bool DatabaseUpgraded => _DatabaseUpgraded;
  public bool RequiresDataPopulation => _RequiresDataPopulation;

  /// <summary>
  /// Creates the tables that are missing and adds the columns that older files lack, then tells
  /// the engine whether this was a first run (no version row yet).
  /// </summary>
  public async Task StartDatabase()
  {
    bool firstRun = await _database.CreateTableAsync<DatabaseVersion>() == CreateTableResult.Created
                    || await _database.Table<DatabaseVersion>().CountAsync() == 0;
    bool success = await CreateOrMigrateTables();
    _RequiresDataPopulation = firstRun;
    OnStartCompleted?.Invoke(this, new StartCompletedEventArgs { Success = success, FirstRun = firstRun });
  }

  /// <summary>
  /// Brings a database of an older version up to date (the tables, then the program's upgrade,
  /// DatabaseEngine.IntroduceeRegisterUpgrade) and records the upgrade.
  /// </summary>
  public async Task<bool> UpgradeDb()
  {
    bool upgraded = await CreateOrMigrateTables() & await UpgradeDatabase();
    if (upgraded)
      await _database.InsertAsync(new DatabaseVersion { RowGuid = Guid.NewGuid(), UpgradeDate = DateTime.Now, LastChangeDate = DateTime.Now });
    _DatabaseUpgraded = upgraded;
    return upgraded;
  }

  /// <summary>
  /// The reference data a new database needs: the attendance status types.
  /// </summary>
  public async Task CreateAdministrationData()
  {
    if (await _database.Table<AttendanceStatusType>().CountAsync() == 0) await ResetAttendanceStatusTypes();
    _RequiresDataPopulation = false;
  }

  /// <summary>
  /// First install after activation: the tables, the reference data and the system administrator
  /// with the password chosen on the activation page.
  /// </summary>
  public async Task PopulateDbFirstInstall(string sysAdminPassword)
  {
    await StartDatabase();
    await CreateAdministrationData();
    await SystemAdministratorPassword(sysAdminPassword);
  }

  /// <summary>
  /// Makes sure the tables that hold transactions exist.
  /// </summary>
  public async Task VerifyDatabaseTransactionTablesAsync()
  {
    await _database.CreateTableAsync<TransactionIdData>();
    await _database.CreateTableAsync<SalesData>();
    await _database.CreateTableAsync<SalesDataHistory>();
    await _database.CreateTableAsync<WalletTransactionHistory>();
  }

  /// <summary>
  /// Removes sales history rows that repeat a RowGuid, keeping the first one stored.
  /// </summary>
  public async Task<int> RemoveDuplicateCompletedVariableCostRecordAsync() =>
    await _database.ExecuteAsync(
      "DELETE FROM SalesDataHistory WHERE ID NOT IN (SELECT MIN(ID) FROM SalesDataHistory GROUP BY RowGuid)");

  /// <summary>
  /// The current time as the database reports it.
  /// </summary>
  public DateTime GetUtc()
  {
    SQLiteConnectionWithLock connection = _database.GetConnection();
    using (connection.Lock())
      return DateTime.SpecifyKind(
        DateTime.Parse(connection.ExecuteScalar<string>("SELECT datetime('now')"), CultureInfo.InvariantCulture),
        DateTimeKind.Utc);
  }

  /// <summary>
  /// Tells the listeners the database goes away, then closes it.
  /// </summary>
  public async Task ShutDown()
  {
    OnDatabaseShutdown?.Invoke(this, EventArgs.Empty);
    await _database.CloseAsync();
  }

  private async Task<bool> CreateOrMigrateTables()
  {
    bool success = await UpgradeDatabase(_database, CreateTableResult.Migrated);
    await EnsureDatabaseIntegrity(_database, CreateTableResult.Migrated);
    await _database.CreateTableAsync<Ammunition>();
    await _database.CreateTableAsync<AttendanceStatusType>();
    await _database.CreateTableAsync<MemberCategories>();
    await _database.CreateTableAsync<SytarexCards>();
    _Log.LogInformation("Database tables created or brought up to date: {success}", success);
    return success;
  }
}
