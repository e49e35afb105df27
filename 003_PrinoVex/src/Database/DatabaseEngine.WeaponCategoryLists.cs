using Microsoft.Extensions.Logging;
using SQLite;
using PrinoVex.Database.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
        public partial class DatabaseEngine : IDisposable
        {

		#region WeaponCategory
		public async Task<List<WeaponCategory>> getWeaponCategoryList()
		{
            try
			{
                return await _database!.Table<WeaponCategory>()
                    .Where(i => !i.IsDeleted)
                    .ToListAsync();
            }
			catch (Exception ex)
			{
                _Log.LogError(ex, "");
                return new List<WeaponCategory>();
            }
		}

		/// <summary>
		/// Gets a single WeaponCategory by its identifier (rowGuid).
		/// </summary>
		/// <param name="rowGuid">The unique identifier of the WeaponCategory.</param>
		/// <returns>The WeaponCategory with the specified identifier, or a new empty WeaponCategory if not found.</returns>
		public async Task<WeaponCategory> getWeaponCategory(Guid rowGuid)
		{
            try
			{
                var _itemList = await _database!.Table<WeaponCategory>().Where(i => i.RowGuid == rowGuid).ToListAsync();
                if (_itemList.Count > 1)
                {
                     if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Duplicate GUID's detected in WeaponCategory database.");
                }
                return _itemList.FirstOrDefault() ?? new WeaponCategory();
            }
			catch (Exception ex)
			{
                _Log.LogError(ex, "");
                return new WeaponCategory();
            }
		}
		#endregion

		#region Weapons
		public async Task<List<Weapons>> getWeaponList()
		{
            try
			{
                var _itemList = await _database!.Table<Weapons>().ToListAsync();
                if (_itemList.Count > 1)
                {
                     if (_Log.IsEnabled(LogLevel.Information))
                        _Log.LogInformation("Duplicate weaponnumbers detected in Weapons database.");
                }
                return _itemList;
            }
			catch (Exception ex)
			{
                _Log.LogError(ex, "");
                return new List<Weapons>();
            }
		}
		#endregion

		/// <summary>
		/// Retrieves all WeaponCategory items from the database.
		/// </summary>
		/// <returns>A list of WeaponCategory items, or an empty list if an error occurs.</returns>
		public async Task<List<WeaponCategory>> getWeaponCategoryItemsAsync()
		{
			try
			{
				return await _database!.Table<WeaponCategory>()
					.ToListAsync();
			}
			catch (Exception ex)
			{
				_Log.LogError(ex, "");
				return new List<WeaponCategory>();
			}
		}
	}
}
