using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> UpgradeDatabase()
    {
        StatusMessageChanged?.Invoke(this, "Upgrading database...");

        // Recreate table in order to update table columns. Not the best practice but gets the job done.
        await _database.DropTableAsync<IntroduceeRegister>();
        // Create runs after the drop, so the table is empty; Created is the expected result here
        // and Migrated would only come from an existing table.
        var result = await _database.CreateTableAsync<IntroduceeRegister>(CreateFlags.None);

        var isUpgraded = result is CreateTableResult.Created or CreateTableResult.Migrated;

        // The gun-cage records are saved again only when the setting is exactly "1".
        var setting = await LoadSetting("IsGunCage");
        var isGunCage = setting.Value == "1"; // With biometric

        if (isGunCage)
        {
            var listOfAmmunition = await _database.Table<Ammunition>().ToListAsync();

            foreach (var i in listOfAmmunition)
            {
                // Each ammunition record is saved one at a time, in list order.
                await SaveAmmunition(i, false);
            }
        }

        return isUpgraded;
    }
}
