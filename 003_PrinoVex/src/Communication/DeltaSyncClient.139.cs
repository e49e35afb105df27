/*
 * Pushes local changes to a remote API and applies what the API sends back, as one partial piece
 * of DeltaSyncClient implementing IClient. Post and PostThrough poll
 * CustomHandler.DeltaSyncCompleted every 10 ms until it is true, give up with false once
 * CheckPrerequisites fails, then send a single POST and report whether the reply differs from
 * NotAvailableState. DataSync and SynchronizeDataPush each gather every table's rows modified
 * since LastSync and post them together to "DataSync/V2". They then convert the reply through
 * CorrectModelData, write the tables through UpdateData, claim attendances and wallet transactions
 * for the returned user and member, and finally store a new LastSync. Exceptions are routed to
 * HandleErrorScenarios (in PostThrough only when CheckPrerequisites passes), and the caller gets
 * false or null.
 */
using System.Text.Json;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Services;

namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Sends an already collected list as JSON once the delta sync flag is set. Returns false
        /// when prerequisites fail while waiting, true for any reply other than NotAvailableState,
        /// and after an exception whatever HandleErrorScenarios yields. SetRetryCounter receives -1
        /// on a prerequisite failure, 1 after a call that returned, and 0 on an exception.
        /// </summary>
        async Task<bool> IClient.Post(string request_url, List<object>? data, int refCounter, List<string>? ignore)
        {

            // Serialization happens before the try block, so an exception thrown here reaches the
            // caller directly instead of going to HandleErrorScenarios. A null list is written as
            // the JSON text null.
            string json = System.Text.Json.JsonSerializer.Serialize(data);

            try
            {
                if (CustomHandler.DeltaSyncCompleted != true)
                {
                    // The flag is re-read after every 10 ms pause, and the != true test means any
                    // value other than true keeps the method waiting.
                    while (CustomHandler.DeltaSyncCompleted != true)
                    {
                        await Task.Delay(10);
                        // CheckPrerequisites runs on every pass, so the wait ends the first time
                        // it reports false. The extra 2500 ms pause then delays the false result
                        // by two and a half seconds before the counter is set to -1.
                        if (!await CheckPrerequisites())
                        {
                            await Task.Delay(2500);
                            SetRetryCounter(-1);
                            return false;
                        }
                    }
                }
                // CallApiInternal receives the pre-serialized json string, whereas PostThrough and
                // the two sync methods pass model objects to CallApi.
                ApiRequest request = await CallApiInternal(HttpMethod.Post, request_url, json);
                SetRetryCounter(1);
                // Only a reply exactly equal to NotAvailableState counts as failure; any other
                // reply text returns true.
                return request.ApiResponse != NotAvailableState;
            }
            catch (Exception error)
            {
                // On any exception the counter is set to 0 and the result comes from
                // HandleErrorScenarios, so this path is not forced to false and can still report
                // true.
                SetRetryCounter(0);
                return await HandleErrorScenarios(error);

            }
        }


        /// <summary>
        /// Posts a PostThroughModel with the same wait on the delta sync flag as Post, but without
        /// touching the retry counter. Returns true for any reply other than NotAvailableState,
        /// false when prerequisites fail during the wait, and false after every exception.
        /// </summary>
        async Task<bool> IClient.PostThrough(string request_url, PostThroughModel data)
        {
            try
            {
                if (CustomHandler.DeltaSyncCompleted != true)
                {
                    while (CustomHandler.DeltaSyncCompleted != true)
                    {
                        await Task.Delay(10);
                        // Prints the flag on each 10 ms pass, so a long wait writes roughly a
                        // hundred console lines per second.
                        Console.WriteLine($"Delta: {CustomHandler.DeltaSyncCompleted}");
                        if (!await CheckPrerequisites())
                        {
                            // Unlike Post, the prerequisite failure here returns false after the
                            // 2500 ms pause without any counter update.
                            await Task.Delay(2500);
                            return false;
                        }
                    }
                }


                // The model object goes to CallApi unserialized; CallApi does the conversion.
                ApiRequest request = await CallApi(HttpMethod.Post, request_url, data);
                return request.ApiResponse != NotAvailableState;
            }
            catch (Exception error)
            {
                // SyncDatabase is awaited first in the handler, before prerequisites are checked.
                // Because it runs inside the catch block, an exception it throws is not caught
                // here and leaves the method.
                await SyncDatabase(); // force refresh on sync error!

                // HandleErrorScenarios runs only when prerequisites pass, and its result is
                // discarded, so the method returns false whether or not the handler ran.
                if (await CheckPrerequisites())
                    await HandleErrorScenarios(error);

                return false;
            }
        }


        /// <summary>
        /// Performs a full delta sync and returns the raw API reply text, or null when the API
        /// answers with NotAvailableState or any step throws. Local rows changed since LastSync are
        /// sent, the reply is applied table by table, and the LastSync setting is written only
        /// after all local writes have completed. A failure part way through therefore leaves the
        /// previously stored mark unchanged.
        /// </summary>
        async Task<string?> IClient.DataSync()
        {
            try
            {
                // Captured before any rows are read, so the value stored as LastSync at the end is
                // no later than the start of the read, and rows modified while the sync runs carry
                // newer timestamps than that mark. UTC is used here, while SynchronizeDataPush
                // uses local time.
                DateTime saveTime = DateTime.UtcNow;

                List<MemberChangedDateResponse> memberChangedDate = new();
                List<MemberChangedDateResponse> allMemberChangedDate = new();
                int changedDateOffset = 0;
                bool memberChangedDateContinue = true;
                // Members are read in repeated calls instead of one. changedDateOffset goes 0, 1,
                // 2 and so on, each non-empty result is appended to allMemberChangedDate, and the
                // first empty result ends the loop. Example: if calls at offsets 0 and 1 return
                // rows and the call at offset 2 returns none, three queries are made and the two
                // non-empty results are combined in order.
                while (memberChangedDateContinue == true)
                {
                    memberChangedDate = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Members>("Members", "ModifiedDateUtc", LastSync, changedDateOffset);

                    if (memberChangedDate.Count == 0)
                        memberChangedDateContinue = false;
                    else
                        allMemberChangedDate.AddRange(memberChangedDate);

                    changedDateOffset += 1;

                }

                // The custom LastSync format quotes the colons and the dot so they are written
                // literally instead of as the culture's separators, giving a fixed pattern of
                // date, a literal T, time with milliseconds and a trailing Z. Every other table is
                // fetched with one call each, awaited one after another in the order listed, and
                // Members takes the list collected above.
                Data data = new Data
                {
                    LastSync = LastSync.ToString("yyyy-MM-ddTHH':'mm':'ss'.'fffZ"),

                    // --- ALL TABLES HERE ---

                    Attendances = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Attendance>("Attendances", "ModifiedDateUtc", LastSync),
                    Calibers = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Caliber>("Calibers", "ModifiedDateUtc", LastSync),
                    CaliberTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<CaliberTypes>("CaliberTypes", "ModifiedDateUtc", LastSync),
                    AmmunitionCategories = await database.GetAllRecordsChangedAfterDeltaSyncAsync<AmmunitionCategories>("AmmunitionCategories", "ModifiedDateUtc", LastSync),
                    Ammunition = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Ammunition>("Ammunition", "ModifiedDateUtc", LastSync),
                    WalletTransactionHistory = await database.GetAllRecordsChangedAfterDeltaSyncAsync<WalletTransactionHistory>("WalletTransactionHistory", "ModifiedDateUtc", LastSync),
                    SalesDataHistory = await database.GetAllRecordsChangedAfterDeltaSyncAsync<SalesDataHistory>("SalesDataHistory", "ModifiedDateUtc", LastSync),
                    AttendanceHistory = await database.GetAllRecordsChangedAfterDeltaSyncAsync<AttendanceHistory>("AttendanceHistory", "ModifiedDateUtc", LastSync),
                    AttendanceStatusTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<AttendanceStatusType>("AttendanceStatusTypes", "ModifiedDateUtc", LastSync),
                    Members = allMemberChangedDate,
                    MemberCategories = await database.GetAllRecordsChangedAfterDeltaSyncAsync<MemberCategories>("MemberCategories", "ModifiedDateUtc", LastSync),
                    Targets = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Target>("Targets", "ModifiedDateUtc", LastSync),
                    UserRoles = await database.GetAllRecordsChangedAfterDeltaSyncAsync<UserRoles>("UserRoles", "ModifiedDateUtc", LastSync),
                    WeaponCategories = await database.GetAllRecordsChangedAfterDeltaSyncAsync<WeaponCategory>("WeaponCategories", "ModifiedDateUtc", LastSync),
                    WeaponTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<WeaponTypes>("WeaponTypes", "ModifiedDateUtc", LastSync),
                    UserTagTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<UserTagTypes>("UserTagTypes", "ModifiedDateUtc", LastSync),
                    UserTags = await database.GetAllRecordsChangedAfterDeltaSyncAsync<UserTags>("UserTags", "ModifiedDateUtc", LastSync),
                    Weapons = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Weapons>("Weapons", "ModifiedDateUtc", LastSync),
                    WeaponsHandoutHistory = await database.GetAllRecordsChangedAfterDeltaSyncAsync<WeaponsHandoutHistory>("WeaponsHandoutHistory", "ModifiedDateUtc", LastSync),
                    CanteenItems = await database.GetAllRecordsChangedAfterDeltaSyncAsync<CanteenItems>("CanteenItems", "ModifiedDateUtc", LastSync),
                    IntroduceeRegister = await database.GetAllRecordsChangedAfterDeltaSyncAsync<IntroduceeRegister>("IntroduceeRegister", "ModifiedDateUtc", LastSync),
                    SytarexTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<SytarexTypes>("SytarexTypes", "ModifiedDateUtc", LastSync),
                    SytarexCards = await database.GetAllRecordsChangedAfterDeltaSyncAsync<SytarexCards>("SytarexCards", "ModifiedDateUtc", LastSync),
                    SytarexResults = await database.GetAllRecordsChangedAfterDeltaSyncAsync<SytarexResults>("SytarexResults", "ModifiedDateUtc", LastSync),
                    Settings = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Setting>("Settings", "ModifiedDateUtc", LastSync),
                    UserSettings = await database.GetAllRecordsChangedAfterDeltaSyncAsync<UserSettings>("UserSettings", "ModifiedDateUtc", LastSync),
                    
                };

                // All gathered tables leave in a single POST to "DataSync/V2", and everything
                // below is driven by the reply body.
                ApiRequest request = await CallApi(HttpMethod.Post, "DataSync/V2", data);

                // Equals is called on ApiResponse itself, so a null ApiResponse throws
                // NullReferenceException and ends in the catch below. When the reply equals
                // NotAvailableState the method skips straight to returning null without writing
                // any table or LastSync.
                if (!request.ApiResponse.Equals(NotAvailableState))
                {
                    // Deserialize returns null when the body is the JSON literal null; the member
                    // access on the next line then throws and the sync ends in the catch.
                    DeltaSyncResults response = System.Text.Json.JsonSerializer.Deserialize<DeltaSyncResults>(request.ApiResponse);

                    // Both ids are nullable in the reply. The (int) casts just below throw
                    // InvalidOperationException when either is missing, which stops the sync
                    // before any local write and sends it to the catch.
                    int? userId = response.UserId;
                    int? memberId = response.MemberId;

                    // API Transaction Errors
                    SettingsStateModel.SyncUserId = (int)userId;
                    SettingsStateModel.SyncMemberId = (int)memberId;
                    SettingsStateModel.SyncHasErrors = response.HasErrors;
                    SettingsStateModel.SyncErrorResponse = response.ErrorResponse;

                    // The four SettingsStateModel fields are assigned before this check, so they
                    // keep the reply's error state even though the throw ends the sync. The throw
                    // is caught by this method's own catch, so HandleErrorScenarios receives the
                    // message, the caller gets null, and no table has been written yet.
                    if (SettingsStateModel.SyncHasErrors == true)
                    {
                        Console.WriteLine($"DATASYNC TEST:: Errors");
                        throw new Exception(@$"API Response Error: {SettingsStateModel.SyncErrorResponse}");
                    }

                    // Each reply list is converted through CorrectModelData using the reply's user
                    // and member ids. The results are held in locals and only written by
                    // UpdateData further down, after the user settings pass.
                    List<Database.Models.Attendance> attendances = this.CorrectModelData<Database.Models.Attendance>(response.Attendances, userId, memberId);
                    List<Database.Models.Caliber> calibars = this.CorrectModelData<Database.Models.Caliber>(response.Calibers, userId, memberId);
                    List<Database.Models.CaliberTypes> calibarTypes = this.CorrectModelData<Database.Models.CaliberTypes>(response.CaliberTypes, userId, memberId);
                    List<Database.Models.AmmunitionCategories> ammunitionCategories = this.CorrectModelData<Database.Models.AmmunitionCategories>(response.AmmunitionCategories, userId, memberId);
                    List<Database.Models.Ammunition> ammunition = this.CorrectModelData<Database.Models.Ammunition>(response.Ammunition, userId, memberId);
                    List<Database.Models.WalletTransactionHistory> walletTransactions = this.CorrectModelData<Database.Models.WalletTransactionHistory>(response.WalletTransactionHistories, userId, memberId);
                    List<Database.Models.SalesDataHistory> salesData = this.CorrectModelData<Database.Models.SalesDataHistory>(response.SalesDataHistories, userId, memberId);
                    List<Database.Models.AttendanceHistory> attendanceHistories = this.CorrectModelData<Database.Models.AttendanceHistory>(response.AttendanceHistories, userId, memberId);
                    List<Database.Models.AttendanceStatusType> attendanceStatusTypes = this.CorrectModelData<Database.Models.AttendanceStatusType>(response.AttendanceStatusTypes, userId, memberId);

                    // Before Members are converted, each returned member is compared with
                    // CompareRecordChanged against the local Members row with the same MemberId,
                    // costing one database query per member. When the comparison returns false,
                    // CorrectNumber is cleared on the reply object itself, so the flag travels
                    // into the CorrectModelData call on the next step.
                    foreach (var m in response.Members)
                    {
                        bool isNewer = await database.CompareRecordChanged<Database.Models.Members>(m.ModifiedDateUtc, "Members", "MemberId", m.MemberId);
                        if (isNewer == false)
                            m.CorrectNumber = false;
                    }

                    List<Database.Models.Members> members = this.CorrectModelData<Database.Models.Members>(response.Members, userId, memberId);
                    List<Database.Models.MemberCategories> memberCategories = this.CorrectModelData<Database.Models.MemberCategories>(response.MemberCategories, userId, memberId);
                    List<Database.Models.Target> targets = this.CorrectModelData<Database.Models.Target>(response.Targets, userId, memberId);
                    List<Database.Models.UserRoles> roles = this.CorrectModelData<Database.Models.UserRoles>(response.UserRoles, userId, memberId);
                    List<Database.Models.WeaponCategory> weaponCategories = this.CorrectModelData<Database.Models.WeaponCategory>(response.WeaponCategories, userId, memberId);
                    List<Database.Models.WeaponTypes> weaponTypes = this.CorrectModelData<Database.Models.WeaponTypes>(response.WeaponTypes, userId, memberId);
                    List<Database.Models.UserTagTypes> userTagTypes = this.CorrectModelData<Database.Models.UserTagTypes>(response.UserTagTypes, userId, memberId);
                    List<Database.Models.UserTags> userTags = this.CorrectModelData<Database.Models.UserTags>(response.UserTags, userId, memberId);
                    List<Database.Models.Weapons> weapons = this.CorrectModelData<Database.Models.Weapons>(response.Weapons, userId, memberId);
                    
                    List<Database.Models.WeaponsHandoutHistory> weaponsHandoutHistory = this.CorrectModelData<Database.Models.WeaponsHandoutHistory>(response.WeaponHandoutHistories, userId, memberId);
                    List<Database.Models.CanteenItems> canteenItems = this.CorrectModelData<Database.Models.CanteenItems>(response.CanteenItems, userId, memberId);
                    List<Database.Models.IntroduceeRegister> introduceeRegisters = this.CorrectModelData<Database.Models.IntroduceeRegister>(response.IntroduceeRegisters, userId, memberId);
                    List<Database.Models.SytarexTypes> sytarexTypes = this.CorrectModelData<Database.Models.SytarexTypes>(response.SytarexTypes, userId, memberId);
                    List<Database.Models.SytarexCards> sytarexCards = this.CorrectModelData<Database.Models.SytarexCards>(response.SytarexCards, userId, memberId);
                    List<Database.Models.SytarexResults> sytarexResults = this.CorrectModelData<Database.Models.SytarexResults>(response.SytarexResults, userId, memberId);
                    List<Database.Models.Setting> settings = this.CorrectModelData<Database.Models.Setting>(response.Settings, userId, memberId);
                    // Unlike the other tables, user settings are built by hand, because each row's
                    // value is converted according to the RawValueType of its Setting.
                    List<Database.Models.UserSettings> userSettings = new List<UserSettings>();

                    foreach (UserSettings us in response.UserSettings)
                    {
                        
                        // A row without its own UserId takes the reply's userId. If both are null,
                        // the (int) cast when building settingItem throws and the whole sync ends
                        // in the catch.
                        int? _userId = (us.UserId == null) ? userId : us.UserId;
                        int _settingId = us.SettingId;
                        

                        // The lookup uses the local Settings table, which still holds the settings
                        // from before this reply because Settings is written further down. A
                        // missing Setting makes setting null, every ?. comparison below is then
                        // false, and the row keeps its incoming RawValue fields unchanged.
                        Setting setting = await database!.GetRecordByDoubleKeyAsync<Setting>("Settings", "SettingId", _settingId);

                        if (setting?.RawValueType == "BOOL")
                        {
                            bool itemValue = false;

                            // Matching is exact and case-sensitive. Only the twelve spellings
                            // listed are recognised, and anything else, such as "True", "1" or a
                            // null string, leaves itemValue at its false default. Example: "On"
                            // gives true, "ON" gives false.
                            switch (us.RawValueString)
                            {
                                case "TRUE":
                                    itemValue = true;
                                    break;
                                case "true":
                                    itemValue = true;
                                    break;
                                case "yes":
                                    itemValue = true;
                                    break;
                                case "Yes":
                                    itemValue = true;
                                    break;
                                case "on":
                                    itemValue = true;
                                    break;
                                case "On":
                                    itemValue = true;
                                    break;
                                case "FALSE":
                                    itemValue = false;
                                    break;
                                case "false":
                                    itemValue = false;
                                    break;
                                case "no":
                                    itemValue = false;
                                    break;
                                case "No":
                                    itemValue = false;
                                    break;
                                case "off":
                                    itemValue = false;
                                    break;
                                case "Off":
                                    itemValue = false;
                                    break;
                            }
                            // RawValueBool is overwritten for every BOOL setting, so a value the
                            // reply placed there is replaced by what the string says.
                            us.RawValueBool = itemValue;
                        }
                        else if (setting?.RawValueType == "TEXT" || setting?.RawValueType == "LIST")
                        {
                            // Interpolation turns a null RawValueString into an empty string and
                            // leaves other text as it is, so TEXT and LIST rows never carry a null
                            // string forward.
                            string itemValue = $"{us.RawValueString}";
                            us.RawValueString = itemValue;
                        }
                        else if (setting?.RawValueType == "INT")
                        {
                            // int.Parse uses the current culture and throws on null, empty,
                            // non-numeric or out-of-range text, which aborts the whole sync
                            // through the catch. Example: "12" gives 12, while "12.5" throws
                            // FormatException.
                            int itemValue = int.Parse(us.RawValueString);
                            us.RawValueInt = itemValue;
                        }

                        // A new UserSettings object receives only the listed fields, so anything
                        // else on the reply object, including IsDeleted, is not carried over.
                        UserSettings settingItem = new UserSettings
                        {
                            SettingId = us.SettingId,
                            UserId = (int)_userId,
                            RawValueBool = us.RawValueBool,
                            RawValueInt = us.RawValueInt,
                            RawValueString = us.RawValueString,
                            RawValueTimestamp = us.RawValueTimestamp,
                            ModifiedDateUtc = us.ModifiedDateUtc,
                        };
                        userSettings.Add(settingItem);
                    }

                    // Second pass over the converted rows: each one is checked again against local
                    // Settings, flagged IsDeleted when its Setting is absent, and then passed to
                    // SaveUserSettingResponse one at a time. The check uses Settings as they stood
                    // before this reply, because that table is written only later.
                    foreach (var e in userSettings)
                    {
                        // VALIDATE IF SETTING DOES NOT EXIST ANYMORE
                        Setting setting = await database!.GetRecordByDoubleKeyAsync<Setting>("Settings", "SettingId", e.SettingId);
                        if (setting == null)
                        {
                            e.IsDeleted = true;
                        }

                        // VALIDATE IF USER SETTING ALREADY HAS A RECENT ANSWER
                        await database.SaveUserSettingResponse(e);
                    }

                    // Tables are written one at a time in this order, each await finishing before
                    // the next table starts. An exception from any table stops the remaining
                    // writes and skips the claims and the LastSync update.
                    await UpdateData(attendances, "Attendances");
                    await UpdateData(calibars, "Calibers");
                    await UpdateData(calibarTypes, "CaliberTypes");
                    await UpdateData(ammunitionCategories, "AmmunitionCategories");
                    await UpdateData(ammunition, "Ammunition");
                    // WALLET TRANSACTIONH HISTORY EXCLUDED FOR HERE FOR PERFORMANCE REASONS!
                    await UpdateData(salesData, "SalesDataHistory");
                    await UpdateData(attendanceHistories, "AttendanceHistory");
                    await UpdateData(attendanceStatusTypes, "AttendanceStatusTypes");
                    await UpdateData(members, "Members");
                    await UpdateData(memberCategories, "MemberCategories");
                    await UpdateData(targets, "Targets");
                    await UpdateData(roles, "UserRoles");
                    await UpdateData(weaponCategories, "WeaponCategories");
                    await UpdateData(weaponTypes, "WeaponTypes");
                    await UpdateData(userTagTypes, "UserTagTypes");
                    await UpdateData(userTags, "UserTags");
                    await UpdateData(weapons, "Weapons");
                    await UpdateData(weaponsHandoutHistory, "WeaponsHandoutHistory");
                    await UpdateData(canteenItems, "CanteenItems");
                    await UpdateData(introduceeRegisters, "IntroduceeRegister");
                    await UpdateData(sytarexTypes, "SytarexTypes");
                    await UpdateData(sytarexCards, "SytarexCards");
                    await UpdateData(sytarexResults, "SytarexResults");
                    await UpdateData(settings, "Settings");

                    // Make sure to claim all attendances!
                    database.UpdateAttendanceWhereNoUserIdOrMemberId((int)userId, (int)memberId);

                    // Both wallet calls run only after every table has been written, and the claim
                    // uses the ids returned by the reply. UpdateWalletTransactionsAndPaymentCombo
                    // takes no arguments and runs after the claim.
                    await database.ClaimAllWalletTransactions((int)userId, (int)memberId);
                    await database.UpdateWalletTransactionsAndPaymentCombo();

                    // LastSync is saved last, from saveTime formatted to whole seconds with a
                    // space between date and time, so milliseconds are dropped and the stored text
                    // differs from the pattern sent in the request. Because it is written only on
                    // this success path, an earlier throw leaves the previous value stored.
                    await database.SaveSettingInt("LastSync", $"{saveTime.ToString("yyyy-MM-dd HH:mm:ss")}");
                    // Returns the raw reply text, not the deserialized results.
                    return request.ApiResponse;
                }

                // Reached only when the reply equals NotAvailableState; no local data and no
                // LastSync have changed.
                return null;
            }
            catch (Exception error)
            {
                // Errors, including the API error thrown above and any failed cast or parse, go to
                // HandleErrorScenarios, whose result is ignored. The caller sees null, the same as
                // in the NotAvailableState case.
                await HandleErrorScenarios(error);
                return null;
            }
        }


        /// <summary>
        /// Same round trip as DataSync, with these differences: Members are read in one call rather
        /// than by offset, LastSync is sent using the default ToString format, members skip the
        /// CompareRecordChanged check but have empty MemberNumber values turned into null, and the
        /// reply text is wrapped in a DataSyncResponse. Returns null on NotAvailableState or on any
        /// exception.
        /// </summary>
        async Task<DataSyncResponse?> IClient.SynchronizeDataPush()
        {
            try
            {
                // Local time here instead of UtcNow; the value is still taken before any reads and
                // stored as LastSync at the end.
                DateTime saveTime = DateTime.Now;
                // Created up front but filled and returned only on success; both null paths
                // discard it.
                DataSyncResponse apiResponse = new DataSyncResponse();

                // LastSync.ToString() uses the current culture's default date and time pattern, so
                // the sent text depends on machine settings, unlike the fixed pattern in DataSync.
                // Members here come from a single query with no offset loop.
                Data data = new Data
                {
                    LastSync = LastSync.ToString(),

                    // --- ALL TABLES HERE ---

                    Attendances = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Attendance>("Attendances", "ModifiedDateUtc", LastSync),
                    Calibers = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Caliber>("Calibers", "ModifiedDateUtc", LastSync),
                    CaliberTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<CaliberTypes>("CaliberTypes", "ModifiedDateUtc", LastSync),
                    AmmunitionCategories = await database.GetAllRecordsChangedAfterDeltaSyncAsync<AmmunitionCategories>("AmmunitionCategories", "ModifiedDateUtc", LastSync),
                    Ammunition = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Ammunition>("Ammunition", "ModifiedDateUtc", LastSync),
                    WalletTransactionHistory = await database.GetAllRecordsChangedAfterDeltaSyncAsync<WalletTransactionHistory>("WalletTransactionHistory", "ModifiedDateUtc", LastSync),
                    SalesDataHistory = await database.GetAllRecordsChangedAfterDeltaSyncAsync<SalesDataHistory>("SalesDataHistory", "ModifiedDateUtc", LastSync),
                    AttendanceHistory = await database.GetAllRecordsChangedAfterDeltaSyncAsync<AttendanceHistory>("AttendanceHistory", "ModifiedDateUtc", LastSync),
                    AttendanceStatusTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<AttendanceStatusType>("AttendanceStatusTypes", "ModifiedDateUtc", LastSync),
                    Members = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Members>("Members", "ModifiedDateUtc", LastSync),
                    MemberCategories = await database.GetAllRecordsChangedAfterDeltaSyncAsync<MemberCategories>("MemberCategories", "ModifiedDateUtc", LastSync),
                    Targets = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Target>("Targets", "ModifiedDateUtc", LastSync),
                    UserRoles = await database.GetAllRecordsChangedAfterDeltaSyncAsync<UserRoles>("UserRoles", "ModifiedDateUtc", LastSync),
                    WeaponCategories = await database.GetAllRecordsChangedAfterDeltaSyncAsync<WeaponCategory>("WeaponCategories", "ModifiedDateUtc", LastSync),
                    WeaponTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<WeaponTypes>("WeaponTypes", "ModifiedDateUtc", LastSync),
                    UserTagTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<UserTagTypes>("UserTagTypes", "ModifiedDateUtc", LastSync),
                    UserTags = await database.GetAllRecordsChangedAfterDeltaSyncAsync<UserTags>("UserTags", "ModifiedDateUtc", LastSync),
                    Weapons = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Weapons>("Weapons", "ModifiedDateUtc", LastSync),
                    WeaponsHandoutHistory = await database.GetAllRecordsChangedAfterDeltaSyncAsync<WeaponsHandoutHistory>("WeaponsHandoutHistory", "ModifiedDateUtc", LastSync),
                    CanteenItems = await database.GetAllRecordsChangedAfterDeltaSyncAsync<CanteenItems>("CanteenItems", "ModifiedDateUtc", LastSync),
                    IntroduceeRegister = await database.GetAllRecordsChangedAfterDeltaSyncAsync<IntroduceeRegister>("IntroduceeRegister", "ModifiedDateUtc", LastSync),
                    SytarexTypes = await database.GetAllRecordsChangedAfterDeltaSyncAsync<SytarexTypes>("SytarexTypes", "ModifiedDateUtc", LastSync),
                    SytarexCards = await database.GetAllRecordsChangedAfterDeltaSyncAsync<SytarexCards>("SytarexCards", "ModifiedDateUtc", LastSync),
                    SytarexResults = await database.GetAllRecordsChangedAfterDeltaSyncAsync<SytarexResults>("SytarexResults", "ModifiedDateUtc", LastSync),
                    Settings = await database.GetAllRecordsChangedAfterDeltaSyncAsync<Setting>("Settings", "ModifiedDateUtc", LastSync),
                    UserSettings = await database.GetAllRecordsChangedAfterDeltaSyncAsync<UserSettings>("UserSettings", "ModifiedDateUtc", LastSync),

                };

                // Same endpoint as DataSync, so the reply has the same DeltaSyncResults shape.
                ApiRequest request = await CallApi(HttpMethod.Post, "DataSync/V2", data);

                if (!request.ApiResponse.Equals(NotAvailableState))
                {
                    DeltaSyncResults response = System.Text.Json.JsonSerializer.Deserialize<DeltaSyncResults>(request.ApiResponse);

                    // As in DataSync, a null body or a missing user or member id makes the code
                    // below throw, and the push ends in the catch before any local write.
                    int? userId = response.UserId;
                    int? memberId = response.MemberId;

                    // API Transaction Errors
                    SettingsStateModel.SyncUserId = (int)userId;
                    SettingsStateModel.SyncMemberId = (int)memberId;
                    SettingsStateModel.SyncHasErrors = response.HasErrors;
                    SettingsStateModel.SyncErrorResponse = response.ErrorResponse;

                    // Error fields stay set when HasErrors causes the throw, and no table has been
                    // written at that point.
                    if (SettingsStateModel.SyncHasErrors == true)
                    {
                        Console.WriteLine($"DATASYNC TEST:: Errors");
                        throw new Exception(@$"API Response Error: {SettingsStateModel.SyncErrorResponse}");
                    }

                    List<Database.Models.Attendance> attendances = this.CorrectModelData<Database.Models.Attendance>(response.Attendances, userId, memberId);
                    List<Database.Models.Caliber> calibars = this.CorrectModelData<Database.Models.Caliber>(response.Calibers, userId, memberId);
                    List<Database.Models.CaliberTypes> calibarTypes = this.CorrectModelData<Database.Models.CaliberTypes>(response.CaliberTypes, userId, memberId);
                    List<Database.Models.AmmunitionCategories> ammunitionCategories = this.CorrectModelData<Database.Models.AmmunitionCategories>(response.AmmunitionCategories, userId, memberId);
                    List<Database.Models.Ammunition> ammunition = this.CorrectModelData<Database.Models.Ammunition>(response.Ammunition, userId, memberId);
                    List<Database.Models.WalletTransactionHistory> walletTransactions = this.CorrectModelData<Database.Models.WalletTransactionHistory>(response.WalletTransactionHistories, userId, memberId);
                    List<Database.Models.SalesDataHistory> salesData = this.CorrectModelData<Database.Models.SalesDataHistory>(response.SalesDataHistories, userId, memberId);
                    List<Database.Models.AttendanceHistory> attendanceHistories = this.CorrectModelData<Database.Models.AttendanceHistory>(response.AttendanceHistories, userId, memberId);
                    List<Database.Models.AttendanceStatusType> attendanceStatusTypes = this.CorrectModelData<Database.Models.AttendanceStatusType>(response.AttendanceStatusTypes, userId, memberId);
                    List<Database.Models.Members> members = this.CorrectModelData<Database.Models.Members>(response.Members, userId, memberId);

                    // Runs on the converted Database.Models.Members list after CorrectModelData,
                    // so it changes what UpdateData writes. A MemberNumber of exactly "" becomes
                    // null, while null, non-empty and whitespace-only values are left as they are.
                    foreach (var v in members)
                    {
                        if (v.MemberNumber == "")
                            v.MemberNumber = null;
                    }
                   
                    List<Database.Models.MemberCategories> memberCategories = this.CorrectModelData<Database.Models.MemberCategories>(response.MemberCategories, userId, memberId);
                    List<Database.Models.Target> targets = this.CorrectModelData<Database.Models.Target>(response.Targets, userId, memberId);
                    List<Database.Models.UserRoles> roles = this.CorrectModelData<Database.Models.UserRoles>(response.UserRoles, userId, memberId);
                    List<Database.Models.WeaponCategory> weaponCategories = this.CorrectModelData<Database.Models.WeaponCategory>(response.WeaponCategories, userId, memberId);
                    List<Database.Models.WeaponTypes> weaponTypes = this.CorrectModelData<Database.Models.WeaponTypes>(response.WeaponTypes, userId, memberId);
                    List<Database.Models.UserTagTypes> userTagTypes = this.CorrectModelData<Database.Models.UserTagTypes>(response.UserTagTypes, userId, memberId);
                    List<Database.Models.UserTags> userTags = this.CorrectModelData<Database.Models.UserTags>(response.UserTags, userId, memberId);
                    List<Database.Models.Weapons> weapons = this.CorrectModelData<Database.Models.Weapons>(response.Weapons, userId, memberId);
                    List<Database.Models.WeaponsHandoutHistory> weaponsHandoutHistory = this.CorrectModelData<Database.Models.WeaponsHandoutHistory>(response.WeaponHandoutHistories, userId, memberId);
                    List<Database.Models.CanteenItems> canteenItems = this.CorrectModelData<Database.Models.CanteenItems>(response.CanteenItems, userId, memberId);
                    List<Database.Models.IntroduceeRegister> introduceeRegisters = this.CorrectModelData<Database.Models.IntroduceeRegister>(response.IntroduceeRegisters, userId, memberId);
                    List<Database.Models.SytarexTypes> sytarexTypes = this.CorrectModelData<Database.Models.SytarexTypes>(response.SytarexTypes, userId, memberId);
                    List<Database.Models.SytarexCards> sytarexCards = this.CorrectModelData<Database.Models.SytarexCards>(response.SytarexCards, userId, memberId);
                    List<Database.Models.SytarexResults> sytarexResults = this.CorrectModelData<Database.Models.SytarexResults>(response.SytarexResults, userId, memberId);
                    List<Database.Models.Setting> settings = this.CorrectModelData<Database.Models.Setting>(response.Settings, userId, memberId);
                    List<Database.Models.UserSettings> userSettings = new List<UserSettings>();

                    foreach (UserSettings us in response.UserSettings)
                    {

                        // A missing row UserId falls back to the reply's userId; if both are null,
                        // the cast when building settingItem throws and ends the push.
                        int? _userId = (us.UserId == null) ? userId : us.UserId;
                        int _settingId = us.SettingId;


                        // Looks up settings already stored locally, before this reply's Settings
                        // are written. An unknown SettingId leaves the row's values unconverted.
                        Setting setting = await database!.GetRecordByDoubleKeyAsync<Setting>("Settings", "SettingId", _settingId);

                        if (setting?.RawValueType == "BOOL")
                        {
                            bool itemValue = false;

                            // The same twelve exact, case-sensitive spellings are recognised; any
                            // other value, including null, yields false.
                            switch (us.RawValueString)
                            {
                                case "TRUE":
                                    itemValue = true;
                                    break;
                                case "true":
                                    itemValue = true;
                                    break;
                                case "yes":
                                    itemValue = true;
                                    break;
                                case "Yes":
                                    itemValue = true;
                                    break;
                                case "on":
                                    itemValue = true;
                                    break;
                                case "On":
                                    itemValue = true;
                                    break;
                                case "FALSE":
                                    itemValue = false;
                                    break;
                                case "false":
                                    itemValue = false;
                                    break;
                                case "no":
                                    itemValue = false;
                                    break;
                                case "No":
                                    itemValue = false;
                                    break;
                                case "off":
                                    itemValue = false;
                                    break;
                                case "Off":
                                    itemValue = false;
                                    break;
                            }
                            us.RawValueBool = itemValue;
                        }
                        else if (setting?.RawValueType == "TEXT" || setting?.RawValueType == "LIST")
                        {
                            // A null string becomes empty through interpolation; other text is
                            // kept unchanged.
                            string itemValue = $"{us.RawValueString}";
                            us.RawValueString = itemValue;
                        }
                        else if (setting?.RawValueType == "INT")
                        {
                            // Unparseable or out-of-range text throws, which aborts the push
                            // before any table is written.
                            int itemValue = int.Parse(us.RawValueString);
                            us.RawValueInt = itemValue;
                        }

                        UserSettings settingItem = new UserSettings
                        {
                            SettingId = us.SettingId,
                            UserId = (int)_userId,
                            RawValueBool = us.RawValueBool,
                            RawValueInt = us.RawValueInt,
                            RawValueString = us.RawValueString,
                            RawValueTimestamp = us.RawValueTimestamp,
                            ModifiedDateUtc = us.ModifiedDateUtc,
                        };
                        userSettings.Add(settingItem);
                    }

                    // Each row is flagged IsDeleted when its Setting is not found locally, then
                    // saved individually through SaveUserSettingResponse.
                    foreach (var e in userSettings)
                    {
                        // VALIDATE IF SETTING DOES NOT EXIST ANYMORE
                        Setting setting = await database!.GetRecordByDoubleKeyAsync<Setting>("Settings", "SettingId", e.SettingId);
                        if (setting == null)
                        {
                            e.IsDeleted = true;
                        }

                        // VALIDATE IF USER SETTING ALREADY HAS A RECENT ANSWER
                        await database.SaveUserSettingResponse(e);
                    }

                    // Same write order as DataSync, one awaited table at a time; an exception
                    // stops the rest and leaves LastSync unchanged.
                    await UpdateData(attendances, "Attendances");
                    await UpdateData(calibars, "Calibers");
                    await UpdateData(calibarTypes, "CaliberTypes");
                    await UpdateData(ammunitionCategories, "AmmunitionCategories");
                    await UpdateData(ammunition, "Ammunition");
                    // WALLET TRANSACTIONH HISTORY EXCLUDED FOR HERE FOR PERFORMANCE REASONS!
                    await UpdateData(salesData, "SalesDataHistory");
                    await UpdateData(attendanceHistories, "AttendanceHistory");
                    await UpdateData(attendanceStatusTypes, "AttendanceStatusTypes");
                    await UpdateData(members, "Members");
                    await UpdateData(memberCategories, "MemberCategories");
                    await UpdateData(targets, "Targets");
                    await UpdateData(roles, "UserRoles");
                    await UpdateData(weaponCategories, "WeaponCategories");
                    await UpdateData(weaponTypes, "WeaponTypes");
                    await UpdateData(userTagTypes, "UserTagTypes");
                    await UpdateData(userTags, "UserTags");
                    await UpdateData(weapons, "Weapons");
                    await UpdateData(weaponsHandoutHistory, "WeaponsHandoutHistory");
                    await UpdateData(canteenItems, "CanteenItems");
                    await UpdateData(introduceeRegisters, "IntroduceeRegister");
                    await UpdateData(sytarexTypes, "SytarexTypes");
                    await UpdateData(sytarexCards, "SytarexCards");
                    await UpdateData(sytarexResults, "SytarexResults");
                    await UpdateData(settings, "Settings");

                    // Make sure to claim all attendances!
                    database.UpdateAttendanceWhereNoUserIdOrMemberId((int)userId, (int)memberId);

                    // The claims use the reply's ids and run only after all tables have been
                    // written.
                    await database.ClaimAllWalletTransactions((int)userId, (int)memberId);
                    await database.UpdateWalletTransactionsAndPaymentCombo();

                    // Stored with whole-second precision from local time, written only when every
                    // preceding step succeeded.
                    await database.SaveSettingInt("LastSync", $"{saveTime.ToString("yyyy-MM-dd HH:mm:ss")}");
                    

                    // Only Response is assigned on the wrapper, holding the raw reply text.
                    apiResponse.Response = request.ApiResponse;
                    return apiResponse;
                }

                // Reached when the reply equals NotAvailableState; nothing local has changed.
                return null;
            }
            catch (Exception error)
            {
                // The handler's result is ignored and the caller receives null, the same as the
                // NotAvailableState case.
                await HandleErrorScenarios(error);
                return null;
            }
        }
    }
}
