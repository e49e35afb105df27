/*
 * Chooses an upgrade path from the running application's version string. Some paths first run a
 * step method and go on only if it reports success; each path that goes on sets the hotfix number
 * and upgrade time on the version record, inserts it and hands it to UpgradeDatabase.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private async Task UpgradeFromCurrentVersion(DatabaseVersion version)
    {
        var databaseVersion = version;

        // Version strings with no matching case fall to default, which writes nothing and leaves
        // the record unchanged.
        switch (AppHelpers.CurrentVersionNumber)
        {
            case "0.0.0.3":
                // A false result stops this case at once, so no hotfix number is set and no row is
                // inserted.
                if (!await UpgradeFrom0_0_0_9())
                    break;

                databaseVersion!.HotfixVersion = 27;
                databaseVersion.UpgradeDate = DateTime.Now;

                await _database.InsertAsync(version);
                await UpgradeDatabase(databaseVersion);
                break;
            // Unlike the other cases, this one has no step method, so it always sets, inserts and
            // upgrades.
            case "0.0.0.6":
                databaseVersion!.HotfixVersion = 21;
                databaseVersion.UpgradeDate = DateTime.Now;

                await _database.InsertAsync(version);
                await UpgradeDatabase(databaseVersion);
                break;
            case "0.0.0.31":
                if (!await UpgradeFrom0_0_0_10())
                    break;

                databaseVersion!.HotfixVersion = 27;
                databaseVersion.UpgradeDate = DateTime.Now;

                await _database.InsertAsync(version);
                await UpgradeDatabase(databaseVersion);
                break;
            default:
                break;
        }
    }
}
