using SQLite;
using System.Diagnostics;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

#pragma warning disable CA1416

namespace PrinoVex.Database;

/// <summary>
/// The database engine class.
/// </summary>
public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Gets the first ammunition that belongs to the given category.
    /// </summary>
    /// <param name="ammunitionCategory">The ammunition category.</param>
    /// <returns>
    /// An asynchronous result that yields the Ammunition, or a new Ammunition when none is found.
    /// </returns>
    public async Task<Ammunition> GetAmunitionByCategoryGuid(AmmunitionCategories ammunitionCategory)
    {
        // Soft-deleted rows are excluded, so a category whose only ammunition is deleted yields a
        // new, empty Ammunition.
        List<Ammunition> response = await _database.Table<Ammunition>()
                    .Where(i => i.AmmunitionCategoryRowGuid == ammunitionCategory.RowGuid &&
                                !i.IsDeleted).ToListAsync();

        if (response.Count > 0)
        {
            return response.FirstOrDefault()  ?? new Ammunition();
        }
        else
        {
            return new Ammunition();
        }
    }
    
    /// <summary>
    /// Gets the ammunition.
    /// </summary>
    /// <param name="caliberRowGuid">The caliber RowGuid.</param>
    /// <returns>
    /// An asynchronous result that yields a List of Ammunition.
    /// </returns>
    public async Task<List<Ammunition>> GetAmmunition(Guid caliberRowGuid)
    {
        try
        {
            List<Ammunition> response = await _database.Table<Ammunition>()
                .Where(i => !i.IsDeleted).ToListAsync();
            
            List<Ammunition> result = new List<Ammunition>();

            foreach (Ammunition amu in response)
            {
                // This runs one category lookup per ammunition row, awaited in turn, so the cost
                // grows with the number of non-deleted rows.
                AmmunitionCategories ongCat =  await GetAmmunitionCategoryByGuid(amu.AmmunitionCategoryRowGuid);

                // Only ammunition whose category is marked for sale is kept. Rows are added in the
                // order the table returned them.
                if (ongCat.IsForSale == false) continue;
                    
                result.Add(amu);
            }
            
            return result;
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            // Any failure yields an empty list, so callers cannot tell an error from having
            // nothing for sale.
            return new List<Ammunition>();
        }
    }
    
    /// <summary>
    /// Gets the sales.
    /// </summary>
    /// <param name="categoryNames">The category Names.</param>
    /// <returns>
    /// An asynchronous result that yields the total sales amount.
    /// </returns>
    public async Task<double> GetSales(List<string> categoryNames) {
        List<SalesData>? salesData = null;

        try
        {
            salesData = await Task.Run(() => GetConfigurationBytes(categoryNames));
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
            Debugger.Break();
        }

        // Each price group adds price times its count, so this equals the sum of all prices:
        // prices 5, 5 and 8 give 5*2 + 8*1 = 18.
        return salesData.GroupBy(i => i.Price).Sum(g => g.Key * g.Count());
    }
}
