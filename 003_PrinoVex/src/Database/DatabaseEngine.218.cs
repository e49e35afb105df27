/*
 * Moves the database forward one hotfix step at a time, based on the stored version's hotfix
 * number, and passes each resulting version back to UpgradeDatabase so the next step can run. Some
 * hotfix numbers run a dedicated upgrade routine and then reread the version from the database.
 * Others only bump the number, stamp the time, insert a version record and continue.
 */
using System;
using System.Threading.Tasks;
using Models = PrinoVex.Database.Models;


namespace PrinoVex.Database
{
    public partial class DatabaseEngine: IDisposable
    {

        /// <summary>
        /// Any hotfix number not listed matches no case, so nothing is written and the upgrade
        /// chain ends here.
        /// </summary>
        private async Task ContinueDatabaseUpgrade(Models.DatabaseVersion version)
        {
            Models.DatabaseVersion newVersion = version;

            switch (version.HotfixVersion)
            {
                case 15:
                    // The flag is set and the version reread only when the step returns true; a
                    // false result ends the chain without another UpgradeDatabase call.
                    if (await UpgradeFrom0_0_0_15())
                    {
                        _DatabaseUpgraded = true;
                        newVersion = await GetCurrentVersion();
                        await UpgradeDatabase(newVersion);
                    }
                    break;

                case 20:
                    if (await UpgradeFrom0_0_0_20())
                    {
                        _DatabaseUpgraded = true;
                        newVersion = await GetCurrentVersion();
                        await UpgradeDatabase(newVersion);
                    }
                    break;

                // For example, a version at hotfix 4 is set to 5, stamped with local time,
                // inserted, and handed on as 5.
                case 4:
                    newVersion.HotfixVersion = 5;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(version);
                    await UpgradeDatabase(newVersion);
                    break;

                case 18:
                    newVersion.HotfixVersion = 19;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(version);
                    await UpgradeDatabase(newVersion);
                    break;

                case 23:
                    newVersion.HotfixVersion = 24;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(version);
                    await UpgradeDatabase(newVersion);
                    break;

                case 27:
                    newVersion.HotfixVersion = 28;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(version);
                    await UpgradeDatabase(newVersion);
                    break;

                case 28:
                    newVersion.HotfixVersion = 29;
                    newVersion.UpgradeDate = DateTime.Now;
                    await _database.InsertAsync(version);
                    await UpgradeDatabase(newVersion);
                    break;
            }
        }

    }

}
