using PrinoVex.Database.Models;

namespace PrinoVex.Database;

// The reads and writes the gun cage calls that no other part of the database holds.
public partial class DatabaseEngine
{
  /// <summary>
  /// The weapons that can be handed out: not deleted, not lent, not checked out and not in maintenance.
  /// </summary>
  public async Task<List<Weapons>> GetAvailableWeapons() =>
    (await GetWeaponsByFilters(null, null, null)).Where(i => i.Available).ToList();

  /// <summary>
  /// Takes a weapon out of (or back into) service: a defective weapon is under maintenance.
  /// </summary>
  public async Task<SaveWeaponResponse> SetWeaponDefective(Guid weaponRowGuid, bool defective)
  {
    Weapons weapon = await GetWeaponByGuid(weaponRowGuid);
    weapon.MaintenanceEnabled = defective;
    return await SaveWeapon(weapon, false);
  }

  /// <summary>
  /// The ammunition types for sale, by display order; without includeZeroQuantity only those in stock.
  /// </summary>
  public async Task<List<Ammunition>> GetAmmunitionForSale(bool includeZeroQuantity) =>
    (await _database.Table<Ammunition>().Where(i => i.IsForSale && !i.IsDeleted).ToListAsync())
      .Where(i => includeZeroQuantity || i.Amount > 0).OrderBy(i => i.DisplayOrder).ToList();

  /// <summary>
  /// The ammunition types for sale of one calibre.
  /// </summary>
  public async Task<List<Ammunition>> GetAmmunitionForSaleByCaliber(Guid caliberRowGuid, bool includeZeroQuantity = false) =>
    (await GetAmmunitionForSale(includeZeroQuantity)).Where(i => i.CaliberRowGuid == caliberRowGuid).ToList();

  /// <summary>
  /// All ammunition types that are not deleted (the munition overview keeps those of a category for sale).
  /// </summary>
  public async Task<List<Ammunition>> GetAmmunition() =>
    await _database.Table<Ammunition>().Where(i => !i.IsDeleted).ToListAsync();
}
