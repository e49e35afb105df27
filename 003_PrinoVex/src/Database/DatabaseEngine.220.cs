/*
 * Steps the stored database forward one upgrade at a time. Each pass reads the current version and
 * stops once it reaches the expected one. Otherwise it runs the step that matches the given
 * version string, records a new version row, and recurses with that row.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        private async Task UpgradeDatabase(DatabaseVersion version)
        {
            DatabaseVersion newVersion = new();

            var currentVersion = await GetDatabaseVersion();

            // This check runs again on every recursive pass. It, a failed step or an unmatched
            // version string ends the chain.
            if (currentVersion.CompareTo(GetExpectedDbVersion()) >= 0)
            {
                return;
            }

            switch (version.Version)
            {
                case "0.0.0.8":
                case "0.0.0.9":
                    if (await UpgradeFrom0_0_0_19())
                    {
                        newVersion.HotfixVersion = 7;
                        newVersion.UpgradeDate = DateTime.Now;
                        // The row is written before recursing, so the next pass starts with a
                        // fresh version check.
                        await _database.InsertAsync(newVersion);
                        await UpgradeDatabase(newVersion);
                    }
                    break;

                case "0.0.0.19":
                    if (await UpgradeFrom0_0_0_25())
                    {
                        newVersion.HotfixVersion = 23;
                        newVersion.UpgradeDate = DateTime.Now;
                        await _database.InsertAsync(newVersion);
                        await UpgradeDatabase(newVersion);
                    }
                    break;

                case "0.0.0.25":
                    if (await UpgradeFrom0_0_0_31())
                    {
                        // Unlike the other cases, HotfixVersion keeps its default value here.
                        newVersion.UpgradeDate = DateTime.Now;
                        await _database.InsertAsync(newVersion);
                        await UpgradeDatabase(newVersion);
                    }
                    break;
            }
        }
    }
}
