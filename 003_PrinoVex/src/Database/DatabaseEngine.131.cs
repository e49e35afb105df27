/*
 * Resets and seeds reference data. InitializeAsync empties the weapon-type table, then saves three
 * types and keeps each saved result in a field. SeedDefaultsAsync saves three weapon categories
 * and four calibers. Every new row gets a fresh Guid.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task InitializeAsync()
    {
        // Clearing first stops repeated calls from piling up weapon-type rows.
        await _database.DeleteAllAsync<WeaponTypes>();
        _rifle = await SaveWeaponType(new WeaponTypes() { Name = EnumWeaponTypes.Geweer.ToString(), Description = "Definitie van een geweer??? hij is lang?", RowGuid = Guid.NewGuid()}, true);
        _pistol = await SaveWeaponType(new WeaponTypes() { Name = EnumWeaponTypes.Pistool.ToString(), Description = "Vuistvuurwapen." , RowGuid = Guid.NewGuid() }, true);
        
        _revolver = await SaveWeaponType(new WeaponTypes() { Name = EnumWeaponTypes.Revolver.ToString(), Description = "Vuistvuurwapen." , RowGuid = Guid.NewGuid() }, true);
    }

    public async Task<bool> SeedDefaultsAsync()
    {
        // ExperienceLevel runs 1 to 3, matching the number in each category name.
        await SaveWeaponCategory(new WeaponCategory { Description = "Categorie 1", ExperienceLevel = 1, Name = "Categorie 1", RowGuid = Guid.NewGuid() }, true);
        await SaveWeaponCategory(new WeaponCategory { Description = "Categorie 2", ExperienceLevel = 2, Name = "Categorie 2", RowGuid = Guid.NewGuid() }, true);
        await SaveWeaponCategory(new WeaponCategory { Description = "Categorie 3", ExperienceLevel = 3, Name = "Categorie 3", RowGuid = Guid.NewGuid() }, true);
        
        await SaveCaliber(new Caliber { Name = "9 mm", Description = "", RowGuid = Guid.NewGuid() }, true);
        await SaveCaliber(new Caliber { Name = ".22 LR", Description = "", RowGuid = Guid.NewGuid() }, true);
        await SaveCaliber(new Caliber { Name = ".303 Brit", Description = "", RowGuid = Guid.NewGuid() }, true);
        await SaveCaliber(new Caliber { Name = "5.56x45 mm", Description = "", RowGuid = Guid.NewGuid() }, true);
        // This is the only return, so a finished call always gives true; a save that throws
        // propagates out of its await instead.
        return true;
    }

	public void Dispose() 
	{
        // Releases nothing itself; it only tells the GC to skip finalization for this instance.
        GC.SuppressFinalize(this); 
	}
}
