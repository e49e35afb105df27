/*
 * Removes canteen items whose name is empty, logging and deleting each one, then shows the user a
 * single summary message listing the deleted items by price.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task AddBackUpToCanteenSalesMarkedAsSold()
    {
        string message = string.Empty;

        // Loads the whole table and filters in memory. Only an exact empty-string name matches, so
        // null or whitespace-only names are kept.
        var canteenItems = (await _database.Table<CanteenItems>().ToListAsync())
            .Where((CanteenItems item) => item.Name == string.Empty)
            .ToList();

        if (canteenItems.Count > 0)
        {
            foreach (var item in canteenItems)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                {
                    _Log.LogInformation("Canteen item with empty name detected. RowGuid: {rowguid}, Price: {price}", item.RowGuid, item.PricePerItem);
                }
                // Appends one Dutch line per deleted item. For example, two items priced 1.50 and
                // 2.00 give a two-line message.
                message = message + "Kantine artikel met prijs: " + item.PricePerItem.ToString() + " heeft geen naam. Het artikel is verwijderd.\n";
                await _database.DeleteAsync(item);
            }

            // Runs once, after all deletions, on the UI thread. It isn't awaited, so the method
            // can return before the message appears.
            MainThread.InvokeOnMainThreadAsync(() => ShowMessageAsync(message)).Forget();
        }
    }
}
