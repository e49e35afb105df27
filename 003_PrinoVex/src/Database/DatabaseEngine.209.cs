using PrinoVex.Database.Models;

namespace PrinoVex.Database;

/// <summary>
///     Provides services for managing the database, including retrieving and updating weapon information.
/// </summary>
/// <remarks>This class is designed to facilitate asynchronous operations for database management and ensures that
/// the latest database version is applied before performing queries or updates.</remarks>
public partial class DatabaseEngine : IDisposable
{
    #region Initialization

    /// <summary>
    ///     Asynchronously checks the current database schema version and applies any required upgrades to ensure the
    ///     database is up to date with the latest version.
    /// </summary>
    /// <remarks>This method must be called before accessing or modifying application data to ensure the
    /// database schema is compatible with the current version.</remarks>
    /// <param name="version">The database version that is recorded for the upgrade.</param>
    /// <returns>A task that represents the asynchronous operation of checking and upgrading the database version.</returns>
    public async Task CheckUpgradeDatabase(DatabaseVersion version)
    {
        // The highest recorded version is the installed one; with no rows, FirstOrDefaultAsync
        // yields null and reading Version throws.
        var installedVersion = (await _database.Table<DatabaseVersion>().OrderByDescending(v => v.Version).FirstOrDefaultAsync())
            .Version;

        var versionCompare = new Version(installedVersion);
        var currentVersionCompare = new Version(version.Version);
        // Nothing runs when the stored version equals or exceeds the requested one.
        if (versionCompare >= currentVersionCompare) return;

        var patchVersionInsert = new DatabaseVersion
        {
            Version = version.Version,
            UpgradeDate = DateTime.Now,
            HotfixVersion = 28
        };

        // Each step runs only for versions older than its threshold, and a false result stops the
        // chain before later steps.
        if (versionCompare < new Version("0.0.0.16") && !await UpgradeFrom0_0_0_16()) return;

        if (versionCompare < new Version("0.0.0.22") && !await UpgradeFrom0_0_0_22()) return;

        if (installedVersion == "0.0.0.25")
        {
            await _database.InsertAsync(patchVersionInsert);
            await UpgradeDatabase(patchVersionInsert);
        }

        if (versionCompare < new Version("0.0.0.26"))
        {
            // The same record instance is reused, so each step overwrites the hotfix number and
            // date set before.
            patchVersionInsert.HotfixVersion = 26;
            patchVersionInsert.UpgradeDate = DateTime.Now;
            await _database.InsertAsync(version);
            await UpgradeDatabase(patchVersionInsert);
        }

        if (versionCompare < new Version("0.0.0.27"))
        {
            patchVersionInsert.HotfixVersion = 12;
            patchVersionInsert.UpgradeDate = DateTime.Now;
            await _database.InsertAsync(version);
            await UpgradeDatabase(patchVersionInsert);
        }

        // This runs whenever no structure part with index 0 exists, whatever the installed
        // version.
        if (!await _database.Table<DatabaseStructure>().AnyAsync(part => part.PartIndex == 0))
            await UpgradeFrom0_0_0_28();

        await _database.InsertAsync(patchVersionInsert);
        await UpgradeDatabase(patchVersionInsert);
    }

    #endregion
}
