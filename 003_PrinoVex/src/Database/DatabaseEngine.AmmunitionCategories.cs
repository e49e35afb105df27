/*
 * Returns every AmmunitionCategories row with no filter, and a failed read is logged and yields an
 * empty list instead of an exception.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<List<AmmunitionCategories>> GetAmmunitionCategories()
        {
            try
            {
                return await _database.Table<AmmunitionCategories>().ToListAsync();
            }
            catch (Exception x)
            {
                _Log.LogError(x, "");
                return new List<AmmunitionCategories>();
            }
        }
    }
}
