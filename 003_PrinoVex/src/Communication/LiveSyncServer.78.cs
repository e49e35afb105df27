/*
 * Handles one incoming request held in Data. The JSON is parsed into a ClientServerRequest, and
 * the method branches on its Request name. Each branch reads from the settings lists in
 * _settingsClass, from the cache database through _databaseHandling, or from the entity context.
 * Writes go through SaveToDatabase or SaveToDatabaseWithResult, and each successful write is
 * queued on BackgroundCloudSync. Every reply is wrapped in a ClientServerRequestResponse whose
 * RequestID is "Response_" plus the request name. Its payload is either the serialized result or a
 * status word such as Failed, NoResults, NoResult, Are_Equals or OK.
 */
using System.Net.Sockets;
using System.Net.WebSockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.LogManagement;
using PrinoVex.Models;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Works on the Data member rather than a parameter, so Data must already hold the complete
        /// request JSON before this runs. Each case sends at most one reply, through Send. Send
        /// receives the serialized response together with the same "Response_" plus request name
        /// string that is used as the RequestID. The reply therefore carries the request name, not
        /// a per-message id, and a client matches replies by that name.
        /// </summary>
        private async Task ReceiveMessage()
        {
            // Any exception from parsing or from a branch that has no inner try lands in the catch
            // at the end. That catch logs the message and sends nothing, so in those cases the
            // client gets no reply at all.
            try
            {
                // If Data is the JSON text null, the result is null. The dereference on the switch
                // line then throws, and that exception is logged by the outer catch.
                ClientServerRequest? ClientServerRequest = JsonConvert.DeserializeObject<ClientServerRequest>(Data);

                // The null-forgiving operator only silences the compiler; a null request still
                // throws here. A Request name that matches no case falls out of the switch without
                // sending any reply.
                switch (ClientServerRequest!.Request)
                {
                    // Read-only request that needs no payload in Data.
                    case "RequestCategories":
                        {
                            // Replies from the in-memory WeaponCategories list held by
                            // _settingsClass, so no database is hit. The list is serialized twice:
                            // once into the Data string, then as part of the wrapping response.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(_settingsClass.WeaponCategories) }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    // Data is used as-is as the lookup key for the shooter record.
                    case "RequestUserInfo":
                        {
                            // GetDataByKey returns null when no record matches the key. That null
                            // is the case that becomes the NoResults reply below.
                            ShooterDataModel? ShooterDataModel = await _databaseHandling.GetDataByKey<ShooterDataModel>(ClientServerRequest.Data);

                            // A found shooter is sent in full as serialized JSON. A missing one
                            // produces the literal text NoResults, so the client must check for
                            // that word before it tries to parse the payload.
                            if (ShooterDataModel != null)
                            {
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(ShooterDataModel) }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResults" }), "Response_" + ClientServerRequest.Request);

                            break;
                        }
                    // Saves one attendance record, or a batch taken from the cache database. In
                    // both paths the current stored values are first copied into AttendanceHistory
                    // when a row for the same shooter and date already exists. Only a failure
                    // sends a reply. On success the case reaches break without calling Send.
                    case "UpsertAttendance":
                        {
                            // Shared by both save paths and starts false. Its final value decides
                            // whether the batch is queued for cloud sync, or whether Failed is
                            // sent.
                            bool SaveToDatabaseResult = false;
                            // Data is read as a single Attendance. When this returns null, the
                            // code falls through to the batch path or to the Failed reply.
                            Attendance? Attendance = JsonConvert.DeserializeObject<Attendance>(ClientServerRequest.Data);
                            bool ProcessAllDates = bool.TryParse(ClientServerRequest.Data, out bool ParsedProcessAllDates) && ParsedProcessAllDates;

                            // Single-record path: find an existing row, snapshot it into history,
                            // then save the incoming record over it.
                            if (Attendance != null)
                            {
                                // Matches on ShooterId and on an exact Date value, time of day
                                // included. A record for the same day but with a different time is
                                // therefore treated as new. The projection to nullable Guid makes
                                // the query return null when there is no match, instead of
                                // Guid.Empty.
                                Guid? AttendanceID = await context.Attendances
                                        .Where(a => a.ShooterId == Attendance.ShooterId && a.Date == Attendance.Date)
                                        .Select(a => (Guid?)a.Id)
                                        .FirstOrDefaultAsync();

                                // The history row is built from the incoming Attendance values,
                                // not from the stored row. It is stamped with the current local
                                // time and with the id of App.SelectedBRIVEVIOUser, and it gets a
                                // fresh Id of its own.
                                if(AttendanceID.HasValue)
                                {
                                    AttendanceHistory AttendanceHistory = new AttendanceHistory()
                                    {
                                        AttendanceID = AttendanceID.Value,
                                        Archieved = DateTime.Now,
                                        ArchievedBy = App.SelectedBRIVEVIOUser.Id,
                                        CancellationReason = Attendance.CancellationReason,
                                        Category = Attendance.Category,
                                        Date = Attendance.Date,
                                        BRIVEVIOName = Attendance.BRIVEVIOName,
                                        Exact = Attendance.Exact,
                                        GiverOfPermission = Attendance.GiverOfPermission,
                                        Id = Guid.NewGuid(),
                                        InfoToCoaches = Attendance.InfoToCoaches,
                                        LastModified = Attendance.LastModified,
                                        ModifiedBy = Attendance.ModifiedBy,
                                        Service = Attendance.Service,
                                        ShooterId = Attendance.ShooterId,
                                        StatusId = Attendance.StatusId,
                                        VisitorsBook = Attendance.VisitorsBook
                                    };

                                    // The history row is committed on its own SaveChangesAsync
                                    // before the attendance itself is saved. If the later
                                    // SaveToDatabase fails, this history row stays in place.
                                    await context.AttendanceHistories.AddAsync(AttendanceHistory);
                                    await context.SaveChangesAsync();
                                    // Giving the incoming record the Id that was found ties the
                                    // save to the existing row for that shooter and date. A record
                                    // with no match keeps Guid.Empty.
                                    Attendance.Id = AttendanceID.Value;
                                }
                                else
                                    Attendance.Id = Guid.Empty;
                                // Only a successful local save is queued for background cloud
                                // sync. A failed save replies Failed and returns straight away.
                                SaveToDatabaseResult = await _databaseHandling.SaveToDatabase(Attendance);
                                if (SaveToDatabaseResult)
                                    _databaseHandling.BackgroundCloudSync.AddType(Attendance);
                                else
                                {
                                    // Returning here exits the whole method. The effect is the
                                    // same as break, because nothing follows the switch.
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                                    return;
                                }
                            }
                            else if(ProcessAllDates)
                            {
                                // Loads every AttendanceDataModel in the cache database. The list
                                // is not filtered by shooter, and each entry goes through the same
                                // lookup, history and save steps as the single record above.
                                List<AttendanceDataModel?> AttendanceDataModel = await _databaseHandling.GetAllDataCacheDBServer<AttendanceDataModel>();
                                // The shooter id of the first entry is the one used for the cloud
                                // sync call after the loop. If the list is empty, FirstOrDefault
                                // returns null and this line throws. That exception is logged by
                                // the outer catch and no reply is sent.
                                int ShooterID = AttendanceDataModel.FirstOrDefault()!.ShooterId;

                                foreach (AttendanceDataModel? item in AttendanceDataModel)
                                {
                                    // Same lookup as in the single-record path, on ShooterId and
                                    // an exact Date value. The null-forgiving operator on item
                                    // assumes that the cache list contains no null entries.
                                    Guid? AttendanceID = await context.Attendances
                                        .Where(a => a.ShooterId == item!.ShooterId && a.Date == item.Date)
                                        .Select(a => (Guid?)a.Id)
                                        .FirstOrDefaultAsync();

                                    if (AttendanceID.HasValue)
                                    {
                                        // Copies the cached item's values into a new history row,
                                        // stamped with the current time and the selected user, and
                                        // with a fresh Id.
                                        AttendanceHistory AttendanceHistory = new AttendanceHistory()
                                        {
                                            AttendanceID = AttendanceID.Value,
                                            Archieved = DateTime.Now,
                                            ArchievedBy = App.SelectedBRIVEVIOUser.Id,
                                            CancellationReason = item.CancellationReason,
                                            Category = item.Category,
                                            Date = item.Date,
                                            BRIVEVIOName = item.BRIVEVIOName,
                                            Exact = item.Exact,
                                            GiverOfPermission = item.GiverOfPermission,
                                            Id = Guid.NewGuid(),
                                            InfoToCoaches = item.InfoToCoaches,
                                            LastModified = item.LastModified,
                                            ModifiedBy = item.ModifiedBy,
                                            Service = item.Service,
                                            ShooterId = item.ShooterId,
                                            StatusId = item.StatusId,
                                            VisitorsBook = item.VisitorsBook
                                        };

                                        // Each history row is committed before its item is saved,
                                        // so the history rows written before a failure stay in
                                        // place.
                                        await context.AttendanceHistories.AddAsync(AttendanceHistory);
                                        await context.SaveChangesAsync();
                                        // The cached item takes the matched row's Id, or
                                        // Guid.Empty when there is no row for that shooter and
                                        // date.
                                        item.ID = AttendanceID.Value;
                                    }
                                    else
                                        item.ID = Guid.Empty;
                                    // The loop stops at the first save that fails. Example: with
                                    // five items where the third fails, items one and two stay
                                    // saved, four and five are never tried, and the reply is
                                    // Failed.
                                    SaveToDatabaseResult = await _databaseHandling.SaveToDatabase(item);
                                    if (SaveToDatabaseResult == false)
                                        break;
                                }
                                // A fully successful batch is queued once, by the first entry's
                                // shooter id as a string, rather than item by item.
                                if (SaveToDatabaseResult)
                                    await _databaseHandling.BackgroundCloudSync.AddType(ShooterID.ToString());
                                else
                                {
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                                    return;
                                }
                            }
                            else
                            {
                                // Reached when Data produced no Attendance and the batch path was
                                // not taken.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                                return;
                            }

                            break;
                        }
                    // Looks up one cached attendance by id, then returns every cached attendance
                    // for the same shooter on the same calendar day.
                    case "RequestAttendance":
                        {
                            // Guid.Parse throws a FormatException on text that is not a GUID. The
                            // outer catch then logs it, and no reply is sent.
                            Guid CacheID = Guid.Parse(ClientServerRequest.Data);
                            // CacheID.ToString gives the standard hyphenated lowercase form,
                            // whatever casing or format Data used.
                            AttendanceDataModel? AttendanceDataModel = await _databaseHandling.GetDataByKeyCacheDBServer<AttendanceDataModel>(CacheID.ToString());

                            // The anchor record supplies the shooter and the day. Unlike the exact
                            // Date match used in UpsertAttendance, the query below compares only
                            // the date part.
                            if (AttendanceDataModel != null)
                            {
                                List<AttendanceDataModel>? AttendanceCacheDBDataModel = await _databaseHandling.GetDataByCacheDBServer<List<AttendanceDataModel>>("WHERE " +
                                    "ShooterId = '" + AttendanceDataModel.ShooterId + "' AND " +
                                    "CAST(Date AS DATE) = '" + AttendanceDataModel.Date.ToString("yyyy-MM-dd") + "'");

                                // A null list gives NoResults, the same as a missing anchor
                                // record. A non-null list is sent as it is, even when it is empty.
                                if (AttendanceCacheDBDataModel != null)
                                {
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(AttendanceCacheDBDataModel) }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResults" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResults" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }

                    // The payload is a WeaponCategory to be stored. The reply carries the record
                    // returned by the save, not the one the client sent.
                    case "RequestWeaponCategories":
                        {
                            WeaponCategory? WeaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(ClientServerRequest.Data);

                            if (WeaponCategory != null)
                            {
                                // SaveToDatabaseWithResult returns the stored WeaponCategory, or
                                // null, which this branch treats as a failure.
                                WeaponCategory SaveWeaponCategory = await _databaseHandling.SaveToDatabaseWithResult(WeaponCategory);

                                if (SaveWeaponCategory != null)
                                {
                                    // Cloud sync is queued before the reply is sent, so it is
                                    // queued even if sending the reply fails.
                                    _databaseHandling.BackgroundCloudSync.AddType(SaveWeaponCategory);
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(SaveWeaponCategory) }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestAllCalibers":
                        {
                            // Replies with the CaliberTypes list held in _settingsClass,
                            // serialized the same way as the weapon categories.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(_settingsClass.CaliberTypes) }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestWeaponQuery":
                        {
                            // The payload is a Caliber. SaveToDatabaseWithResult for a Caliber
                            // returns a SaveWeaponResponse, which is what gets queued and sent
                            // back.
                            Caliber? Caliber = JsonConvert.DeserializeObject<Caliber>(ClientServerRequest.Data);

                            if (Caliber != null)
                            {
                                // A null SaveWeaponResponse is taken as a failed save, and the
                                // reply is Failed.
                                SaveWeaponResponse SaveWeaponResponse = await _databaseHandling.SaveToDatabaseWithResult(Caliber);

                                if (SaveWeaponResponse != null)
                                {
                                    // Queues the SaveWeaponResponse itself for cloud sync, not the
                                    // Caliber that was received.
                                    _databaseHandling.BackgroundCloudSync.AddType(SaveWeaponResponse);
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(SaveWeaponResponse) }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);

                            break;
                        }
                    case "RequestAmmunitionCategory":
                        {
                            // Reads the single AmmunitionCategories record from the cache
                            // database. Data from the request is not used.
                            AmmunitionCategories? AmmunitionCategories = await _databaseHandling.GetSingleDataByCacheDBServer<AmmunitionCategories>();
                            // There is no null check, so a missing record goes out as the JSON
                            // text null rather than as NoResults.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(AmmunitionCategories) }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestAmmunitionQuery":
                        {
                            // The payload is an Ammunition. It follows the same save, queue and
                            // reply sequence as the Caliber case, with a SaveWeaponResponse as the
                            // result.
                            Ammunition? Ammunition = JsonConvert.DeserializeObject<Ammunition>(ClientServerRequest.Data);
                            if(Ammunition != null)
                            {
                                // A null result means the save failed, and the reply is Failed.
                                SaveWeaponResponse SaveWeaponResponse = await _databaseHandling.SaveToDatabaseWithResult(Ammunition);

                                if (SaveWeaponResponse != null)
                                {
                                    // Cloud sync receives the SaveWeaponResponse returned by the
                                    // save.
                                    _databaseHandling.BackgroundCloudSync.AddType(SaveWeaponResponse);
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(SaveWeaponResponse) }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestTarget":
                        {
                            // The payload is a Target. It is saved only when it differs from the
                            // copy already held in the cache database under the same Id.
                            Target? Target = JsonConvert.DeserializeObject<Target>(ClientServerRequest.Data);
                            if (Target != null)
                            {
                                // Looks up the cached Target by its Id in string form. Null means
                                // no cached copy exists yet.
                                Target CheckCacheServerDB = await _databaseHandling.GetDataByKeyCacheDBServer<Target>(Target.Id.ToString());

                                // Compares the two objects as JSON text, so every serialized
                                // property has to match. Example: a Target that differs from the
                                // cached copy only in one property is saved, while an identical
                                // one gets the reply Are_Equals and no write is made.
                                if (CheckCacheServerDB == null || JsonConvert.SerializeObject(CheckCacheServerDB) != JsonConvert.SerializeObject(Target))
                                {
                                    // The returned Target is the one that is queued and echoed
                                    // back. Null means the save failed.
                                    Target SaveToDatabaseResult = await _databaseHandling.SaveToDatabaseWithResult(Target);

                                    if (SaveToDatabaseResult != null)
                                    {
                                        // Queued for cloud sync only when the save produced a
                                        // result.
                                        _databaseHandling.BackgroundCloudSync.AddType(SaveToDatabaseResult);
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(SaveToDatabaseResult) }), "Response_" + ClientServerRequest.Request);
                                    }
                                    else
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Are_Equals" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestAllTargets":
                        {
                            break;
                        }
                    case "RequestWalletTransactions":
                        {
                            // Builds a new list from the RefundReasons held in _settingsClass and
                            // sends it as the whole payload. Nothing is read from the database.
                            List<WalletTransactionHistory> AllTransactions = new List<WalletTransactionHistory>();

                            // AddRange copies the entries into the new list. A null RefundReasons
                            // would throw here, and the outer catch would log it.
                            AllTransactions.AddRange(_settingsClass.RefundReasons);

                            if (AllTransactions != null)
                            {
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(AllTransactions) }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);

                            break;
                        }

                    // Data must be a GUID naming an Attendance row. The reply is one history row
                    // for that attendance, or Failed.
                    case "RequestAllAttendanceInHistory":
                        {
                            // A malformed GUID throws a FormatException, which the outer catch
                            // logs without replying.
                            Guid AttendanceHistoryID = Guid.Parse(ClientServerRequest.Data);
                            // Confirms that the attendance exists before history is searched. A
                            // missing row gives Failed.
                            Attendance? Attendance = await context.Attendances.FirstOrDefaultAsync(x => x.Id == AttendanceHistoryID);

                            if(Attendance != null)
                            {
                                // FirstOrDefaultAsync with no ordering returns one matching
                                // history row. Which one is not fixed when several exist for the
                                // same attendance.
                                AttendanceHistory? AttendanceHistory = await context.AttendanceHistories.FirstOrDefaultAsync(x => x.AttendanceID == Attendance.Id);

                                // Only that single row is serialized. When there is no history
                                // row, the reply is Failed.
                                if (AttendanceHistory != null)
                                {
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(AttendanceHistory) }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    // Like RequestAttendance, but when the day holds more than one record for the
                    // shooter, they are reconciled by status before replying. The result is
                    // wrapped with cockpit page data and a checked-out flag.
                    case "RequestCockpitAttendance":
                        {
                            // Data must be a GUID; a parse failure is logged by the outer catch
                            // and gets no reply.
                            Guid CacheID = Guid.Parse(ClientServerRequest.Data);
                            // The anchor record supplies the ShooterId and the day for the query
                            // that follows.
                            AttendanceDataModel? AttendanceDataModel = await _databaseHandling.GetDataByKeyCacheDBServer<AttendanceDataModel>(CacheID.ToString());

                            if (AttendanceDataModel != null)
                            {
                                List<AttendanceDataModel>? AttendanceCacheDBDataModel = await _databaseHandling.GetDataByCacheDBServer<List<AttendanceDataModel>>("WHERE " +
                                    "ShooterId = '" + AttendanceDataModel.ShooterId + "' AND " +
                                    "CAST(Date AS DATE) = '" + AttendanceDataModel.Date.ToString("yyyy-MM-dd") + "'");

                                // A null list gives NoResults. The reconciliation below runs only
                                // when more than one record exists.
                                if (AttendanceCacheDBDataModel != null)
                                {
                                    // With one record or none, the reply is the plain list, not
                                    // the AttendanceCockpitExtraDataModel. The client receives
                                    // different shapes depending on the count.
                                    if (AttendanceCacheDBDataModel.Count > 1)
                                    {
                                        // Collects the records to drop from the reply. The removal
                                        // happens after all three checks, so each check sees the
                                        // full list.
                                        List<AttendanceDataModel> ToRemove = new List<AttendanceDataModel>();
                                        // Only the first entry of this result is used in the
                                        // reply, through the null-conditional operator. A null
                                        // result leaves CockpitPageDataModelInformation null.
                                        List<CockpitPageDataModel>? CockpitPageDataModel = await _databaseHandling.GetDataByCacheDBServer<List<CockpitPageDataModel>>("WHERE 11111111");

                                        // Takes the first record whose StatusId is
                                        // AttendanceStatusTypes[0]. The code indexes entries 0, 1,
                                        // 2 and 4 of that list, so it must hold at least five
                                        // entries.
                                        AttendanceDataModel? attendanceDataModel = AttendanceCacheDBDataModel.FirstOrDefault(x => x.StatusId == _settingsClass.AttendanceStatusTypes[0].Id);

                                        if (attendanceDataModel != null)
                                        {
                                            // Another record with the same Service and the same
                                            // status [0] means this one is a duplicate. It is
                                            // switched to status [2], given the AlreadyCheckedIn
                                            // reason and queued for removal. Without a duplicate,
                                            // it is moved to status [4] and stays in the list.
                                            if (AttendanceCacheDBDataModel.Any(x => x != attendanceDataModel && attendanceDataModel.Service == x.Service && x.StatusId == _settingsClass.AttendanceStatusTypes[0].Id) == true)
                                            {
                                                attendanceDataModel.StatusId = _settingsClass.AttendanceStatusTypes[2].Id;
                                                attendanceDataModel.CancellationReason = Resources.Localization.AlreadyCheckedIn;
                                                ToRemove.Add(attendanceDataModel);
                                            }
                                            else
                                                attendanceDataModel.StatusId = _settingsClass.AttendanceStatusTypes[4].Id;
                                        }
                                        // Same duplicate check for status [1], except that a lone
                                        // record keeps its status.
                                        attendanceDataModel = AttendanceCacheDBDataModel.FirstOrDefault(x => x.StatusId == _settingsClass.AttendanceStatusTypes[1].Id);

                                        if (attendanceDataModel != null)
                                        {
                                            // A duplicate with the same Service and status [1] is
                                            // switched to status [2] and queued for removal.
                                            if (AttendanceCacheDBDataModel.Any(x => x != attendanceDataModel && attendanceDataModel.Service == x.Service && x.StatusId == _settingsClass.AttendanceStatusTypes[1].Id) == true)
                                            {
                                                attendanceDataModel.StatusId = _settingsClass.AttendanceStatusTypes[2].Id;
                                                attendanceDataModel.CancellationReason = Resources.Localization.AlreadyCheckedIn;
                                                ToRemove.Add(attendanceDataModel);
                                            }
                                        }
                                        // Picks the first record with status [2], which may be one
                                        // that was just changed to [2] in the two checks above.
                                        attendanceDataModel = AttendanceCacheDBDataModel.FirstOrDefault(x => x.StatusId == _settingsClass.AttendanceStatusTypes[2].Id);

                                        if (attendanceDataModel != null)
                                        {
                                            // The record found above matches its own Service and
                                            // status, so this condition holds whenever such a
                                            // record exists. That record is therefore always
                                            // queued.
                                            if (AttendanceCacheDBDataModel.Any(x => attendanceDataModel.Service == x.Service && x.StatusId == _settingsClass.AttendanceStatusTypes[2].Id) == true)
                                                ToRemove.Add(attendanceDataModel);
                                        }

                                        // List.Remove drops one matching entry per call, and
                                        // returns false for an entry already removed. A record
                                        // queued twice is therefore removed once.
                                        ToRemove.ForEach(x => {
                                            AttendanceCacheDBDataModel.Remove(x);
                                        });

                                        // HasCheckedOut is true when a status [2] record is left
                                        // after removal. Example: A and B both have status [0] and
                                        // Service X, and C has [2] and Service Y. A becomes [2]
                                        // and is queued twice, A is removed, and C remains, so
                                        // HasCheckedOut is true.
                                        attendanceDataModel = AttendanceCacheDBDataModel.FirstOrDefault(x => x.StatusId == _settingsClass.AttendanceStatusTypes[2].Id);

                                        // The reply holds the reduced list, the first cockpit page
                                        // entry and the flag. The status changes made above are
                                        // only in this reply and are never saved.
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(new AttendanceCockpitExtraDataModel() { AttendanceDataModel = AttendanceCacheDBDataModel, CockpitPageDataModelInformation = CockpitPageDataModel?.FirstOrDefault(), HasCheckedOut = attendanceDataModel == null ? false : true }) }), "Response_" + ClientServerRequest.Request);
                                    }
                                    else
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(AttendanceCacheDBDataModel) }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResults" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResults" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestShooterCategoryTypes":
                        {
                            // Replies with MemberCategories from _settingsClass.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(_settingsClass.MemberCategories) }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestAllUserRoles":
                        {
                            // Replies with UserRoles from _settingsClass.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(_settingsClass.UserRoles) }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "UpsertCanteenItems":
                        {
                            // The payload is a CanteenItems record to be saved.
                            CanteenItems? CanteenItems = JsonConvert.DeserializeObject<CanteenItems>(ClientServerRequest.Data);

                            if (CanteenItems != null)
                            {
                                
                                // SaveToDatabase returns true on success. On failure the reply is
                                // Failed and nothing is queued for sync.
                                bool SaveToDatabaseResult = await _databaseHandling.SaveToDatabase(CanteenItems);

                                if (SaveToDatabaseResult)
                                {
                                    // In this case the OK reply goes out before the cloud sync is
                                    // queued, the reverse of the order in most other cases.
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "OK" }), "Response_" + ClientServerRequest.Request);
                                    _databaseHandling.BackgroundCloudSync.AddType(CanteenItems);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);

                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestAllCanteenItems":
                        {
                            // Replies with the CanteenItems list from _settingsClass, not with a
                            // database query.
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(_settingsClass.CanteenItems) }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestSaveWeapon":
                        {
                            // The payload is a Weapon.
                            Weapon? Weapon = JsonConvert.DeserializeObject<Weapon>(ClientServerRequest.Data);

                            if (Weapon != null)
                            {
                                // On a successful save, the same Weapon object is queued for sync
                                // and then serialized back to the client.
                                if (await _databaseHandling.SaveToDatabase(Weapon) == true)
                                {
                                    _databaseHandling.BackgroundCloudSync.AddType(Weapon);
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(Weapon) }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }

                    case "RequestSaveWeaponHandoutHistory":
                        {
                            // The payload is a WeaponHandoutHistory record.
                            WeaponHandoutHistory? WeaponHandoutHistory = JsonConvert.DeserializeObject<WeaponHandoutHistory>(ClientServerRequest.Data);

                            if (WeaponHandoutHistory != null)
                            {
                                // A successful save is wrapped in a
                                // SaveWeaponHandoutHistoryResponse with Updated set to false and
                                // no HistoryExtraRemarksID, with the saved record attached.
                                if (await _databaseHandling.SaveToDatabase(WeaponHandoutHistory) == true)
                                {
                                    // Queued for cloud sync before the reply is built.
                                    _databaseHandling.BackgroundCloudSync.AddType(WeaponHandoutHistory);
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(new SaveWeaponHandoutHistoryResponse() { Updated = false, HistoryExtraRemarksID = null, SuccessfullSaveWeaponHandOut = WeaponHandoutHistory }) }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestAddIntroducee":
                        {
                            // Errors in this case are caught by the empty catch below. They are
                            // neither logged nor answered, unlike errors that reach the outer
                            // catch.
                            try
                            {
                                // The payload is an IntroduceeRegister that wraps the
                                // ShooterDataModel to be created.
                                IntroduceeRegister? IntroduceeRegister = JsonConvert.DeserializeObject<IntroduceeRegister>(ClientServerRequest.Data);

                                if (IntroduceeRegister != null)
                                {
                                    // Every new introducee gets exactly one wallet with a zero
                                    // balance. This replaces any wallets that came in the payload.
                                    List<Wallet> Wallets = new List<Wallet>();
                                    Wallet Wallet = new Wallet();

                                    // The wallet takes the shooter's Id as it was received, before
                                    // the save. If ShooterDataModel is null, this line throws and
                                    // the empty catch swallows the exception.
                                    Wallet.ShooterId = IntroduceeRegister.ShooterDataModel.Id;
                                    Wallet.Balance = 0;
                                    Wallets.Add(Wallet);

                                    IntroduceeRegister.ShooterDataModel.Wallets = Wallets;

                                    // The shooter is saved together with the wallet assigned
                                    // above. False means Failed.
                                    bool SaveToDatabaseResult = await _databaseHandling.SaveToDatabase(IntroduceeRegister.ShooterDataModel);

                                    if (SaveToDatabaseResult)
                                    {
                                        IntroduceeRegister.ShooterDataModel.Id = IntroduceeRegister.ShooterDataModel.Id;

                                        // Queued for cloud sync before the photo bytes are cleared
                                        // on the next lines.
                                        _databaseHandling.BackgroundCloudSync.AddType(IntroduceeRegister.ShooterDataModel);

                                        // Clearing PhotoAsByteArray keeps the photo bytes out of
                                        // the serialized reply.
                                        IntroduceeRegister.ShooterDataModel.PhotoAsByteArray = null;
                                        // The reply is the saved shooter without the photo bytes,
                                        // and with the single zero-balance wallet.
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(IntroduceeRegister.ShooterDataModel) }), "Response_" + ClientServerRequest.Request);
                                    }
                                    else
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);
                            }
                            catch
                            {
                            }
                            break;
                        }
                    case "SetDatasetXmlTypeNamespace":
                        {
                            string Test = string.Empty;

                            WeaponCategory? weaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(ClientServerRequest.Data);

                            if (weaponCategory == null)
                            {
                                Test += 1;
                            }
                            break;
                        }
                    case "RequestAllSytarexRelated":
                        {
                            // Reads the single SytarexTypes record from the cache database, and
                            // then follows a chain of linked rows from it. A missing link at any
                            // step gives the reply NoResult, singular, unlike NoResults elsewhere.
                            SytarexTypes? SytarexTypes = await _databaseHandling.GetSingleDataByCacheDBServer<SytarexTypes>();

                            if (SytarexTypes != null)
                            {
                                // Finds the first result for the type. The queries in this chain
                                // use no ordering, so when several rows match, which one is
                                // returned is not fixed.
                                SytarexResults? sytarexResults = await context.SytarexResults
                                    .Where(x => x.SytarexTypeID == SytarexTypes.Id)
                                    .FirstOrDefaultAsync();

                                if (sytarexResults != null)
                                {
                                    // The card is looked up through the result just found.
                                    SytarexCards? SytarexCards = await context.SytarexCards
                                        .Where(x => x.SytarexResultID == sytarexResults.Id)
                                        .FirstOrDefaultAsync();

                                    if (SytarexCards != null)
                                    {
                                        // The tag type is looked up through the SytarexTypes Id,
                                        // not through the card.
                                        UserTagTypes? UserTagTypes = await context.UserTagTypes
                                            .Where(x => x.SytarexTypeID == SytarexTypes.Id)
                                            .FirstOrDefaultAsync();

                                        if (UserTagTypes != null)
                                        {
                                            // The tag is looked up through the tag type found
                                            // above.
                                            UserTags? UserTags = await context.UserTags
                                                .Where(x => x.UserTagTypeID == UserTagTypes.Id)
                                                .FirstOrDefaultAsync();

                                            if (UserTags != null)
                                            {
                                                // Takes the first Settings row in the table. A null
                                                // row ends the chain with NoResult.
                                                Setting? Settings = await context.Settings.FirstOrDefaultAsync();

                                                if (Settings != null)
                                                {
                                                    // Matches UserSettings on BRIVEVIOId equal to the
                                                    // card's SYTAREXCode. A missing match does not end
                                                    // the chain; it only leaves UserSettings out of the
                                                    // reply.
                                                    UserSettings? UserSettings = await context.UserSettings.FirstOrDefaultAsync(x => x.BRIVEVIOId == SytarexCards.SYTAREXCode);

                                                    if (UserSettings != null)
                                                    {
                                                        // UserSettings is included only when it was found
                                                        // and Settings.LogoAsByteArray is not null. In every
                                                        // other branch the reply carries the other six parts
                                                        // and no UserSettings.
                                                        if (Settings.LogoAsByteArray != null)
                                                        {
                                                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(new SynchronizeSYTAREXReaderAlteredToClient() { UserSettings = UserSettings, SytarexCards = SytarexCards, SytarexResults = sytarexResults, SytarexTypes = SytarexTypes, UserTagTypes = UserTagTypes, UserTags = UserTags, Settings = Settings }) }), "Response_" + ClientServerRequest.Request);
                                                        }
                                                        else
                                                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(new SynchronizeSYTAREXReaderAlteredToClient() { SytarexCards = SytarexCards, SytarexResults = sytarexResults, SytarexTypes = SytarexTypes, UserTagTypes = UserTagTypes, UserTags = UserTags, Settings = Settings }) }), "Response_" + ClientServerRequest.Request);
                                                    }
                                                    else
                                                    {
                                                        if (Settings.LogoAsByteArray != null)
                                                        {
                                                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(new SynchronizeSYTAREXReaderAlteredToClient() { SytarexCards = SytarexCards, SytarexResults = sytarexResults, SytarexTypes = SytarexTypes, UserTagTypes = UserTagTypes, UserTags = UserTags, Settings = Settings }) }), "Response_" + ClientServerRequest.Request);
                                                        }
                                                        else
                                                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = JsonConvert.SerializeObject(new SynchronizeSYTAREXReaderAlteredToClient() { SytarexCards = SytarexCards, SytarexResults = sytarexResults, SytarexTypes = SytarexTypes, UserTagTypes = UserTagTypes, UserTags = UserTags, Settings = Settings }) }), "Response_" + ClientServerRequest.Request);
                                                    }
                                                }
                                                else
                                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResult" }), "Response_" + ClientServerRequest.Request);
                                            }
                                            else
                                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResult" }), "Response_" + ClientServerRequest.Request);
                                        }
                                        else
                                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResult" }), "Response_" + ClientServerRequest.Request);
                                    }
                                    else
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResult" }), "Response_" + ClientServerRequest.Request);
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResult" }), "Response_" + ClientServerRequest.Request);
                            }
                            else
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "NoResult" }), "Response_" + ClientServerRequest.Request);
                            break;
                        }
                    case "RequestCreateOrCloseTimeTable":
                        {
                            // Errors in this case are swallowed by the empty catch without logging
                            // or a reply.
                            try
                            {
                                // The payload is a StartAndCloseTimeTable, whose ShowWindowType
                                // picks the switch case and whose TimeStart is passed to the print
                                // logic.
                                StartAndCloseTimeTable? StartAndCloseTimeTable = JsonConvert.DeserializeObject<StartAndCloseTimeTable>(ClientServerRequest.Data);

                                // Only a payload that fails to deserialize gets a reply, Failed.
                                // Every print path below ends without calling Send, and a null
                                // PdfResult skips printing without notice.
                                if (StartAndCloseTimeTable != null)
                                {
                                    switch (StartAndCloseTimeTable.ShowWindowType)
                                    {
                                        case ShowWindowTypes.None:
                                            {
                                                PdfResult? PdfResult = await PrintLogic.GeneratePrintTimeTable((new DateTime(2026, 1, 15)).ToString("dddd"), ZaldaVexCloudClient.ToShortDateString(new DateTime(2026, 1, 15)), StartAndCloseTimeTable.TimeStart);

                                                if (PdfResult != null)
                                                    PrintLogic.PrintPdfDocument(PdfResult);
                                                break;
                                            }
                                        case ShowWindowTypes.Calead:
                                            {
                                                PdfResult? PdfResult = await PrintLogic.GeneratePrintTimeTable((new DateTime(2026, 1, 15)).ToString("dddd"), ZaldaVexCloudClient.ToShortDateString(new DateTime(2026, 1, 15)), StartAndCloseTimeTable.TimeStart);

                                                if (PdfResult != null)
                                                    PrintLogic.PrintPdfDocument(PdfResult);
                                                break;
                                            }
                                        case ShowWindowTypes.Sinice:
                                            {
                                                PdfResult? PdfResult = await PrintLogic.GeneratePrintTimeTable((new DateTime(2026, 1, 15)).ToString("dddd"), ZaldaVexCloudClient.ToShortDateString(new DateTime(2026, 1, 15)), StartAndCloseTimeTable.TimeStart);

                                                if (PdfResult != null)
                                                    PrintLogic.PrintPdfDocument(PdfResult);
                                                break;
                                            }
                                        case ShowWindowTypes.Instagram:
                                            {
                                                PdfResult? PdfResult = await PrintLogic.GeneratePrintTimeTable((new DateTime(2026, 1, 15)).ToString("dddd"), ZaldaVexCloudClient.ToShortDateString(new DateTime(2026, 1, 15)), StartAndCloseTimeTable.TimeStart);

                                                if (PdfResult != null)
                                                    PrintLogic.PrintPdfDocument(PdfResult);
                                                break;
                                            }
                                        default:
                                            {
                                                PdfResult? PdfResult = await PrintLogic.GeneratePrintTimeTable((new DateTime(2026, 1, 15)).ToString("dddd"), ZaldaVexCloudClient.ToShortDateString(new DateTime(2026, 1, 15)), StartAndCloseTimeTable.TimeStart);

                                                if (PdfResult != null)
                                                    PrintLogic.PrintPdfDocument(PdfResult);
                                                break;
                                            }
                                    }
                                }
                                else
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = "Response_" + ClientServerRequest.Request, Data = "Failed" }), "Response_" + ClientServerRequest.Request);

                            }
                            catch
                            {

                            }
                            break;
                        }
                }
            }
            catch(Exception ex)
            {
                // Only the exception message is logged, without the stack trace, and no reply is
                // sent for the failed request.
                App.Logger.LogEvent(LogLevels.Messages, ex.Message);
            }
        }
    }
}
