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

  /// <summary>
  /// The ammunition categories of a calibre: all of them, or those for sale or not for sale.
  /// </summary>
  public async Task<List<AmmunitionCategories>> GetAmmunitionCategoriesForCaliber(Guid caliberRowGuid, Enums.GlobalDefaults.eFilterAmmunitionStock filter)
  {
    List<AmmunitionCategories> categories = await _database.Table<AmmunitionCategories>()
      .Where(i => !i.IsDeleted && i.CaliberRowGuid == caliberRowGuid).ToListAsync();
    return filter switch
    {
      Enums.GlobalDefaults.eFilterAmmunitionStock.for_sale => categories.Where(i => i.IsForSale).ToList(),
      Enums.GlobalDefaults.eFilterAmmunitionStock.not_for_sale => categories.Where(i => !i.IsForSale).ToList(),
      _ => categories
    };
  }

  /// <summary>
  /// The ammunition kept under a category (an empty one when it has none).
  /// </summary>
  public async Task<Ammunition> GetAmmunitionStock(AmmunitionCategories category) =>
    await _database.Table<Ammunition>().Where(i => !i.IsDeleted && i.AmmunitionCategoryRowGuid == category.RowGuid).FirstOrDefaultAsync()
    ?? new Ammunition();

  /// <summary>
  /// The ammunition of a calibre held in stock, not for sale.
  /// </summary>
  public async Task<List<Ammunition>> GetAmmunitionStockByCaliber(Guid caliberRowGuid) =>
    await _database.Table<Ammunition>().Where(i => !i.IsDeleted && !i.IsForSale && i.CaliberRowGuid == caliberRowGuid).ToListAsync();

  /// <summary>
  /// Moves rounds from one ammunition (the stock) to another (for sale); false when either is
  /// unknown or the stock holds fewer rounds.
  /// </summary>
  public async Task<bool> MoveAmmunitionStockToForSale(Guid fromAmmunitionRowGuid, Guid toAmmunitionRowGuid, uint amount)
  {
    Ammunition from = await GetAmmunitionByGuid(fromAmmunitionRowGuid);
    Ammunition to = await GetAmmunitionByGuid(toAmmunitionRowGuid);
    if (from.RowGuid == Guid.Empty || to.RowGuid == Guid.Empty || from.Amount < amount)
      return false;
    from.Amount -= (int)amount;
    to.Amount += (int)amount;
    await SaveAmmunition(from, false);
    await SaveAmmunition(to, false);
    return true;
  }
}
