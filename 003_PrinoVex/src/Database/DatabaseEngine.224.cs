/*
 * Ensures the SQLite schema has a table for each listed model and records the schema version in
 * the settings table. Each table is created or migrated in turn through the shared _database
 * connection, and the outcomes are folded into one success flag. The stored DBVersion setting is
 * then read and raised to DatabaseVersion when it is absent or older.
 */
using PrinoVex.Database.Models;
using System.Threading.Tasks;
using SQLite;
using PhomemoLabelPrinter = PrinoVex.Platforms.Windows.Printers.BrivevioPhomemoLabelPrinter;

namespace PrinoVex.Database;

public partial class DatabaseEngine: IDisposable
{
    /// <summary>
    /// Tables are created before the version is read, so the Setting table exists when GetSetting
    /// and SetSetting run.
    /// </summary>
    public async Task<bool> CreateDatabase()
    {
        bool success = true;

        // The &= does not short-circuit, so every CreateTableAsync call still runs after an
        // earlier one fails the check; any mismatch leaves success false.
        success &= await _database.CreateTableAsync<Clubmember>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<AmmunitionCategories>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<Caliber>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<CaliberTypes>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<IntroduceeRegister>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<MailboxQueue>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<MemberCategories>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<Queue>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<Range>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<RegisterClubmember>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<Setting>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<SalesDataHistory>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<Scores>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<Stagetimes>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<Target>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<TimedEvents>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<UserSettings>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;
        success &= await _database.CreateTableAsync<WeaponTypes>()
                   is CreateTableResult.Migrated or CreateTableResult.Created;

        Setting? dbVersion = await GetSetting("DBVersion");
            
        // Starting at 0 makes a missing setting compare as the lowest version.
        int parsedVersion = 0;
        if (dbVersion != null)
        {
            // TryParse leaves 0 for unparseable content such as "abc", so that value is treated
            // like a missing version.
            _ = int.TryParse(dbVersion.Content, out parsedVersion);
        }
            
        // Only raises the version: a stored "3" with DatabaseVersion 5 gives 3 < 5 and writes "5",
        // while a stored "7" is kept.
        if (dbVersion == null || parsedVersion < DatabaseVersion)
        {
            await SetSetting("DBVersion", DatabaseVersion.ToString());
        }

        // Reflects table creation only; the outcome of the version write is not checked.
        return success;
    }
}
