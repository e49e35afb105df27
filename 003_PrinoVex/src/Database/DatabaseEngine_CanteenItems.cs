/*
 * Seeds four default canteen items and offers lookups by RowGuid for caliber types, canteen items,
 * weapon categories and weapon types. When no row matches, each lookup returns a new instance with
 * ID 0 instead of null. The Set...IdByGuid methods run one of these lookups for an incoming object
 * and either copy the stored ID onto it or set its ID to 0. A caller can therefore match an object
 * to its stored row by RowGuid alone.
 */
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        #region Reset

        public async Task ResetCanteenItems()
        {
            // Unlike the caliber reset, nothing is deleted here before the four items are saved,
            // and each call's returned value is discarded.
            _ = await SaveCanteenItem(new CanteenItems()
            {
                LineItemName = "Koffie",
                PricePerItem = 1.00,
                Favorite = true,
                RowGuid = Guid.NewGuid()
            }, true);

            _ = await SaveCanteenItem(new CanteenItems()
            {
                LineItemName = "Thee",
                PricePerItem = 1.00,
                Favorite = true,
                RowGuid = Guid.NewGuid()
            }, true);

            _ = await SaveCanteenItem(new CanteenItems()
            {
                LineItemName = "Frisdrank",
                PricePerItem = 1.50,
                Favorite = true,
                RowGuid = Guid.NewGuid()
            }, true);

            _ = await SaveCanteenItem(new CanteenItems()
            {
                LineItemName = "Bier",
                PricePerItem = 1.50,
                Favorite = true,
                RowGuid = Guid.NewGuid()
            }, true);
        }
        #endregion Reset

    public async Task<CaliberTypes> GetCaliberTypesByGuid(Guid guid)
    {
        List<CaliberTypes> caliberTypesDatabase;
        try
        {
            // Fetches every row with a matching RowGuid. When several rows match, only the first
            // in the returned list is used.
            caliberTypesDatabase =
                await _connection.Table<CaliberTypes>().Where(m => (m.RowGuid == guid)).ToListAsync();
            // An empty result gives a fresh instance with ID 0 rather than null, so callers test
            // ID or RowGuid instead of checking for null.
            if (caliberTypesDatabase.Count == 0)
            {
                var noRecord = new CaliberTypes();
                noRecord.ID = 0;
                return noRecord;
            }
        }
        catch (Exception ex)
        {
            // The error is rethrown as a plain Exception that carries only the message, so the
            // original exception type and stack trace are not passed on.
            throw new Exception(ex.Message);
        }

        return caliberTypesDatabase[0];
    }

    public async Task<CanteenItems> GetCanteenItemByGuid(Guid guid)
    {
        List<CanteenItems> canteenItemsDatabase;
        try
        {
            // Uses the same lookup pattern as the caliber-type query, with the same ID 0 result
            // when nothing matches.
            canteenItemsDatabase = await _connection.Table<CanteenItems>().Where(m => (m.RowGuid == guid))
                .ToListAsync();
            if (canteenItemsDatabase.Count == 0)
            {
                var noRecord = new CanteenItems();
                noRecord.ID = 0;
                return noRecord;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }

        return canteenItemsDatabase[0];
    }

    public async Task<WeaponCategory> GetWeaponCategoryByGuid(Guid guid)
    {
        List<WeaponCategory> weaponCategoriesDatabase;
        try
        {
            // Follows the same pattern for weapon categories: the first match is returned, or an
            // ID 0 instance when none exists.
            weaponCategoriesDatabase = await _connection.Table<WeaponCategory>().Where(m => (m.RowGuid == guid))
                .ToListAsync();
            if (weaponCategoriesDatabase.Count == 0)
            {
                var noRecord = new WeaponCategory();
                noRecord.ID = 0;
                return noRecord;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }

        return weaponCategoriesDatabase[0];
    }

    public async Task<WeaponTypes> GetWeaponTypesByGuid(Guid guid)
    {
        List<WeaponTypes> weaponTypesDatabase;
        try
        {
            // Follows the same pattern for weapon types.
            weaponTypesDatabase = await _connection.Table<WeaponTypes>().Where(m => (m.RowGuid == guid))
                .ToListAsync();
            if (weaponTypesDatabase.Count == 0)
            {
                var noRecord = new WeaponTypes();
                noRecord.ID = 0;
                return noRecord;
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }

        return weaponTypesDatabase[0];
    }

    public async Task SetCanteenItemIdByGuid(CanteenItems canteenItem)
    {
        // Example: a stored row with ID 12 sets canteenItem.ID to 12, while no match sets it to 0.
        var canteenItemDatabase = await GetCanteenItemByGuid(canteenItem.RowGuid);
        // This method tests the returned ID, whereas the other Set...IdByGuid methods test the
        // returned RowGuid against Guid.Empty.
        if (canteenItemDatabase.ID == 0)
        {
            canteenItem.ID = 0;
        }
        else
        {
            canteenItem.ID = canteenItemDatabase.ID;
        }
    }

    public async Task SetTargetIdByGuid(Target target)
    {
        var targetDatabase = await GetTargetByGuid(target.RowGuid);
        // The stored ID is copied unless the returned target's RowGuid is Guid.Empty, in which
        // case ID is set to 0.
        if (Guid.Empty == targetDatabase.RowGuid)
        {
            target.ID = 0;
        }
        else
        {
            target.ID = targetDatabase.ID;
        }
    }

    public async Task SetWeaponCategoryIdByGuid(WeaponCategory weaponCategory)
    {
        var weaponCategoryDatabase = await GetWeaponCategoryByGuid(weaponCategory.RowGuid);
        // The same rule applies here: an empty RowGuid on the returned category sets ID to 0, and
        // otherwise the stored ID is copied.
        if (Guid.Empty == weaponCategoryDatabase.RowGuid)
        {
            weaponCategory.ID = 0;
        }
        else
        {
            weaponCategory.ID = weaponCategoryDatabase.ID;
        }
    }

    public async Task SetWeaponTypesIdByGuid(WeaponTypes weaponTypes)
    {
        var weaponTypesDatabase = await GetWeaponTypesByGuid(weaponTypes.RowGuid);
        // An empty RowGuid on the returned weapon type sets ID to 0, and otherwise the stored ID
        // is copied.
        if (Guid.Empty == weaponTypesDatabase.RowGuid)
        {
            weaponTypes.ID = 0;
        }
        else
        {
            weaponTypes.ID = weaponTypesDatabase.ID;
        }
    }
}
}
