/*
 * Connects the database to wallet and sales events raised by App.Engine, adds columns that older
 * databases lack, and makes short-lived copies of the database file. The constructor stores the
 * logger and connection string, creates a single-slot write semaphore and subscribes the handlers;
 * Dispose unsubscribes them. AddMissingProperties probes each expected column with a SELECT, runs
 * ALTER TABLE ADD COLUMN when SQLite reports no such column, and then starts BackupDb without
 * awaiting it. BackupDb copies the file, zips the copy beside the database on Windows and removes
 * the zip after a minute, and deletes the copy after ten seconds.
 */
using System;
using System.IO.Compression;
using PrinoVex.Core.CoreEventArgs;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using BackupDbResult = PrinoVex.Database.DbEventArgs.BackupDbResult;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private void Engine_On_PP_WalletChanged(object sender, WalletEventArgs args)
    {
        CreateType(args);
    }

    private void Engine_OnWalletTransactionHistoryChanged(object sender, WalletTransactionHistoryEventArgs args)
    {
        CreateType(args);
    }
    /// <summary>
    /// Sales data history changes go to DoWalletEvent, unlike the two wallet handlers above, which
    /// pass their args to CreateType.
    /// </summary>
    private void Engine_On_PP_SalesDataHistoryChanged(object sender, SalesDataHistoryEventArgs args)
    {
        DoWalletEvent(args);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseEngine"/> class.
    /// </summary>
    /// <param name="databaseConnectionString">The Database Connection STRING</param>
    /// <param name="log">The LogWriter</param>
    public DatabaseEngine(SQLiteConnectionString databaseConnectionString, Microsoft.Extensions.Logging.ILogger<DatabaseEngine> log)
    {
        _Log = log;
    
        _DatabaseConnectionString = databaseConnectionString;

        // Initial count 1 and maximum 1, so at most one holder at a time.
        _DbWriteSemaphore = new Semaphore(1, 1);
    
        // Subscribing here means App.Engine must already exist when the engine is constructed; the
        // handlers stay attached until Dispose.
        RegisterEvents();
    }

    #region Methods
    private void RegisterEvents()
    {
        _Log.LogInformation("Database is registering eventhandlers...");
        App.Engine.On_PP_WalletChanged += Engine_On_PP_WalletChanged;
        App.Engine.OnWalletTransactionHistoryChanged += Engine_OnWalletTransactionHistoryChanged;
        App.Engine.On_PP_SalesDataHistoryChanged += Engine_On_PP_SalesDataHistoryChanged;
    }
    /// <summary>
    /// Must remove exactly the handlers added in RegisterEvents, or the engine stays reachable from
    /// App.Engine.
    /// </summary>
    private void DeRegisterEvents()
    {
        App.Engine.On_PP_WalletChanged -= Engine_On_PP_WalletChanged;
        App.Engine.OnWalletTransactionHistoryChanged -= Engine_OnWalletTransactionHistoryChanged;
        App.Engine.On_PP_SalesDataHistoryChanged -= Engine_On_PP_SalesDataHistoryChanged;
    }

    private static string GetWeaponName(Weapons weapon)
    {
        // "D3" left-pads the club number with zeros to three digits, so 7 becomes "007".
        return "Sample Shooting Association - weapon - " + weapon.WeaponClubNumber.ToString("D3");
    }

    /// <summary>
    /// Each column check is awaited in turn; the backup runs only after every check has finished.
    /// </summary>
    private async Task AddMissingProperties(SQLiteAsyncConnection connection)
    {
        // // DatabaseController
        await CheckAndAddProperty<DatabaseVersion>(connection, "CompletedBegin");
        await CheckAndAddProperty<DatabaseVersion>(connection, "CompletedMigratieStopped");

        // Weapons
        await CheckAndAddProperty<Weapons>(connection, "AllowedAmmo");

        // Wallet
        await CheckAndAddProperty<Wallet>(connection, "CashAmount");
        await CheckAndAddProperty<Wallet>(connection, "PP_Amount");
        await CheckAndAddProperty<Wallet>(connection, "ChipsAmount");
        await CheckAndAddProperty<Wallet>(connection, "IsClosed");

        // LicenseNummers
        await CheckAndAddProperty<LicenseNrs>(connection, "TypePerson");
        await CheckAndAddProperty<LicenseNrs>(connection, "LicenseNumberBlocked");
        await CheckAndAddProperty<LicenseNrs>(connection, "BlockForVotering");

        // Options
        await CheckAndAddProperty<Options>(connection, "ListOfMails");

        // BackupDb is async void, so this call returns at its first await and the copy finishes
        // after AddMissingProperties has completed.
        BackupDb();

    }

    private async Task CheckAndAddProperty<T>(SQLiteAsyncConnection connection, string propertyName)
    {
        try
        {
            var tableName = typeof(T).Name;
            // The table name is the class name; a missing column makes SQLite throw "no such
            // column", while other errors, such as a missing table, reach the general catch and
            // are rethrown.
            await connection.ExecuteScalarAsync<int>($"SELECT {propertyName} FROM {tableName} LIMIT 1");
        }
        catch (SQLiteException ex) when (ex.Message.Contains("no such column", StringComparison.OrdinalIgnoreCase))
        {
            _Log.LogCritical($"2.4.7 CheckAndAddProperty: Property {propertyName} not found for {typeof(T).Name}");
            await AlterTableAndAddProperty<T>(connection, propertyName);
        }
        catch (Exception e)
        {
            _Log.LogCritical(e, "2.4.7 CheckAndAddProperty");
            throw;
        }

        await Task.CompletedTask;
    }

    private async Task AlterTableAndAddProperty<T>(SQLiteAsyncConnection connection, string propertyName)
    {
        var tableName = typeof(T).Name;
        // If no public property has this name, propertyType is null and the outcome depends on
        // GetSQLiteType.
        var propertyType = typeof(T).GetProperty(propertyName)?.PropertyType;
        var sqliteType = GetSQLiteType(propertyType);

        // An unsupported type is logged and skipped without throwing, so later columns are still
        // checked.
        if (sqliteType == null)
        {
            _Log.LogError($"2.4.8 Property type {propertyType} is not supported.");
            return;
        }
        // For Wallet and IsClosed this becomes "ALTER TABLE Wallet ADD COLUMN IsClosed <type>;".
        // Existing rows get NULL in the new column.
        var sql = $"ALTER TABLE {tableName} ADD COLUMN {propertyName} {sqliteType};";
        _Log.LogInformation($"2.4.8 Trying: {sql}");

        int retVal = await ExecuteAsync(_Log, connection, sql);
        _Log.LogInformation($"2.4.8 Result: {retVal}");
    }

    private async void BackupDb(string backupPath = null)
    {
        // The GUID prefix gives each call its own file name, so overlapping backups do not
        // overwrite each other.
        var targetFile = $"{Guid.NewGuid()}_DatabaseController-Backup.sqlite3";
        if (string.IsNullOrEmpty(backupPath))
        {
            backupPath = Path.Combine(FileSystem.AppDataDirectory, targetFile);
        }

        byte[] file = await File.ReadAllBytesAsync(_DatabaseConnectionString.DatabasePath);
        await File.WriteAllBytesAsync(backupPath, file);

        FileInfo targetFileInfo = new FileInfo(backupPath);
        if (targetFileInfo.Exists)
        {
            // Polls once a second until the size on disk equals the number of bytes read.
            while (targetFileInfo.Length != file.Length)
            {
                // Even bijwachten
                await Task.Delay(TimeSpan.FromSeconds(1));
                _Log.LogInformation("25 * Starting while-loop.");
                targetFileInfo = new FileInfo(backupPath);
            }
        }

        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            // Nieuwe naam met datum
            var date = DateTime.Now;

            string fileName = Path.GetFileName(_DatabaseConnectionString.DatabasePath);
            string path = Path.GetDirectoryName(_DatabaseConnectionString.DatabasePath) ?? string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                // The zip is named after the database file plus year, month and day without
                // padding, and hour, minute and second as two digits each.
                var zipFile = Path.Combine(path,
                    $"{Path.GetFileNameWithoutExtension(fileName)}-{date.Year}-{date.Month}-{date.Day}-{date.Hour:00}-{date.Minute:00}-{date.Second:00}.zip");

                _Log.LogInformation($"25 * {fileName}-{date.Year}-{date.Month}-{date.Day}-{date.Hour}-{date.Minute}-{date.Second}.zip");
                // backuppen
                CompressFile(backupPath, zipFile);

                // verwijderen in 60sec
                _ = DeleteFileAfterTask(zipFile, TimeSpan.FromMinutes(1));
            }
        }

        // CompressFile runs synchronously, so the zip is already written before this ten-second
        // wait starts.
        await Task.Delay(TimeSpan.FromSeconds(10));
        File.Delete(backupPath);
    }

    private void CompressFile(string sourceFile, string destinationZipFile)
    {
        // ZipArchiveMode.Create refuses an existing file, so any old zip with this name is removed
        // first.
        File.Delete(destinationZipFile);
        using var archive = ZipFile.Open(destinationZipFile, ZipArchiveMode.Create);
        // The entry takes only the file name, without its directory.
        archive.CreateEntryFromFile(sourceFile, Path.GetFileName(sourceFile));
    }

    private async Task DeleteFileAfterTask(string filePath, TimeSpan delay)
    {
        await Task.Delay(delay);

        // The file may already be gone, so it is checked before deleting.
        if (File.Exists(filePath))
        {
            FileInfo fileInfo = new FileInfo(filePath);
            fileInfo.Delete();
        }
    }

    #endregion Methods

    #region IDisposable

    public void Dispose()
    {
        DeRegisterEvents();
    }

    /// <summary>
    /// Runs only when the garbage collector finalizes the object, not from Dispose.
    /// </summary>
    ~DatabaseEngine()
    {
        UnLocking("Dispose");
    }
    #endregion IDisposable
}
