/*
 * Creates or migrates the Ammunition table, then sets StockLevel on AmmunitionCategories rows: 2
 * when not for sale, 1 when for sale. Returns whether the table was created or migrated.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Microsoft.Maui.Devices;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        async Task<bool> UpdateStock()
        {
            // Without an open connection nothing changes and false is returned, as on failure.
            if (_database == null) return false;
            
            try
            {
                SQLite.CreateTableResult? result = await _database.CreateTableAsync<Ammunition>();
                // An unchanged table gives false, yet stock levels below are still rewritten.
                bool tableChanged = result == SQLite.CreateTableResult.Created || result == SQLite.CreateTableResult.Migrated;
                
                // Update stockLevel for all non for sales things to
                foreach (AmmunitionCategories item in await  _database.Table<AmmunitionCategories>().Where(i => !i.IsForSale).ToListAsync())
                {
                    item.StockLevel = 2;
                    // Rows are saved one by one outside a transaction, so an error midway keeps
                    // earlier updates.
                    await _database.UpdateAsync(item);
                }
                foreach (AmmunitionCategories item in await  _database.Table<AmmunitionCategories>().Where(i => i.IsForSale).ToListAsync())
                {
                    item.StockLevel = 1;
                    await _database.UpdateAsync(item);
                }
                
                return tableChanged;
            }
            catch (Exception ex)
            {
                // The error is only logged; callers just get false.
                Console.WriteLine($"Area 51 ex {ex.Message}");
                return false;
            }
        }
    }
}
