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
        // Any result other than Created or Migrated makes the method return false.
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
					// PadLeft pads with leading spaces to a total width of 1001, so a 24-character
					// code gets 977 spaces in front.
					weapon.currency = (currencyPrefix + weapon.id).PadLeft(currencyMaxIndex+2);
				}
				// Every weapon is saved, including ones whose code was already set.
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
