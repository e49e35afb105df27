/*
 * Restocks an ammunition item by raising its stored amount by the given quantity and logging the
 * restock as a zero-priced sales line. Success is reported as a boolean.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<bool> AmmunitionForSaleAdd(Guid ammunitionForSaleRowGuid, uint amount)
    {
        try
        {
            var game = await GetAmmunitionByGuid(ammunitionForSaleRowGuid);
            // Amount and the added quantity are unsigned, so stock only grows here; for example,
            // 40 in stock plus 10 gives 50.
            game.Amount += amount;

            // The restock is booked against SystemRowGuid rather than a member, at zero price. The
            // ammunition and category Guids are stored as JSON metadata.
            await SaveSalesData(new()
            {
                MemberRowGuid = SystemRowGuid,
                LoggedOnUserRowGuid = App.Engine.LoggedOnUser.RowGuid,
                LineItemName = game.Description,
                PricePerItem = 0,
                Quantity = amount,
                TotalPrice = 0,
                MetaData = JsonConvert.SerializeObject(new List<SalesItemMetaData>()
                {
                     new (){ Key = "AmmunitionRowGuid", Value = game.RowGuid },
                     new (){ Key = nameof(Ammunition.AmmunitionCategoryRowGuid), Value = game.AmmunitionCategoryRowGuid },
                }), 
                TransactionId = "999999999"
            }, false);

            await SaveAmmunition(game, false);
            return true;
        }
        catch (Exception)
        {
            // Any exception, whether from the lookup or either save, surfaces only as false.
            return false;
        }
    }
}
