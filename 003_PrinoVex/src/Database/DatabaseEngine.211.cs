/*
 * Runs an upgrade step chosen by the stored version string. When that step returns true, it
 * inserts the passed record and hands a time-stamped copy to UpgradeDatabase.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task MageUpgradesAsync(DatabaseVersion version)
    {
        // Only the version string is copied; other fields keep their defaults unless a successful
        // step sets them.
        var newVersion = new DatabaseVersion
        {
            Version = version.Version,
        };

        // A version string that matches no case runs nothing.
        switch (version.Version)
        {
            case "0.0.0.5":
                if (await UpgradeFrom0_0_0_7())
                {
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(version);
                    await UpgradeDatabase(newVersion);
                }
                break;

            case "0.0.0.30":
                if (await UpgradeFrom0_0_0_30())
                {
                    newVersion.HotfixVersion = 31;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(version);
                    await UpgradeDatabase(newVersion);
                }
                break;
        }
    }
}
