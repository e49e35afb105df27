using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
  /// <summary>
  /// Compares a received ammunition category with the local copy of the same RowGuid: it is older
  /// when the local copy changed later; a missing local copy counts as newer.
  /// </summary>
  public async Task<IsNewerRecordResponse> IsNewerRecord(AmmunitionCategories ammunitionCategory) =>
    await IsNewerThanLocal(ammunitionCategory);

  /// <summary>
  /// The same rule for a received wallet transaction line.
  /// </summary>
  public async Task<IsNewerRecordResponse> IsNewerRecord(WalletTransactionHistory walletTransactionHistory) =>
    await IsNewerThanLocal(walletTransactionHistory);

  /// <summary>
  /// The same rule for any other record type received with the FromNetMQ flag.
  /// </summary>
  public async Task<IsNewerRecordResponse> IsNewerRecord<T>(T record, bool fromNetMQ = false) where T : DatabaseModelBase, new() =>
    await IsNewerThanLocal(record);

  private async Task<IsNewerRecordResponse> IsNewerThanLocal<T>(T received) where T : DatabaseModelBase, new()
  {
    T? local;
    using (await QueryLogCommunicator.RequestAccessAsync())
      local = await _database.Table<T>().Where(r => r.RowGuid == received.RowGuid).FirstOrDefaultAsync();

    if (local is null) return new IsNewerRecordResponse { RecordExists = false, IsNewerRecord = true };
    if (DateTime.Compare(local.LastChangeDate, received.LastChangeDate) > 0)
      return new IsNewerRecordResponse.Older { LocalID = local.ID, Wallet = local as Wallet };
    return new IsNewerRecordResponse { RecordExists = true, IsNewerRecord = true, LocalID = local.ID };
  }

  /// <summary>
  /// The same check, as the sales code calls it.
  /// </summary>
  private Task<IsNewerRecordResponse> IsNewerRecordDb<T>(T record) where T : DatabaseModelBase, new() =>
    IsNewerThanLocal(record);

  /// <summary>
  /// Points a record at the local row that has its RowGuid: a record from another device carries
  /// that device's key, so it takes the local key (0 when there is no local row yet).
  /// </summary>
  private async Task RewriteUniqueKey<T>(T record) where T : DatabaseModelBase, new()
  {
    T? local = await _database.Table<T>().Where(r => r.RowGuid == record.RowGuid).FirstOrDefaultAsync();
    record.ID = local?.ID ?? 0;
  }

  public async Task<AttendanceStatusType> GetAttendanceStatusTypeByName(string name) =>
    await GetAttendanceStatusTypeByNameAsync(name) ?? new AttendanceStatusType();

  public Task<AmmunitionCategories> GetAmmunitionCategoryByGuid(Guid rowGuid) =>
    GetByRowGuidAmmunitionCategoriesAsync(rowGuid);

  public Task<WeaponsHandoutHistory> GetWeaponsHandoutHistoryByGuid(Guid rowGuid) =>
    GetHistoryByRowGuid(rowGuid);

  /// <summary>
  /// Received-record check for a weapon handout, under the name SaveWeaponsHandoutHistory uses.
  /// </summary>
  public Task<IsNewerRecordResponse> IsNewerRecord(WeaponsHandoutHistory weaponsHandoutHistory) =>
    RecordIsNewer_WeaponHandoutHistory(weaponsHandoutHistory, false);
}
