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
            return 0;
        }

        // Each price group adds price times its count, so this equals the sum of all prices:
        // prices 5, 5 and 8 give 5*2 + 8*1 = 18.
        return salesData.GroupBy(i => i.Price).Sum(g => g.Key * g.Count());
    }
}
