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
            var task = _database.Table<WeaponCategory>().Where(j => j.RowGuid == rowGuid).ToListAsync();
            var results = await task;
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
            var task = _database.Table<WeaponCategory>().Where(j => j.RowGuid == rowGuid).ToListAsync();
            var results = await task;
            if(results.Count > 1)
                if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
                    _Log.LogInformation("Duplicate GUID's detected in WeaponCategory database.");
            var result = results.FirstOrDefault() ?? new WeaponCategory();
            return result;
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
            var task = _database.Table<WeaponsHandoutHistory>().ToListAsync();
            var results = await task;
            return results;
        }
        catch (Exception e)
        {
            _Log.LogError(e, "");
            return new List<WeaponsHandoutHistory>();
        }
    }

}
