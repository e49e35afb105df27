/*
 * Creates or migrates the Weapons table, then gives every stored weapon with a blank currency a
 * code built from a fixed prefix and its id. Returns whether the table step succeeded.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> DatabaseCreated()
    {
        bool creationSuccess = true;

        pub?.Invoke(this, "Upgrading database...");

        var result_weapons = await _database.CreateTableAsync<Weapons>(CreateFlags.None);
        // The flag stays true only when the table result is Created or Migrated.
        creationSuccess = (result_weapons == CreateTableResult.Migrated ||
                       result_weapons == CreateTableResult.Created) && creationSuccess;
		
		int currencyMaxIndex = 999;
        string currencyPrefix = "Harbor Club - weapon - ";
        
		List<Weapons> weapons = await _database.Table<Weapons>().ToListAsync();
        foreach (var weapon in weapons)
        {
			try
			{
				if (string.IsNullOrWhiteSpace(weapon.currency))
				{
					// The code is the prefix followed by the weapon id, with no padding.
					weapon.currency = currencyPrefix + weapon.id;
				}
				// Every row is written back, including rows whose currency was already set.
				await _database.UpdateAsync(weapon);
			}
			catch (Exception)
			{
				await _database.UpdateAsync(weapon);
			}
        }	

        return creationSuccess;
    }
}
