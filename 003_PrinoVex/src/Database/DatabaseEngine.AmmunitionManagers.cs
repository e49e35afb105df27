/*
 * Queries the shooter table through the shared _database connection for rows flagged as ammunition
 * managers, excluding those marked IsDeleted.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task<List<ShooterDataModel>> GetAllAmmunitionManagers()
    {
        return (await _database.Table<ShooterDataModel>().Where(s => s.AmmunitionManager && !s.IsDeleted)
            .ToListAsync());
    }
}
