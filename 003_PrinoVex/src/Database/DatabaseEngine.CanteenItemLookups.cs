/*
 * Queries canteen items from the SQLite connection in _database, always skipping soft-deleted
 * rows, either as a list filtered by favourite and kiosk flags or as one item by line item name.
 */
#nullable disable
#pragma warning disable
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public async Task<List<CanteenItems>> GetCanteenItemsAsync(bool favorite, bool kioskMode)
    {
        try
        {
            // When kioskMode is false the KioskMode column is not filtered, so kiosk and non-kiosk
            // items are both returned.
            if (kioskMode)
            {
                return await _database.Table<CanteenItems>().Where(i => !i.IsDeleted && i.Favorite == favorite && i.KioskMode == kioskMode).OrderBy(i => i.DisplayOrder).ToListAsync();
            }

            return await _database.Table<CanteenItems>().Where(i => !i.IsDeleted && i.Favorite == favorite).OrderBy(i => i.DisplayOrder).ToListAsync();
        }
        catch(Exception _Ex) 
        {
            // Any query failure is logged and turned into an empty list, so callers cannot tell an
            // error from no matches.
            _Log.LogError(_Ex, "");
            return new List<CanteenItems>();
        }
    }

    public async Task<CanteenItems> GetCanteenItemByLineItemNameAsync(string lineItemName)
    {

        // A miss returns a new default CanteenItems rather than null, and exceptions are not
        // caught here.
        return await _database.Table<CanteenItems>().Where(i => i.LineItemName == lineItemName && !i.IsDeleted).FirstOrDefaultAsync() ?? new CanteenItems();

    }

}
