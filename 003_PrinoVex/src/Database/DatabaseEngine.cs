/*
 * Stores the app's records in an encrypted SQLite database through sqlite-net's async connection
 * and declares the change events other parts of the app subscribe to. The constructor builds the
 * connection string from a path and the engine's password, registers a REGEXP function once the
 * key is applied, and opens the connection the save methods use. The save methods follow an upsert
 * pattern. Records received over NetMQ are checked with IsNewerRecord and flagged Synced, then the
 * existing row is found and the record is either inserted with Id 0 or updated under the stored
 * Id. Some methods guard each query with QueryLogCommunicator access handles, while others bracket
 * writes with LockDb and UnlockDb.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Authentication;
using Newtonsoft.Json;
using SQLite;


namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
  /// <summary>
  /// Carries the connection and a flag for whether the rebuild succeeded.
  /// </summary>
  public delegate void
    DatabaseRebuilt(SQLiteAsyncConnection db, bool rebuildResult); // delegate declaration

  // Define a delegate type
  public delegate void StatusMessageChangedHandler(DatabaseEngine source, string message);
  public event StatusMessageChangedHandler? StatusMessageChanged;    // event declaration

  // Define a delegate type
  public delegate void
    UserTagTypeChangedHandler(PrinoVex.Database.Models.UserTagTypes userTagType);
    // delegate declaration
  public event UserTagTypeChangedHandler?
    UserTagTypeChanged; // event declaration

  public delegate void AdminTagChangedHandler();
  public event AdminTagChangedHandler SecurityTagChanged;

  public delegate void WeaponsHandoutChanged();
  public event WeaponsHandoutChanged WeaponsHandoutBarrelChanged;
  public event WeaponsHandoutChanged WeaponsHandoutUserChanged;

  public delegate void WeaponsHandoutHistoryChanged();
  public event WeaponsHandoutHistoryChanged WeaponsHandoutHistoryBarrelChanged;
  public event WeaponsHandoutHistoryChanged WeaponsHandoutHistoryUserChanged;

  public delegate void UsersChangedHandler();
  public event UsersChangedHandler UsersChanged; // event declaration

  public delegate void MembersChangedHandler();
  public event MembersChangedHandler MembersChanged; // event declaration

  public delegate void TargetsChanged();
  public event TargetsChanged TargetChanged; // event declaration

  /// <summary>
  /// Both WeaponChanged and OnWeaponsChanged use this type; SaveWeapon raises OnWeaponsChanged with
  /// the saved weapon after a successful insert or update.
  /// </summary>
  public delegate void WeaponsChanged(DatabaseEngine sender, Weapons weapon);
  public event WeaponsChanged WeaponChanged; // event declaration
  public event WeaponsChanged? OnWeaponsChanged;

  public delegate void GuestsChangedHandler(DatabaseEngine source, Guid MemberRowGuid);
  public event GuestsChangedHandler GuestsChanged; // event declaration

  /// <summary>
  /// UpdateOrInsertSettings raises this after the settings row is inserted or updated, while it
  /// still holds the access handle.
  /// </summary>
  public delegate void OnSettingsChangedHandler();
  public event OnSettingsChangedHandler SettingChanged; // event declaration

  public delegate void DatabaseShutdownHandler(DatabaseEngine source, EventArgs args);
  public delegate void UserTagChangedHandler(DatabaseEngine source, Guid UserTagRowGuid);
  public delegate void StartCompleted(DatabaseEngine source, StartCompletedEventArgs args);
  public delegate void AmmunitionChanged(DatabaseEngine source, Ammunition ammunition);
  public delegate void CanteenItemsChanged(DatabaseEngine source, EventArgs args);
  public delegate void SalesDataChanged(DatabaseEngine source, EventArgs args);
  public delegate void SytarexResultsChanged(DatabaseEngine source, SytarexResults sytarexResult);
  public delegate void DbIsObsoleteHandler(DatabaseEngine source, EventArgs args);
  public delegate void AttendanceChanged(DatabaseEngine source, AttendanceChangedEventArgs args);
  public event AttendanceChanged? OnAttendanceChanged;

  public DatabaseEngine(ILogger<DatabaseEngine> Log, string DbPath)
  {
    _Log = Log;

    // The password is read from the app engine during construction, so it must already be set
    // before this engine is created; it becomes the encryption key in the connection string.
    string databasePassword = App.Engine.DatabasePassword;

    // The second argument stores DateTime values as ticks. postKeyAction runs on the connection
    // after the key is applied, so the function below is available to queries on that connection.
    _DatabaseConnectionString = new SQLiteConnectionString(
      DbPath,
      true,
      databasePassword,
      postKeyAction: conn =>
      {
        // SQLite turns 'X REGEXP Y' into regexp(Y, X), so args[0] is the pattern and args[1] is
        // the text, and the true flag marks the function as deterministic. For example, Name
        // REGEXP '^A' calls IsMatch(Name, "^A") and yields 1 for "Alpha".
        conn.RegisterFunction("REGEXP", 2, true, (args) =>
        {
          // Arguments that are not text, such as NULL or a number, become null here; the exception
          // IsMatch then throws is caught below and counts as no match.
          string? sArg0 = args[0] as string;
          string? sArg1 = args[1] as string;

          try
          {
            return System.Text.RegularExpressions.Regex.IsMatch(sArg1, sArg0) ? 1 : 0;
          } catch
          {
            // Any failure inside the match, such as a malformed pattern, yields 0 (no match) instead
            // of throwing into the SQLite call.
            return 0;
          }
        });

      }
    );
    // This connection serves every method below and stays open until Dispose closes it.
    _database = OpenEncryptedDatabase();

    if (_Log.IsEnabled(LogLevel.Information))
      _Log.LogInformation("Database engine initialized successfully");
  }

  /// <summary>
  /// CA2254 is suppressed because the log calls below pass interpolated strings rather than fixed
  /// templates.
  /// </summary>
  [SuppressMessage("Usage", "CA2254:Template should be a static expression")]
  public async Task<AmmunitionCategories?> UpdateOrInsertAmmunitionCategories(
    AmmunitionCategories ammunitionCategory, bool FromNetMQ)
  {
    try
    {
      // A received record is compared with the local copy first. Only an Older result stops the
      // save; any other result falls through and is stored.
      if (FromNetMQ)
      {
        // Only insert if it is newer than the local version
        if (await IsNewerRecord(ammunitionCategory) is IsNewerRecordResponse.Older)
        {
          _Log.LogInformation(113802, $"[AmmunitionCategory {ammunitionCategory.RowGuid}] Received AmmunitionCategory is older than device AmmunitionCategory");
          return null;
        }
        _Log.LogInformation(113801, $"[AmmunitionCategory {ammunitionCategory.RowGuid}] Received AmmunitionCategory is newer than device AmmunitionCategory");

        ammunitionCategory.Synced = true;
      }

      List<AmmunitionCategories> ammunitionCategories;

      // Each database call holds an access handle from QueryLogCommunicator for that call alone,
      // and the handle is released when the using block ends.
      using (await QueryLogCommunicator.RequestAccessAsync())
      {
        // With no open connection the lookup counts as empty, and the insert branch then returns
        // the category without storing it.
        if (_database is null) ammunitionCategories = new List<AmmunitionCategories>();
        else
          ammunitionCategories = await _database.Table<AmmunitionCategories>().Where(a => a.RowGuid == ammunitionCategory.RowGuid)
            .ToListAsync();
      }

      if (ammunitionCategories.Count == 0)
      {
        // Id is reset to 0 so the insert creates a new row instead of reusing a key that came with
        // the record.
        ammunitionCategory.Id = 0;
        _Log.LogInformation(113902, $"[AmmunitionCategory {ammunitionCategory.RowGuid}] Inserting AmmunitionCategory");
        using (await QueryLogCommunicator.RequestAccessAsync())
        {
          if (_database is null) return ammunitionCategory;
          await _database
            .InsertAsync(ammunitionCategory);
        }

        return ammunitionCategory;
      }

      // The row matched by RowGuid supplies the local primary key, so UpdateAsync rewrites that
      // stored row whatever Id the record arrived with.
      ammunitionCategory.Id = ammunitionCategories[0].Id;
      _Log.LogInformation(113901, $"[AmmunitionCategory {ammunitionCategory.RowGuid}] Updating AmmunitionCategory");
      using (await QueryLogCommunicator.RequestAccessAsync())
      {
        if (_database is null) return ammunitionCategory;
        await _database.UpdateAsync(ammunitionCategory);
      }

      return ammunitionCategory;
    }
    catch (Exception ex)
    {
      // On any exception the input category is returned unchanged, so null is returned only for a
      // rejected older record.
      _Log.LogError($"[AmmunitionCategory {ammunitionCategory.RowGuid}] Error updating or inserting AmmunitionCategories");
      _Log.LogError(ex.ToString());
      return ammunitionCategory;
    }
  }

  public async Task<Setting?> UpdateOrInsertSettings(
    Setting? source, bool FromNetMQ)
  {
    try
    {
      if (FromNetMQ)
      {
        // Received settings are not compared by timestamp; they are flagged synced and then
        // applied.
        source!.Synced = true;
      }

      // All rows are read and the table is treated as a single settings row: only the first row's
      // Id is used.
      List<Setting> settings;

      using (await QueryLogCommunicator.RequestAccessAsync())
      {
        if (_database is null) settings = new List<Setting>();
        else
          settings = await _database.Table<Setting>()
            .ToListAsync();
      }

      if (settings.Count == 0)
      {
        source!.Id = 0;
        _Log.LogInformation(143901, "Inserting Settings");
        using (await QueryLogCommunicator.RequestAccessAsync())
        {
          if (_database is null) return source;
          await _database.InsertAsync(source);
          SettingChanged?.Invoke();
          return source;
        }
      }

      // For example, if the stored row has Id 3, the incoming settings take Id 3 and replace that
      // row.
      source!.Id = settings[0].Id;
      _Log.LogInformation(143901, $"[Setting {settings[0].Id}] Updating Setting");
      using (await QueryLogCommunicator.RequestAccessAsync())
      {
        if (_database is null) return source;
        await _database.UpdateAsync(source);
        SettingChanged?.Invoke();
      }

      return source;
    }
    catch (Exception ex)
    {
      _Log.LogError("Error updating or inserting Settings");
      _Log.LogError(ex.ToString());
      // Unlike the ammunition method, a failure here returns null.
      return null;
    }
  }

  /// <summary>
  /// Splits a batch of wallet transaction records. Records already stored under the same RowGuid
  /// are updated in place, and records with no local row are returned to the caller. When fromNetMQ
  /// is set, received records older than the local copy are skipped and the rest are flagged
  /// synced.
  /// </summary>
  private async Task<List<WalletTransactionHistory>> FilterLevel(
    List<WalletTransactionHistory> walletTransactionHistoryList, bool fromNetMQ)
  {
    List<WalletTransactionHistory> walletTransactionHistory = new List<WalletTransactionHistory>();
    
    foreach (WalletTransactionHistory remoteWalletTransactionHistory in walletTransactionHistoryList)
    {
      if (fromNetMQ)
      {
        // Only insert if it is newer than the local version
        if (await IsNewerRecord(remoteWalletTransactionHistory) is IsNewerRecordResponse.Older)
        {
          _Log.LogInformation(144302, $"[WalletTransactionHistory {remoteWalletTransactionHistory.RowGuid}] Received WalletTransactionHistory is older than local record");
          continue;
        }

        _Log.LogInformation(144301, $"[WalletTransactionHistory {remoteWalletTransactionHistory.RowGuid}] Received WalletTransactionHistory is newer than local record");

        remoteWalletTransactionHistory.Synced = true;
      }

      List<WalletTransactionHistory> walletTransactionHistories;

      // The discard still gets disposed at the end of the using block, which releases the access
      // handle.
      using (_ = await QueryLogCommunicator.RequestAccessAsync())
      {
        if (_database is null) walletTransactionHistories = new List<WalletTransactionHistory>();
        else
          walletTransactionHistories = await _database.Table<WalletTransactionHistory>()
            .Where(y => y.RowGuid == remoteWalletTransactionHistory.RowGuid)
            .ToListAsync();
      }
      
      // New records are only collected here; this method does not insert them.
      if (walletTransactionHistories.Count == 0)
      {
        walletTransactionHistory.Add(remoteWalletTransactionHistory);
        continue;
      }
      
      // Copying the local Id lets UpdateAsync target the stored row.
      remoteWalletTransactionHistory.Id = walletTransactionHistories[0].Id;
      _Log.LogInformation(144401, $"[WalletTransactionHistory {remoteWalletTransactionHistory.RowGuid}] Updating WalletTransactionHistory");
      using (_ = await QueryLogCommunicator.RequestAccessAsync())
      {
        if (_database is null) return walletTransactionHistory;

        await _database.UpdateAsync(remoteWalletTransactionHistory);
        
        _Log.LogInformation($"[WalletTransactionHistory {remoteWalletTransactionHistory.RowGuid}] WalletTransactionHistory updated with Id {remoteWalletTransactionHistory.Id}");
      }
    }

    return walletTransactionHistory;
  }

  public void Dispose() {
    // The connection is closed and taken out of sqlite-net's pool, so the file can be opened again
    // (after a backup or restore) on a new connection.
    _database.CloseAsync().GetAwaiter().GetResult();
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// يقوم بتحديث فئة عضو مع التحقق من الطابع الزمني وإرجاع الفئة المحدثة.
  /// </summary>
  /// <param name="memberCategory">بيانات فئة العضو.</param>
  /// <param name="FromNetMQ">يحدد إذا كان الطلب من خدمة رسائل خارجية.</param>
  /// <returns>كائن فئة الأعضاء المحدث.</returns>
  public async Task<MemberCategories?> SaveMemberCategories(MemberCategories memberCategory, bool FromNetMQ = false)
  {
    // The change date is stamped with local time on every call, including records received over
    // NetMQ.
    memberCategory.LastChangeDate = DateTime.Now;

    IsNewerRecordResponse response = await IsNewerRecord(memberCategory, FromNetMQ);
    if (FromNetMQ && response.IsNewerRecord)
    {
      return memberCategory;
    }

    // LockDb and UnlockDb bracket the write, and both calls take the same label.
    await LockDb("SaveMemberCategories");
    int result = 0;

    // A received category is expected without a local key, so a nonzero ID is logged and reset,
    // which sends it down the insert branch.
    if (memberCategory.ID != 0 && FromNetMQ)
    {
      if (_Log.IsEnabled(LogLevel.Information))
        _Log.LogInformation("SaveMemberCategories(). Received a member category with a DB ID whereas expected 0!");

      if (_Log.IsEnabled(LogLevel.Information))
        _Log.LogInformation("SaveMemberCategories(). Reset the ID to 0 for MemberCategoryID: {member_catehory}", memberCategory.ID);
      memberCategory.ID = 0;
    }

    if (memberCategory.ID == 0)
    {
      // Every category that is inserted gets a fresh RowGuid, replacing any RowGuid it carried.
      memberCategory.RowGuid = Guid.NewGuid();
      result = await _database.InsertAsync(memberCategory);
    }
    else
    {
      result = await _database.UpdateAsync(memberCategory);
    }

    UnlockDb("SaveMemberCategories");
    // The saved category is passed to the message queue after UnlockDb, whichever branch ran.
    App.Engine.MessageQueue.MemberCategoryUpdated(memberCategory);
    return memberCategory;
  }

  public async Task<SaveWeaponResponse> SaveWeapon(PrinoVex.Database.Models.Weapons weapon,
    bool FromNetMQ = false)
  {
    // The full weapon is logged as JSON on every call.
    _Log.LogInformation("{json}", JsonConvert.SerializeObject(weapon));
    PrinoVex.Database.Models.SaveWeaponResponse response;
    if (weapon.ID != 0 & FromNetMQ)
    {
      //Incoming ID should be 0. Otherwise libSQLite will think we want to update a database record
      if (_Log.IsEnabled(LogLevel.Information))
      {
        _Log.LogInformation("Saveweapon(). Received a weapon with a DB ID whereas expected 0!");
      }

      weapon.ID = 0;
    }

    if (weapon.ID == 0)
    {
      // A new weapon gets its RowGuid here, by which it is found, changed and deleted.
      if (weapon.RowGuid == Guid.Empty) weapon.RowGuid = Guid.NewGuid();
      await LockDb("SaveWeapon");
      // InsertAsync returns the number of rows added, and any count other than 1 is reported as
      // failed.
      var affected = await _database.InsertAsync(weapon);
      UnlockDb("SaveWeapon");
      if (1 == affected)
      {
        response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.new_registration };
        // Only a successful save is sent to the message queue and raised as OnWeaponsChanged.
        // Copying the handler to a local keeps a listener removed in the meantime from turning the
        // call into a null invoke.
        App.Engine.MessageQueue.WeaponUpdated(weapon);
        WeaponsChanged? handler = OnWeaponsChanged;
        if (handler != null)
        {
          handler(this, weapon);
        }
      }
      else
      {
        response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.failed };
        if (_Log.IsEnabled(LogLevel.Information))
        {
          _Log.LogInformation("Unable to SaveWeapon to the database.");
        }
      }
    }
    else
    {
      // A received weapon that already has a key is inserted under a new key; a local weapon
      // with a key is updated in place below.
      if (FromNetMQ)
      {
        //Make sure we have unique keys, when we're saving a weapon that was created on this system - Rewrite key when update
        if (_Log.IsEnabled(LogLevel.Information))
        {
          _Log.LogInformation("Saveweapon(). Reset the ID to 0 for WeaponID: {weapon}", weapon.ID);
        }

        weapon.ID = 0;

        await LockDb("SaveWeapon");
        var affected = await _database.InsertAsync(weapon);
        UnlockDb("SaveWeapon");
        if (1 == affected)
        {
          response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.new_registration };
          App.Engine.MessageQueue.WeaponUpdated(weapon);
          WeaponsChanged? handler = OnWeaponsChanged;
          if (handler != null)
          {
            handler(this, weapon);
          }
        }
        else
        {
          response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.failed };
          if (_Log.IsEnabled(LogLevel.Information))
          {
            _Log.LogInformation("Unable to SaveWeapon to the database.");
          }
        }
      }
      else
      {
        IsNewerRecordResponse isNewer;
        try
        {
          // A local edit is checked against the stored copy, and when it is not newer
          // RewriteUniqueKey is applied to the weapon before the update.
          isNewer = await IsNewerRecord(weapon);
        }
        catch (Exception e)
        {
          throw;
        }

        if (!isNewer.IsNewerRecord)
        {
          await RewriteUniqueKey(weapon);
        }

        await LockDb("SaveWeapon");
        // UpdateAsync matches by ID and returns 1 when a row was changed; 0 means no row had that
        // ID, and the save is reported as failed.
        var affected = await _database.UpdateAsync(weapon);
        UnlockDb("SaveWeapon");
        if (1 == affected)
        {
          App.Engine.MessageQueue.WeaponUpdated(weapon);
          WeaponsChanged? handler = OnWeaponsChanged;
          if (handler != null)
          {
            handler(this, weapon);
          }
          response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.updated };
        }
        else
        {
          response = new SaveWeaponResponse() { Weapon = weapon, Status = SaveWeaponResponse.eSaveStatus.failed };
          if (_Log.IsEnabled(LogLevel.Information))
          {
            _Log.LogInformation("Unable to SaveWeapon to the database.");
          }
        }
      }
    }

    // The response carries the weapon in every branch, together with new_registration, updated or
    // failed.
    return response;

  }
}
