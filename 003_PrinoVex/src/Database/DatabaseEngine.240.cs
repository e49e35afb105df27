using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {   
        public async Task<bool> InitializeDatabaseAsync()
        {
            CreateTableResult result = await _database.CreateTableAsync<ShooterDataModel>();

            if (result is CreateTableResult.Created or CreateTableResult.Migrated)
            {
                List<ShooterDataModel> shooters = await _database.Table<ShooterDataModel>().ToListAsync();

                foreach (ShooterDataModel shooter in shooters)
                {
                    shooter.InternetPrivacy = false;
                    await _database.UpdateAsync(shooter);
                }
            }

            result = await _database.CreateTableAsync<Ammunition>();

            bool tableExists = result is CreateTableResult.Created or CreateTableResult.Migrated;

            List<Ammunition> ammoList = await _database.Table<Ammunition>().ToListAsync();

            foreach (Ammunition ammo in ammoList)
            {
                AmmunitionCategories category = await GetAmmunitionCategoryByGuid(ammo.AmmunitionCategoryRowGuid);

                if (category is null)
                    continue;

                if (category.IsForSale)
                {
                    ammo.AmmunitionCategoryId = category.Id;
                    ammo.IsForSale = category.IsForSale;
#if !WINDOWS
                    ammo.IsAddedToScore = category.IsIncludedInScore;
#endif
                    await _database.UpdateAsync(ammo);
                }
                else
                {
                    ammo.IsForSale = category.IsForSale;
#if !WINDOWS
                    ammo.IsAddedToScore = category.IsIncludedInScore;
#endif
                    await _database.UpdateAsync(ammo);
                }
            }

            return tableExists;
        }
    }
}
