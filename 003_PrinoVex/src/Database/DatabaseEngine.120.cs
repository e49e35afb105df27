/*
 * Seeds stock data from the calibers returned by GetCalibers. Each caliber gets three ammunition
 * categories, and each category gets one ammunition record that points to it by RowGuid, so the
 * categories are saved first. A single counter runs through the loop. It sets StockLevel on the
 * second and third categories and DisplayOrder on the ammunition, and it advances by ten per
 * caliber.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// If GetCalibers returns an empty list, the loop body never runs and nothing is saved.
        /// Every save is awaited before the next one starts.
        /// </summary>
        public async Task SeedCalibersDataBaseAsync()
        {
            List<Caliber> calibers = await GetCalibers();
            // The counter starts each caliber at a multiple of ten plus one. For the first caliber
            // it gives StockLevel 0, 2 and 3 and DisplayOrder 1, 2 and 3; for the second caliber
            // it gives StockLevel 0, 12 and 13 and DisplayOrder 11, 12 and 13.
            uint i = 1;
            foreach (Caliber caliber in calibers)
            {
                // This first category takes a fixed StockLevel of 0 instead of the counter, and
                // unlike the later saves it is called without the second argument true.
                AmmunitionCategories ammoC = await SaveAmmunitionCategory(new AmmunitionCategories
                {
                    IsForSale = false,
                    Description = "Voorraad niet voor de verkoop " + caliber.Name,
                    Name = "Voorraad " + caliber.Name,
                    CaliberRowGuid = caliber.RowGuid,
                    StockLevel = 0,
                    RowGuid = Guid.NewGuid()
                });
                i++;
                AmmunitionCategories ammoC2 = await SaveAmmunitionCategory(new AmmunitionCategories
                {
                    IsForSale = false,
                    Description = "Voorraad niet voor de verkoop " + caliber.Name,
                    Name = "Voorraad " + caliber.Name,
                    CaliberRowGuid = caliber.RowGuid,
                    StockLevel = (int)i,
                    RowGuid = Guid.NewGuid()
                }, true);
                i++;
                AmmunitionCategories ammoC3 = await SaveAmmunitionCategory(new AmmunitionCategories
                {
                    IsForSale = false,
                    Description = "Wapenhandel " + caliber.Name,
                    Name = "Voorraad " + caliber.Name,
                    CaliberRowGuid = caliber.RowGuid,
                    StockLevel = (int)i,
                    RowGuid = Guid.NewGuid()
                }, true);
                i++;
                // After the three category saves the counter is three past the block start.
                // Rewinding it (4 back to 1 for the first caliber) lets the three ammunition
                // records reuse the block's first three values.
                i -= 3;
                // All three records of a caliber share the same Barcode, Price and AmountPerUnit.
                // They differ only in category, Description, Amount and DisplayOrder.
                _ = await SaveAmmunition(new Ammunition
                {
                    AmmunitionCategoryRowGuid = ammoC.RowGuid,
                    CaliberRowGuid = caliber.RowGuid,
                    Vendor = string.Empty,
                    Description = "Telkamer voorraad voor de verkoop",
                    Amount = 500,
                    AmountPerUnit = GetAmountPerUnit(caliber.Name),
                    Price = GetPrice(caliber.Name),
                    Barcode = "munitie_" + caliber.Name,
                    Grain = "10",
                    RowGuid = Guid.NewGuid(),
                    DisplayOrder = i
                }, true);
                i++;
                _ = await SaveAmmunition(new Ammunition
                {
                    AmmunitionCategoryRowGuid = ammoC2.RowGuid,
                    CaliberRowGuid = caliber.RowGuid,
                    Vendor = string.Empty,
                    Description = "Munitievoorraad niet voor de verkoop",
                    Amount = 1000,
                    AmountPerUnit = GetAmountPerUnit(caliber.Name),
                    Price = GetPrice(caliber.Name),
                    Barcode = "munitie_" + caliber.Name,
                    Grain = "10",
                    RowGuid = Guid.NewGuid(),
                    DisplayOrder = i
                }, true);
                i++;
                _ = await SaveAmmunition(new Ammunition
                {
                    AmmunitionCategoryRowGuid = ammoC3.RowGuid,
                    CaliberRowGuid = caliber.RowGuid,
                    Vendor = string.Empty,
                    Description = "Munitievoorraad niet voor de verkoop",
                    Amount = 99999999,
                    AmountPerUnit = GetAmountPerUnit(caliber.Name),
                    Price = GetPrice(caliber.Name),
                    Barcode = "munitie_" + caliber.Name,
                    Grain = "10",
                    RowGuid = Guid.NewGuid(),
                    DisplayOrder = i
                }, true);
                i++;
                // The three increments leave the counter at the block start plus three, and adding
                // seven moves it to the next block of ten (1, then 11, then 21).
                i += 7;
            }
        }
    }
}
