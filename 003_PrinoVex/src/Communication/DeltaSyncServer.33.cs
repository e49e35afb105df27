/*
 * Request handlers for a delta sync server, each turning one client operation into a single call
 * on DataHelper and handing its result back to the caller. Every handler first passes its
 * operation name to LogRequest, so each request is tagged in the log before any database work.
 * Handlers with a RequestDeltaSyncClientConnect body read only the request fields their operation
 * needs. Handlers that write usually log the row count or success flag under the same operation
 * tag. Some return values boxed as object, and a few return null or an empty object in place of a
 * data result.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Communication.Models;
using Makaretu.Dns;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// HTTP server that runs on the control PC to handle delta sync requests from clients.
/// </summary>
internal partial class DeltaSyncServer
{
    private HttpListener _listener;
    private CancellationTokenSource _cts;
    private Task _listenerTask;
    private bool _disposed;

    /// <summary>
    /// Callback invoked on resource changes for incremental updates
    /// </summary>
    public Action<ChangeMessage> OnChange { get; set; }

    /// <summary>
    /// Set only in the constructor and readonly, so it cannot change for the life of the instance.
    /// </summary>
    private readonly string _serverGuid;
    private bool _shutdownConnectedClients = false;
    private readonly string _serverText = $"{Standard.HttpListenerPrefix}://{Network.DetermineLocalIpAddress() ?? "localhost"}:{Standard.HttpListenerPort}";
    /// <summary>
    /// Static, so one dictionary is shared by every DeltaSyncServer instance rather than held per
    /// server.
    /// </summary>
    private static readonly Dictionary<string, int> _resourceHandlerDelayInMsCache = new();

    /// <summary>
    /// Stores the guid only; the other fields keep their initializer values or language defaults.
    /// </summary>
    public DeltaSyncServer(string serverGuid)
    {
        _serverGuid = serverGuid;
    }

    /// <summary>
    /// Takes no body because the settings table is read without any client-supplied filter.
    /// </summary>
    private async Task<List<Setting>> HandleSettingsGetRequest(string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.GetSettingsAsTableAsync();
    }

    private async Task<List<UserSettings>> HandleGetUserSettings(string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.GetUserSettings();
    }

    /// <summary>
    /// The boolean from the insert picks the log wording: true logs "Row inserted" and false logs
    /// "Row rejected". The same flag is returned unchanged.
    /// </summary>
    private async Task<bool> HandleAddMemberOrgReference(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        bool result = await DataHelper.AddMemberOrgReferenceAsync(body.MemberID, body.OrgReferenceId);
        Log.Information($"[{operationName}] Row {(result ? "inserted" : "rejected")}");
        return result;
    }

    /// <summary>
    /// ResultID, MementoText and Timestamp are passed straight through. The affected-row count is
    /// logged and returned as is, so a count of 0 still reaches the caller as 0.
    /// </summary>
    private async Task<int> HandleUpdateMementoResult(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int rowsAffected = await DataHelper.UpdateResultMementoAsync(body.ResultID, body.MementoText, body.Timestamp);
        Log.Information($"[{operationName}] {rowsAffected} rows updated");
        return rowsAffected;
    }

    /// <summary>
    /// A null result is logged as "no history" for the ShooterID but still returned, so the caller
    /// receives null rather than a default date.
    /// </summary>
    private async Task<DateTime?> HandleGetLastSyncV2Time(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        DateTime? lastSync = await DataHelper.GetLastSyncV2TimeForClientAsync(body.ShooterID);
        if (lastSync == null)
            Log.Information($"[{operationName}] No sync_v2 history found for client: {body.ShooterID}");
        return lastSync;
    }

    private async Task<int> HandleUpdateMemberDate(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int rowsAffected = await DataHelper.UpdateMemberLastUpdateTimestampAsync(body.MemberID, body.Timestamp);
        Log.Information($"[{operationName}] {rowsAffected} rows updated");
        return rowsAffected;
    }

    /// <summary>
    /// The result flag picks one of two log phrasings around the same training ID; the flag itself
    /// is returned.
    /// </summary>
    private async Task<bool> HandleDeleteSytarexTrainingEntry(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        bool result = await DataHelper.DeleteSytarexTrainingEntryAsync(body.ID);
        Log.Information($"[{operationName}] Deletion {(result ? $"successfully completed of SYTAREX training {body.ID}" : $"of SYTAREX training {body.ID} failed")}");
        return result;
    }

    /// <summary>
    /// The count decides the wording. For example, 3 logs "completed successfully 3 entries
    /// deleted", while 0 logs "completed failed 0 entries deleted".
    /// </summary>
    private async Task<int> HandleDeleteSytarexEntryWithSession(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int result = await DataHelper.DeleteSytarexSessionAndExercisesAsync(body.ID);
        Log.Information($"[{operationName}] Deletion of SYTAREX exercises completed {(result > 0 ? "successfully" : "failed")} {result} entries deleted.");
        return result;
    }

    /// <summary>
    /// A count above zero logs the new RFID as set; zero or less logs it as failed. The count is
    /// returned either way.
    /// </summary>
    private async Task<int> HandleUpdateShooterRFIDFromMemberId(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int result = await DataHelper.UpdateShooterRFIDFromMemberID(body.MemberID, body.RFID);
        Log.Information($"[{operationName}] Update of shooter RFID {(result > 0 ? $"successfully completed to {body.RFID} and new LastUpdated"
            : $"to {body.RFID} failed.")}");
        return result;
    }

    /// <summary>
    /// The int count is returned boxed as object.
    /// </summary>
    private async Task<object> HandleDeleteUserTagTagsType(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int result = await DataHelper.DeleteUserTagType(body.ID);
        Log.Information($"[{operationName}] Deletion of user tags type {body.ID} result is {result}");
        return result;
    }

    /// <summary>
    /// The member ID is looked up from the session before the attendee rows are deleted. The
    /// timestamp is taken once, so the logged time matches the one written. If the lookup gives 0
    /// or less, the member update is skipped, but the deletion still runs and the log still names
    /// that ID.
    /// </summary>
    private async Task<object> HandleDeleteAttendanceForQualificationResultSent(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        var linkedMemberID = await DataHelper.GetMemberIDFromTrainingSessionIDAsync(body.ID);
        var lastUpdated = DateTime.UtcNow;
        if (linkedMemberID > 0)
        {
            await DataHelper.UpdateLastUpdateForLinkedMemberIDAttendance(linkedMemberID, lastUpdated);
        }

        int result = await DataHelper.DeleteTargetAttandeesByTrainingSession(body.ID);
        Log.Information($"[{operationName}] Deletion of attendance for training session {body.ID} result is {result} and update the attendance status for {linkedMemberID} to {lastUpdated}");
        return result;
    }

    private async Task<object> HandleDeleteAttendanceForSessionType(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int result = await DataHelper.DeleteAllAttendeesForTrainingSession(body.ID);
        Log.Information($"[{operationName}] Deletion of attendance for session type of training session {body.ID} result is {result}");
        return result;
    }

    /// <summary>
    /// Awaits RestartAndDeployUpdatedClients with the request body, then returns a new empty
    /// object. The outcome of that call is not returned to the client.
    /// </summary>
    private async Task<object> HandleShowPDF(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        await RestartAndDeployUpdatedClients(body);
        Log.Information($"[{operationName}] Restarting PC at control station for client: {body.ShooterID}");
        return new object();
    }

    private async Task<int> HandleDeleteSaleEntry(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int result = await DataHelper.DeleteAllSaleEntry(body.ID);
        Log.Information($"[{operationName}] Deletion of sales entry for log id {body.ID} result is {result}");
        return result;
    }

    /// <summary>
    /// Passes true to the data call; the client cannot change this flag.
    /// </summary>
    private async Task<List<AttendanceStatusType>> HandleAttendanceStatusTypesGet(string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.GetAttendanceStatusTypesAsync(true);
    }

    /// <summary>
    /// The boolean from RestartRequestedPartnerFromAction is returned boxed. The log line is
    /// written whatever that result is.
    /// </summary>
    private async Task<object> HandleRestartClientApp(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        bool result = await RestartRequestedPartnerFromAction(body);
        Log.Information($"[{operationName}] Restarting client app for client: {body.ShooterID}");
        return result;
    }

    private async Task<List<UserRoles>> HandleUserRolesGet(string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.GetUserRolesAsync();
    }

    private async Task<int> HandleDeleteWeaponHandout(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int result = await DataHelper.DeleteWeaponHandoutFromIDAsync(body.ID);
        Log.Information($"[{operationName}] {(result > 0 ? $"Weapon handout deleted" : $"{result} failed to delete")}");
        return result;
    }

    /// <summary>
    /// Deletion is keyed only on MemberID. A count above zero is logged as "completed in N";
    /// otherwise the log says "failed".
    /// </summary>
    private async Task<int> HandleDeleteAttendance(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int result = await DataHelper.DeleteAttendance(body.MemberID);
        Log.Information($"[{operationName}] Attendance with interval {body.PreviousAttendanceInterval} for member {body.MemberID} deletion {(result > 0 ? $"completed in {result}" : "failed.")}");
        return result;
    }

    /// <summary>
    /// Copies the attendance-history fields of the body into a new record, casting the status type
    /// to int. MemberID comes from AttendanceHistoryMemberId, not from the body's MemberID; the log
    /// shows both. The constructed record is returned whether the insert count is positive or not,
    /// so the count only affects the log.
    /// </summary>
    private async Task<AttendanceHistory> HandleAddAttendeeHistory(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        AttendanceHistory record = new AttendanceHistory
        {
            LastUpdated = body.AttendanceHistoryLastUpdated,
            ModifiedBy = body.AttendanceHistoryModifiedBy,
            IsPresentDateTime = body.IsPresentDateTime,
            IsDirty = body.IsDirty,
            IsSick = body.IsSick,
            WasDamaged = body.WasDamaged,
            WasLate = body.WasLate,
            Wristband = body.Wristband,
            WristbandStatus = body.WristbandStatus,
            MemberID = body.AttendanceHistoryMemberId,
            AttendanceStatusTypeID = body.AttendanceStatusTypeID,
            SessionType = body.AttendeeHistorySessionType,
            SessionRecordID = body.SessionId,
            SessionStatusType = (int)body.AttendanceHistoryStatusType,
        };

        int result = await DataHelper.AddAttendeeHistory(record);
        Log.Information($"[{operationName}] Received<{body.MemberID}> => <{record.MemberID}>  memberid<{record.MemberID}> => <{record.MemberID}> {(result > 0 ? "inserted" : "failed")}");
        return record;
    }

    private async Task<List<Attendance>> HandleAttendeesGet(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.GetAttendees(body.Timestamp);
    }

    /// <summary>
    /// The query always runs with the begin and end timestamps. Its rows are returned only when
    /// FinyearHistoryDB is null or empty; any other value makes the handler return null.
    /// </summary>
    private async Task<List<AttendanceHistory>> HandleAttendanceHistoryGet(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        List<AttendanceHistory> result = await DataHelper.GetAttendanceHistory(body.BeginTimestamp, body.EndTimestamp);
        if (string.IsNullOrEmpty(body.FinyearHistoryDB))
        {
            return result;
        }

        return null;
    }

    /// <summary>
    /// Both history getters pass the same begin/end pair from the body as the range.
    /// </summary>
    private async Task<List<SalesDataHistory>> HandleSalesHistoryGet(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.GetSalesDataHistoryAsync(body.BeginTimestamp, body.EndTimestamp);
    }

    private async Task<List<WalletTransactionHistory>> HandleWalletHistoryGet(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.GetWalletTransactionHistoryAsync(body.BeginTimestamp, body.EndTimestamp);
    }

    private async Task<List<Ammunition>> HandleAmmunitionGet(string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.AmmunitionGetAsync();
    }

    private async Task<List<AmmunitionCategories>> HandleAmmunitionCategoriesGet(string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.AmmunitionCategoriesGetAsync();
    }

    private async Task<List<CaliberTypes>> HandleCaliberTypesGet(string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.CaliberTypesGetAsync();
    }

    /// <summary>
    /// Keyed by ShooterID; the boolean is logged and returned boxed.
    /// </summary>
    private async Task<object> HandleDestroyUserSettings(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        bool destroyedUserSettings = await DataHelper.DeleteUserSettingByShooterID(body.ShooterID);
        Log.Information($"[{operationName}] Destroy user settings, {destroyedUserSettings}");
        return destroyedUserSettings;
    }

    private async Task<List<Caliber>> HandleCalibersGet(string operationName)
    {
        LogRequest(operationName);
        List<Caliber> calibers = await DataHelper.CalibersGetAsync();
        return calibers;
    }

    /// <summary>
    /// The weapon type and the flag come from the parameters, not from a request body.
    /// </summary>
    private async Task<List<CaliberTypes>> HandleFilteredCaliberTypesGet(string weaponType, bool enforceDOSOnly, string operationName)
    {
        LogRequest(operationName);
        List<CaliberTypes> caliberTypes = await DataHelper.CaliberTypesGetFilteredAsync(weaponType, enforceDOSOnly);
        return caliberTypes;
    }

    /// <summary>
    /// Ten identity fields are passed positionally in this exact order, so reordering the arguments
    /// changes which field is compared. Only LogRequest records this call.
    /// </summary>
    private async Task<object> HandleCheckIfMemberIDDuplicate(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        bool result = await DataHelper.CheckIfMemberIDIsDuplicate(body.Name, body.LastName, body.MemberNo, body.Address, body.ZIP, body.City, body.Country, body.BirthLocation, body.BirthPlace, body.BirthDate);
        return result;
    }

    /// <summary>
    /// The returned DateTime is logged next to the timestamp the client sent, for comparison.
    /// </summary>
    private async Task<DateTime> HandleGetSalesEntriesForDateTimeOrdered(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        DateTime result = await DataHelper.GetSalesEntriesForDateTime(body.Timestamp);
        Log.Information($"[{operationName}] ReceivedTS = <{body.Timestamp}> - LastSale = <{result}>");
        return result;
    }

    /// <summary>
    /// Returns no value; the count from the removal appears only in the log.
    /// </summary>
    private async Task HandleDeleteClubFromHistoryToken(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int result = await DataHelper.RemoveClubFromHistoryTokenId(body.HistoryTokenName);
        Log.Information($"[{operationName}] Delete history token {result}");
        return;
    }

    /// <summary>
    /// The register ID, MemberNo and RFID are passed together. The count is returned, and the log
    /// records the pair being confirmed.
    /// </summary>
    private async Task<int> HandleMelConfirmRegister(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        int result = await DataHelper.ConfirmMemberEnrollment(body.ID, body.MemberNo, body.RFID);
        Log.Information($"[{operationName}] Confirming application and enrollment to member BRIVEVIO {body.MemberNo}/{body.RFID} update for register ID {body.ID}");
        return result;
    }

    /// <summary>
    /// DOBSetOnlyEditable from the body is the only input to the category query.
    /// </summary>
    private async Task<List<MemberCategories>> HandleMemberCategories(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        var categories = await DataHelper.GetMemberCategoriesAsync(body.DOBSetOnlyEditable);
        return categories;
    }

    /// <summary>
    /// Overload of HandleGetHandoutHistory that filters by MemberID and RID. The parameterless-body
    /// version further down calls the unfiltered data method; C# picks between them by parameter
    /// list.
    /// </summary>
    private async Task<List<WeaponsHandoutHistory>> HandleGetHandoutHistory(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        var historyRecords = await DataHelper.GetAllWeaponHandoutHistoryAsync(body.MemberID, body.RID);
        return historyRecords;
    }

    private async Task<List<CanteenItems>> HandleGetCanteenData(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        // The nullable element annotation exists only at compile time, so the same list object is
        // returned as List<CanteenItems>.
        List<CanteenItems? > ret = await DataHelper.GetCanteenDataAsync();
        return ret;
    }

    private async Task<List<SytarexResults>> HandleSytarexResults(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        return await DataHelper.GetSytarexResultsForSessionAsync(body.ID);
    }

    private async Task<List<SytarexTypes>> HandleSytarexTypes(string operationName)
    {
        LogRequest(operationName);
        List<SytarexTypes> records = await DataHelper.GetSytarexTypes();
        return records;
    }

    private async Task<List<SytarexCards>> HandleSytarexCards(string operationName)
    {
        LogRequest(operationName);
        List<SytarexCards> records = await DataHelper.GetSytarexCards();
        return records;
    }

    /// <summary>
    /// Same deletion call as the qualification-result handler, but without the member lookup or the
    /// LastUpdated update.
    /// </summary>
    private async Task<int> HandleDeleteTargetAttendeeForSessionType(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        var result = await DataHelper.DeleteTargetAttandeesByTrainingSession(body.ID);
        Log.Information($"[{operationName}] Delete target attendee for training session type {body.ID}, success={result}");
        return result;
    }

    /// <summary>
    /// Accepts a nullable operation name and passes it to LogRequest unchanged.
    /// </summary>
    private async Task<List<Target>> HandleTargetsGet(string? operationName)
    {
        LogRequest(operationName);
        List<Target> targets = await DataHelper.TargetsGetAsync();
        return targets;
    }

    /// <summary>
    /// Follows the handler pattern despite the name without the Handle prefix.
    /// </summary>
    private async Task<List<WeaponCategory>> WeaponCategoriesGetAsync(string? operationName)
    {
        LogRequest(operationName);
        List<WeaponCategory> categories = await DataHelper.WeaponCategoriesGetAsync();
        return categories;
    }

    private async Task<List<WeaponTypes>> WeaponTypesGetAsync(string? operationName)
    {
        LogRequest(operationName);
        List<WeaponTypes> types = await DataHelper.WeaponTypesGetAsync();
        return types;
    }

    /// <summary>
    /// The color-code time is the server's current UTC time, not a client value. Ultimo and Ladder
    /// from the body are only written to the log.
    /// </summary>
    private async Task<object> HandleUpdateColorCodeWeapon(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        DateTime timeInColor = DateTime.UtcNow;
        int result = await DataHelper.DataUpdateColorCodeDateTime(body.ID, timeInColor);
        Log.Information($"[{operationName}] {result} row(s) updated, weapon ID {body.ID} has time in {timeInColor}, ultimo {body.Ultimo} and ladder {body.Ladder}");
        return result;
    }

    /// <summary>
    /// Only the first match is returned; for example, three matching weapons yield index 0, and an
    /// empty list yields null.
    /// </summary>
    private async Task<Weapons> HandleGetHandoutRequest(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        var requestFromSport = await DataHelper.GetWeaponsForHandoutRequestAsync(body.SessionId, body.DisciplineId, body.Discipline, body.RID);
        Weapons? ret = requestFromSport.Count == 0 ? null : requestFromSport[0];
        return ret;
    }

    /// <summary>
    /// The boolean from the auto-checkout call is returned boxed and logged with the session and
    /// member IDs.
    /// </summary>
    private async Task<object> HandlePreventAutoCheckout(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        bool result = await DataHelper.PreventAutoCheckoutAsync(body.SessionId, body.MemberID);
        Log.Information($"[{operationName}] Prevent auto checkout returns {result} for session ID {body.SessionId} member {body.MemberID}");
        return result;
    }

    /// <summary>
    /// Fetches the members linked to the training ID and acknowledges each one by RID, logging each
    /// result. An empty collection makes no calls. Null is returned in every case, so per-member
    /// results stay in the log.
    /// </summary>
    private async Task<object> HandleAcknowledgeDelayNotification(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        foreach (ShooterDataModel member in await DataHelper.ShootersMemberIDGetCollectionAsync(body.ID))
        {
            bool result = await DataHelper.AcknowledgeDelayNotification(member.RID);
            Log.Information($"[{operationName}] Acknowledge delay start notify result for member {member.RID} =>  {result}, linked training REF {body.ID}");
        }
        return null;
    }

    /// <summary>
    /// Unlike the acknowledgement handler, this acts on body.ID directly as a single member.
    /// </summary>
    private async Task<object> HandleLockDelayNotition(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        bool result = await DataHelper.LockDelayNotificationForMemberID(body.ID);
        Log.Information($"[{operationName}] Lock delay start notify result for member {body.ID} => {result}");
        return result;
    }

    /// <summary>
    /// The reset is awaited but has no result to inspect, so null is always returned.
    /// </summary>
    private async Task<object> HandleDelayNotification(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        await DataHelper.ResetDelayNotificationForMemberID(body.ID);
        Log.Information($"[{operationName}] Reset stopped trainee notify for member {body.ID}");
        return null;
    }

    /// <summary>
    /// The body is not read; availability is computed without client filters.
    /// </summary>
    private async Task<List<Weapons>> HandleWeaponsGet(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        var weapons = await DataHelper.GetWeaponsForAvailabilityAsync();
        return weapons;
    }

    private async Task<List<WeaponsHandoutHistory>> HandleGetHandoutHistory(string operationName)
    {
        LogRequest(operationName);
        var ret = await DataHelper.GetAllWeaponHandoutHistoryAsync();
        return ret;
    }

    private async Task<List<UserTags>> HandleUserTagsGet(string operationName)
    {
        LogRequest(operationName);
        var userTags = await DataHelper.GetUserTagsAsync();
        return userTags;
    }

    /// <summary>
    /// Passes MemberID, the ID and a fixed text label as the third argument. The log omits the
    /// count, but the count is returned.
    /// </summary>
    private async Task<int> HandleUpdateAttandee(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        var result = await DataHelper.UpdateMemberAttendandeAsTargetAttendee(body.MemberID, body.ID, "Tonen op scheiten/Show for shoot");
        Log.Information($"[{operationName}] Update target attendee for member {body.MemberID}");
        return result;
    }

    /// <summary>
    /// Keyed only on MemberID; the anonymization result is returned boxed.
    /// </summary>
    private async Task<object> HandleAnonymizeShooter(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        var result = await DataHelper.AnonymizeShooterMemberID(body.MemberID);
        Log.Information($"[{operationName}] Update shooter for member {body.MemberID}");
        return result;
    }

    /// <summary>
    /// The body parameter is named row here. Its canteen fields are copied one-to-one into a new
    /// CanteenItems. The insert result is returned rather than the record.
    /// </summary>
    private async Task<object> HandleAddCanteenItem(RequestDeltaSyncClientConnect row, string operationName)
    {
        LogRequest(operationName);
        CanteenItems record = new CanteenItems
        {
            Name = row.Name,
            ArchiveTimestamp = row.ArchiveTimestamp,
            ArchiveByMemberID = row.ArchiveByMemberID,
            LstUpdated = row.LstUpdated,
            CreatedDate = row.CreatedDate,
            Pct = row.Pct,
            MemberFree = row.MemberFree,
            Member = row.Member,
            Fri = row.Fri,
            Brivevio = row.Brivevio,
            Visitor = row.Visitor,
            Litem = row.Litem,
            Comment = row.Comment,
            AlwaysVisible = row.AlwaysVisible,
        };
        var result = await DataHelper.AddCanteenItem(record);
        Log.Information($"[{operationName}] INSERTED COUNT: {result}");
        return result;
    }

    /// <summary>
    /// Only the name and the two archive fields are set. The constructed row is returned and the
    /// insert result is not inspected. The row is serialized with Newtonsoft for the log, and the
    /// ?? "" keeps the message from embedding null.
    /// </summary>
    private async Task<AmmunitionCategories> HandleAddAmmunitionCategory(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        AmmunitionCategories row = new AmmunitionCategories
        {
            name = body.Name,
            archiveTimestamp = body.ArchiveTimestamp,
            archiveByMemberID = body.ArchiveByMemberID
        };

        var result = await DataHelper.AddAmmunitionCategoryAsync(row);
        Log.Information($"[{operationName}] INSERTED DOC: {JsonConvert.SerializeObject(row) ?? ""}");
        return row;
    }

    /// <summary>
    /// Mirrors the ammunition category handler with the caliber-type model and its insert call.
    /// </summary>
    private async Task<CaliberTypes> HandleAddCaliberType(RequestDeltaSyncClientConnect body, string operationName)
    {
        LogRequest(operationName);
        CaliberTypes row = new CaliberTypes
        {
            name = body.Name,
            archiveTimestamp = body.ArchiveTimestamp,
            archiveByMemberID = body.ArchiveByMemberID
        };

        var result = await DataHelper.AddCaliberTypeAsync(row);
        Log.Information($"[{operationName}] INSERTED DOC: {JsonConvert.SerializeObject(row) ?? ""}");
        return row;
    }
}
