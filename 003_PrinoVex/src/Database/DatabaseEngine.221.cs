using Microsoft.Extensions.Logging;
using SQLite;
using SQLitePCL;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        async Task UpgradeDatabase(DatabaseVersion oldVersion)
        {
            // Versions are compared as strings, so only the exact ToString text decides whether an
            // upgrade runs.
            if (GetExpectedDbVersion().ToString() != oldVersion.ToString())
            {
                var curVersion = oldVersion;
                switch (curVersion.ToString())
                {
                    case "0.0.0.2":
                        curVersion.HotfixVersion = 3;
                        curVersion.UpgradeDate = DateTime.Now;

                        // The row is written before the next step runs, so each finished hotfix is
                        // stored even if a later step stops the chain.
                        await _database.InsertAsync(curVersion);
                        await UpgradeDatabase(curVersion);
                        break;

                    case "0.0.0.3":
                        await PythonInterop.EnsureStandalonePythonEnvironment();
                        curVersion.HotfixVersion = 4;
                        curVersion.UpgradeDate = DateTime.Now;

                        await _database.InsertAsync(curVersion);
                        await UpgradeDatabase(curVersion);
                        break;

                    case "0.0.0.4":
                        // The hotfix advances only when the Python upgrade returns true. On false
                        // no row is inserted and the chain stays at 0.0.0.4.
                        if (await PythonInterop.UpgradeStandalonePythonEnvironment())
                        {
                            curVersion.HotfixVersion = 5;
                            curVersion.UpgradeDate = DateTime.Now;

                            await _database.InsertAsync(curVersion);
                            await UpgradeDatabase(curVersion);
                        }

                        break;

                    case "0.0.0.13":
                        curVersion.HotfixVersion = 14;
                        curVersion.UpgradeDate = DateTime.Now;

                        await _database.InsertAsync(curVersion);
                        await UpgradeDatabase(curVersion);
                        break;

                    case "0.0.0.17":
                        await PythonInterop.Create(true);
                        curVersion.HotfixVersion = 18;
                        curVersion.UpgradeDate = DateTime.Now;
                        await _database.InsertAsync(oldVersion);
                        await UpgradeDatabase(curVersion);
                        break;

                    case "0.0.0.18":
                        curVersion.HotfixVersion = 19;
                        curVersion.UpgradeDate = DateTime.Now;
                        await _database.InsertAsync(curVersion);
                        await UpgradeDatabase(curVersion);
                        break;
                }
            }
        }
    } // end class DatabaseEngine
} // end namespace PrinoVex.Database
