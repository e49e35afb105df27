/*
 * Migrates a stored database schema forward one version at a time, from the version recorded in a
 * DatabaseVersion row up to the current version constant. Each recognised version string runs its
 * own UpgradeFrom step. When the step succeeds, the next version is recorded and the method calls
 * itself again with that version, so one call can walk several steps in a row.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task UpgradeDatabase(DatabaseVersion? version)
        {
            // A missing version record is handed to the parameterless overload instead of being
            // migrated here.
            if (version == null)
            {
                await UpgradeDatabase();
                return;
            }
            // An empty version string gets the same treatment as a null record.
            if (string.IsNullOrEmpty(version.DatabaseVersion))
            {
                await UpgradeDatabase();
                return;
            }
            // Returning here ends the recursion once a step records a version equal to the current
            // constant.
            if (version.DatabaseVersion == DatabaseVersion.CURRENT_DATABASE_VERSION)
            {
                return;
            }

            // Matching below is exact string equality, so a value with extra characters or a
            // different format matches no branch. The method then returns without any change.
            var dbVersion = version.DatabaseVersion;

            if (dbVersion == "0.0.0.24")
            {
                // A step that returns false stops the chain and records nothing, so the stored
                // version stays at the last step that succeeded.
                if (await UpgradeFrom0_0_0_24())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.25"
                    };
                    // The new version is inserted before the recursive call. That way each
                    // completed step is stored even if a later step returns false.
                    await this.InsertDatabaseVersion(newVersion);
                    // The new record goes back through the null, empty and current checks at the
                    // top before any further branch is tried.
                    await UpgradeDatabase(newVersion);
                }
                // The return keeps control from reaching later branches after this version's chain
                // has run.
                return;
            }
            if (dbVersion == "0.0.0.25")
            {
                if (await UpgradeFrom0_0_0_25())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.26"
                    };
                    await this.InsertDatabaseVersion(newVersion);
                    await UpgradeDatabase(newVersion);
                }
                return;
            }
            if (dbVersion == "0.0.0.26")
            {
                if (await UpgradeFrom0_0_0_26())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.27"
                    };
                    await this.InsertDatabaseVersion(newVersion);
                    await UpgradeDatabase(newVersion);
                }
                return;
            }
            if (dbVersion == "0.0.0.27")
            {
                if (await UpgradeFrom0_0_0_27())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.28"
                    };
                    await this.InsertDatabaseVersion(newVersion);
                    await UpgradeDatabase(newVersion);
                }
                return;
            }
            if (dbVersion == "0.0.0.28")
            {
                if (await UpgradeFrom0_0_0_28())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.29"
                    };
                    await this.InsertDatabaseVersion(newVersion);
                    await UpgradeDatabase(newVersion);
                }
                return;
            }
            if (dbVersion == "0.0.0.29")
            {
                if (await UpgradeFrom0_0_0_29())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.30"
                    };
                    await this.InsertDatabaseVersion(newVersion);
                    await UpgradeDatabase(newVersion);
                }
                return;
            }
            if (dbVersion == "0.0.0.30")
            {
                if (await UpgradeFrom0_0_0_30())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.31"
                    };
                    await this.InsertDatabaseVersion(newVersion);
                    await UpgradeDatabase(newVersion);
                }
                return;
            }
            if (dbVersion == "0.0.0.31")
            {
                if (await UpgradeFrom0_0_0_31())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.32"
                    };
                    await this.InsertDatabaseVersion(newVersion);
                    await UpgradeDatabase(newVersion);
                }
                return;
            }
            if (dbVersion == "0.0.0.32")
            {
                if (await UpgradeFrom0_0_0_32())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.33"
                    };
                    await this.InsertDatabaseVersion(newVersion);
                    await UpgradeDatabase(newVersion);
                }
                return;
            }
            if (dbVersion == "0.0.0.33")
            {
                if (await UpgradeFrom0_0_0_33())
                {
                    var newVersion = new DatabaseVersion
                    {
                        DatabaseVersion = "0.0.0.34"
                    };
                    await this.InsertDatabaseVersion(newVersion);
                    await UpgradeDatabase(newVersion);
                }
                return;
            }
        }
    }
}
