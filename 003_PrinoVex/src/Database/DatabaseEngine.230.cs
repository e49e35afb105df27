/*
 * Prepares the SQLite tables on the shared _database connection and returns false instead of
 * throwing on any exception. CreateDatabase sets up settings and loads GunCage from them, while
 * UpgradeDatabase migrates the shooter and introducee tables.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        #region Public database methods

        #region Database

        public async Task<bool> CreateDatabase()
        {
            if (_database is null)
            {
                return false;
            }

            try
            {
                var result = await _database?.CreateTableAsync<Setting>();

                if (result == CreateTableResult.Created || result == CreateTableResult.Migrated)
                {
                    // Only the exact stored string "1" sets GunCage to true, and any other value
                    // gives false.
                    GunCage = (await LoadSetting("IsGunCage")).Property switch
                    {
                        "1" => true,
                        _ => false
                    };
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        public async Task<bool> UpgradeDatabase()
        {
            try
            {
                StatusMessageChanged?.Invoke(this, "Upgrading database...");

                var result = await _database.CreateTableAsync<ShooterDataModel>(CreateFlags.None);

                // Every existing shooter row is read and written back one at a time, so the table
                // costs one update call per row.
                var shooters = await _database.Table<ShooterDataModel>().ToListAsync();
                foreach (var shooter in shooters)
                {
                    await _database.UpdateAsync(shooter);
                }

                result = await _database.CreateTableAsync<IntroduceeRegister>(CreateFlags.None);

                // Only the IntroduceeRegister result decides the return value, because the shooter
                // table's result was overwritten above.
                return result == CreateTableResult.Migrated || result == CreateTableResult.Created;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion
        #endregion
    }
}
