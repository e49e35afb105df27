using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using PrinoVex.Database.Options;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        /// <summary>
        /// Get canteen items with filters applied
        /// </summary>
        public async Task<List<CanteenItems>> GetCanteenItemsAsync(CanteenItemsFilterOptions filterOptions)
        {
            try
            {
                // The filter gets the query by ref, so it may replace it with a narrowed one;
                // unlike the parameterless overload, deleted items are excluded only if the filter
                // does so.
                var query = _database.Table<CanteenItems>();

                // Apply filters
                filterOptions.ApplyFilter(ref query);

                // Order by display order
                return await query.OrderBy(i => i.DisplayOrder).ToListAsync();
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return new List<CanteenItems>();
            }
        }
    }
}
