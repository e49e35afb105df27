/*
 * Mirrors records that changed on a sync server into the local database, one table at a time, over
 * a network stream. The requests share one shape: a Message with a type string and a JSON payload
 * is written, one reply is read, its Data is deserialized, and the connection is closed, so each
 * call opens its own connection and the calls run one after another.
 * GetAllRecordsFromTablesAfterSyncDate drives the flow. For a given table it fetches the changed
 * rows with a Get…List method and passes each row to the matching Save…Record method. Most Save
 * methods first look the row up locally to send an added-or-updated flag, then store the copy the
 * server sends back; IsNewerRecordsExistsAsync and GetMemberIdsWithUpdatedChangedDate are
 * standalone queries about what the server has changed.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using Message = PrinoVex.Communication.Models.Message;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        #region Delta Sync Workflow

        /// <summary>
        /// Determines whether newer records exists.
        /// </summary>
        /// <returns><c>true</c> if newer records exists; otherwise, <c>false</c>.</returns>
        /// <param name="member">Person requesting</param>
        public async Task<IsNewerRecordResponse> IsNewerRecordsExistsAsync(Person? member = null)
        {
            // The default response is what callers get when no sync has run yet or the connection
            // cannot be opened, so in those cases the method returns an object rather than null.
            IsNewerRecordResponse answer = new();

            // Without a current sync there is no last sync date to compare against, so the server
            // is not contacted at all.
            if (SyncHelper.CurrentSync == null) return answer;

            // The payload carries LastSyncDate under the key SyncDate. Casting the nullable value
            // to DateTime throws InvalidOperationException when it has no value, so CurrentSync
            // must hold a LastSyncDate before this is called. GlobalData.UserOnline is attached
            // here, which only a few requests in this class do.
            Message isNewerRecordsExistsRequest = new()
            {
                Type = "IsNewerRecordsExistsRequest",
                Data = JsonConvert.SerializeObject(new { SyncDate = (DateTime)SyncHelper.CurrentSync.LastSyncDate! }),
                UserOnline = GlobalData.UserOnline
            };

            // Stel verzoek op
            await OpenConnection();
            // OpenConnection can leave _client null or disconnected. This check returns the
            // default answer before anything is written, so a failed connect sends no request.
            if (_client == null || !_client.Connected) return answer;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, isNewerRecordsExistsRequest);

            // Exactly one reply message is read per request; the exchange here is one request and
            // one response on a fresh connection.
            Message? dataTableLogByDate = await ReadAsync(networkStream);
            // The server's JSON replaces the default answer outright, so the reply must carry Data
            // for this method to produce a result.
            answer = JsonConvert.DeserializeObject<IsNewerRecordResponse>(dataTableLogByDate!.Data)!;

            // The connection is closed only after the reply has been read, because the response
            // arrives on the same stream. The next request from this class opens a new connection.
            CloseConnection();
            return answer;
        }

        /// <summary>
        /// Stuurt een verzoek naar de server om te controleren welke leden er gewijzigde wijzigingsdatum hebben.
        /// </summary>
        public async Task<List<Communication.Models.MemberChangedDateResponse>> GetMemberIdsWithUpdatedChangedDate()
        {
            // An empty anonymous object serializes to "{}", so the request carries only its type
            // string and no filter. Any selection of members therefore happens on the server side.
            Message messageForClient = new Communication.Models.Message()
            {
                Type = "GetMemberIdsWithUpdatedChangedDate",
                Data = JsonConvert.SerializeObject(new { })
            };

            // Stel verzoek op
            await OpenConnection();
            // Returning an empty list instead of null on a failed connect lets callers loop over
            // the result without a null check.
            if (_client == null || !_client.Connected) return new List<Communication.Models.MemberChangedDateResponse>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, messageForClient);

            Message? dataTableLogByDate = await ReadAsync(networkStream);
            // The reply's Data is read as a JSON array of MemberChangedDateResponse items.
            List<Communication.Models.MemberChangedDateResponse>? result = JsonConvert.DeserializeObject<List<Communication.Models.MemberChangedDateResponse>>(dataTableLogByDate!.Data);

            CloseConnection();
            // A JSON null in the reply deserializes to null and is swapped for an empty list, so
            // the method never returns null.
            return result ?? new List<Communication.Models.MemberChangedDateResponse>();
        }

        #endregion


        #region GetFullTableMethods

        /// <summary>
        /// Syncs one table: it fetches the rows changed after syncDate, saves each one through its
        /// Save…Record round trip, and collects the results. The return type is dynamic because
        /// each case returns a list of a different element type, and an unknown tableName returns
        /// null. Rows are saved one at a time, each on its own connection. For example, if the
        /// server reports 3 changed calibers and the local save of the second returns 0, the method
        /// makes 4 round trips (one fetch and three saves) and returns a list of 2.
        /// </summary>
        public async Task<dynamic> GetAllRecordsFromTablesAfterSyncDate(string tableName, string syncDate)
        {
            // A null date falls back to 1000 days before now, which widens the fetch to about the
            // last 1000 days of changes. ToString and Convert.ToDateTime both use the current
            // culture, so the fallback string parses back in the next step.
            if (syncDate == null) syncDate = DateTime.Now.AddDays(-1000).ToString();
            // Any date string that Convert.ToDateTime accepts is normalised into the SQLite format
            // from GlobalData before it is sent. A string it cannot parse throws FormatException
            // here, before any request is made.
            syncDate = Convert.ToDateTime(syncDate).ToString(GlobalData.DateTimeFormatSQLite);

            // The switch compares strings exactly, so keys are case-sensitive and must match as
            // written; "attendance", for example, falls to the default and yields null. Several
            // keys differ from their model names: "MemberCategory" gives MemberCategories and
            // "WeaponType" gives WeaponTypes.
            switch (tableName)
            {
                // Each case has the same shape. It fetches the changed rows, runs one save round
                // trip per row, and keeps only the saves that returned a record, so the list can
                // be shorter than what the server sent.
                case "Attendance":
                    List<Database.Models.Attendance> attendanceList = new List<Database.Models.Attendance>();
                    // When the server cannot be reached, the fetch yields an empty list, the loop
                    // runs zero times, and an empty attendance list is returned rather than null.
                    var atts = await GetAttendanceListAfterSyncDate(syncDate);
                    foreach (var att in atts)
                    {
                        // SaveAttendanceRecord returns the record as stored locally, so this list
                        // holds local copies rather than the fetched objects.
                        var result = await SaveAttendanceRecord(att);
                        if (result != null) attendanceList.Add(result);
                    }
                    return attendanceList;
                case "Caliber":
                    List<Caliber> caliberList = new List<Caliber>();
                    // An empty fetch, for example when no calibers changed since syncDate, skips
                    // the loop and returns an empty Caliber list.
                    var cals = await GetCaliberListAfterSyncDate(syncDate);
                    foreach (var cal in cals)
                    {
                        // Each save returns the server's copy of the caliber after it has been
                        // stored locally, or null when any step fails.
                        var result = await SaveCaliberRecord(cal);
                        if (result != null) caliberList.Add(result);
                    }
                    return caliberList;
                // The key "CaliberTypes" is plural and matches the model name, unlike "WeaponType"
                // further down.
                case "CaliberTypes":
                    List<CaliberTypes> caliberTypesList = new List<CaliberTypes>();
                    var caltypes = await GetCaliberTypesListAfterSyncDate(syncDate);
                    foreach (var caltype in caltypes)
                    {
                        var result = await SaveCaliberTypeRecord(caltype);
                        if (result != null) caliberTypesList.Add(result);
                    }
                    return caliberTypesList;
                // Ammunition categories are fetched and saved with their own request types,
                // separate from the "Ammunition" case that follows.
                case "AmmunitionCategories":
                    List<AmmunitionCategories> ammunitionCategoriesList = new List<AmmunitionCategories>();
                    var ammCats = await GetAmmunitionCategoryListAfterSyncDate(syncDate);
                    foreach (var ammCat in ammCats)
                    {
                        var result = await SaveAmmunitionCategoryRecord(ammCat);
                        if (result != null) ammunitionCategoriesList.Add(result);
                    }
                    return ammunitionCategoriesList;
                // Ammunition rows go through SaveAmmoRecord, whose name differs from the table
                // key, unlike most cases.
                case "Ammunition":
                    List<Ammunition> ammunitionList = new List<Ammunition>();
                    var ammos = await GetAmmunitionListAfterSyncDate(syncDate);
                    foreach (var ammo in ammos)
                    {
                        var result = await SaveAmmoRecord(ammo);
                        if (result != null) ammunitionList.Add(result);
                    }
                    return ammunitionList;
                // Attendance history is date-filtered like the attendance rows but is saved
                // through its own request type.
                case "AttendanceHistory":
                    List<AttendanceHistory> attendanceHistoryList = new List<AttendanceHistory>();
                    var attHistory = await GetAttendanceHistoryListAfterSyncDate(syncDate);
                    foreach (var attendanceHist in attHistory)
                    {
                        var result = await SaveAttendanceHistoryRecord(attendanceHist);
                        if (result != null) attendanceHistoryList.Add(result);
                    }
                    return attendanceHistoryList;
                // The key "AttendanceStatusType" selects rows that are saved through
                // SaveAttendanceTypeRecord; the element type is AttendanceStatusType in both the
                // fetch and the save.
                case "AttendanceStatusType":
                    List<AttendanceStatusType> attendanceTypeList = new List<AttendanceStatusType>();
                    var attTypes = await GetAttendanceStatusTypesListAfterSyncDate(syncDate);
                    foreach (var attendanceType in attTypes)
                    {
                        var result = await SaveAttendanceTypeRecord(attendanceType);
                        if (result != null) attendanceTypeList.Add(result);
                    }
                    return attendanceTypeList;
                // Only the singular key "MemberCategory" selects MemberCategories rows; passing
                // "MemberCategories" hits the default and returns null.
                case "MemberCategory":
                    List<MemberCategories> memberCategoryList = new List<MemberCategories>();
                    var memberCats = await GetMemberCategoryListAfterSyncDate(syncDate);
                    foreach (var memberCat in memberCats)
                    {
                        var result = await SaveMemberCategoryRecord(memberCat);
                        if (result != null) memberCategoryList.Add(result);
                    }
                    return memberCategoryList;
                // Targets follow the standard fetch-then-save shape with no extra filtering.
                case "Target":
                    List<Target> targetList = new List<Target>();
                    var targets = await GetTargetListAfterSyncDate(syncDate);
                    foreach (var target in targets)
                    {
                        var result = await SaveTargetRecord(target);
                        if (result != null) targetList.Add(result);
                    }
                    return targetList;
                // User role saves carry GlobalData.UserOnline in their request, as built in
                // SaveUserRolesRecord.
                case "UserRoles":
                    List<UserRoles> userRolesList = new List<UserRoles>();
                    var userrols = await GetUserRolesListAfterSyncDate(syncDate);
                    foreach (var usrr in userrols)
                    {
                        var result = await SaveUserRolesRecord(usrr);
                        if (result != null) userRolesList.Add(result);
                    }
                    return userRolesList;
                // The key "WeaponCategory" matches the model name, so no translation is needed
                // here.
                case "WeaponCategory":
                    List<WeaponCategory> weaponCategoryList = new List<WeaponCategory>();
                    var weaponCat = await GetWeaponCategoryListAfterSyncDate(syncDate);
                    foreach (var weapCat in weaponCat)
                    {
                        var result = await SaveWeaponCategoryRecord(weapCat);
                        if (result != null) weaponCategoryList.Add(result);
                    }
                    return weaponCategoryList;
                // "WeaponType" is the key for WeaponTypes rows; the plural form is not matched.
                case "WeaponType":
                    List<WeaponTypes> weaponTypeList = new List<WeaponTypes>();
                    var types = await GetWeaponTypesListAfterSyncDate(syncDate);
                    foreach (var type in types)
                    {
                        var result = await SaveWeaponTypeRecord(type);
                        if (result != null) weaponTypeList.Add(result);
                    }
                    return weaponTypeList;
                // User tag types are date-filtered, while the "UserTags" case below is not.
                case "UserTagTypes":
                    List<UserTagTypes> userTagTypeList = new List<UserTagTypes>();
                    var tagTypes = await GetUserTagTypesListAfterSyncDate(syncDate);
                    foreach (var tagType in tagTypes)
                    {
                        var result = await SaveUserTagTypeRecord(tagType);
                        if (result != null) userTagTypeList.Add(result);
                    }
                    return userTagTypeList;
                // This case ignores syncDate. GetUserTagList asks for the full list every time, so
                // each sync runs one save round trip per tag, whether or not the tag changed.
                case "UserTags":
                    List<UserTags> userTagList = new List<UserTags>();
                    var tags = await GetUserTagList();
                    foreach (var tag in tags)
                    {
                        var result = await SaveUserTagRecord(tag);
                        if (result != null) userTagList.Add(result);
                    }
                    return userTagList;
                // Weapon saves return a SaveWeaponResponse wrapper, and only its Weapons part is
                // collected. A response without Weapons is therefore left out of the list.
                case "Weapons":
                    List<Weapons> weaponsList = new List<Weapons>();
                    var weap = await GetWeaponListAfterSyncDate(syncDate);
                    foreach (var type in weap)
                    {
                        var result = await SaveWeaponRecord(type);
                        if (result?.Weapons != null) weaponsList.Add(result.Weapons);
                    }
                    return weaponsList;
                case "CanteenItems":
                    List<CanteenItems> canteenItemsList = new List<CanteenItems>();
                    var items = await GetCanteenItemListAfterSyncDate(syncDate);
                    foreach (var item in items)
                    {
                        var result = await SaveCanteenItemRecord(item);
                        if (result != null) canteenItemsList.Add(result);
                    }
                    return canteenItemsList;
                // Handout history also ignores syncDate and fetches the full list each time, so
                // every entry is sent back through a save.
                case "WeaponsHandoutHistory":
                    List<WeaponsHandoutHistory> weaponsHandoutHistoryList = new List<WeaponsHandoutHistory>();
                    var weapH = await GetWeaponHandoutHistoryList();
                    foreach (var wHistory in weapH)
                    {
                        var result = await SaveWeaponHandoutHistoryRecord(wHistory);
                        // The SaveWeaponHandoutHistoryResponse wrapper is unwrapped to its
                        // WeaponHandoutHistory entry, and a wrapper without one is left out.
                        if (result?.WeaponHandoutHistory != null) weaponsHandoutHistoryList.Add(result.WeaponHandoutHistory);
                    }
                    return weaponsHandoutHistoryList;
                // Introducee register rows are date-filtered and their saves attach
                // GlobalData.UserOnline.
                case "IntroduceeRegister":
                    List<IntroduceeRegister> introduceeRegisterList = new List<IntroduceeRegister>();
                    var introduers = await GetIntroduceeRegisterListAfterSyncDate(syncDate);
                    foreach (var introduce in introduers)
                    {
                        var result = await SaveIntroduceeRegisterRecord(introduce);
                        if (result != null) introduceeRegisterList.Add(result);
                    }
                    return introduceeRegisterList;
                // The three Sytarex keys share the same date-filtered fetch-and-save shape, each
                // with its own type and save method.
                case "SytarexTypes":
                    List<SytarexTypes> sytarexTypesList = new List<SytarexTypes>();
                    var iccs = await GetSytarexTypesListAfterSyncDate(syncDate);
                    foreach (var sytarex in iccs)
                    {
                        var result = await SaveSytarexTypeRecord(sytarex);
                        if (result != null) sytarexTypesList.Add(result);
                    }
                    return sytarexTypesList;
                // Sytarex cards use the plural key "SytarexCards", matching the model name.
                case "SytarexCards":
                    List<SytarexCards> sytarexCardsList = new List<SytarexCards>();
                    var card = await GetSytarexCardsListAfterSyncDate(syncDate);
                    foreach (var one in card)
                    {
                        var result = await SaveSytarexCardRecord(one);
                        if (result != null) sytarexCardsList.Add(result);
                    }
                    return sytarexCardsList;
                // Sytarex results come from GetSytarexResultListAfterSyncDate and are saved one by
                // one like the other tables.
                case "SytarexResults":
                    List<SytarexResults> sytarexResultsList = new List<SytarexResults>();
                    var sytarexRes = await GetSytarexResultListAfterSyncDate(syncDate);
                    foreach (var res in sytarexRes)
                    {
                        var result = await SaveSytarexResultRecord(res);
                        if (result != null) sytarexResultsList.Add(result);
                    }
                    return sytarexResultsList;
                // Setting rows have no extra filtering, unlike UserSettings below.
                case "Setting":
                    List<Setting> settingsList = new List<Setting>();
                    var sets = await GetSettingListAfterSyncDate(syncDate);
                    foreach (var set in sets)
                    {
                        var result = await SaveSettingsRecord(set);
                        if (result != null) settingsList.Add(result);
                    }
                    return settingsList;
                // UserSettings is the only case that filters rows before saving. A row is skipped
                // when it is too old or when its member number is not known locally.
                case "UserSettings":
                    List<UserSettings> userSettingsList = new List<UserSettings>();
                    var _sets = await GetUserSettingListAfterSyncDate(syncDate);
                    foreach (var set in _sets)
                    {
                        // The comparison is strictly less-than, so a row changed exactly one year
                        // before now still passes. Anything older is dropped without contacting
                        // the server.
                        if (set.ChangedDate < DateTime.Now.AddYears(-1))
                            continue; // Sla instellingen over die ouder zijn dan een jaar, om te voorkomen dat we oude instellingen overschrijven van gebruikers die al lang niet meer actief zijn.

                        // The age check comes first, so old rows never cost a local lookup. A
                        // result of 0 from UserSettingsNumberExistAsync drops the row, and any
                        // other value lets it through to the save.
                        var exists = await UserSettingsNumberExistAsync(set.Number);
                        if (exists == 0) continue; // Skip deze instelling als het lidnummer niet bestaat
                        var result = await SaveUserSettingsRecord(set);
                        if (result != null) userSettingsList.Add(result);
                    }
                    return userSettingsList;
                // Unknown table names return null rather than an empty list, so callers have to
                // tell "no such table" apart from "nothing changed".
                default:
                    return null;
            }
        }

        #endregion

        #region DB Methodes
        /// <summary>
        /// Sends one attendance record to the server with an added-or-updated flag and stores the
        /// copy the server returns. It returns null when the connection fails, when the server
        /// answers with no record, or when the local save returns null; otherwise it returns the
        /// locally saved record.
        /// </summary>
        public async Task<Attendance?> SaveAttendanceRecord(Database.Models.Attendance attendance)
        {
            // Controleer eerst of record bestaat
            Database.Models.Attendance? rec = await Database.Queries.Queries.GetAttendanceItemById((int)attendance.Id);
            // The flag reflects the local database, not the server: a row found by Id is sent as
            // SaveResult.Updated and a missing row as SaveResult.Added. The Id is cast to int for
            // the lookup.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            // Newtonsoft takes JSON keys from the anonymous member names, so the body is
            // {"attendance": …, "result": flag}. Renaming a member changes what the server
            // receives.
            Message message = new Message()
            {
                Type = "SaveAttendanceRecord",
                Data = JsonConvert.SerializeObject(new { attendance = attendance, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            // The lookup and flag are computed before connecting, so a failed connect still costs
            // one local query but sends nothing.
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            // The server's reply, not the input, is what gets stored, so any values the server
            // changed end up in the local copy.
            Database.Models.Attendance createdRecord = JsonConvert.DeserializeObject<Database.Models.Attendance?>(response!.Data)!;

            // A JSON null reply skips the local write entirely.
            if (createdRecord != null)
            {
                // Here the query returns a record rather than a row count, so a null result, not
                // 0, marks a failed local save.
                Database.Models.Attendance savedRecord = await Database.Queries.Queries.SaveAttendance(createdRecord);
                if (savedRecord == null) return null;

                CloseConnection();
                // The locally stored record is returned, and it may differ from the attendance
                // that was passed in.
                return savedRecord;
            }

            CloseConnection();
            return null;
        }

        /// <summary>
        /// Runs the same round trip for a caliber. Here the local save returns a count, where 0
        /// means nothing was written.
        /// </summary>
        public async Task<Caliber?> SaveCaliberRecord(Caliber caliber)
        {
            // Controleer eerst of record bestaat
            Caliber? rec = await Database.Queries.Queries.GetCaliberById((int)caliber.Id);
            // An existing caliber with the same Id is sent as SaveResult.Updated; otherwise it is
            // sent as SaveResult.Added.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveCaliberRecord",
                Data = JsonConvert.SerializeObject(new { caliber = caliber, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            // The reply is deserialized as a nullable Caliber, so a JSON null gives null and the
            // local store is skipped.
            Caliber? createdRecord = JsonConvert.DeserializeObject<Caliber?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveCaliber(createdRecord);
                // A count of 0 from SaveCaliber is the failure case and makes the method return
                // null.
                if (savedRecord == 0) return null;

                CloseConnection();
                // The server's copy is returned rather than the count from SaveCaliber.
                return createdRecord;
            }

            CloseConnection();
            return null;
        }

        /// <summary>
        /// Sends caliber types under the JSON key "caliberType" and stores the server's reply
        /// through SaveCaliberTypes.
        /// </summary>
        public async Task<CaliberTypes?> SaveCaliberTypeRecord(CaliberTypes caliberType)
        {
            // Controleer eerst of record bestaat
            CaliberTypes? rec = await Database.Queries.Queries.GetCaliberTypesById((int)caliberType.Id);
            // The added-or-updated flag comes from GetCaliberTypesById on the local database.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveCaliberTypeRecord",
                Data = JsonConvert.SerializeObject(new { caliberType = caliberType, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            CaliberTypes? createdRecord = JsonConvert.DeserializeObject<CaliberTypes?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveCaliberTypes(createdRecord);
                // A count of 0 from SaveCaliberTypes means nothing was written, so null is
                // returned.
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }
            CloseConnection();
            return null;
        }

        /// <summary>
        /// Ammunition categories share the JSON key "category" with member and weapon categories,
        /// so only the message Type tells the three requests apart.
        /// </summary>
        public async Task<AmmunitionCategories?> SaveAmmunitionCategoryRecord(AmmunitionCategories category)
        {
            // Controleer eerst of record bestaat
            AmmunitionCategories? rec = await Database.Queries.Queries.GetAmmunitionCategoryById((int)category.Id);
            // The flag comes from GetAmmunitionCategoryById, using the category's Id cast to int.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveAmmunitionCategoryRecord",
                Data = JsonConvert.SerializeObject(new { category = category, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            AmmunitionCategories? createdRecord = JsonConvert.DeserializeObject<AmmunitionCategories?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveAmmunitionCategories(createdRecord);
                // A count of 0 from SaveAmmunitionCategories ends the method with null.
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// The JSON key is "ammunition" even though the parameter is named ammo, because the key
        /// comes from the anonymous member name.
        /// </summary>
        public async Task<Ammunition?> SaveAmmoRecord(Ammunition ammo)
        {
            // Controleer eerst of record bestaat
            Ammunition? rec = await Database.Queries.Queries.GetAmmunitionById((int)ammo.Id);
            // The local lookup uses GetAmmunitionById to choose between SaveResult.Updated and
            // SaveResult.Added.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveAmmoRecord",
                Data = JsonConvert.SerializeObject(new { ammunition = ammo, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            Ammunition? createdRecord = JsonConvert.DeserializeObject<Ammunition?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveAmmunition(createdRecord);
                // A count of 0 from SaveAmmunition means the server's copy was not stored, and
                // null is returned.
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Sends attendance history under the key "history" and stores the server's copy through
        /// SaveAttendanceHistory.
        /// </summary>
        public async Task<AttendanceHistory?> SaveAttendanceHistoryRecord(AttendanceHistory history)
        {
            // Controleer eerst of record bestaat
            AttendanceHistory? rec = await Database.Queries.Queries.GetAttendanceHistoryById((int)history.Id);
            // The flag comes from GetAttendanceHistoryById, so it reflects whether this device
            // already holds the entry.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveAttendanceHistoryRecord",
                Data = JsonConvert.SerializeObject(new { history = history, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            AttendanceHistory? createdRecord = JsonConvert.DeserializeObject<AttendanceHistory?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveAttendanceHistory(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Sends status types under the key "attendanceType" and looks them up with
        /// GetAttendanceStatusTypesById. The method name says AttendanceType while the model is
        /// AttendanceStatusType.
        /// </summary>
        public async Task<AttendanceStatusType?> SaveAttendanceTypeRecord(AttendanceStatusType attendanceType)
        {
            // Controleer eerst of record bestaat
            AttendanceStatusType? rec = await Database.Queries.Queries.GetAttendanceStatusTypesById((int)attendanceType.Id);
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveAttendanceTypeRecord",
                Data = JsonConvert.SerializeObject(new { attendanceType = attendanceType, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            AttendanceStatusType? createdRecord = JsonConvert.DeserializeObject<AttendanceStatusType?>(response!.Data);

            if (createdRecord != null)
            {
                // The server's status type is stored through SaveAttendanceStatusType, and a count
                // of 0 gives null.
                int savedRecord = await Database.Queries.Queries.SaveAttendanceStatusType(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Member categories also use the JSON key "category" and are looked up with
        /// GetMemberCategoriesById.
        /// </summary>
        public async Task<MemberCategories?> SaveMemberCategoryRecord(MemberCategories category)
        {
            // Controleer eerst of record bestaat
            MemberCategories? rec = await Database.Queries.Queries.GetMemberCategoriesById((int)category.Id);
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveMemberCategoryRecord",
                Data = JsonConvert.SerializeObject(new { category = category, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            MemberCategories? createdRecord = JsonConvert.DeserializeObject<MemberCategories?>(response!.Data);

            if (createdRecord != null)
            {
                // SaveMemberCategories stores the server's copy, and 0 ends with null.
                int savedRecord = await Database.Queries.Queries.SaveMemberCategories(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Sends targets under the key "target"; the flag comes from GetTargetById.
        /// </summary>
        public async Task<Target?> SaveTargetRecord(Target target)
        {
            // Controleer eerst of record bestaat
            Target? rec = await Database.Queries.Queries.GetTargetById((int)target.Id);
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveTargetRecord",
                Data = JsonConvert.SerializeObject(new { target = target, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            Target? createdRecord = JsonConvert.DeserializeObject<Target?>(response!.Data);

            if (createdRecord != null)
            {
                // A count of 0 from SaveTarget means the server's target was not written locally.
                int savedRecord = await Database.Queries.Queries.SaveTarget(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// User roles are one of the few saves that attach GlobalData.UserOnline to the message.
        /// The JSON key is "usrRol", spelled exactly as the anonymous member name.
        /// </summary>
        public async Task<UserRoles?> SaveUserRolesRecord(UserRoles usrRol)
        {
            // Controleer eerst of record bestaat
            UserRoles? rec = await Database.Queries.Queries.GetUserRolesById((int)usrRol.Id);
            // The flag comes from GetUserRolesById on the local database.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveUserRolesRecord",
                Data = JsonConvert.SerializeObject(new { usrRol = usrRol, result = id }),
                UserOnline = GlobalData.UserOnline
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            UserRoles? createdRecord = JsonConvert.DeserializeObject<UserRoles?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveUserRoles(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Weapon categories reuse the JSON key "category" and are told apart from the other
        /// category requests only by the Type "SaveWeaponCategoryRecord".
        /// </summary>
        public async Task<WeaponCategory?> SaveWeaponCategoryRecord(WeaponCategory category)
        {
            // Controleer eerst of record bestaat
            WeaponCategory? rec = await Database.Queries.Queries.GetWeaponCategoryById((int)category.Id);
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveWeaponCategoryRecord",
                Data = JsonConvert.SerializeObject(new { category = category, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            WeaponCategory? createdRecord = JsonConvert.DeserializeObject<WeaponCategory?>(response!.Data);

            if (createdRecord != null)
            {
                // SaveWeaponCategory stores the server's copy, and a count of 0 gives null.
                int savedRecord = await Database.Queries.Queries.SaveWeaponCategory(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Weapon types go under the key "type", the same key that user tag types use.
        /// </summary>
        public async Task<WeaponTypes?> SaveWeaponTypeRecord(WeaponTypes type)
        {
            // Controleer eerst of record bestaat
            WeaponTypes? rec = await Database.Queries.Queries.GetWeaponTypeById((int)type.Id);
            // The flag comes from GetWeaponTypeById.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveWeaponTypeRecord",
                Data = JsonConvert.SerializeObject(new { type = type, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            WeaponTypes? createdRecord = JsonConvert.DeserializeObject<WeaponTypes?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveWeaponType(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// User tag types use the key "type" and the lookup GetUserTagTypeById, and the server's
        /// reply is stored through SaveUserTagType.
        /// </summary>
        public async Task<UserTagTypes?> SaveUserTagTypeRecord(UserTagTypes type)
        {
            // Controleer eerst of record bestaat
            UserTagTypes? rec = await Database.Queries.Queries.GetUserTagTypeById((int)type.Id);
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveUserTagTypeRecord",
                Data = JsonConvert.SerializeObject(new { type = type, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            UserTagTypes? createdRecord = JsonConvert.DeserializeObject<UserTagTypes?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveUserTagType(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// The driver passes every tag from GetUserTagList here, not only changed ones. Each tag
        /// still gets an added-or-updated flag from GetUserTagById before it is sent.
        /// </summary>
        public async Task<UserTags?> SaveUserTagRecord(UserTags tag)
        {
            // Controleer eerst of record bestaat
            UserTags? rec = await Database.Queries.Queries.GetUserTagById((int)tag.Id);
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveUserTagRecord",
                Data = JsonConvert.SerializeObject(new { tag = tag, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            UserTags? createdRecord = JsonConvert.DeserializeObject<UserTags?>(response!.Data);

            if (createdRecord != null)
            {
                // SaveUserTag stores the server's copy, and a count of 0 gives null.
                int savedRecord = await Database.Queries.Queries.SaveUserTag(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Returns the server's SaveWeaponResponse wrapper rather than a bare weapon; only its
        /// Weapons part is stored locally.
        /// </summary>
        public async Task<SaveWeaponResponse?> SaveWeaponRecord(Weapons weapon)
        {
            // Controleer eerst of record bestaat
            var rec = await Database.Queries.Queries.GetWeaponById((int)weapon.Id);
            // The flag comes from GetWeaponById, whose result is only checked for null here.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveWeaponRecord",
                Data = JsonConvert.SerializeObject(new { weapon = weapon, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            // The reply is read as a SaveWeaponResponse rather than as a Weapons object.
            SaveWeaponResponse? createdRecord = JsonConvert.DeserializeObject<SaveWeaponResponse>(response!.Data);

            // A wrapper without Weapons is treated like a null reply: nothing is stored and null
            // is returned.
            if (createdRecord?.Weapons != null)
            {
                // Only the Weapons part is saved. Any other content of the wrapper goes back to
                // the caller but is not stored here.
                int savedRecord = await Database.Queries.Queries.SaveWeapon(createdRecord.Weapons);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Sends canteen items under the key "item"; the flag comes from GetCanteenItemById.
        /// </summary>
        public async Task<CanteenItems?> SaveCanteenItemRecord(CanteenItems item)
        {
            // Controleer eerst of record bestaat
            CanteenItems? rec = await Database.Queries.Queries.GetCanteenItemById((int)item.Id);
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveCanteenItemRecord",
                Data = JsonConvert.SerializeObject(new { item = item, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            CanteenItems? createdRecord = JsonConvert.DeserializeObject<CanteenItems?>(response!.Data);

            if (createdRecord != null)
            {
                // SaveCanteenItem stores the server's copy, and a count of 0 gives null.
                int savedRecord = await Database.Queries.Queries.SaveCanteenItem(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Handout history skips the local lookup. Every record is sent with the fixed result value
        /// 1 rather than a SaveResult flag, whatever the local database holds.
        /// </summary>
        public async Task<SaveWeaponHandoutHistoryResponse?> SaveWeaponHandoutHistoryRecord(WeaponsHandoutHistory weaponsHandout)
        {
            Message message = new Message()
            {
                Type = "SaveWeaponHandoutHistoryRecord",
                Data = JsonConvert.SerializeObject(new { weaponsHandout = weaponsHandout, result = 1 })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            SaveWeaponHandoutHistoryResponse? createdRecord = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse?>(response!.Data);
            // Returns null when the reply is JSON null or the wrapper has no WeaponHandoutHistory;
            // nothing local is touched in that case.
            if (createdRecord == null || createdRecord.WeaponHandoutHistory == null) return null;

            // The removal keyed by the Id the server returned runs before the save, so local rows
            // with that Id are targeted before the server's copy is written.
            Database.Queries.Queries.RemoveRecordsFromWeaponsHandoutHistoryById(createdRecord.WeaponHandoutHistory.Id);
            // SaveWeaponsHandoutHistory reports a count, and 0 gives null.
            int savedRecord = await Database.Queries.Queries.SaveWeaponsHandoutHistory(createdRecord.WeaponHandoutHistory);
            if (savedRecord == 0) return null;

            CloseConnection();
            // The whole wrapper is returned, and the driver picks out its WeaponHandoutHistory
            // entry.
            return createdRecord;
        }
        /// <summary>
        /// Introducee records attach GlobalData.UserOnline and are sent under the key
        /// "introduceeRegister".
        /// </summary>
        public async Task<IntroduceeRegister?> SaveIntroduceeRegisterRecord(IntroduceeRegister introduceeRegister)
        {
            // Controleer eerst of record bestaat
            IntroduceeRegister? rec = await Database.Queries.Queries.GetIntroduceeRegisterById((int)introduceeRegister.Id);
            // The flag comes from GetIntroduceeRegisterById.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveIntroduceeRegisterRecord",
                Data = JsonConvert.SerializeObject(new { introduceeRegister = introduceeRegister, result = id }),
                UserOnline = GlobalData.UserOnline
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            IntroduceeRegister? createdRecord = JsonConvert.DeserializeObject<IntroduceeRegister?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveIntroduceeRegister(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Same round trip for SYTAREX types.
        /// </summary>
        public async Task<SytarexTypes?> SaveSytarexTypeRecord(SytarexTypes sytarexType)
        {
            // Controleer eerst of record bestaat
            SytarexTypes? rec = await Database.Queries.Queries.GetSytarexTypeById((int)sytarexType.Id);
            // The flag comes from GetSytarexTypeById, and the record travels under the key
            // "sytarexType".
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveSytarexTypeRecord",
                Data = JsonConvert.SerializeObject(new { sytarexType = sytarexType, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            SytarexTypes? createdRecord = JsonConvert.DeserializeObject<SytarexTypes?>(response!.Data);

            if (createdRecord != null)
            {
                // SaveSytarexType stores the server's copy, and 0 gives null.
                int savedRecord = await Database.Queries.Queries.SaveSytarexType(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Same round trip for SYTAREX cards.
        /// </summary>
        public async Task<SytarexCards?> SaveSytarexCardRecord(SytarexCards sytarexCard)
        {
            // Controleer eerst of record bestaat
            SytarexCards? rec = await Database.Queries.Queries.GetSytarexCardById((int)sytarexCard.Id);
            // The flag comes from GetSytarexCardById, and the key is "sytarexCard".
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveSytarexCardRecord",
                Data = JsonConvert.SerializeObject(new { sytarexCard = sytarexCard, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            SytarexCards? createdRecord = JsonConvert.DeserializeObject<SytarexCards?>(response!.Data);

            if (createdRecord != null)
            {
                // SaveSytarexCard reports a count, and 0 means nothing was written.
                int savedRecord = await Database.Queries.Queries.SaveSytarexCard(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Same round trip for SYTAREX results.
        /// </summary>
        public async Task<SytarexResults?> SaveSytarexResultRecord(SytarexResults sytarexResults)
        {
            // Controleer eerst of record bestaat
            SytarexResults? rec = await Database.Queries.Queries.GetSytarexResultById((int)sytarexResults.Id);
            // The flag comes from GetSytarexResultById. The key "sytarexResults" is plural, unlike
            // the singular keys of the type and card saves.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveSytarexResultRecord",
                Data = JsonConvert.SerializeObject(new { sytarexResults = sytarexResults, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            SytarexResults? createdRecord = JsonConvert.DeserializeObject<SytarexResults?>(response!.Data);

            if (createdRecord != null)
            {
                // SaveSytarexResults stores the server's copy, and 0 gives null.
                int savedRecord = await Database.Queries.Queries.SaveSytarexResults(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }
        /// <summary>
        /// Settings travel under the key "setting", which SaveUserSettingsRecord also uses, so the
        /// Type string keeps the two requests apart.
        /// </summary>
        public async Task<Setting?> SaveSettingsRecord(Setting setting)
        {
            // Controleer eerst of record bestaat
            Setting? rec = await Database.Queries.Queries.GetSettingById((int)setting.Id);
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveSettingsRecord",
                Data = JsonConvert.SerializeObject(new { setting = setting, result = id })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            Setting? createdRecord = JsonConvert.DeserializeObject<Setting?>(response!.Data);

            if (createdRecord != null)
            {
                // SaveSetting stores the server's copy, and a count of 0 gives null.
                int savedRecord = await Database.Queries.Queries.SaveSetting(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }

        /// <summary>
        /// User settings attach GlobalData.UserOnline. The driver only calls this method for rows
        /// that passed its age check and member-number check.
        /// </summary>
        public async Task<UserSettings?> SaveUserSettingsRecord(UserSettings setting)
        {
            // Controleer eerst of record bestaat
            UserSettings? rec = await Database.Queries.Queries.GetUserSettingById((int)setting.Id);
            // The flag comes from GetUserSettingById, which is keyed by the row Id rather than the
            // member number the driver checked.
            int? id = rec != null ? SaveResult.Updated : SaveResult.Added;

            Message message = new Message()
            {
                Type = "SaveUserSettingsRecord",
                Data = JsonConvert.SerializeObject(new { setting = setting, result = id }),
                UserOnline = GlobalData.UserOnline
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return null;
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            UserSettings? createdRecord = JsonConvert.DeserializeObject<UserSettings?>(response!.Data);

            if (createdRecord != null)
            {
                int savedRecord = await Database.Queries.Queries.SaveUserSetting(createdRecord);
                if (savedRecord == 0) return null;

                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            return null;
        }


        /// <summary>
        /// Asks for attendance rows changed after syncDat, which the driver passes already in the
        /// SQLite date format. It returns an empty list when the connection fails or the reply is
        /// JSON null, so callers never get null.
        /// </summary>
        public async Task<List<Database.Models.Attendance>> GetAttendanceListAfterSyncDate(string syncDat)
        {
            // The date travels as {"syncdat": …}; the lowercase key comes from the anonymous
            // member name, and the date-filtered list requests below use the same key.
            Message message = new Message()
            {
                Type = "GetAttendanceListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<Database.Models.Attendance>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            // The reply must carry Data, which is read as a JSON array of attendance rows.
            var answer = JsonConvert.DeserializeObject<List<Database.Models.Attendance>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<Database.Models.Attendance>();
        }

        /// <summary>
        /// Makes the same date-filtered request for calibers. The string is passed through
        /// unchanged, so its format depends on the caller.
        /// </summary>
        public async Task<List<Caliber>> GetCaliberListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetCaliberListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<Caliber>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<Caliber>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<Caliber>();
        }

        /// <summary>
        /// The message Type equals the method name, "GetCaliberTypesListAfterSyncDate", which is
        /// how the request is labelled when it is sent.
        /// </summary>
        public async Task<List<CaliberTypes>> GetCaliberTypesListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetCaliberTypesListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<CaliberTypes>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<CaliberTypes>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<CaliberTypes>();
        }
        /// <summary>
        /// Fetches ammunition categories changed after syncDat, and returns an empty list when no
        /// connection is made.
        /// </summary>
        public async Task<List<AmmunitionCategories>> GetAmmunitionCategoryListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetAmmunitionCategoryListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<AmmunitionCategories>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<AmmunitionCategories>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<AmmunitionCategories>();
        }
        /// <summary>
        /// Fetches ammunition rows changed after syncDat as a JSON array of Ammunition.
        /// </summary>
        public async Task<List<Ammunition>> GetAmmunitionListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetAmmunitionListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<Ammunition>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<Ammunition>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<Ammunition>();
        }
        /// <summary>
        /// Fetches attendance history entries changed after syncDat.
        /// </summary>
        public async Task<List<AttendanceHistory>> GetAttendanceHistoryListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetAttendanceHistoryListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<AttendanceHistory>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<AttendanceHistory>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<AttendanceHistory>();
        }
        /// <summary>
        /// Fetches status types; the request name uses the plural "Types" while the element type is
        /// AttendanceStatusType.
        /// </summary>
        public async Task<List<AttendanceStatusType>> GetAttendanceStatusTypesListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetAttendanceStatusTypesListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<AttendanceStatusType>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<AttendanceStatusType>();
        }
        /// <summary>
        /// Fetches member categories changed after syncDat; a JSON null reply becomes an empty
        /// list.
        /// </summary>
        public async Task<List<MemberCategories>> GetMemberCategoryListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetMemberCategoryListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<MemberCategories>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<MemberCategories>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<MemberCategories>();
        }
        /// <summary>
        /// Fetches targets changed after syncDat.
        /// </summary>
        public async Task<List<Target>> GetTargetListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetTargetListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<Target>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<Target>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<Target>();
        }
        /// <summary>
        /// Unlike SaveUserRolesRecord, this fetch does not attach GlobalData.UserOnline.
        /// </summary>
        public async Task<List<UserRoles>> GetUserRolesListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetUserRolesListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<UserRoles>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<UserRoles>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<UserRoles>();
        }
        /// <summary>
        /// Fetches weapon categories changed after syncDat.
        /// </summary>
        public async Task<List<WeaponCategory>> GetWeaponCategoryListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetWeaponCategoryListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<WeaponCategory>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<WeaponCategory>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<WeaponCategory>();
        }
        /// <summary>
        /// Fetches weapon types changed after syncDat; the driver reaches this method through the
        /// key "WeaponType".
        /// </summary>
        public async Task<List<WeaponTypes>> GetWeaponTypesListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetWeaponTypesListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<WeaponTypes>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<WeaponTypes>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<WeaponTypes>();
        }

        /// <summary>
        /// Fetches user tag types changed after syncDat, while the tags themselves are always
        /// fetched in full.
        /// </summary>
        public async Task<List<UserTagTypes>> GetUserTagTypesListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetUserTagTypesListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<UserTagTypes>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<UserTagTypes>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<UserTagTypes>();
        }

        /// <summary>
        /// Sends an empty "{}" payload with no date, so it receives every tag the server returns
        /// rather than only changed ones.
        /// </summary>
        public async Task<List<UserTags>> GetUserTagList()
        {
            Message message = new Message()
            {
                Type = "GetUserTagList",
                Data = JsonConvert.SerializeObject(new { })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<UserTags>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<UserTags>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<UserTags>();
        }

        /// <summary>
        /// Returns plain Weapons rows; each save of such a row comes back wrapped in
        /// SaveWeaponResponse.
        /// </summary>
        public async Task<List<Weapons>> GetWeaponListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetWeaponListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<Weapons>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<Weapons>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<Weapons>();
        }

        /// <summary>
        /// Fetches canteen items changed after syncDat.
        /// </summary>
        public async Task<List<CanteenItems>> GetCanteenItemListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetCanteenItemListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<CanteenItems>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<CanteenItems>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<CanteenItems>();
        }

        /// <summary>
        /// Also sends an empty payload with no date, so the full handout history comes back on
        /// every call.
        /// </summary>
        public async Task<List<WeaponsHandoutHistory>> GetWeaponHandoutHistoryList()
        {
            Message message = new Message()
            {
                Type = "GetWeaponHandoutHistoryList",
                Data = JsonConvert.SerializeObject(new { })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<WeaponsHandoutHistory>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<WeaponsHandoutHistory>();
        }

        /// <summary>
        /// Fetches introducee register rows by date without UserOnline, although their save
        /// attaches it.
        /// </summary>
        public async Task<List<IntroduceeRegister>> GetIntroduceeRegisterListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetIntroduceeRegisterListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<IntroduceeRegister>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<IntroduceeRegister>();
        }

        /// <summary>
        /// Same request pattern for SYTAREX types.
        /// </summary>
        public async Task<List<SytarexTypes>> GetSytarexTypesListAfterSyncDate(string syncDat)
        {
            // The Sytarex type request carries the same {"syncdat": …} body as the other
            // date-filtered fetches.
            Message message = new Message()
            {
                Type = "GetSytarexTypesListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<SytarexTypes>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<SytarexTypes>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<SytarexTypes>();
        }
        /// <summary>
        /// Same request pattern for SYTAREX cards.
        /// </summary>
        public async Task<List<SytarexCards>> GetSytarexCardsListAfterSyncDate(string syncDat)
        {
            // Fetches Sytarex cards changed after syncDat; a failed connect yields an empty list.
            Message message = new Message()
            {
                Type = "GetSytarexCardsListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<SytarexCards>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<SytarexCards>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<SytarexCards>();
        }
        /// <summary>
        /// Same request pattern for SYTAREX results.
        /// </summary>
        public async Task<List<SytarexResults>> GetSytarexResultListAfterSyncDate(string syncDat)
        {
            // Fetches Sytarex results changed after syncDat.
            Message message = new Message()
            {
                Type = "GetSytarexResultListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<SytarexResults>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<SytarexResults>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<SytarexResults>();
        }
        /// <summary>
        /// Fetches settings changed after syncDat, with no user attached to the request.
        /// </summary>
        public async Task<List<Setting>> GetSettingListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetSettingListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat })
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<Setting>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            var answer = JsonConvert.DeserializeObject<List<Setting>>(response!.Data!);

            CloseConnection();
            return answer ?? new List<Setting>();
        }
        /// <summary>
        /// This is the only list request that attaches GlobalData.UserOnline. The driver then
        /// filters the returned rows by age and member number before saving any of them.
        /// </summary>
        public async Task<List<UserSettings>> GetUserSettingListAfterSyncDate(string syncDat)
        {
            Message message = new Message()
            {
                Type = "GetUserSettingListAfterSyncDate",
                Data = JsonConvert.SerializeObject(new { syncdat = syncDat }),
                UserOnline = GlobalData.UserOnline
            };

            // Stel verzoek op
            await OpenConnection();
            if (_client == null || !_client.Connected) return new List<UserSettings>();
            NetworkStream networkStream = _client.GetStream();
            await WriteAsync(networkStream, message);

            // Update lokale database indien verzoek naar server geslaagd is
            Message? response = await ReadAsync(networkStream);
            // The reply is read as a nullable list; a JSON null takes the empty-list path below
            // instead of using ??, with the same outcome as the other fetches.
            List<UserSettings>? createdRecord = JsonConvert.DeserializeObject<List<UserSettings>?>(response!.Data);

            if (createdRecord != null)
            {
                CloseConnection();
                return createdRecord;
            }

            CloseConnection();
            // A JSON null reply gives an empty list, so the driver's loop over user settings runs
            // zero times.
            return new List<UserSettings>();
        }

        #endregion
    }
}
