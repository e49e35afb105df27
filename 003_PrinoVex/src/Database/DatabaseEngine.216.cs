/*
 * Moves the database forward from a stored version record, one matched version string at a time.
 * Each successful step sets _DatabaseUpgraded, rereads the current version record and calls this
 * method again with it, so steps chain until a version matches no case.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private async Task UpgradeDatabase(DatabaseVersion version)
    {
        DatabaseVersion currentVersion;

        switch (version.Version)
        {
            case "0.0.0.13":
                // If this step reports failure, the flag stays unset and the chain stops here.
                if (await this.UpgradeFrom0_0_0_13())
                {
                    this._DatabaseUpgraded = true;
                    currentVersion = await this.GetCurrentVersion();
                    currentVersion.HotfixVersion = 8;
                    currentVersion.UpgradeDate = DateTime.Now;
                    // Inserts the restamped currentVersion.
                    await this._database.InsertAsync(currentVersion);
                    await this.UpgradeDatabase(currentVersion);
                }
                break;
            case "0.0.0.15":
                // This step has no success check, so the flag is set and a record restamped with
                // hotfix 2 is inserted without condition.
                await this.IncrementVersion();
                this._DatabaseUpgraded = true;
                currentVersion = await this.GetCurrentVersion();
                currentVersion.HotfixVersion = 2;
                currentVersion.UpgradeDate = DateTime.Now;
                await this._database.InsertAsync(currentVersion);
                await this.UpgradeDatabase(currentVersion);
                break;
            case "0.0.0.23":
                if (await this.UpgradeFrom0_0_0_23())
                {
                    this._DatabaseUpgraded = true;
                    currentVersion = await this.GetCurrentVersion();
                    // Unlike the first two cases, no version record is inserted here; the reread
                    // record is passed on unchanged.
                    await this.UpgradeDatabase(currentVersion);
                }
                break;
        }
    }
}
