/*
 * Rebuilds two snapshot tables by clearing each one and inserting fresh figures. For each caliber,
 * the ammunition method adds up the latest stock amount of every matching ammunition row. It
 * stores that total under the guid of the last matching row. The canteen method copies each item's
 * current amount and logs a failure instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using Timer = System.Timers.Timer;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task UpdateSODAmmunitionStock()
    {
        // Clearing the table first stops rows from earlier calls from piling up.
        await _database.DeleteAllAsync<AmmunitionStock_SOD>();

        List<Caliber> Calibers = await GetCalibers();

        for (int i = 0; i < Calibers.Count; i++)
        {
            List<Ammunition> ammunition = await GetAmmunition();

            // A caliber with no matching ammunition still gets a row, with an empty guid and zero
            // quantity.
            uint stock = 0; Guid guid = Guid.Empty;

            foreach (Ammunition amo in ammunition)
                if (amo.CaliberRowGuid == Calibers[i].RowGuid)
                {
                    guid = amo.RowGuid;
                    // A row whose AmmunitionStockLastId is 0 adds nothing and skips the lookup, so
                    // latest amounts of 5 and 7 give 12.
                    stock += amo.AmmunitionStockLastId == 0 ? 0 : (uint)((await GetLastAmmunitionStock(amo))!).Amount;
                }

            await _database.InsertAsync(new AmmunitionStock_SOD { AmmunitionRowGuid = guid, Quantity = stock });
        }
    }

    public async Task UpdateSODCanteenStock()
    {
        try
        {
            await _database.DeleteAllAsync<CanteenItemsStock_SOD>();

            List<CanteenItems> Stock = await GetCanteenItems();

            CanteenItems item = new();

            for (int i = 0; i < Stock.Count; i++)
            {
                item = Stock.ElementAt(i);

                await _database.InsertAsync(new CanteenItemsStock_SOD { CanteenItemsRowGuid = item.RowGuid, Amount = item.Amount });
            }
        }

        catch (Exception ex) { _Log.LogError(ex, "UpdateSODCanteenStock failed"); }
    }
}
