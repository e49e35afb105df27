using PrinoVex.Database.Models;

namespace PrinoVex.Database;

/// <summary>
/// The SYTAREX card reads the score card screens call (ListSytarexCardsAsync moved here from
/// DatabaseEngine.55.cs, which stays out of the build).
/// </summary>
public partial class DatabaseEngine
{
    public async Task<SytarexCards> GetSytarexCardByRowGuid(Guid rowGuid) =>
        await _database.Table<SytarexCards>().Where(i => i.RowGuid == rowGuid).FirstOrDefaultAsync() ?? new SytarexCards();

    /// <summary>
    /// A member's cards of one year that are not deleted, of every type.
    /// </summary>
    public async Task<List<SytarexCards>> GetSytarexCardByMemberRowGuid(Guid memberRowGuid, int sytarexYear) =>
        await _database.Table<SytarexCards>().Where(i => i.MemberRowGuid == memberRowGuid && i.SytarexYear == sytarexYear && !i.IsDeleted).ToListAsync();

    #region SytarexCards

    /// <summary>
    /// Soft-deleted cards are excluded, and all three keys must match.
    /// </summary>
    public async Task<List<SytarexCards>> ListSytarexCardsAsync(Guid sytarexTypeRowGuid, Guid memberRowGuid, int sytarexYear) =>
        await _database.Table<SytarexCards>().Where(i => i.SytarexTypeRowGuid == sytarexTypeRowGuid && i.MemberRowGuid == memberRowGuid && i.SytarexYear == sytarexYear && !i.IsDeleted)
                .ToListAsync();

    #endregion
}
