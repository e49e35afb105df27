/*
 * Keeps the SQLite store's tables and stock levels in order: it clears and refills caliber, weapon
 * and ammunition-category reference rows, creates the tables, and lowers canteen stock after a
 * sale. A stock update reads the item's row id from JSON receipt metadata, loads that row,
 * subtracts the sold quantity and saves the row back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using PrinoVex.Database.MetaData;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    private async Task RepopulateReferenceData()
    {
        await this._database.DeleteAllAsync<CaliberTypes>();
        await this.PopulateCaliberTypes();
        // Weapons and ammunition categories are both cleared before PopulateAmmunition, the only
        // step left here that can refill them.
        await this._database.DeleteAllAsync<Weapons>();
        await this._database.DeleteAllAsync<AmmunitionCategories>();
        await this.PopulateAmmunition();
    }

    private async Task<bool> CreateTables()
    {
        await this._database.CreateTableAsync<Setting>(CreateFlags.None);
        await this._database.CreateTableAsync<Weapons>(CreateFlags.None);
        await this._database.CreateTableAsync<CaliberTypes>(CreateFlags.None);
        await this._database.CreateTableAsync<CanteenItems>(CreateFlags.None);
        await this._database.CreateTableAsync<ShooterDataModel>(CreateFlags.None);
        await this._database.CreateTableAsync<MemberIdCardScanQueue>(CreateFlags.None);
        await this._database.CreateTableAsync<AmmunitionCategories>(CreateFlags.None);
        await this._database.CreateTableAsync<AmmunitionPurchases>(CreateFlags.None);
        // Always true; any failure surfaces as an exception from the awaited calls.
        return true;
    }

    private async Task<CanteenItems> UpdateCanteenStock(string metaData, uint quantity)
    {
        // If the JSON deserializes to null, empty metadata is used, so the lookup runs with its
        // default row id.
        var clientMetaData = JsonConvert.DeserializeObject<ReceiptItemMetaData>(metaData) ?? new ReceiptItemMetaData();
        var dbItem         = await this.GetCanteenItemByGuid(clientMetaData.CanteenItemRowGuid);
        uint newAmount     = 0;

        // Overselling sets stock to zero instead of subtracting: stock 3 with 5 sold gives 0,
        // where uint subtraction would wrap to a huge value.
        if (dbItem.Amount < quantity)
        {
            this._Log.LogWarning("There are more items sold than in stock! This should be investigated");
            if (this._Log.IsEnabled(LogLevel.Information))
            {
                this._Log.LogInformation("Metadata information:'{metadata}'", JsonConvert.SerializeObject(clientMetaData, Formatting.Indented));
            }
        }
        else
        {
            newAmount = dbItem.Amount - quantity;
        }

        this._Log.LogInformation(
            "Kantine inventaris bijwereken voor product: {product}, van aantal {from} naar {to}.", dbItem.LineItemName, dbItem.Amount, newAmount);
        dbItem.Amount = newAmount;
        return await this.SaveCanteenItem(dbItem, false);
    }
}
