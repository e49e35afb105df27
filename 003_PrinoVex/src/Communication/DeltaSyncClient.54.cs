using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    public async Task SynchronizeDatabase(BoardsDatabaseContext? dbcontext = null, IDatabaseService? dbService = null)
    {
        var overAllTimer = Observe(_OverAllTimer);

        LogStart(nameof(SynchronizeDatabase));

        var changedForMember = await SynchronizationService!.GetAllMemberChangedDate();
        _Log.LogInformation("Member received amount: {amount}", changedForMember.Count);
        if (changedForMember.Count > 0)
        {
            foreach (var item in changedForMember)
            {
                if (await SynchronizationService!.SaveUpdatedMemberChangedDateTimeAsync(item, true))
                {
                    _Log.LogInformation("Updated member change date for {memberNumber} on {currentDate}", item.MemberNumber, item.CurrentDate);
                }
            }
        }
        var swTransactionHistory = StartStopwatch(nameof(GetTransactionHistories));
        var waitTransactionServerHistoryFinished = RegisterHistoryWait(GetTransactionHistories);
        List<WalletTransactionHistory>? tempTransactionHistories = await Observe(GetTransactionHistories());
        _Log.LogInformation("Stopwatch transactions in {seconds} s to check if a group is active. {mili}ms", GetElapsedSeconds(swTransactionHistory), GetElapsedMilliseconds(swTransactionHistory));

        if (tempTransactionHistories != null && tempTransactionHistories.Count > 0)
        {
            LogImportStarted(nameof(ImportTransactionHistories), tempTransactionHistories.Count);
            WriteDebug(_Log, tempTransactionHistories);
            var sw = StartImportStopwatch(nameof(ImportTransactionHistories));
            var transactions = WaitForResult(ImportTransactionHistories(tempTransactionHistories)); ;
            _Log.LogInformation("Stopwatch transactions in {seconds} s to import transactions. {mili}ms", GetElapsedSeconds(sw), GetElapsedMilliseconds(sw));
            LogImportFinished(nameof(ImportTransactionHistories), false, transactions);
        }

        var swSalesHistory = StartSalesStopwatch(nameof(GetSalesHistories));
        var waitSalesServerHistoryFinished = RegisterHistoryWait(GetSalesHistories);
        List<SalesDataHistory>? tempSalesHistories = await Observe(GetSalesHistories());
        _Log.LogInformation("Stopwatch salesdata in {seconds} s to check if a group is active. {mili}ms", GetElapsedSeconds(swSalesHistory), GetElapsedMilliseconds(swSalesHistory));
        if (tempSalesHistories != null && tempSalesHistories.Count > 0)
        {
            LogImportStarted(nameof(ImportSalesHistories), tempSalesHistories.Count);

            WriteDebug(_Log, tempSalesHistories);

            var swSalesImportHistory = StartStopwatch(nameof(ImportSalesHistories));
            var importedSalesTransactions = WaitForResult(ImportSalesHistories(tempSalesHistories)); ;
            _Log.LogInformation("Stopwatch salesdata in {seconds} s to import transactions. {mili}ms", GetElapsedSeconds(swSalesImportHistory), GetElapsedMilliseconds(swSalesImportHistory));
            LogImportFinished(nameof(ImportSalesHistories), false, importedSalesTransactions);
        }


        // Attendances
        var attendanceStatusTypes = GetChangedRecords(nameof(Attendance), DatabaseQueryPriority.High);
        var attendanceArray = AsRecordList(attendanceStatusTypes);
        foreach (Attendance attendance in attendanceArray ?? [])
        {
            var attendanceResult = CloneRecord(attendance);
            attendanceResult.LastUpdated = DateTime.Now;
            attendanceResult.Changed = false;
            if (!await SaveAttendanceAsync(attendanceResult))
            {
                WriteDebug(_Log, "No updates in Attendance. Pending updates skipped.");
                return;
            }
        }

        // Caliber
        var caliberStatusTypes = GetChangedRecords(nameof(Caliber), DatabaseQueryPriority.High);
        var caliberArray = AsRecordList(caliberStatusTypes);
        foreach (Caliber caliber in caliberArray ?? [])
        {
            var caliberResult = CloneRecord(caliber);
            caliberResult.LastUpdated = DateTime.Now;
            caliberResult.Changed = false;
            if (!await SaveCaliberAsync(caliberResult))
            {
                WriteDebug(_Log, "No updates in Caliber. Pending updates skipped.");
                return;
            }
        }

        // CaliberTypes
        var caliberTypesStatusTypes = GetChangedRecords(nameof(CaliberTypes), DatabaseQueryPriority.High);
        var caliberTypesArray = AsRecordList(caliberTypesStatusTypes);
        foreach (CaliberTypes caliberType in caliberTypesArray ?? [])
        {
            var caliberTypesResult = CloneRecord(caliberType);
            caliberTypesResult.LastUpdated = DateTime.Now;
            caliberTypesResult.Changed = false;
            if (!await SaveCaliberTypesAsync(caliberTypesResult))
            {
                WriteDebug(_Log, "No updates in CaliberType. Pending updates skipped.");
                return;
            }
        }

        // AmmunitionCategories
        var ammunitionCategoriesStatusTypes = GetChangedRecords(nameof(AmmunitionCategories), DatabaseQueryPriority.High);
        var ammunitionCategoriesArray = AsRecordList(ammunitionCategoriesStatusTypes);
        foreach (AmmunitionCategories ammunitionCategory in ammunitionCategoriesArray ?? [])
        {
            var ammunitionCategoriesResult = CloneRecord(ammunitionCategory);
            ammunitionCategoriesResult.LastUpdated = DateTime.Now;
            ammunitionCategoriesResult.Changed = false;
            if (!await SaveAmmunitionCategoriesAsync(ammunitionCategoriesResult))
            {
                WriteDebug(_Log, "No updates in AmmunitionCategories. Pending updates skipped.");
                return;
            }
        }

        // Ammunition
        var ammunitionStatusTypes = GetChangedRecords(nameof(Ammunition), DatabaseQueryPriority.High);
        var ammunitionArray = AsRecordList(ammunitionStatusTypes);
        foreach (Ammunition ammunition in ammunitionArray ?? [])
        {
            var ammunitionResult = CloneRecord(ammunition);
            ammunitionResult.LastUpdated = DateTime.Now;
            ammunitionResult.Changed = false;
            if (!await SaveAmmunitionAsync(ammunitionResult))
            {
                WriteDebug(_Log, "No updates in Ammunition. Pending updates skipped.");
                return;
            }
        }

        // AttendanceHistory
        var attendanceHistoryStatusTypes = GetChangedRecords(nameof(AttendanceHistory), DatabaseQueryPriority.High);
        var attendanceHistoryArray = AsRecordList(attendanceHistoryStatusTypes);
        foreach (AttendanceHistory attendanceHistory in attendanceHistoryArray ?? [])
        {
            var attendanceHistoryResult = CloneRecord(attendanceHistory);
            attendanceHistoryResult.LastUpdated = DateTime.Now;
            attendanceHistoryResult.Changed = false;
            if (!await SaveAttendanceHistoryAsync(attendanceHistoryResult))
            {
                WriteDebug(_Log, "No updates in AttendanceHistoryStatus. Pending updates skipped.");
                return;
            }
        }

        // AttendanceStatusType
        var attendanceStatusTypesStatusTypes = GetChangedRecords(nameof(AttendanceStatusType), DatabaseQueryPriority.High);
        var attendanceStatusTypesArray = AsRecordList(attendanceStatusTypesStatusTypes);
        foreach (AttendanceStatusType attendanceStatusType in attendanceStatusTypesArray ?? [])
        {
            var attendanceStatusTypesResult = CloneRecord(attendanceStatusType);
            attendanceStatusTypesResult.LastUpdated = DateTime.Now;
            attendanceStatusTypesResult.Changed = false;
            if (!await SaveAttendanceStatusTypeAsync(attendanceStatusTypesResult))
            {
                WriteDebug(_Log, "No updates in AttendanceStatusType. Pending updates skipped.");
                return;
            }
        }


        // MemberCategories
        var memberCategoriesStatusTypes = GetChangedRecords(nameof(MemberCategories), DatabaseQueryPriority.High);
        var memberCategoryArray = AsRecordList(memberCategoriesStatusTypes);
        foreach (MemberCategories memberCategory in memberCategoryArray ?? [])
        {
            var memberCategoriesResult = CloneRecord(memberCategory);
            memberCategoriesResult.LastUpdated = DateTime.Now;
            memberCategoriesResult.Changed = false;
            if (!await SaveMemberCategoriesAsync(memberCategoriesResult))
            {
                WriteDebug(_Log, "No updates in MemberCategories. Pending updates skipped.");
                return;
            }
        }

        // Target
        var targetStatusTypes = GetChangedRecords(nameof(Target), DatabaseQueryPriority.High);
        var targetArray = AsRecordList(targetStatusTypes);
        foreach (Target target in targetArray ?? [])
        {
            var targetResult = CloneRecord(target);
            targetResult.LastUpdated = DateTime.Now;
            targetResult.Changed = false;
            if (!await SaveTargetAsync(targetResult))
            {
                WriteDebug(_Log, "No updates in Target. Pending updates skipped.");
                return;
            }
        }

        // UserRoles
        var userRolesStatusTypes = GetChangedRecords(nameof(UserRoles), DatabaseQueryPriority.High);
        var userRolesArray = AsRecordList(userRolesStatusTypes);
        foreach (UserRoles userRole in userRolesArray ?? [])
        {
            var userRolesResult = CloneRecord(userRole);
            userRolesResult.LastUpdated = DateTime.Now;
            userRolesResult.Changed = false;
            if (!await SaveUserRolesAsync(userRolesResult))
            {
                WriteDebug(_Log, "No updates in UserRoles. Pending updates skipped.");
                return;
            }
        }

        // WeaponCategory
        var weaponCategoryArray = GetChangedRecords(nameof(WeaponCategory), DatabaseQueryPriority.High);
        var weaponCategories = AsRecordList(weaponCategoryArray);
        foreach (WeaponCategory weaponCategory in weaponCategories ?? [])
        {
            var weaponCategoryResult = CloneRecord(weaponCategory);
            weaponCategoryResult.LastUpdated = DateTime.Now;
            weaponCategoryResult.Changed = false;
            if (!await SaveWeaponCategoryAsync(weaponCategoryResult))
            {
                WriteDebug(_Log, "No updates in WeaponCategory. Pending updates skipped.");
                return;
            }
        }

        // WeaponTypes
        var weaponTypesStatusTypes = GetChangedRecords(nameof(WeaponTypes), DatabaseQueryPriority.High);
        var weaponTypesArray = AsRecordList(weaponTypesStatusTypes);
        foreach (WeaponTypes weaponType in weaponTypesArray ?? [])
        {
            var weaponTypesResult = CloneRecord(weaponType);
            weaponTypesResult.LastUpdated = DateTime.Now;
            weaponTypesResult.Changed = false;
            if (!await SaveWeaponTypesAsync(weaponTypesResult))
            {
                WriteDebug(_Log, "No updates in WeaponTypes. Pending updates skipped.");
                return;
            }
        }

        // UserTagTypes
        var userTagTypesStatusTypes = GetChangedRecords(nameof(UserTagTypes), DatabaseQueryPriority.High);
        var userTagTypesArray = AsRecordList(userTagTypesStatusTypes);
        foreach (UserTagTypes userTagTypes in userTagTypesArray ?? [])
        {
            var userTagTypesResult = CloneRecord(userTagTypes);
            userTagTypesResult.LastUpdated = DateTime.Now;
            userTagTypesResult.Changed = false;
            if (!await SaveUserTagTypesAsync(userTagTypesResult))
            {
                WriteDebug(_Log, "No updates in UserTagTypes. Pending updates skipped.");
                return;
            }
        }


        // UserTags
        var userTagsStatusTypes = GetChangedRecords(nameof(UserTags), DatabaseQueryPriority.High);
        var userTagsArray = AsRecordList(userTagsStatusTypes);
        foreach (UserTags userTags in userTagsArray ?? [])
        {
            var userTagsResult = CloneRecord(userTags);
            userTagsResult.LastUpdated = DateTime.Now;
            userTagsResult.Changed = false;
            if (!await SaveUserTagsAsync(userTagsResult))
            {
                WriteDebug(_Log, "No updates in UserTags. Pending updates skipped.");
                return;
            }
        }

        // Weapons
        var weaponsStatusTypes = GetChangedRecords(nameof(Weapons), DatabaseQueryPriority.High);
        var weaponsArray = AsRecordList(weaponsStatusTypes);
        foreach (Weapons weapon in weaponsArray ?? [])
        {
            var weaponsResult = CloneRecord(weapon);
            weaponsResult.LastUpdated = DateTime.Now;
            weaponsResult.Changed = false;
            weaponsResult = await SaveWeaponsAsync(weaponsResult);

            if (weaponsResult.Status == Database.Enums.SaveWeaponResult.EntryNotFound)
            {
                _Log.LogWarning("WeaponId: {weaponId} could not be saved, because in {tableName} StandNumber {standNr} was not found.", weaponsResult.WeaponId, nameof(Weapons.Standnumber), weaponsResult.Standnumber);
            }
            else if (!weaponsResult.Status.IsSuccess)

            {
                WriteDebug(_Log, "No updates in Weapons. Pending updates skipped.");
                return;
            }
        }

        // CanteenItems
        var canteenItemsStatusTypes = GetChangedRecords(nameof(CanteenItems), DatabaseQueryPriority.High);
        var canteenItemsArray = AsRecordList(canteenItemsStatusTypes);
        foreach (CanteenItems canteenItem in canteenItemsArray ?? [])
        {
            var canteenItemsResult = CloneRecord(canteenItem);
            canteenItemsResult.LastUpdated = DateTime.Now;
            canteenItemsResult.Changed = false;
            if (!await SaveCanteenItemsAsync(canteenItemsResult))
            {
                WriteDebug(_Log, "No updates in CanteenItems. Pending updates skipped.");
                return;
            }
        }

        // WeaponsHandoutHistory    
        var weaponsHandoutHistoryStatusTypes = GetChangedRecords(nameof(WeaponsHandoutHistory), DatabaseQueryPriority.High);
        var weaponsHandoutHistoryArray = AsRecordList(weaponsHandoutHistoryStatusTypes);
        foreach (WeaponsHandoutHistory item in weaponsHandoutHistoryArray ?? [])
        {
            _Log.LogInformation($"WeaponsHandoutHistory - {item}");
            var weaponsHandoutHistoryResult = CloneRecord(item);
            weaponsHandoutHistoryResult.LastUpdated = DateTime.Now;
            weaponsHandoutHistoryResult.Changed = false;
            weaponsHandoutHistoryResult = await SaveWeaponsHandoutHistoryAsync(weaponsHandoutHistoryResult);
            if (weaponsHandoutHistoryResult.Status == Database.Enums.SaveWeaponHandoutHistoryResult.WeaponNotFound)
            {
                _Log.LogWarning("WeaponsHandoutHistoryId: {id} could not be saved, because in {tableName} Weaponid {Id} was not found.", weaponsHandoutHistoryResult.WeaponshandoutHistoryId, nameof(WeaponsHandoutHistory.WeaponId), weaponsHandoutHistoryResult.WeaponId);
            }
            else if (weaponsHandoutHistoryResult.Status == Database.Enums.SaveWeaponHandoutHistoryResult.Success)
            {
                WriteDebug(_Log, $"WeaponsHandoutHistory {weaponsHandoutHistoryResult.WeaponshandoutHistoryId} updated. Datasize: {weaponsHandoutHistoryResult.Data?.Length}");
            }
            else if(weaponsHandoutHistoryResult.Status != Database.Enums.SaveWeaponHandoutHistoryResult.Nothing)
            {
                _Log.LogWarning($"WeaponsHandoutHistory updated Error: {weaponsHandoutHistoryResult.Status} Datasize: {weaponsHandoutHistoryResult.Data?.Length}");
            }
        }

        // Introducee     
        var introduceeRegisterStatusTypes = GetChangedRecords(nameof(IntroduceeRegister), DatabaseQueryPriority.High);
        var introduceeRegisterArray = AsRecordList(introduceeRegisterStatusTypes);
        foreach (IntroduceeRegister item in introduceeRegisterArray ?? [])
        {
            var introduceeRegisterResult = CloneRecord(item);
            introduceeRegisterResult.LastUpdated = DateTime.Now;
            introduceeRegisterResult.Changed = false;
            if (!await SaveIntroduceeRegisterAsync(introduceeRegisterResult))
            {
                WriteDebug(_Log, "No updates in Introducee. Pending updates skipped.");
                return;
            }
        }

        // SytarexTypes 
        var sytarexTypesStatusTypes = GetChangedRecords(nameof(SytarexTypes), DatabaseQueryPriority.High);
        var sytarexTypesArray = AsRecordList(sytarexTypesStatusTypes);
        foreach (SytarexTypes item in sytarexTypesArray ?? [])
        {
            var sytarexTypesResult = CloneRecord(item);
            sytarexTypesResult.LastUpdated = DateTime.Now;
            sytarexTypesResult.Changed = false;
            if (!await SaveSytarexTypesAsync(sytarexTypesResult))
            {
                WriteDebug(_Log, "No updates in SytarexTypes. Pending updates skipped.");
                return;
            }
        }

        // SytarexCards     
        var sytarexCardsStatusTypes = GetChangedRecords(nameof(SytarexCards), DatabaseQueryPriority.High);
        var sytarexCardsArray = AsRecordList(sytarexCardsStatusTypes);
        foreach (SytarexCards item in sytarexCardsArray ?? [])
        {
            var sytarexCardsResult = CloneRecord(item);
            sytarexCardsResult.LastUpdated = DateTime.Now;
            sytarexCardsResult.Changed = false;
            if (!await SaveSytarexCardsAsync(sytarexCardsResult))
            {
                WriteDebug(_Log, "No updates in SytarexCards. Pending updates skipped.");
                return;
            }
        }

        // SytarexResults 
        var sytarexResultsStatusTypes = GetChangedRecords(nameof(SytarexResults), DatabaseQueryPriority.High);
        var sytarexResultsArray = AsRecordList(sytarexResultsStatusTypes);
        foreach (SytarexResults item in sytarexResultsArray ?? [])
        {
            var sytarexResultsResult = CloneRecord(item);
            sytarexResultsResult.LastUpdated = DateTime.Now;
            sytarexResultsResult.Changed = false;
            if (!await SaveSytarexResultsAsync(sytarexResultsResult))
            {
                WriteDebug(_Log, "No updates in SytarexResults. Pending updates skipped.");
                return;
            }
        }


        // Settings    
        var settingsRegisterStatusTypes = GetChangedRecords(nameof(Setting), DatabaseQueryPriority.High);
        var settingArray = AsRecordList(settingsRegisterStatusTypes);
        foreach (Setting item in settingArray ?? [])
        {
            var newtonSettings = JsonConvert.SerializeObject(item, Formatting.None,
              new JsonSerializerSettings()
              {
                  ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
              });

#if DEBUG
            var jsonLog = Newtonsoft.Json.JsonConvert.SerializeObject(item);
            _Log.LogInformation($"Setting - {item}");
            if (!jsonLog.Equals(newtonSettings))
            {
                _Log.LogWarning($"Setting - JsonLog and NewtonSettings are not the same. BB - {newtonSettings}");
            }
#endif

            var settingResult = CloneRecord(item);
            settingResult.LastUpdated = DateTime.Now;
            settingResult.Changed = false;
            if (!await SaveSettingAsync(settingResult))
            {
                WriteDebug(_Log, "No updates in Setting. Pending updates skipped.");
                return;
            }
        }

        // UserSettings        
        var userSettingsRegisterStatusTypes = GetChangedRecords(nameof(UserSettings), DatabaseQueryPriority.High);
        var userSettingsArray = AsRecordList(userSettingsRegisterStatusTypes);
        foreach (UserSettings item in userSettingsArray ?? [])
        {
            var userSettingsResult = CloneRecord(item);
            userSettingsResult.LastUpdated = DateTime.Now;
            userSettingsResult.Changed = false;
            if (!await SaveUserSettingsAsync((userSettingsResult)))
            {
                WriteDebug(_Log, "No updates in UserSettings. Pending updates skipped.");
                return;
            }
        }

        _returningStatus(true);
    }
}
