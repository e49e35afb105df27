using PrinoVex.Database.Models;
using System.Text.RegularExpressions;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    #region ShooterDataModel

    public async Task<List<Guid>?> GetShooterModelIdsAsync()
    {
        var result = await GetShooterModelAsync();
        // Ids keep the newest-first order of GetShooterModelAsync.
        var ids = result.Select(i => i.S_SF_GUID_Schutter).ToList();
        return ids;
    }

    public async Task<List<ShooterDataModel>?> GetShooterModelAsync()
    {
        // Soft-deleted rows are excluded; highest ID comes first.
        return await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted).OrderByDescending(i => i.ID).ToListAsync();
    }

    public async Task<List<ShooterDataModel>?> GetShooterModelAsync(MemberCategories memberCategory)
    {
        // Matches on the category Name string, not an id.
        return await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted && i.S_Lid == memberCategory.Name).OrderByDescending(i => i.ID).ToListAsync();
    }

    public async Task<List<ShooterDataModel>?> GetAllMembers(string fields)
    {
        if (fields != null && !Regex.IsMatch(fields, @"^[\w\s,\*]*$"))
            throw new ArgumentException("Invalid column list.", nameof(fields));

        // fields is spliced into the SQL text, so only word characters, whitespace, commas and
        // asterisks pass the check above; a null list also skips the check and yields "SELECT
        // FROM".
        var table = await _database.QueryAsync<ShooterDataModel>($@"SELECT {fields} FROM ShooterDataModel");
        return table;
    }

    #endregion ShooterDataModel
}
