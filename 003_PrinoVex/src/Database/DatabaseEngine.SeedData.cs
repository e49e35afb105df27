/*
 * Resets the weapon, category and caliber tables to a fixed starting set. SeedDataAsync empties
 * all three tables, then inserts one weapon category and eleven calibers through
 * SaveWeaponCategory and SaveCaliber, awaiting each write before starting the next. It relies on
 * the shared _database field being set beforehand.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Returns true whenever it reaches the end; a failing delete or save throws out of the method
    /// instead of producing false.
    /// </summary>
    private async Task<bool> SeedDataAsync()
    {
        // The null-forgiving operator only silences the compiler, so a null _database throws
        // NullReferenceException here. Weapons are cleared before categories and calibers.
        await _database!.DeleteAllAsync<Weapons>();
        await _database!.DeleteAllAsync<WeaponCategory>();
        await _database!.DeleteAllAsync<Caliber>();
        // The single category gets experience level 3, with the same text in Name and Description.
        var category = new WeaponCategory()
        {
            Description = "Categorie 3",
            ExperienceLevel = 3,
            Name = "Categorie 3",
            RowGuid = Guid.NewGuid()
        };
        await SaveWeaponCategory(category, true);
        // Each caliber is a new object with its own fresh RowGuid and an empty Description, so
        // reusing the variable never changes an instance already saved.
        var caliber = new Caliber()
        {
            Name = ".223 Rem", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        caliber = new Caliber()
        {
            Name = ".22 LR", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        caliber = new Caliber()
        {
            Name = "9 mm", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        caliber = new Caliber()
        {
            Name = ".357 / 38 Spec", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        caliber = new Caliber()
        {
            Name = "45-70 GOVT", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        caliber = new Caliber()
        {
            Name = ".45 BP", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        
        caliber = new Caliber()
        {
            Name = "7,62x51 mm NATO", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        caliber = new Caliber()
        {
            Name = ".303 Brit", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        caliber = new Caliber()
        {
            Name = "5.56x45 mm", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        caliber = new Caliber()
        {
            Name = ".44 BP", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        caliber = new Caliber()
        {
            Name = "44-40 Win", Description = "",
            RowGuid = Guid.NewGuid()
        };
        await SaveCaliber(caliber, true);
        
        return true;
    }
}
