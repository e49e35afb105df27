using Microsoft.Extensions.Logging;
using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using PrinoVex.Communication.Models;
using SQLite;
using System.Text.RegularExpressions;

namespace PrinoVex.Database;

/// <summary>
/// The reads and writes the sync servers and clients, the mail queue and the start make, under
/// the names they call.
/// </summary>
public partial class DatabaseEngine
{
  /// <summary>
  /// Stores a record that the program changed or the sync received: a new RowGuid is inserted, a
  /// known one updated. A received record older than the local copy is left out. Local changes
  /// get the change date and go out to the other stations.
  /// </summary>
  private async Task<T> SaveRecord<T>(T record, bool fromNetMQ, Action<T> broadcast) where T : DatabaseModelBase, new()
  {
    if (record.RowGuid == Guid.Empty) record.RowGuid = Guid.NewGuid();
    if (!fromNetMQ) record.LastChangeDate = DateTime.Now;
    IsNewerRecordResponse response = await IsNewerRecord(record, fromNetMQ);
    if (!response.IsNewerRecord) return record;

    await LockDb(typeof(T).Name);
    try
    {
      record.ID = response.RecordExists ? response.LocalID : 0;
      if (response.RecordExists) await _database.UpdateAsync(record);
      else await _database.InsertAsync(record);
    }
    catch (Exception ex)
    {
      _Log.LogError(ex, "Save {type}", typeof(T).Name);
    }
    finally
    {
      await UnlockDb(typeof(T).Name);
    }

    if (!fromNetMQ) broadcast(record);
    return record;
  }

  public Task<Caliber> SaveCaliber(Caliber caliber, bool FromNetMQ = false) =>
    SaveRecord(caliber, FromNetMQ, App.Engine.MessageQueue.CaliberUpdated);

  public Task<CanteenItems> SaveCanteenItem(CanteenItems canteenItems, bool FromNetMQ = false) =>
    SaveRecord(canteenItems, FromNetMQ, App.Engine.MessageQueue.CanteenItemsUpdated);

  public Task<SytarexCards> SaveSytarexCards(SytarexCards sytarexCard, bool FromNetMQ = false) =>
    SaveRecord(sytarexCard, FromNetMQ, App.Engine.MessageQueue.SytarexCardUpdated);

  public Task<UserTagTypes> SaveUserTagTypes(UserTagTypes userTagType, bool FromNetMQ = false) =>
    SaveRecord(userTagType, FromNetMQ, App.Engine.MessageQueue.UserTagTypeUpdated);

  public Task<UserTags> SaveUserTags(UserTags userTag, bool FromNetMQ = false) =>
    SaveRecord(userTag, FromNetMQ, App.Engine.MessageQueue.UserTagUpdated);

  public Task<WeaponTypes> SaveWeaponType(WeaponTypes weaponTypes, bool FromNetMQ = false) =>
    SaveRecord(weaponTypes, FromNetMQ, App.Engine.MessageQueue.WeaponTypesUpdated);

  public async Task<Wallet> GetWalletByMemberRowGuid(Guid memberRowGuid) =>
    await _database.Table<Wallet>().Where(i => i.MemberRowGuid == memberRowGuid).FirstOrDefaultAsync()
    ?? new Wallet { MemberRowGuid = memberRowGuid };

  /// <summary>
  /// The balance is what the member's wallet transactions add up to; the refreshed wallet goes to
  /// the engine's listeners.
  /// </summary>
  public async Task UpdateWallet(Guid memberRowGuid, bool fromNetMQ)
  {
    Wallet wallet = await GetWalletByMemberRowGuid(memberRowGuid);
    List<WalletTransactionHistory> transactions = await _database.Table<WalletTransactionHistory>()
      .Where(i => i.MemberRowGuid == memberRowGuid && !i.IsDeleted).ToListAsync();
    wallet.Balance = transactions.Sum(i => i.TotalPrice);
    wallet = await SaveWallet(wallet, fromNetMQ);
    App.Engine.UpdateWallet(wallet);
  }

  /// <summary>
  /// A member removed on another station: kept, marked deleted. False when the member is unknown.
  /// </summary>
  public async Task<bool> DeleteMemberData(Guid rowGuid)
  {
    ShooterDataModel member = await _database.Table<ShooterDataModel>().Where(i => i.RowGuid == rowGuid).FirstOrDefaultAsync();
    if (member is null) return false;
    member.IsDeleted = true;
    return 1 == await _database.UpdateAsync(member);
  }

  public async Task<List<Attendance>> GetAttendanceDataByStatus(Guid statusTypeRowGuid) =>
    await _database.Table<Attendance>().Where(i => i.StatusTypeRowGuid == statusTypeRowGuid && !i.IsDeleted).ToListAsync();

  public async Task<Caliber> GetCaliberByRowGuid(Guid rowGuid) =>
    await _database.Table<Caliber>().Where(i => i.RowGuid == rowGuid).FirstOrDefaultAsync() ?? new Caliber();

  public async Task<SytarexResults> GetSytarexResult(Guid rowGuid) =>
    await _database.Table<SytarexResults>().Where(i => i.RowGuid == rowGuid).FirstOrDefaultAsync() ?? new SytarexResults();

  public async Task<List<SytarexResults>> GetSytarexResults() => await _database.Table<SytarexResults>().ToListAsync();

  public async Task<List<SytarexTypes>> GetSytarexTypesAsync() => await _database.Table<SytarexTypes>().ToListAsync();

  public async Task<List<AmmunitionCategories>> GetAllAmmunitionCategories() => await _database.Table<AmmunitionCategories>().ToListAsync();

  public async Task<List<CanteenItems>> GetCanteenItemsAsync() => await _database.Table<CanteenItems>().ToListAsync();

  public async Task<UserTagTypes> GetUserTagTypeByGuid(Guid rowGuid) =>
    await _database.Table<UserTagTypes>().Where(i => i.RowGuid == rowGuid).FirstOrDefaultAsync() ?? new UserTagTypes();

  public async Task<List<UserTags>> GetUserTagsByMemberRowGuid(Guid memberRowGuid, UserTagsFilterOptions options)
  {
    AsyncTableQuery<UserTags> query = _database.Table<UserTags>().Where(i => i.MemberRowGuid == memberRowGuid);
    options.ApplyFilter(ref query);
    return await query.ToListAsync();
  }

  /// <summary>
  /// The e-mail addresses of the members who hold the role.
  /// </summary>
  public async Task<string[]> GetTreasurerEmailAddresses() =>
    [.. (await _database.Table<ShooterDataModel>().Where(i => i.Treasurer && !i.IsDeleted).ToListAsync()).Select(i => i.E_Mail).Where(i => !string.IsNullOrWhiteSpace(i))];

  public async Task<string[]> GetSecretaryEmailAddresses() =>
    [.. (await _database.Table<ShooterDataModel>().Where(i => i.Secretary && !i.IsDeleted).ToListAsync()).Select(i => i.E_Mail).Where(i => !string.IsNullOrWhiteSpace(i))];

  /// <summary>
  /// The number of entries waiting in a queue.
  /// </summary>
  public async Task<int> GetTotalInQueue(string queueName) =>
    await _database.Table<Queue>().Where(i => i.Type == queueName).CountAsync();

  public async Task<bool> RemoveFromQueue(Queue queue) => 1 == await _database.DeleteAsync(queue);

  public async Task<List<ShooterDataModel>?> GetAllMembers(string fields = "*")
  {
    if (fields != null && !Regex.IsMatch(fields, @"^[\w\s,\*]*$"))
        throw new ArgumentException("Invalid column list.", nameof(fields));

    // fields is spliced into the SQL text, so only word characters, whitespace, commas and
    // asterisks pass the check above; a null list also skips the check and yields "SELECT
    // FROM".
    return await _database.QueryAsync<ShooterDataModel>($@"SELECT {fields} FROM ShooterDataModel");
  }

  /// <summary>
  /// Whether the member that the other station announced is stored here.
  /// </summary>
  internal async Task<bool> MemberExists(MemberChangedDateResponse member) =>
    await _database.Table<ShooterDataModel>().Where(i => i.RowGuid == member.MemberRowGuid).CountAsync() > 0;

  public async Task<string[]> GetChairmanEmailAddresses() =>
    [.. (await _database.Table<ShooterDataModel>().Where(i => i.Chairman && !i.IsDeleted).ToListAsync()).Select(i => i.E_Mail).Where(i => !string.IsNullOrWhiteSpace(i))];

  /// <summary>
  /// The weapons and ammunition commissioner (CW&amp;M) is the weapons manager.
  /// </summary>
  public async Task<string[]> GetCWandMEmailAddresses() =>
    [.. (await _database.Table<ShooterDataModel>().Where(i => i.WeaponsManager && !i.IsDeleted).ToListAsync()).Select(i => i.E_Mail).Where(i => !string.IsNullOrWhiteSpace(i))];

  public async Task<List<TimedEvents>> GetTimedEvents() => await _database.Table<TimedEvents>().ToListAsync();

  public async Task<List<UserRoles>> GetAllUserRolesAsync() => await _database.Table<UserRoles>().ToListAsync();

  public Task<UserRoles> SaveUserRole(UserRoles userRole, bool FromNetMQ = false) =>
    SaveRecord(userRole, FromNetMQ, App.Engine.MessageQueue.UserRoleUpdate);
}
