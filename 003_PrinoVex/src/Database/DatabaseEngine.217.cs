using SQLite;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using Newtonsoft.Json;

namespace PrinoVex.Database
{
    /// <summary>
    /// This class hold all the referenced to the Database and every external method that is called upon to talk/use the database should be
    /// written inside this class.
    /// </summary>
    public partial class DatabaseEngine: IDisposable
    {
        /// <summary>
        /// Runs the upgrade that belongs to the given database version. When it succeeds the next version is stored
        /// and the upgrade continues from that version.
        /// </summary>
        /// <param name="version">The version the database is on</param>
        private async Task UpgradeDatabase(DatabaseVersion version)
        {
            // Matching is by exact string, not by numeric order. A version with no branch below,
            // such as one between two known versions, runs nothing and leaves the database as it
            // is.
            var appPackageVersion = version.AppPackageVersion;
            DatabaseVersion newVersion;

            if (appPackageVersion == "0.0.0.1")
            {
                // A failed migration stops the chain. No new version row is written, so the same
                // step is retried from this version on the next start-up.
                if (await UpgradeFrom0_0_0_1())
                {
                    newVersion = new DatabaseVersion();
                    newVersion.AppPackageVersion = "0.0.0.7";
                    newVersion.HotfixVersion = 0;
                    // The new version row is stored before the next step runs. If a later step
                    // fails, the database is left at this version and earlier migrations are not
                    // repeated.
                    await _database.InsertAsync(newVersion);

                    // call next database upgrade.
                    await UpgradeDatabase(newVersion);
                }
            }
            else if (appPackageVersion == "0.0.0.7")
            {
                if (await UpgradeFrom0_0_0_7())
                {
                    newVersion = new DatabaseVersion();
                    newVersion.AppPackageVersion = "0.0.0.11";
                    newVersion.HotfixVersion = 0;
                    await _database.InsertAsync(newVersion);

                    // call next database upgrade.
                    await UpgradeDatabase(newVersion);
                }
            }
            else if (appPackageVersion == "0.0.0.11")
            {
                if (await UpgradeFrom0_0_0_11())
                {
                    newVersion = new DatabaseVersion();
                    newVersion.AppPackageVersion = "0.0.0.17";
                    newVersion.HotfixVersion = 0;
                    await _database.InsertAsync(newVersion);

                    // call next database upgrade.
                    await UpgradeDatabase(newVersion);
                }
            }
            else if (appPackageVersion == "0.0.0.17")
            {
                if (await UpgradeFrom0_0_0_17())
                {
                    newVersion = new DatabaseVersion();
                    newVersion.AppPackageVersion = "0.0.0.18";
                    newVersion.HotfixVersion = 0;
                    await _database.InsertAsync(newVersion);

                    // call next database upgrade.
                    await UpgradeDatabase(newVersion);
                }
            }
            else if (appPackageVersion == "0.0.0.18")
            {
                if (await UpgradeFrom0_0_0_18())
                {
                    // From this step on, an upgrade date is stored with each new row. Rows written
                    // by the steps above leave UpgradeDate unset.
                    newVersion = new DatabaseVersion();
                    newVersion.AppPackageVersion = "0.0.0.24";
                    newVersion.HotfixVersion = 0;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(newVersion);

                    // call next database upgrade.
                    await UpgradeDatabase(newVersion);
                }
            }
            else if (appPackageVersion == "0.0.0.24")
            {
                if (await UpgradeFrom0_0_0_24())
                {
                    newVersion = new DatabaseVersion();
                    newVersion.AppPackageVersion = "0.0.0.29";
                    newVersion.HotfixVersion = 0;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(newVersion);

                    // call next database upgrade.
                    await UpgradeDatabase(newVersion);
                }
            }
            else if (appPackageVersion == "0.0.0.29")
            {
                if (await UpgradeFrom0_0_0_29())
                {
                    newVersion = new DatabaseVersion();
                    newVersion.AppPackageVersion = "0.0.0.31";
                    newVersion.HotfixVersion = 0;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(newVersion);

                    // call next database upgrade.
                    await UpgradeDatabase(newVersion);
                }
            }
            else if (appPackageVersion == "0.0.0.31")
            {
                if (await UpgradeFrom0_0_0_31())
                {
                    newVersion = new DatabaseVersion();
                    newVersion.AppPackageVersion = "0.0.0.32";
                    newVersion.HotfixVersion = 0;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(newVersion);

                    // call next database upgrade.
                    await UpgradeDatabase(newVersion);
                }
            }
            else if (appPackageVersion == "0.0.0.32")
            {
                // Last known version: its result is not checked and no newer version row is
                // inserted, so the chain ends here and this migration runs again on every
                // start-up.
                await UpgradeFrom0_0_0_32();
            }
        }
    }
}
