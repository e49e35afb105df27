/*
 * Each AddOrUpdate overload looks up the stored row that has the same RowGuid, then copies that
 * row's ID onto the passed object, or sets the ID to zero when nothing matches. The overloads
 * change only the argument's ID and share no state.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task AddOrUpdate(Ammunition ammunitionStock)
    {
        var existing = await GetAmmunitionByGuid(ammunitionStock.RowGuid);

        // A lookup result with an empty RowGuid counts as no stored row. For example, a new
        // record's ID becomes 0, while a match with ID 7 sets the ID to 7.
        if (existing.RowGuid == Guid.Empty)
        {
            ammunitionStock.ID = 0;
        }
        else
        {
            ammunitionStock.ID = existing.ID;
        }
    }
    
    public async Task AddOrUpdate(AmmunitionCategories ammunitionCategory)
    {
        var existing = await GetAmmunitionCategoryByGuid(ammunitionCategory.RowGuid);

        if (existing.RowGuid == Guid.Empty)
        {
            ammunitionCategory.ID = 0;
        }
        else
        {
            ammunitionCategory.ID = existing.ID;
        }
    }

    public async Task AddOrUpdate(SalesData salesData)
    {
        var existing = await GetSalesDataByGuid(salesData.RowGuid);

        // The same rule applies here: an empty RowGuid from the lookup means there is no stored
        // sales row.
        if (existing.RowGuid == Guid.Empty)
        {
            salesData.ID = 0;
        }
        else
        {
            salesData.ID = existing.ID;
        }
    }
    
    public async Task AddOrUpdate(UserRoles userRole)
    {
        var existing = await GetUserRoleByGuid(userRole.RowGuid);

        if (existing.RowGuid == Guid.Empty)
        {
            userRole.ID = 0;
        }
        else
        {
            userRole.ID = existing.ID;
        }
    }

    public async Task AddOrUpdate(Wallet wallet)
    {
        var existing = await GetWalletByGuid(wallet.RowGuid);

        if (existing.RowGuid == Guid.Empty)
        {
            wallet.ID = 0;
        }
        else
        {
            wallet.ID = existing.ID;
        }
    }
}
