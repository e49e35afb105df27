#if WINDOWS
using Phomemo;
#endif
using System;
using System.Collections.Generic;
#if WINDOWS
#endif
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<WeaponCategory> getAllWeaponCategoryAsync(Guid rowGuid)
    {
        try
        {
            var results = await _database.Table<WeaponCategory>().Where(j => j.RowGuid == rowGuid).ToListAsync();
            if(results.Count > 1)
                if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
                    _Log.LogInformation("Duplicate GUID's detected in WeaponCategory database.");
            return results.FirstOrDefault() ?? new WeaponCategory();
        }
        catch (Exception e)
        {
            _Log.LogError(e, "");
            return new WeaponCategory();
        }
    }
    public async Task<WeaponCategory> getWeaponCategoryByGuidAsync(Guid rowGuid)
    {
        try
        {
            var results = await _database.Table<WeaponCategory>().Where(j => j.RowGuid == rowGuid).ToListAsync();
            if(results.Count > 1)
                if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
                    _Log.LogInformation("Duplicate GUID's detected in WeaponCategory database.");
            return results.FirstOrDefault() ?? new WeaponCategory();
        }
        catch (Exception e)
        {
            _Log.LogError(e, "");
            return new WeaponCategory();
        }
    }
    public async Task<List<WeaponsHandoutHistory>> getAllWeaponsHandoutHistoryAsync()
    {
        try
        {
            return await _database.Table<WeaponsHandoutHistory>().ToListAsync();
        }
        catch (Exception e)
        {
            _Log.LogError(e, "");
            return new List<WeaponsHandoutHistory>();
        }
    }

}
