/*
 * Returns the row guid of the shooter marked as ammunition manager.
 */
using PrinoVex.Database.Models;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        public async Task<Guid> WeaponManagerGuid()
        {
            // Deleted rows are skipped; with several matches the first listed wins, and with none
            // Guid.Empty is returned.
            return (await _database.Table<ShooterDataModel>().Where(i => i.AmmunitionManager && !i.IsDeleted).ToListAsync()).FirstOrDefault()?.RowGuid ?? Guid.Empty;
        }
    }
}
