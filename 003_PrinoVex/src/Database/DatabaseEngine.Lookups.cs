using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;

// Reads and saves the screens and the app engine call on the database, written against the tables
// in the form of the surrounding parts.
public partial class DatabaseEngine
{
  /// <summary>
  /// The row that stands for the system itself (cash corrections, stock moves), not a member.
  /// </summary>
  public Guid SystemRowGuid => _SystemRowGuid;

  /// <summary>
  /// Encrypts and decrypts the queue and settings payloads.
  /// </summary>
  private DbSecurity DbSecurity { get; } = new();

  /// <summary>
  /// The setting stored under that key (decrypted), or an empty one.
  /// </summary>
  public Task<Setting> LoadSetting(string key) => LoadSettingAsync(key);

  public async Task<List<T>> GetListAsync<T>() where T : new() => await _database.Table<T>().ToListAsync();

  #region Members

  internal async Task<bool> MemberExists(ShooterDataModel shooterDataModel) =>
    await _database.Table<ShooterDataModel>().Where(i => i.RowGuid == shooterDataModel.RowGuid).CountAsync() > 0;

  /// <summary>
  /// The member with this member number, or an empty record when there is none.
  /// </summary>
  public async Task<ShooterDataModel> GetMemberDataByMemberID(int memberID, bool filterDeleted = true) =>
    await GetMemberData(memberID, filterDeleted) ?? new ShooterDataModel();

  public Task<ShooterDataModel> GetShooterDataByID(int memberID) => GetMemberDataByMemberID(memberID);

  internal Task CreateKioskManager() => EnsureKioskManagerExists();

  /// <summary>
  /// Writes the SQL the connection runs to the log (the connection's tracer).
  /// </summary>
  private void TraceSql(string sql) => _Log.LogTrace("{sql}", sql);

  #endregion

  #region Ammunition

  /// <summary>
  /// Whether the stored copy of the category is newer than the one being saved (IsNewerRecord
  /// answers the opposite: whether the record given is the newer one).
  /// </summary>
  private async Task<IsNewerRecordResponse> IsNewerAmmunitionCategory(AmmunitionCategories ammunitionCategory)
  {
    IsNewerRecordResponse response = await IsNewerRecord(ammunitionCategory);
    response.IsNewerRecord = response is IsNewerRecordResponse.Older;
    return response;
  }

  /// <summary>
  /// The ammunition category with that key, or an empty one.
  /// </summary>
  public async Task<AmmunitionCategories> GetAmmunitionCategory(int id) =>
    await _database.Table<AmmunitionCategories>().Where(i => i.ID == id).FirstOrDefaultAsync() ?? new AmmunitionCategories();

  #endregion

  #region Attendance

  /// <summary>
  /// Whether the member has an attendance on that day (signed in, or already signed out).
  /// </summary>
  public async Task<bool> IsAttendanceRegistered(Guid memberRowGuid, DateTime date)
  {
    DateTime nextDay = date.Date.AddDays(1);
    return await _database.Table<Attendance>()
      .Where(i => i.MemberRowGuid == memberRowGuid && !i.IsDeleted && i.EntryDate >= date.Date && i.EntryDate < nextDay)
      .CountAsync() > 0;
  }

  /// <summary>
  /// Whether the attendance was already moved to the history.
  /// </summary>
  private async Task<bool> IsAttendanceInHistory(Attendance attendance) =>
    attendance.RowGuid != Guid.Empty
    && await _database.Table<AttendanceHistory>().Where(i => i.RowGuid == attendance.RowGuid).CountAsync() > 0;

  private Task DeleteAttendance(Attendance attendance, bool fromNetMQ) => DeleteAttendance(attendance);

  /// <summary>
  /// The member's last attendance of that day, or an empty one.
  /// </summary>
  public async Task<Attendance> GetAttendanceByMemberGuid(Guid memberRowGuid, DateTime date)
  {
    DateTime nextDay = date.Date.AddDays(1);
    return await _database.Table<Attendance>()
      .Where(i => i.MemberRowGuid == memberRowGuid && !i.IsDeleted && i.EntryDate >= date.Date && i.EntryDate < nextDay)
      .OrderByDescending(i => i.EntryDate)
      .FirstOrDefaultAsync() ?? new Attendance();
  }

  /// <summary>
  /// The member's attendance of that day that has the given status (e.g. still signed in).
  /// </summary>
  public async Task<Attendance?> GetAttendanceByMemberRowGuid(Guid memberRowGuid, DateTime date, Guid statusTypeRowGuid)
  {
    DateTime nextDay = date.Date.AddDays(1);
    return await _database.Table<Attendance>()
      .Where(i => i.MemberRowGuid == memberRowGuid && i.StatusTypeRowGuid == statusTypeRowGuid && !i.IsDeleted
                  && i.EntryDate >= date.Date && i.EntryDate < nextDay)
      .OrderByDescending(i => i.EntryDate)
      .FirstOrDefaultAsync();
  }

  /// <summary>
  /// The status the attendance has, as shown to the member ("Aangemeld", "Afgemeld").
  /// </summary>
  public Task<string> GetAttendanceStatus(Attendance attendance) => GetAttendanceStatusDescription(attendance);

  /// <summary>
  /// The member of the attendance, as the screens show it.
  /// </summary>
  public async Task<MemberData> GetAttendanceMemberData(Attendance attendance)
  {
    MemberData memberData = new();
    await memberData.Update(await GetMemberDataByMemberGuid(attendance.MemberRowGuid));
    return memberData;
  }

  #endregion

  #region Weapons

  /// <summary>
  /// Whether a club weapon is still lent to the member.
  /// </summary>
  public async Task<bool> HasLoanedWeapon(Guid memberRowGuid) =>
    await _database.Table<Weapons>().Where(i => i.MemberRowGuid == memberRowGuid && !i.Available && !i.IsDeleted).CountAsync() > 0;

  /// <summary>
  /// The weapons the member holds.
  /// </summary>
  public Task<List<Weapons>> GetWeaponByMember(Guid memberRowGuid) => GetWeaponByMemberGuid(memberRowGuid);

  /// <summary>
  /// Stores a handout: a new one is inserted (new_registration), a known one (by RowGuid), such as
  /// the hand-in of a weapon, is updated (updated).
  /// </summary>
  public async Task<SaveWeaponHandoutHistoryResponse> SaveWeaponHandoutHistory(WeaponsHandoutHistory weaponsHandoutHistory, bool FromNetMQ = false)
  {
    if (weaponsHandoutHistory.RowGuid == Guid.Empty) weaponsHandoutHistory.RowGuid = Guid.NewGuid();
    bool known = await _database.Table<WeaponsHandoutHistory>().Where(i => i.RowGuid == weaponsHandoutHistory.RowGuid).CountAsync() > 0;
    if (!known) return await SaveWeaponsHandoutHistory(weaponsHandoutHistory, FromNetMQ);

    try
    {
      if (!FromNetMQ) weaponsHandoutHistory.LastChangeDate = DateTime.Now;
      await RewriteUniqueKey(weaponsHandoutHistory);
      await LockDb(nameof(SaveWeaponHandoutHistory));
      int result = await _database.UpdateAsync(weaponsHandoutHistory);
      await UnlockDb(nameof(SaveWeaponHandoutHistory));
      if (result != 1)
        return new SaveWeaponHandoutHistoryResponse(SaveWeaponHandoutHistoryResponse.eSaveStatus.failed) { WeaponHandout = weaponsHandoutHistory };

      if (!FromNetMQ) App.Engine.MessageQueue.WeaponsHandoutHistoryUpdated(weaponsHandoutHistory);
      OnWeaponsHandoutHistoryChanged?.Invoke(this, weaponsHandoutHistory);
      return new SaveWeaponHandoutHistoryResponse(SaveWeaponHandoutHistoryResponse.eSaveStatus.updated) { WeaponHandout = weaponsHandoutHistory };
    }
    catch (Exception ex)
    {
      _Log.LogError(ex, nameof(SaveWeaponHandoutHistory));
      await UnlockDb(nameof(SaveWeaponHandoutHistory));
      return new SaveWeaponHandoutHistoryResponse(SaveWeaponHandoutHistoryResponse.eSaveStatus.failed) { WeaponHandout = weaponsHandoutHistory };
    }
  }

  /// <summary>
  /// The weapon's open handout (not handed in yet), or an empty one.
  /// </summary>
  public async Task<WeaponsHandoutHistory> GetWeaponHandoutHistoryByWeaponRowGuid(Guid weaponRowGuid) =>
    (await GetWeaponsHandoutHistoryByWeaponRowGuid(weaponRowGuid)).FirstOrDefault(i => i.HandinDate == default) ?? new WeaponsHandoutHistory();

  /// <summary>
  /// All handouts of the weapon, the latest first.
  /// </summary>
  public async Task<List<WeaponsHandoutHistory>> GetWeaponsHandoutHistoryByWeaponRowGuid(Guid weaponRowGuid) =>
    await _database.Table<WeaponsHandoutHistory>()
      .Where(i => i.WeaponsRowGuid == weaponRowGuid && !i.IsDeleted)
      .OrderByDescending(i => i.HandoutDate)
      .ToListAsync();

  /// <summary>
  /// How often the weapon was handed out since it was last cleaned.
  /// </summary>
  public async Task<int> GetWeaponNotCleanedCount(Guid weaponRowGuid) =>
    await _database.Table<WeaponsHandoutHistory>()
      .Where(i => i.WeaponsRowGuid == weaponRowGuid && !i.IsCleaned && !i.IsDeleted)
      .CountAsync();

  #endregion

  #region Sales

  /// <summary>
  /// Today's sales total for one payment type (cash, iDEAL, credit).
  /// </summary>
  public Task<double> GetSalesAmountByType(EnumPaymentType type) => GetTotalCardSales(type, DateTime.Now.Date);

  /// <summary>
  /// The end-of-day cash corrections booked on that day.
  /// </summary>
  public async Task<double> CashCorrectionEOD(DateTime date)
  {
    DateTime nextDay = date.Date.AddDays(1);
    List<SalesData> corrections = await _database.Table<SalesData>()
      .Where(i => i.MemberRowGuid == _SystemRowGuid && i.LineItemName == "!!Kas correctie (einde dag)!!" && !i.IsDeleted
                  && i.LastChangeDate >= date.Date && i.LastChangeDate < nextDay)
      .ToListAsync();
    return corrections.Sum(i => i.TotalPrice);
  }

  #endregion

  #region Queue

  /// <summary>
  /// Puts an item at the end of its queue.
  /// </summary>
  public async Task<bool> AddToQueue(Queue queue)
  {
    if (queue.RowGuid == Guid.Empty) queue.RowGuid = Guid.NewGuid();
    queue.LastChangeDate = DateTime.Now;
    return await _database.InsertAsync(queue) == 1;
  }

  /// <summary>
  /// A mail for the mailbox queue, as the mail templates hand it in.
  /// </summary>
  public Task<bool> AddToQueue(MailboxQueue mailboxQueue) => AddToMailboxQueue(mailboxQueue);

  /// <summary>
  /// The oldest item of the queue, or an empty one (ID 0) when the queue is empty.
  /// </summary>
  public async Task<Queue> GetFirstFromQueue(string queueName) =>
    await _database.Table<Queue>().Where(i => i.Type == queueName && !i.IsDeleted).OrderBy(i => i.ID).FirstOrDefaultAsync() ?? new Queue();

  /// <summary>
  /// The item after the given one, or an empty one (ID 0) at the end of the queue.
  /// </summary>
  public async Task<Queue> GetNextFromQueue(string queueName, int id) =>
    await _database.Table<Queue>().Where(i => i.Type == queueName && !i.IsDeleted && i.ID > id).OrderBy(i => i.ID).FirstOrDefaultAsync() ?? new Queue();

  /// <summary>
  /// Empties the queue; returns the number of items removed.
  /// </summary>
  public async Task<int> PurgeAllFromQueue(string queueName) =>
    await _database.ExecuteAsync("DELETE FROM Queue WHERE Type = ?", queueName);

  /// <summary>
  /// The mail list of one member category (hoofdlid, gastlid, aspirant, inschrijf): the addresses
  /// of the members whose S_Lid holds that name.
  /// </summary>
  private async Task<List<string>> GetEmailByType(string type) =>
    [.. (await GetShooterModelAsync(new MemberCategories { Name = type }))!.Select(i => i.E_Mail)];

  #endregion
}
