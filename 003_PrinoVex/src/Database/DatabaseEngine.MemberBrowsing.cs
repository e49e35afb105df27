using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.Database;

/// <summary>
/// The member queries the member screens call: browsing, searching, free member numbers,
/// deleting and reactivating, the card-authorisation list and resetting the wallets.
/// </summary>
public partial class DatabaseEngine
{
    /// <summary>
    /// The member numbers not in use, from 1 up to one past the highest number taken.
    /// </summary>
    public async Task<List<int>> GetAvailableMemberIDs()
    {
        HashSet<int> taken = (await _database.Table<ShooterDataModel>().ToListAsync()).Select(shooter => shooter.Lid_NR).ToHashSet();
        int highest = taken.Count == 0 ? 0 : taken.Max();
        return Enumerable.Range(1, highest + 1).Where(memberID => !taken.Contains(memberID)).ToList();
    }

    public Task<bool> ReactivateMemberData(Guid memberRowGuid) => SetMemberDeleted(memberRowGuid, false);

    /// <summary>
    /// A deleted member is marked again as not deleted; the change is saved as any member
    /// change is, and so reaches the other stations.
    /// </summary>
    private async Task<bool> SetMemberDeleted(Guid memberRowGuid, bool deleted)
    {
        ShooterDataModel? shooter = await _database.Table<ShooterDataModel>().Where(s => s.RowGuid == memberRowGuid).FirstOrDefaultAsync();
        if (shooter is null)
            return false;
        shooter.IsDeleted = deleted;
        return await SaveMember(shooter, false) is not null;
    }

    public async Task<ShooterDataModel> GetNextMember(int lidNr, bool showDeletedItems = false) =>
        await _database.Table<ShooterDataModel>().Where(s => s.Lid_NR > lidNr && (showDeletedItems || !s.IsDeleted))
            .OrderBy(s => s.Lid_NR).FirstOrDefaultAsync() ?? new ShooterDataModel();

    public async Task<ShooterDataModel> GetPreviousMember(int lidNr, bool showDeletedItems = false) =>
        await _database.Table<ShooterDataModel>().Where(s => s.Lid_NR < lidNr && (showDeletedItems || !s.IsDeleted))
            .OrderByDescending(s => s.Lid_NR).FirstOrDefaultAsync() ?? new ShooterDataModel();

    public Task<ShooterDataModel> LoadFirstMember(bool showDeletedItems = false) => GetNextMember(int.MinValue, showDeletedItems);

    public Task<ShooterDataModel> LoadLastMember(bool showDeletedItems = false) => GetPreviousMember(int.MaxValue, showDeletedItems);

    public Task<int> GetMemberCount() => _database.Table<ShooterDataModel>().Where(s => !s.IsDeleted).CountAsync();

    /// <summary>
    /// The members whose surname, first names or call name hold the search text.
    /// </summary>
    public Task<List<ShooterDataModel>> GetShooterData(string search) =>
        _database.Table<ShooterDataModel>()
            .Where(s => !s.IsDeleted && (s.Name.Contains(search) || s.Voornamen.Contains(search) || s.Roepnaam.Contains(search)))
            .OrderBy(s => s.Name).ToListAsync();

    /// <summary>
    /// The members whose membership card is authorised, by surname.
    /// </summary>
    public Task<List<ShooterDataModel>> GetCardAuthorization() =>
        _database.Table<ShooterDataModel>().Where(s => s.CardAuthorization && !s.IsDeleted).OrderBy(s => s.Name).ToListAsync();

    /// <summary>
    /// Sets the balance of every wallet back to nothing.
    /// </summary>
    public async Task ResetWallet()
    {
        List<Wallet> wallets = await _database.Table<Wallet>().ToListAsync();
        foreach (Wallet wallet in wallets)
            wallet.Balance = 0;
        await _database.UpdateAllAsync(wallets);
    }

    /// <summary>
    /// Back to default: every stored setting is removed, so each reads as never saved and its
    /// default applies again; members and users stay.
    /// </summary>
    public Task<int> ToDefault() => _database.DeleteAllAsync<Setting>();

    /// <summary>
    /// Set once the signed-in members panel has loaded the members signed in so far.
    /// </summary>
    public bool _CatchUpQueueHasBeenWorkedThrough;

    /// <summary>
    /// Attendance already cleared: the signed-in members panel shows no card for it.
    /// </summary>
    public List<Attendance> AttendanceClear { get; } = [];

    public Task<MemberData> GetMemberDataAsync(ShooterDataModel shooter) => MemberData.Create(shooter);

    /// <summary>
    /// The guests the member registered today (the member's card shows them).
    /// </summary>
    public Task<List<IntroduceeRegister>> GetIntroducees(MemberData memberData) => GetIntroduceeRegister(memberData, DateTime.Today);
}
