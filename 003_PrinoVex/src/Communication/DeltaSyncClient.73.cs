using PrinoVex.Code;
using PrinoVex.Communication.CommunicationEventArgs;
using PrinoVex.Communication.Enums;
using PrinoVex.Communication.Interfaces;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Tables;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    public async Task<bool> DeltaSync()
    {
        try
        {
            List<MemberChangedDateResponse> changedMembers = PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.Table<MemberChangedDateResponse>().ToListAsync().Result;

            foreach (MemberChangedDateResponse member in changedMembers)
            {
                Member? toSave = await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>()
                            .GetItemByInt64Async<Member>(id: member.MembershipNumber);
                await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>()
                            .ActivityLog(action: LogAction.Write, comment: LogComment.SaveMember,
                                         text: $"Naar centrale database {member.MembershipNumber}");

                if (toSave is not null)
                {
                    _ = await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>()
                             .PutDatabaseItem(item: toSave);
                }
            }

            if (PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().AppUser != null)
            {
                if (!await PrepareAnonymisedDataHelper4<SetMemberHelper>.ActiveMemberHelper.HouseGuarantsConfigDone(autoSet: true))
                {
                    return false;
                }

                if (!await PrepareAnonymisedDataHelper4<SetMemberHelper>.ActiveMemberHelper.MemberResponsibleConfigDoneAsync())
                {
                    return false;
                }

                if (!await MemberInfoConfigDoneInternal())
                {
                    return false;
                }
            }

            return true;
        }
        catch (Exception exception)
        {
            if (Shell.Current.CurrentPage is MainPage mp)
            {
                mp.SetInfoText(text: $"{exception.Message}");
            }

            return false;
        }
    }

    private async Task<bool> IsNewerRecordInDatabase(string tableName, string fieldName, string withFieldName, long fieldValue,
            DateTime changedDate, LogComment logComment, LogAction logCommentAction)
    {
        IsNewerRecordResponse? response = null;

        await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>()
                            .ActivityLog(action: logCommentAction, comment: logComment, text: $"From Server {fieldName} = '{fieldValue}' {changedDate}");

        try
        {
            response = await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>()
                                                      .GetConnection()
                                                      .FindAsync<IsNewerRecordResponse>(pk: fieldValue);

            await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>()
                             .ActivityLog(action: logCommentAction, comment: logComment, text: $"From {tableName} {fieldName} = '{fieldValue}' {response?.DateChanged}");
        }
        catch (Exception exception)
        {
            await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>()
                             .ActivityLog(action: LogAction.Error, comment: LogComment.Error, text: $"{exception.Message}");

            return false;
        }

        if (response is not null)
        {
            return DateTime.Compare(t1: response.DateChanged, t2: changedDate) > 0;
        }

        return true;
    }

    private async Task<bool> InitSynchRow(long id, DateTime? isWatch)
    {
        string url = string.Format(format: HrefHelpermethod.UrlApiSynchRowDelta, arg0: asynchServerUri, arg1: id, arg2: isWatch);

        List<Attendance> attendances = new()
        {
            Capacity = 10
        };
        List<Caliber> calibers = new()
        {
            Capacity = 10
        };
        List<CaliberTypes> calibrTypes = new()
        {
            Capacity = 10
        };
        List<AmmunitionCategories> ammunitionCategories = new()
        {
            Capacity = 10
        };
        List<Ammunition> ammunitions = new()
        {
            Capacity = 1000
        };
        List<Dish> dishes = new()
        {
            Capacity = 200
        };
        List<WalletTransactionHistory> walletTransactionHistories = new()
        {
            Capacity = 1000
        };
        List<SalesDataHistory> salesDataHistories = new()
        {
            Capacity = 1000
        };
        List<AttendanceHistory> attendanceHistories = new()
        {
            Capacity = 10000
        };
        List<AttendanceStatusType> attendanceStatusTypes = new()
        {
            Capacity = 10
        };
        List<MemberCategories> memberCategories = new()
        {
            Capacity = 10
        };
        List<Target> targets = new()
        {
            Capacity = 10
        };
        List<UserRoles> userRoles = new()
        {
            Capacity = 10
        };
        List<WeaponCategory> weaponCategories = new()
        {
            Capacity = 10
        };
        List<WeaponTypes> weaponTypes = new()
        {
            Capacity = 10
        };
        List<UserTagTypes> userTagTypes = new()
        {
            Capacity = 10
        };
        List<UserTags> userTags = new()
        {
            Capacity = 100
        };
        List<Weapons> weapons = new()
        {
            Capacity = 1000
        };
        List<CanteenItems> canteenItems = new()
        {
            Capacity = 100
        };
        List<WeaponsHandoutHistory> weaponsHandoutHistories = new()
        {
            Capacity = 10
        };
        List<IntroduceeRegister> introduceeRegisters = new()
        {
            Capacity = 10
        };
        List<SytarexTypes> sytarexTypes = new()
        {
            Capacity = 10
        };
        List<SytarexCards> sytarexCards = new()
        {
            Capacity = 10
        };
        List<SytarexResults> sytarexResults = new()
        {
            Capacity = 10
        };
        List<Setting> syncSettings = new()
        {
            Capacity = 2
        };
        List<UserSettings> userSettings = new()
        {
            Capacity = 2
        };

        try
        {
            if (SyncService.client.BaseAddress is null)
            {
                if (Shell.Current.CurrentPage is MainPage mp)
                {
                    mp.SetInfoText(text: $"{string.Format(format: LocalizationResourceManager.Current["BRIVEVIO_SynchRow_BaseAdresNoSet"], arg0: "0")}");
                }

                PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().ServerBusy = false;

                return false;
            }

            byte[] buffer = await SyncService.client.GetByteArrayAsync(url: url);

            using (TextReader reader = new StreamReader(stream: new MemoryStream(buffer: buffer)))
            using (JsonReader jReader = new JsonTextReader(reader: reader))
            {
                while (await jReader.ReadAsync())
                {
                    if (jReader.Value is null)
                    {
                        continue;
                    }

                    if (jReader.Value is "Attendances")
                    {
                        attendances = await FindTable<Attendance>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "Calibers")
                    {
                        calibers = await FindTable<Caliber>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "CalibrTypes")
                    {
                        calibrTypes = await FindTable<CaliberTypes>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "AmmunitionCategories")
                    {
                        ammunitionCategories = await FindTable<AmmunitionCategories>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "Ammunitions")
                    {
                        ammunitions = await FindTable<Ammunition>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "Dishes")
                    {
                        dishes = await FindTable<Dish>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "WalletTransactionHistories")
                    {
                        walletTransactionHistories = await FindTable<WalletTransactionHistory>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "AttendanceHistories")
                    {
                        attendanceHistories = await FindTable<AttendanceHistory>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "AttendanceStatusTypes")
                    {
                        attendanceStatusTypes = await FindTable<AttendanceStatusType>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "MemberCategories")
                    {
                        memberCategories = await FindTable<MemberCategories>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "Targets")
                    {
                        targets = await FindTable<Target>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "UserRoles")
                    {
                        userRoles = await FindTable<UserRoles>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "WeaponCategories")
                    {
                        weaponCategories = await FindTable<WeaponCategory>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "WeaponTypes")
                    {
                        weaponTypes = await FindTable<WeaponTypes>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "UserTagTypes")
                    {
                        userTagTypes = await FindTable<UserTagTypes>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "UserTags")
                    {
                        userTags = await FindTable<UserTags>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "Weapons")
                    {
                        weapons = await FindTable<Weapons>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "CanteenItems")
                    {
                        canteenItems = await FindTable<CanteenItems>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "WeaponsHandoutHistories")
                    {
                        weaponsHandoutHistories = await FindTable<WeaponsHandoutHistory>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "IntroduceeRegisters")
                    {
                        introduceeRegisters = await FindTable<IntroduceeRegister>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "SytarexTypes")
                    {
                        sytarexTypes = await FindTable<SytarexTypes>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "SytarexCards")
                    {
                        sytarexCards = await FindTable<SytarexCards>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "SytarexResults")
                    {
                        sytarexResults = await FindTable<SytarexResults>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "SyncSettings")
                    {
                        syncSettings = await FindTable<Setting>(jReader: jReader);
                        continue;
                    }

                    if (jReader.Value is "UserSettings")
                    {
                        userSettings = await FindTable<UserSettings>(jReader: jReader);
                    }
                }
            }

            SqliteConnection connection = new()
            {
                ConnectionString = PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ConnectionString
            };

            connection.Open();

            using (SqliteCommand command = connection.CreateCommand())
            {
                if (attendances.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(Attendance)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(Attendance)} VALUES (@ID, @MemberId, @AttendanceRegistarion, @DateChanged)";

                    await command.PrepareAsync();

                    foreach (Attendance attendance in attendances)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: attendance.ID == 0 ? null : attendance.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberId", value: attendance.MemberId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AttendanceRegistarion", value: attendance.AttendanceRegistarion));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@DateChanged", value: attendance.DateChanged));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (calibers.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(Caliber)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(Caliber)} VALUES (@ID, @CaliberName, @CaliberTypeID)";

                    await command.PrepareAsync();

                    foreach (Caliber caliber in calibers)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: caliber.ID == 0 ? null : caliber.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@CaliberName", value: caliber.CaliberName));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@CaliberTypeID", value: caliber.CaliberTypeID));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (calibrTypes.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(CaliberTypes)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(CaliberTypes)} VALUES (@ID, @CaliberTypeName)";

                    await command.PrepareAsync();

                    foreach (CaliberTypes caliberTypes in calibrTypes)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: caliberTypes.ID == 0 ? null : caliberTypes.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@CaliberTypeName", value: caliberTypes.CaliberTypeName));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (ammunitionCategories.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(AmmunitionCategories)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(AmmunitionCategories)} VALUES (@ID, @AmmunitionCategoryName)";

                    await command.PrepareAsync();

                    foreach (AmmunitionCategories ammunitionCategory in ammunitionCategories)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: ammunitionCategory.ID == 0 ? null : ammunitionCategory.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AmmunitionCategoryName", value: ammunitionCategory.AmmunitionCategoryName));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (ammunitions.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(Ammunition)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText =
                            $"INSERT INTO {nameof(Ammunition)} VALUES (@ID, @AmmunitionMarkName, @AmmunitionCaliber, @AmmunitionCategoryID, @AmmunitionQuantityPerBox, @AmmunitionLotNumber, @IsStock, @IsEmpty, @CreateDate, @ExpireDate, @StockDate, @StockPersonID, @LocationID, @Remarks, @IsScanned)";

                    await command.PrepareAsync();

                    foreach (Ammunition ammunition in ammunitions)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: ammunition.ID == 0 ? null : ammunition.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AmmunitionMarkName", value: ammunition.AmmunitionMarkName));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AmmunitionCaliber", value: ammunition.AmmunitionCaliber));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AmmunitionCategoryID", value: ammunition.AmmunitionCategoryID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AmmunitionQuantityPerBox", value: ammunition.AmmunitionQuantityPerBox));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AmmunitionLotNumber", value: ammunition.AmmunitionLotNumber));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@IsStock", value: ammunition.IsStock));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@IsEmpty", value: ammunition.IsEmpty));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@CreateDate", value: ammunition.CreateDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ExpireDate", value: ammunition.ExpireDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@StockDate", value: ammunition.StockDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@StockPersonID", value: ammunition.StockPersonID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@LocationID", value: ammunition.LocationID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Remarks", value: ammunition.Remarks));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@IsScanned", value: ammunition.IsScanned));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (walletTransactionHistories.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(WalletTransactionHistory)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText =
                            $"INSERT INTO {nameof(WalletTransactionHistory)} VALUES (@ID, @MemberId, @Wallet, @Correction, @Processed, @Amount, @TransactionDate, @TransactionInfo, @OrderId, @OriginTransactionType, @Locked, @Response)";

                    await command.PrepareAsync();

                    foreach (WalletTransactionHistory walletTransactionHistory in walletTransactionHistories)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: walletTransactionHistory.ID == 0 ? null : walletTransactionHistory.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberId", value: walletTransactionHistory.MemberId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Wallet", value: walletTransactionHistory.Wallet));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Correction", value: walletTransactionHistory.Correction));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Processed", value: walletTransactionHistory.Processed));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Amount", value: walletTransactionHistory.Amount));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@TransactionDate", value: walletTransactionHistory.TransactionDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@TransactionInfo", value: walletTransactionHistory.TransactionInfo));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@OrderId", value: walletTransactionHistory.OrderId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@OriginTransactionType", value: walletTransactionHistory.OriginTransactionType));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Locked", value: walletTransactionHistory.Locked));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Response", value: walletTransactionHistory.Response));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (attendanceHistories.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(AttendanceHistory)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText =
                            $"INSERT INTO {nameof(AttendanceHistory)} VALUES (@ID, @MemberId, @AttendanceRegistarion, @AttendanceDate, @AttendanceTypeId, @AttendanceBy)";

                    await command.PrepareAsync();

                    foreach (AttendanceHistory attendanceHistory in attendanceHistories)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: attendanceHistory.ID == 0 ? null : attendanceHistory.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberId", value: attendanceHistory.MemberId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AttendanceRegistarion", value: attendanceHistory.AttendanceRegistarion));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AttendanceDate", value: attendanceHistory.AttendanceDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AttendanceTypeId", value: attendanceHistory.AttendanceTypeId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AttendanceBy", value: attendanceHistory.AttendanceBy));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (attendanceStatusTypes.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(AttendanceStatusType)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(AttendanceStatusType)} VALUES (@ID, @AttendanceStatusName, @Index)";

                    await command.PrepareAsync();

                    foreach (AttendanceStatusType attendanceStatusType in attendanceStatusTypes)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: attendanceStatusType.ID == 0 ? null : attendanceStatusType.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AttendanceStatusName", value: attendanceStatusType.AttendanceStatusName));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Index", value: attendanceStatusType.Index));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (memberCategories.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(MemberCategories)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(MemberCategories)} VALUES (@ID, @MemberCategoryName, @RestrictedAccess, @AllowedMinAge, @AllowedMaxAge)";

                    await command.PrepareAsync();

                    foreach (MemberCategories memberCategory in memberCategories)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: memberCategory.ID == 0 ? null : memberCategory.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberCategoryName", value: memberCategory.MemberCategoryName));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@RestrictedAccess", value: memberCategory.RestrictedAccess));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AllowedMinAge", value: memberCategory.AllowedMinAge));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@AllowedMaxAge", value: memberCategory.AllowedMaxAge));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (targets.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(Target)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(Target)} VALUES (@ID, @TargetName, @Code, @BackImage, @MemberCategoryID, @IsActive)";

                    await command.PrepareAsync();

                    foreach (Target target in targets)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: target.ID == 0 ? null : target.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@TargetName", value: target.TargetName));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Code", value: target.Code));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@BackImage", value: target.BackImage));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberCategoryID", value: target.MemberCategoryID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@IsActive", value: target.IsActive));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (userRoles.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(UserRoles)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(UserRoles)} VALUES (@ID, @UserRoleName)";

                    await command.PrepareAsync();

                    foreach (UserRoles userRole in userRoles)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: userRole.ID == 0 ? null : userRole.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@UserRoleName", value: userRole.UserRoleName));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (weaponCategories.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(WeaponCategory)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(WeaponCategory)} VALUES (@ID, @WeaponCategoryName, @RedTagIfSet)";

                    await command.PrepareAsync();

                    foreach (WeaponCategory weaponCategory in weaponCategories)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: weaponCategory.ID == 0 ? null : weaponCategory.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@WeaponCategoryName", value: weaponCategory.WeaponCategoryName));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@RedTagIfSet", value: weaponCategory.RedTagIfSet));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (weaponTypes.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(WeaponTypes)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(WeaponTypes)} VALUES (@ID, @Type, @Icon)";

                    await command.PrepareAsync();

                    foreach (WeaponTypes weaponType in weaponTypes)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: weaponType.ID == 0 ? null : weaponType.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Type", value: weaponType.Type));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Icon", value: weaponType.Icon));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (userTagTypes.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(UserTagTypes)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(UserTagTypes)} VALUES (@ID, @Name)";

                    await command.PrepareAsync();

                    foreach (UserTagTypes userTagType in userTagTypes)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: userTagType.ID == 0 ? null : userTagType.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Name", value: userTagType.Name));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (userTags.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(UserTags)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(UserTags)} VALUES (@ID, @MemberId, @UserTagTypeId, @UserTagValue)";

                    await command.PrepareAsync();

                    foreach (UserTags userTag in userTags)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: userTag.ID == 0 ? null : userTag.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberId", value: userTag.MemberId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@UserTagTypeId", value: userTag.UserTagTypeId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@UserTagValue", value: userTag.UserTagValue));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (weapons.Count > 0)
                {
                    ReplaceOrCreateTableLookOne[] roguos =
                            await RoguepileHelperMethods.GetRogueLocationIndexKeyValue(database: PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>()
                                                                                               .CurrentConnection);

                    command.CommandText = $"DELETE FROM {nameof(Weapons)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText =
                            $"INSERT INTO {nameof(Weapons)} VALUES (@ID, @WeaponMaker, @WeaponModel, @WeaponCaliber, @WeaponCategoryId, @WeaponType, @WeaponNumber, @LocationID, @CreateDate, @MemberID, @LendDate, @IsAttentionRequired, @IsAttentionRequired2, @HasRedTag, @IsWarningRequired, @HasYellowTag, @Remarks)";

                    await command.PrepareAsync();

                    foreach (Weapons weapon in weapons)
                    {
                        if (weapon.LocationID is SetMemberHelper.INT_ROGUE_LOCATION_VALUE)
                        {
                            ReplaceOrCreateTableLookOne? roguo = roguos.FirstOrDefault(predicate: i => i.Index == weapon.Index);

                            if (roguo is null)
                            {
                                continue;
                            }
                        }

                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: weapon.ID == 0 ? null : weapon.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@WeaponMaker", value: weapon.WeaponMaker));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@WeaponModel", value: weapon.WeaponModel));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@WeaponCaliber", value: weapon.WeaponCaliber));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@WeaponCategoryId", value: weapon.WeaponCategoryId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@WeaponType", value: weapon.WeaponType));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@WeaponNumber", value: weapon.WeaponNumber));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@LocationID", value: weapon.LocationID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@CreateDate", value: weapon.CreateDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberID", value: weapon.MemberID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@LendDate", value: weapon.LendDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@IsAttentionRequired", value: weapon.IsAttentionRequired));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@IsAttentionRequired2", value: weapon.IsAttentionRequired2));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@HasRedTag", value: weapon.HasRedTag));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@IsWarningRequired", value: weapon.IsWarningRequired));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@HasYellowTag", value: weapon.HasYellowTag));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Remarks", value: weapon.Remarks));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (canteenItems.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(CanteenItems)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText =
                            $"INSERT INTO {nameof(CanteenItems)} (ID, Name, SalesPrice, Supplier, ReferenceCode, LineItemName, PricePerItem, DisplayOrder, Favorite, KioskMode, Barcode) VALUES (@ID, @Name, @SalesPrice, @Supplier, @ReferenceCode, @LineItemName, @PricePerItem, @DisplayOrder, @Favorite, @KioskMode, @Barcode)";

                    await command.PrepareAsync();

                    foreach (CanteenItems canteenItem in canteenItems)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: canteenItem.ID == 0 ? null : canteenItem.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Name", value: canteenItem.Name));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@SalesPrice", value: canteenItem.SalesPrice));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Supplier", value: canteenItem.Supplier));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ReferenceCode", value: canteenItem.ReferenceCode));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@LineItemName", value: canteenItem.LineItemName));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@PricePerItem", value: canteenItem.PricePerItem));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@DisplayOrder", value: canteenItem.DisplayOrder));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Favorite", value: canteenItem.Favorite));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@KioskMode", value: canteenItem.KioskMode));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Barcode", value: canteenItem.Barcode));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (weaponsHandoutHistories.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(WeaponsHandoutHistory)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText =
                            $"INSERT INTO {nameof(WeaponsHandoutHistory)} VALUES (@ID, @WeaponId, @HandoutMemberId, @HandoutDate, @RetrieveMemberId, @RetrievedDate, @RedTagIfSet)";

                    await command.PrepareAsync();

                    foreach (WeaponsHandoutHistory weaponsHandoutHistory in weaponsHandoutHistories)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: weaponsHandoutHistory.ID == 0 ? null : weaponsHandoutHistory.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@WeaponId", value: weaponsHandoutHistory.WeaponId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@HandoutMemberId", value: weaponsHandoutHistory.HandoutMemberId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@HandoutDate", value: weaponsHandoutHistory.HandoutDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@RetrieveMemberId", value: weaponsHandoutHistory.RetrieveMemberId));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@RetrievedDate", value: weaponsHandoutHistory.RetrievedDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@RedTagIfSet", value: weaponsHandoutHistory.RedTagIfSet));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (introduceeRegisters.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(IntroduceeRegister)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(IntroduceeRegister)} VALUES (@ID, @Firstname, @Lastname, @DateOfBirth, @Email)";

                    await command.PrepareAsync();

                    foreach (IntroduceeRegister introduceeRegister in introduceeRegisters)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: introduceeRegister.ID == 0 ? null : introduceeRegister.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Firstname", value: introduceeRegister.Firstname));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Lastname", value: introduceeRegister.Lastname));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@DateOfBirth", value: introduceeRegister.DateOfBirth));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Email", value: introduceeRegister.Email));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (sytarexTypes.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(SytarexTypes)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(SytarexTypes)} VALUES (@ID, @SYTAREXTypeName)";

                    await command.PrepareAsync();

                    foreach (SytarexTypes sytarexType in sytarexTypes)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: sytarexType.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@SYTAREXTypeName", value: sytarexType.SYTAREXTypeName));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (sytarexCards.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(SytarexCards)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(SytarexCards)} VALUES (@ID, @MemberID, @SYTAREXTypeID, @SYTAREXCode, @ExpireDate)";

                    await command.PrepareAsync();

                    foreach (SytarexCards sytarexCard in sytarexCards)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: sytarexCard.ID == 0 ? null : sytarexCard.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberID", value: sytarexCard.MemberID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@SYTAREXTypeID", value: sytarexCard.SYTAREXTypeID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@SYTAREXCode", value: sytarexCard.SYTAREXCode));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ExpireDate", value: sytarexCard.ExpireDate));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (sytarexResults.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(SytarexResults)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(SytarexResults)} VALUES (@ID, @MemberID, @SYTAREXTypeID, @RegistartionDate, @SYTAREXResultType)";

                    await command.PrepareAsync();

                    foreach (SytarexResults sytarexResult in sytarexResults)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: sytarexResult.ID == 0 ? null : sytarexResult.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberID", value: sytarexResult.MemberID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@SYTAREXTypeID", value: sytarexResult.SYTAREXTypeID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@RegistartionDate", value: sytarexResult.RegistartionDate));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@SYTAREXResultType", value: sytarexResult.SYTAREXResultType));
                        await command.ExecuteNonQueryAsync();
                    }

                    await PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().CurrentConnection.ExecuteAsync(query: new DatabaseQueryCommandArgs(method: DatabaseQueryMethod.Vacuum));
                }

                if (syncSettings.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(Setting)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(Setting)} VALUES (@ID, @Name, @Value)";

                    await command.PrepareAsync();

                    foreach (Setting setting in syncSettings)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: setting.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Name", value: setting.Name));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@Value", value: setting.Value));
                        await command.ExecuteNonQueryAsync();
                    }
                }

                if (userSettings.Count > 0)
                {
                    command.CommandText = $"DELETE FROM {nameof(UserSettings)}";
                    await command.ExecuteNonQueryAsync();

                    command.CommandText = $"INSERT INTO {nameof(UserSettings)} VALUES (@ID, @MemberID, @FirstTimeUse)";

                    await command.PrepareAsync();

                    foreach (UserSettings userSetting in userSettings)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@ID", value: userSetting.ID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@MemberID", value: userSetting.MemberID));
                        command.Parameters.Add(value: new SqliteParameter(parameterName: "@FirstTimeUse", value: userSetting.FirstTimeUse));
                        await command.ExecuteNonQueryAsync();
                    }
                }
            }

            if (syncSettings.Count > 0)
            {
                Setting? logToScreenSetting = syncSettings.FirstOrDefault(predicate: i => i.Name == SettingKey.LogToScreen);

                if (logToScreenSetting is not null && logToScreenSetting.Value)
                {
                    PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().IsLogVisible = Visibility.Visible;
                }
            }
        }
        catch (Exception exception)
        {
            if (Shell.Current.CurrentPage is MainPage mp)
            {
                mp.SetInfoText(text: $"{string.Format(format: LocalizationResourceManager.Current["BRIVEVIO_SynchRow_ErrorBaseAdress"], arg0: "1")}\n{url}{HrefHelpermethod.UrlApiSynchRow}\n{exception.Message}");
            }

            PrepareAnonymisedDataHelper.CurrentDatabase<SetMemberHelper>().ServerBusy = false;

            return false;
        }

        PrepareAnonymisedDataHelper.IntroduceeRegisters = introduceeRegisters;

        return true;
    }

    private async Task<bool> MemberInfoConfigDoneInternal()
    {
        int count = 0;

        while (!PrepareAnonymisedDataHelper4<SetMemberHelper>.MainMember.LocalDataDone && count < 30)
        {
            PrepareAnonymisedDataHelper.ServerConnectionCancelationToken?.ThrowIfCancellationRequested();

            count++;
            await Task.Delay(millisecondsDelay: 1000);
        }

        if (PrepareAnonymisedDataHelper4<SetMemberHelper>.MainMember.MemberInfoConfigDone)
        {
            return true;
        }

        (bool returnValue, _) =
                PrepareAnonymisedDataHelper.StartWaitThreadDefault<bool>(
                        func: PrepareAnonymisedDataHelper4<SetMemberHelper>.MainMember.MemberInfoConfigDoneAsync, defaultValue: true, true);

        return returnValue;
    }
}
