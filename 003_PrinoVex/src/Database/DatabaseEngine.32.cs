/*
 * Reads the RowGuid of every ShooterDataModel row through _database and returns them as a list.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;
public partial class DatabaseEngine : IDisposable
{
    public async Task<List<Guid>> GetShooters()
    {
        // Only RowGuid is selected, so the other mapped properties keep their default values.
        var results = await _database.QueryAsync<ShooterDataModel>("SELECT RowGuid FROM ShooterDataModel");
        return results.Select(s => s.RowGuid).ToList();
    }
}
