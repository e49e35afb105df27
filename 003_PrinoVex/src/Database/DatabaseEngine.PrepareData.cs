/*
 * Wipes the caliber and weapon category tables, then refills them with a fixed seed set of two
 * categories and nine calibers. Each row is written through the engine's own save methods on the
 * shared _database connection.
 */
using PrinoVex.Database.Models;
using SQLite;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    #region seed data
    /// <summary>
    /// Each await finishes before the next step starts, so rows go in the order written. Any
    /// exception from a delete or save propagates, and the method never reaches its return.
    /// </summary>
    public async Task<bool> PrepareData()
    {
        // Clearing first keeps repeated calls from piling up copies, so afterwards the tables hold
        // only the rows created below.
        await _database.DeleteAllAsync<Caliber>();
        await _database.DeleteAllAsync<WeaponCategory>();
        
        // Every seed row gets a fresh Guid, so RowGuid values differ between runs even though
        // names stay the same.
        var category = new WeaponCategory
        {
            Description = "Categorie 1",
            ExperienceLevel = 1,
            Name = "Categorie 1",
            RowGuid = Guid.NewGuid()
        };
        
        // Both categories are saved before any caliber.
        await SaveWeaponCategory(category, true);
        var category2 = new WeaponCategory
        {
            Description = "Categorie 2",
            ExperienceLevel = 2,
            Name = "Categorie 2",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveWeaponCategory(category2, true);
        
        // Calibers carry an empty Description rather than null.
        var caliber = new Caliber
        {
            Name = ".308 Win",
            Description = "",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveCaliber(caliber, true);
        
        var caliber1 = new Caliber
        {
            Name = ".223 Rem",
            Description = "",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveCaliber(caliber1, true);
        
        var caliber2 = new Caliber
        {
            Name = "45-70 GOVT",
            Description = "",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveCaliber(caliber2, true);
        
        var caliber3 = new Caliber
        {
            Name = ".45 BP",
            Description = "",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveCaliber(caliber3, true);

        var caliber4 = new Caliber
        {
            Name = ".30 M1",
            Description = "",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveCaliber(caliber4, true);
        
        var caliber5 = new Caliber
        {
            Name = ".44 BP",
            Description = "",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveCaliber(caliber5, true);
        
        var caliber6 = new Caliber
        {
            Name = ".32 Long",
            Description = "",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveCaliber(caliber6, true);
        
        var caliber7 = new Caliber
        {
            Name = ".357 / 38 Spec",
            Description = "",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveCaliber(caliber7, true);
        
        var caliber8 = new Caliber
        {
            Name = "44-40 Win",
            Description = "",
            RowGuid = Guid.NewGuid()
        };
        
        await SaveCaliber(caliber8, true);
        
        // The result is true whenever the method returns; failure shows up only as an exception.
        return true;
    }
    #endregion
}
