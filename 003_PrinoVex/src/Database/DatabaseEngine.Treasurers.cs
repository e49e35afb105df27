/*
 * Queries non-deleted shooters flagged as treasurer, returning full records or just their
 * non-empty display names, through the shared _database connection that must already be set.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<List<ShooterDataModel>> GetTreasurers()
        {
            return await _database!.Table<ShooterDataModel>().Where(i => i.Treasurer && !i.IsDeleted).ToListAsync();
        }

        public async Task<IEnumerable<string>> GetTreasurerNames()
        {
            var shooter = await _database!.Table<ShooterDataModel>().Where(i => i.Treasurer && !i.IsDeleted).ToListAsync();

            // Name filtering runs in memory and lazily, each time the caller enumerates.
            return shooter.Select(i => i.DisplayName!).Where(i => !String.IsNullOrEmpty(i));
        }
    }
}
