/*
 * Looks up ammunition category rows by name or by row GUID through the shared SQLite connection.
 * Both lookups log exceptions and return a freshly constructed category or 0 instead of throwing.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
	public partial class DatabaseEngine : IDisposable
	{
		public async Task<AmmunitionCategories> AmmunitionCategoryGetId(string name)
		{
			try
			{
				var categories = await _database.Table<AmmunitionCategories>()
					.Where(j => j.Name == name)
					.ToListAsync();

				// Several rows may share a name; only the first is returned, and the duplication
				// is merely logged.
				if (categories.Count > 1)
				{
					if (_Log.IsEnabled(LogLevel.Information))
						_Log.LogInformation("Duplicate GUID's detected in AmmunitionCategories database.");
				}

				return categories.FirstOrDefault() ?? new AmmunitionCategories();
			}
			catch (Exception e)
			{
				_Log.LogError(e, "");
				return new AmmunitionCategories();
			}
		}

		public async Task<int> AmmunitionCategoryGetStoredId(Guid rowGuid)
		{
			try
			{
				var categories = await _database.Table<AmmunitionCategories>()
					.Where(i => i.RowGuid == rowGuid)
					.ToListAsync();

				// With no match, the ID comes from a freshly constructed category rather than
				// failing.
				return (categories.FirstOrDefault() ?? new AmmunitionCategories()).ID;
			}
			catch (Exception e)
			{
				_Log.LogError(e, "");
				return 0;
			}
		}
	}
}
