/*
 * Reads ShooterDataModel rows from the shared _database connection, skipping rows marked IsDeleted
 * and putting the highest ID first; the id list and the category filter build on the same query.
 */
using PrinoVex.Database.Models;
using System.Text.RegularExpressions;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    #region ShooterDataModel

    public async Task<List<Guid>?> GetShooterModelIdsAsync()
    {
        var result = await GetShooterModelAsync();
        // Ids keep the row order, so the highest ID comes first.
        return result.Select(i => i.RowGuid).ToList();
    }

    public async Task<List<ShooterDataModel>?> GetShooterModelAsync()
    {
        return await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted).OrderByDescending(i => i.ID).ToListAsync();
    }

    public async Task<List<ShooterDataModel>?> GetShooterModelAsync(MemberCategories memberCategory)
    {
        // A row matches when its S_Lid text equals the category's Name.
        return await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted && i.S_Lid == memberCategory.Name).OrderByDescending(i => i.ID).ToListAsync();
    }

    #endregion ShooterDataModel
}
