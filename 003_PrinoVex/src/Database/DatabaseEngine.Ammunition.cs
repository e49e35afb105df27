using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        /// <summary>
        /// An error is logged and an empty list returned, so callers cannot tell a failed query
        /// from a calibre with no ammunition.
        /// </summary>
        public async Task<List<Ammunition>> IsAmmunitionCalibersByCaliberGuid(Guid caliberRowGuid)
        {
            try
            {
                return await _database.Table<Ammunition>().Where(i => i.CaliberRowGuid == caliberRowGuid).ToListAsync();
            }
            catch (Exception x)
            {
                _Log.LogError(x, "");
                return new List<Ammunition>();
            }
        }
        public async Task<Ammunition> GetAmmunitionByGuid(Guid rowGuid)
        {
            try
            {
				List<Ammunition> ammunitions = await _database.Table<Ammunition>().Where(j => j.RowGuid == rowGuid).ToListAsync();
				// Duplicates are only logged, never rejected.
				if(ammunitions.Count > 1 && _Log.IsEnabled(LogLevel.Information))
					_Log.LogInformation("Duplicate GUID's detected in GetAmmunitionByGuid database.");
				// Never returns null: a missing row gives a new Ammunition, and among duplicates
				// the first row returned by the query wins.
				return ammunitions.FirstOrDefault() ?? new Ammunition();
            }
            catch (Exception x)
            {
                _Log.LogError(x, "");
                return new Ammunition();
            }
        }
    }
}
