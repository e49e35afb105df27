using System.Data.Common;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// Looks up one row by its unique key; the key is compared for equality only, and
        /// Guid.Empty gets no special handling.
        /// </summary>
        public async Task<CaliberTypes> GetCaliberTypesByGuid(Guid guid)
        {
            List<CaliberTypes> caliberTypesDatabase;
            try
            {
                caliberTypesDatabase =
                    await _database.Table<CaliberTypes>().Where(m => (m.RowGuid == guid)).ToListAsync();
                // No match returns a new object with ID 0 instead of null, so callers must check
                // ID (or RowGuid) rather than null. Several matches are not an error; the first
                // row in list order wins.
                if (caliberTypesDatabase.Count == 0)
                {
                    var noRecord = new CaliberTypes();
                    noRecord.ID = 0;
                    return noRecord;
                }
            }
            catch (Exception ex)
            {
                // Rethrowing as a plain Exception keeps only the message; the original type, inner
                // exception and stack trace are lost to callers.
                throw new Exception(ex.Message);
            }

            return caliberTypesDatabase[0];
        }

        public async Task<WeaponTypes> GetWeaponTypesByGuid(Guid guid)
        {
            List<WeaponTypes> weaponTypesDatabase;
            try
            {
                weaponTypesDatabase = await _database.Table<WeaponTypes>().Where(m => (m.RowGuid == guid))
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

        /// <summary>
        /// Changes only the ID of the object passed in. Example: a key matching stored row 17 sets
        /// ID to 17; an unknown key sets ID to 0.
        /// </summary>
        public async Task SetWeaponTypesIdByGuid(WeaponTypes weaponTypes)
        {
            var weaponTypesDatabase = await GetWeaponTypesByGuid(weaponTypes.RowGuid);
            // The placeholder from GetWeaponTypesByGuid has only its ID set, so this test relies
            // on a new WeaponTypes having an empty RowGuid; a stored row keyed by Guid.Empty would
            // also land here.
            if (Guid.Empty == weaponTypesDatabase.RowGuid)
            {
                weaponTypes.ID = 0;
            }
            else
            {
                weaponTypes.ID = weaponTypesDatabase.ID;
            }
        }

        public async Task<CanteenItems> GetCanteenItemByGuid(Guid guid)
        {
            List<CanteenItems> canteenItemsDatabase;
            try
            {
                canteenItemsDatabase = await _database.Table<CanteenItems>().Where(m => (m.RowGuid == guid))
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

        public async Task SetCanteenItemIdByGuid(CanteenItems canteenItem)
        {
            var canteenItemDatabase = await GetCanteenItemByGuid(canteenItem.RowGuid);
            // This method tests ID rather than RowGuid, so a stored row whose ID is 0 is treated
            // the same as no row.
            if (canteenItemDatabase.ID == 0)
            {
                canteenItem.ID = 0;
            }
            else
            {
                canteenItem.ID = canteenItemDatabase.ID;
            }
        }

        public async Task<WeaponCategory> GetWeaponCategoryByGuid(Guid guid)
        {
            List<WeaponCategory> weaponCategoriesDatabase;
            try
            {
                weaponCategoriesDatabase = await _database.Table<WeaponCategory>().Where(m => (m.RowGuid == guid))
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

        public async Task SetWeaponCategoryIdByGuid(WeaponCategory weaponCategory)
        {
            var weaponCategoryDatabase = await GetWeaponCategoryByGuid(weaponCategory.RowGuid);
            // Same rule as weapon types: an empty RowGuid on the result means no stored record,
            // and ID becomes 0.
            if (Guid.Empty == weaponCategoryDatabase.RowGuid)
            {
                weaponCategory.ID = 0;
            }
            else
            {
                weaponCategory.ID = weaponCategoryDatabase.ID;
            }
        }

        public async Task<Target> GetTargetByGuid(Guid guid)
        {
            List<Target> targetsDatabase;
            try
            {
                targetsDatabase = await _database.Table<Target>().Where(m => (m.RowGuid == guid)).ToListAsync();
                if (targetsDatabase.Count == 0)
                {
                    var noRecord = new Target();
                    noRecord.ID = 0;
                    return noRecord;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return targetsDatabase[0];
        }

        public async Task SetTargetIdByGuid(Target target)
        {
            var targetDatabase = await GetTargetByGuid(target.RowGuid);
            // Same rule as weapon types: an empty RowGuid on the result means no stored record,
            // and ID becomes 0.
            if (Guid.Empty == targetDatabase.RowGuid)
            {
                target.ID = 0;
            }
            else
            {
                target.ID = targetDatabase.ID;
            }
        }
    }
}
