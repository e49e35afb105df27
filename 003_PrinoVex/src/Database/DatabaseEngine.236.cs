/*
 * Brings the canteen items table in line with its model after posting a progress message, and
 * blanks the text fields of stored items only when SQLite reports the table was created or
 * migrated.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        /// <summary>
        /// Makes sure the canteen items table exists and clears the barcode, description and supplier of every item.
        /// </summary>
        public async Task<bool> CleanupCanteenItemsTable()
        {
            var upgraded = false;
            try
            {
                pub?.Invoke(this, "Upgrading database...");
                var res = await _database.CreateTableAsync<CanteenItems>(CreateFlags.None);
                // A table that already matched the model yields neither result, so items are
                // blanked only on the call that changes the schema.
                upgraded = res == CreateTableResult.Migrated || res == CreateTableResult.Created;
            }
            catch (Exception)
            {
                _Log.LogError("Failed to create CanteenItemsStock_SOD table during upgrade from 0.0.22");
            }
            if (upgraded)
            {
                try
                {
                    var Items = await _database.Table<CanteenItems>().ToListAsync();
                    foreach (var item in Items)
                    {
                        item.Barcode = string.Empty;
                        item.Description = string.Empty;
                        item.SupplierID = string.Empty;
                        // Each row is saved separately, so a failure partway leaves earlier rows
                        // blanked and later ones untouched, and the method still returns true.
                        await _database.UpdateAsync(item);
                    }
                }
                catch (Exception)
                {
                    _Log.LogError("Failed to change schema SalesDataHistory table during upgrade from 0.0.20");
                }
            }
            return upgraded;
        }
    }
}
