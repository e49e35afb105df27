/*
 * Reads weapon handout history rows, either all rows for one weapon's row guid or those whose
 * handout date falls within a single calendar day.
 */
using PrinoVex.Database.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<List<WeaponsHandoutHistory>> _getAllWeaponsHandoutHistoryForWeapon(Guid weaponRowGuid)
        {
            return await _database.Table<WeaponsHandoutHistory>().Where(j => j.WeaponsRowGuid == weaponRowGuid).ToListAsync() ?? new List<WeaponsHandoutHistory>();
        }

        public async Task<List<WeaponsHandoutHistory>> _getAllWeaponsHandoutHistoryForDay(DateTime date)
        {
            // Truncating to midnight means the time part of the passed date is ignored, and the
            // window ends before the next day's midnight.
            var nextDay = date.Date.AddDays(1);
            return await _database.Table<WeaponsHandoutHistory>().Where(i => i.HandoutDate > date.Date && i.HandoutDate < nextDay).ToListAsync() ?? new List<WeaponsHandoutHistory>();
        }
    }
}
